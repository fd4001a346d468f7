/*
 * Holds one aircraft's state as change-notifying properties: values such as heights, voltages and
 * return settings, the Pitch, Roll and Yaw readings, Ch1 to Ch8, altitude, position, battery
 * voltage, a status byte and four error bytes. Every setter except that of Children stores its
 * value only when it differs from the current one, then calls the inherited OnPropertyChanged with
 * the property's name, so listeners hear only of real changes. The constructor creates a UIModel
 * exposed through Children. That object keeps its own copies of several same-named settings, and
 * nothing here copies values between the two.
 */
using AirMotor.Model.Base;

namespace AirMotor.Model
{
    /// <summary>
    /// Setters store the new value before raising the notification, so a handler that reads the
    /// property during PropertyChanged sees the new value; swapping the two steps would hand
    /// listeners the old one.
    /// </summary>
    public class AirCraft:ModelBase
    {
        /// <summary>
        /// Gives each AirCraft its own UIModel, so Children is not null after construction unless a
        /// caller later assigns null.
        /// </summary>
        public AirCraft()
        {
            this.Children = new UIModel();
        }


        /// <summary>
        /// 飞行高度
        /// </summary>
        private ushort _flyHeight;
        /// <summary>
        /// 飞行高度
        /// </summary>
        public ushort FlyHeight
        {
            get { return _flyHeight; }
            set
            {
                // Equal values return silently: starting from 0, setting FlyHeight to 100 twice
                // raises PropertyChanged once, on the first assignment only.
                if (value != this._flyHeight)
                {
                    this._flyHeight = value;

                    // Every setter passes its name as a string literal, so renaming a property
                    // means renaming the literal too; a mismatch still compiles, but listeners
                    // filtering on the property's name never hear of the change.
                    this.OnPropertyChanged("FlyHeight");
                }
            }
        }
        /// <summary>
        /// 电池报警电压
        /// </summary>
        private ushort _warningVoltage;
        /// <summary>
        /// 电池报警电压
        /// </summary>

        public ushort WarningVoltage
        {
            // Stored and returned as a ushort, 0 to 65535, with no conversion on read, unlike
            // Voltage, whose getter scales by 0.1.
            get { return _warningVoltage; }
            set
            {
                if (value != this._warningVoltage)
                {
                    this._warningVoltage = value;

                    this.OnPropertyChanged("WarningVoltage");
                }
            }
        }
        /// <summary>
        /// 降落保护电压
        /// </summary>
        private ushort _landingVoltage;
        /// <summary>
        /// 降落保护电压
        /// </summary>
        public ushort LandingVoltage
        {
            get { return _landingVoltage; }
            set
            {
                if (value != this._landingVoltage)
                {
                   this._landingVoltage = value;

                   this.OnPropertyChanged("LandingVoltage");
                }
            }
        }
        /// <summary>
        /// 自动返航高度
        /// </summary>
        private byte _returnHeight;
        /// <summary>
        /// 自动返航高度
        /// </summary>
        public byte ReturnHeight
        {
            get { return _returnHeight; }
            set
            {
                // ReturnHeight is a byte spanning 0 to 255, while FlyHeight, a ushort, spans 0 to
                // 65535.
                if (value != this._returnHeight)
                {
                    this._returnHeight = value;

                    this.OnPropertyChanged("ReturnHeight");
                }
            }
        }
        /// <summary>
        /// 自动返航速度
        /// </summary>
        private byte _returnSpeed;
        /// <summary>
        /// 自动返航速度
        /// </summary>
        public byte ReturnSpeed
        {
            get { return _returnSpeed; }
            set
            {
                if (value!=this._returnSpeed)
                {
                    this._returnSpeed = value;
                    this.OnPropertyChanged("ReturnSpeed");
                }
            }
        }


        private byte  _sensitivity;

        /// <summary>
        /// UIModel also has Sensitivity, AttitudeSensitivity and BatteryType; setting one here
        /// leaves the copy in Children unchanged.
        /// </summary>
        public byte Sensitivity
        {
            get { return  _sensitivity; }
            set
            {
                if (value!=this._sensitivity)
                {
                    this._sensitivity = value;
                    this.OnPropertyChanged("Sensitivity");
                }
                
            }
        }




        private byte _attitudeSensitivity;

        public byte AttitudeSensitivity
        {
            get { return _attitudeSensitivity; }
            set
            {
                if (value!=this._attitudeSensitivity)
                {
                    this._attitudeSensitivity = value;
                    this.OnPropertyChanged("AttitudeSensitivity");
                }
                
            }
        }




        private byte _batteryType;

        public byte BatteryType
        {
            get { return _batteryType; }
            set
            {
                if (value!=this._batteryType)
                {
                     this._batteryType = value;
                     this.OnPropertyChanged("BatteryType");
                }
               
            }
        }




        private byte _airType;

        /// <summary>
        /// AirType is kept as a raw byte, whereas UIModel.Airtype holds the AirTypes enum; casting
        /// a byte such as (AirTypes)0x06 gives Hexa_X, but this class does no such conversion.
        /// </summary>
        public byte AirType
        {
            get { return _airType; }
            set
            {
                if (value!=this._airType)
                {
                    this._airType = value;
                    this.OnPropertyChanged("AirType");
                }
                
            }
        }




        private float _pitch;

        public float Pitch
        {
            get { return _pitch; }
            set
            {
                // Float comparison: assigning NaN raises PropertyChanged every time because NaN
                // never equals itself, and switching between 0.0 and -0.0 raises nothing because
                // the two compare equal.
                if (value != this._pitch)
                {
                    this._pitch = value;
                    this.OnPropertyChanged("Pitch");
                }
            }
        }




        private float _roll;

        public float Roll
        {
            get { return _roll; }
            set
            {
                if (value!=this._roll)
                {
                    this._roll = value;
                    this.OnPropertyChanged("Roll");
                }
                
            }
        }




        private float _yaw;

        public float Yaw
        {
            get { return _yaw; }
            set
            {
                if (value!=this._yaw)
                {
                   this._yaw = value;
                    this.OnPropertyChanged("Yaw");
                }
                
            }
        }




        private sbyte _ch1;
        
        /// <summary>
        /// sbyte limits each of Ch1 to Ch8 to -128 through 127, and each raises its own
        /// notification, so updating all eight can produce up to eight events.
        /// </summary>
        public sbyte Ch1
        {
            get { return _ch1; }
            set
            {
                if (value!=this._ch1)
                {
                    this._ch1 = value;
                    this.OnPropertyChanged("Ch1");
                }
                
            }
        }




        private sbyte _ch2;

        public sbyte Ch2
        {
            get { return _ch2; }
            set
            {
                if (value!=this._ch2)
                {
                    this._ch2 = value;
                    this.OnPropertyChanged("Ch2");
                }
                
            }
        }




        private sbyte _ch3;

        public sbyte Ch3
        {
            get { return _ch3; }
            set
            {
                if (value!=this._ch3)
                {
                    this._ch3 = value;
                    this.OnPropertyChanged("Ch3");
                }
                
            }
        }




        private sbyte _ch4;

        public sbyte Ch4
        {
            get { return _ch4; }
            set
            {
                if (value!=this._ch4)
                {
                    this._ch4 = value;
                    this.OnPropertyChanged("Ch4");
                }
                
            }
        }




        private sbyte _ch5;

        public sbyte Ch5
        {
            get { return _ch5; }
            set
            {
                if (value!=this._ch5)
                {
                   this._ch5 = value;
                    this.OnPropertyChanged("Ch5");
                }
                
            }
        }




        private sbyte _ch6;

        public sbyte Ch6
        {
            get { return _ch6; }
            set
            {
                if (value!=this._ch6)
                {
                    this._ch6 = value;
                    this.OnPropertyChanged("Ch6");
                }
                
            }
        }




        private sbyte _ch7;

        public sbyte Ch7
        {
            get { return _ch7; }
            set
            {
                if (value!=this._ch7)
                {
                   this._ch7 = value;
                    this.OnPropertyChanged("Ch7");
                }
                
            }
        }




        private sbyte _ch8;

        public sbyte Ch8
        {
            get { return _ch8; }
            set
            {
                if (value!=this._ch8)
                {
                     this._ch8 = value;
                    this.OnPropertyChanged("Ch8");
                }
                
            }
        }




        private float _alt;

        public float Alt
        {
            get { return _alt; }
            set
            {
                if (value!=this._alt)
                {
                    this._alt = value;
                    this.OnPropertyChanged("Alt");
                }
                
            }
        }




        private byte _num;

        public byte Num
        {
            get { return _num; }
            set {
                if (value!=this._num)
                {
                    this._num = value;
                    this.OnPropertyChanged("Num");
                }

            }
        }




        private double _lat;

        public double Lat
        {
            get { return _lat; }
            set
            {
                // As with the float properties, NaN never equals itself, so assigning NaN to Lat
                // again raises PropertyChanged each time.
                if (value!=this._lat)
                {
                    this._lat = value;
                    this.OnPropertyChanged("Lat");
                }
                
            }
        }




        private double _lng;

        public double Lng
        {
            get { return _lng; }
            set
            {
                if (value!=this._lng)
                {
                    this._lng = value;
                    this.OnPropertyChanged("Lng");
                }
                
            }
        }

        /// <summary>
        /// Holds the voltage exactly as written to the setter; only the getter applies the 0.1
        /// factor.
        /// </summary>
        private float _voltage;

        //电池电压
        public float Voltage
        {
            // Scales on read: after Voltage = 126 the getter returns about 12.6, within float
            // rounding.
            get { return _voltage*0.1f; }
            set
            {
                // Compares the incoming value with the stored unscaled one, so Voltage = 126 after
                // 126 raises nothing; the setter takes the unscaled value, while the getter gives
                // a value ten times smaller.
                if (value != this._voltage)
                {
                    this._voltage = value;
                    this.OnPropertyChanged("Voltage");
                }
            }
        }
        /// <summary>
        /// 飞行状态
        /// </summary>
        private byte _flyStatus;
        /// <summary>
        /// 飞行状态
        /// </summary>
        public byte FlyStatus
        {
            get { return _flyStatus; }
            set
            {
                // Only the raw byte is kept; no mapping of status codes to meanings happens here.
                if (value!=this._flyStatus)
                {
                    this._flyStatus = value;
                    this.OnPropertyChanged("FlyStatus");
                }

            }
        }



        /// <summary>
        /// 错误信息编码
        /// </summary>
        private byte _error01;
        /// <summary>
        /// 错误信息编码
        /// </summary>
        public byte Error01
        {
            get { return _error01; }
            set
            {
                // Error01 to Error04 each notify under their own name, so a listener must watch
                // all four names to see every error byte change.
                if (value!=this._error01)
                {
                    this._error01 = value;
                    this.OnPropertyChanged("Error01");
                }

            }
        }

        private byte _error02;
        /// <summary>
        /// 错误信息编码
        /// </summary>
        public byte Error02
        {
            get { return _error02; }
            set
            {
                if (value!=this._error02)
                {
                    this._error02 = value;
                    this.OnPropertyChanged("Error02");
                }

            }
        }

        private byte _error03;
        /// <summary>
        /// 错误信息编码
        /// </summary>
        public byte Error03
        {
            get { return _error03; }
            set
            {
                if (value!=this._error03)
                {
                    this._error03 = value;
                    this.OnPropertyChanged("Error03");
                }

            }
        }

        private byte _error04;
        /// <summary>
        /// 错误信息编码
        /// </summary>
        public byte Error04
        {
            get { return _error04; }
            set
            {
                if (value!=this._error04)
                {
                    this._error04 = value;
                    this.OnPropertyChanged("Error04");
                }

            }
        }



  
        /// <summary>
        /// Set by the constructor and afterwards only through the Children setter.
        /// </summary>
        private UIModel _children;
        /// <summary>
        /// 子对象
        /// </summary>
        public UIModel Children
        {
            get => _children;
            // Replaces the reference without raising PropertyChanged and accepts null, so
            // listeners are not told that Children now refers to a different object.
            set => _children = value;
        }
    }
}
