/*
 * Holds a second set of settings: sensitivity values, battery type, heights, voltages, return
 * settings, the model type as an AirTypes value, and a file path. Each setter follows the
 * ModelBase pattern, storing a value only when it differs and then raising PropertyChanged with
 * the property's name. An AirCraft creates one of these as its Children, but the two objects share
 * no fields, so changes here reach AirCraft's same-named properties only if some caller copies
 * them.
 */
using AirMotor.Model.Base;
using AirMotor.Model.Enum;

namespace AirMotor.Model
{
    public class UIModel:ModelBase
    {
        private byte _sensitivity;

        public byte Sensitivity
        {
            get { return _sensitivity; }
            set
            {
                // Assigning the current value raises nothing, so a listener that writes the same
                // value back on notification does not cause an endless loop.
                if (value != this._sensitivity)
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
                if (value != this._attitudeSensitivity)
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
                if (value != this._batteryType)
                {
                    this._batteryType = value;
                    this.OnPropertyChanged("BatteryType");
                }
            }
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
            // FlyHeight, WarningVoltage and LandingVoltage are ushort (0 to 65535), while
            // ReturnHeight and ReturnSpeed are byte (0 to 255), the same types as on AirCraft.
            get { return _flyHeight; }
            set
            {
                if (value != this._flyHeight)
                {
                    this._flyHeight = value;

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
                if (value != this._returnSpeed)
                {
                    this._returnSpeed = value;
                    this.OnPropertyChanged("ReturnSpeed");
                }
            }
        }
        
        /// <summary>
        /// Starts at None (0x00); the first assignment of any other AirTypes member raises Airtype.
        /// </summary>
        private AirTypes _airtype = AirTypes.None;

        /// <summary>
        /// 机型
        /// </summary>
        public AirTypes Airtype
        {
            get { return _airtype; }
            set
            {
                // Enum comparison is by numeric value, and a cast such as (AirTypes)0x20 is stored
                // and reported as a change even though no member has that value.
                if (value!=this._airtype)
                {
                    this._airtype = value;
                    // The name raised is "Airtype", matching this property, not AirCraft's
                    // "AirType".
                    this.OnPropertyChanged("Airtype");

                }
                
            }
        }
        /// <summary>
        /// Starts null; nothing here checks that the path exists or is well formed.
        /// </summary>
        private string _filePath;

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                // String != compares contents, so a new string with the same characters raises
                // nothing, while changing null to an empty string does raise FilePath.
                if (value!=this._filePath)
                {
                    _filePath = value;
                    this.OnPropertyChanged("FilePath");
                }
            }
        }


    }
}
