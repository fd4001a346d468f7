/*
 * Decodes the 27-byte payload of command 0x80 into Pitch, Roll, Yaw, eight signed channel values,
 * Alt, Num, Lat, Lng, Voltage and FlyStatus. Multi-byte fields are read with BitConverter in host
 * byte order. The constructor is the only decoding path, and a payload of any other length leaves
 * every field zero. The Byte2Sbyte methods are a separate clamping conversion whose result depends
 * on the last accepted value of the same channel. That value is kept in ValueRecord, so it is
 * shared by every instance.
 */
using System;
using AirMotor.Service.Applaction;
using AirMotor.Tools;

namespace AirMotor.Service.EventData
{
    public class AirMotorInfoData:StandBaseData
    {
        /// <summary>
        /// Payload size the offsets below add up to: three 16-bit values, eight bytes, one 16-bit
        /// value, one byte, two 32-bit values and two bytes.
        /// </summary>
        private const byte DATA_LEN = 27;
        public float Pitch;
        public float Roll;
        public float Yaw;
        public sbyte Ch1;
        public sbyte Ch2;
        public sbyte Ch3;
        public sbyte Ch4;
        public sbyte Ch5;
        public sbyte Ch6;
        public sbyte Ch7;
        public sbyte Ch8;
        public float Alt;
        public byte Num;
        public double Lat;
        public double Lng;
        public byte Voltage;
        public byte FlyStatus;

        /// <summary>
        /// data must not be null, since its Length is read first; command and length are stored by
        /// the base whether or not the payload decodes.
        /// </summary>
        public AirMotorInfoData(byte cmd, byte datalen, byte[] data):base(cmd,datalen)
        {
            if (data.Length == DATA_LEN)
            {
                int offset = 0;
                // Signed 16-bit tenths, e.g. a raw -123 gives -12.3.
                Pitch = BitConverter.ToInt16(data, offset) / 10F;
                offset += DataTypeSize.SIZE_INT16; //offset=2
                Roll = BitConverter.ToInt16(data, offset) / 10F;
                offset += DataTypeSize.SIZE_INT16; //offset=4
                Yaw = BitConverter.ToInt16(data, offset) / 10F;
                offset += DataTypeSize.SIZE_INT16; //offset=6
                // Ch1 and Ch4 are negated before the cast, e.g. a raw 10 gives -10; the other
                // channels reinterpret the byte, so 200 becomes -56.
                Ch1 = (sbyte)(-data[offset]);
                offset += DataTypeSize.SIZE_BYTE; //offset=7
                Ch2 = (sbyte)data[offset];
                offset += DataTypeSize.SIZE_BYTE; //offset=8
                Ch3 = (sbyte)data[offset];
                offset += DataTypeSize.SIZE_BYTE; //offset=9
                Ch4 = (sbyte)(-data[offset]);
                offset += DataTypeSize.SIZE_BYTE; //offset=10
                Ch5 = (sbyte)data[offset];
                offset += DataTypeSize.SIZE_BYTE; //offset=11
                Ch6 = (sbyte)data[offset];
                offset += DataTypeSize.SIZE_BYTE; //offset=12
                Ch7 = (sbyte)data[offset];
                offset += DataTypeSize.SIZE_BYTE; //offset=13
                Ch8 = (sbyte)data[offset];
                offset += DataTypeSize.SIZE_BYTE; //offset=14
                // Also signed tenths, like the three angles.
                Alt = BitConverter.ToInt16(data, offset) / 10F;
                offset += DataTypeSize.SIZE_INT16; //offset=16
                Num = data[offset];
                offset += DataTypeSize.SIZE_BYTE;  //offset=17
                // Signed 32-bit value divided by ten million, e.g. 311234567 gives 31.1234567; Lng
                // uses the same scale.
                Lat = BitConverter.ToInt32(data, offset) / 10000000D;
                offset += DataTypeSize.SIZE_INT32; //offset=21
                Lng = BitConverter.ToInt32(data, offset) / 10000000D;
                offset += DataTypeSize.SIZE_INT32; //offset=25
                Voltage = data[offset];
                offset += DataTypeSize.SIZE_BYTE; //offset=26
                FlyStatus = data[offset];
            }
        }
        /// <summary>
        /// Values 0 to 120 and 137 to 255 are accepted, stored in ValueRecord.reference1 and
        /// returned as signed, e.g. 200 gives -56. Values 121 to 136 are not stored. They return
        /// 127 when the last stored value was below 128 and -127 otherwise, so before anything is
        /// accepted the initial 0 selects 127.
        /// </summary>
        public sbyte Byte2SbyteCh1(byte item)
        {
            sbyte result = 0;
            if (item < 128)
            {
                if (item < 121)
                {
                    ValueRecord.reference1 = item;
                    result = (sbyte)item;
                }
                else
                {
                    if (ValueRecord.reference1 < 128)
                        result = 127;
                    else
                        result = -127;
                }
            }
            else
            {
                if (item > 136)
                {
                    ValueRecord.reference1 = item;
                    result = (sbyte)(item - 256);
                }
                else
                {
                    if (ValueRecord.reference1 < 128)
                        result = 127;
                    else
                        result = -127;
                }
            }
            return result;
        }
        /// <summary>
        /// Same rule as Byte2SbyteCh1, remembering the last accepted value in
        /// ValueRecord.reference2.
        /// </summary>
        public sbyte Byte2SbyteCh2(byte item)
        {
            sbyte result = 0;
            if (item < 128)
            {
                if (item < 121)
                {
                    ValueRecord.reference2 = item;
                    result = (sbyte)item;
                }
                else
                {
                    if (ValueRecord.reference2 < 128)
                        result = 127;
                    else
                        result = -127;
                }
            }
            else
            {
                if (item > 136)
                {
                    ValueRecord.reference2 = item;
                    result = (sbyte)(item - 256);
                }
                else
                {
                    if (ValueRecord.reference2 < 128)
                        result = 127;
                    else
                        result = -127;
                }
            }
            return result;
        }
        /// <summary>
        /// Same rule as Byte2SbyteCh1, remembering the last accepted value in
        /// ValueRecord.reference4.
        /// </summary>
        public sbyte Byte2SbyteCh4(byte item)
        {
            sbyte result = 0;
            if (item < 128)
            {
                if (item < 121)
                {
                    ValueRecord.reference4 = item;
                    result = (sbyte)item;
                }
                else
                {
                    if (ValueRecord.reference4 < 128)
                        result = 127;
                    else
                        result = -127;
                }
            }
            else
            {
                if (item > 136)
                {
                    ValueRecord.reference4 = item;
                    result = (sbyte)(item - 256);
                }
                else
                {
                    if (ValueRecord.reference4 < 128)
                        result = 127;
                    else
                        result = -127;
                }
            }
            return result;
        }
        /// <summary>
        /// Same rule as Byte2SbyteCh1, remembering the last accepted value in
        /// ValueRecord.reference3.
        /// </summary>
        public sbyte Byte2SbyteCh3(byte item)
        {
            sbyte result = 0;
            if (item < 128)
            {
                if (item < 121)
                {
                    ValueRecord.reference3 = item;
                    result = (sbyte)item;
                }
                else
                {
                    if (ValueRecord.reference3 < 128)
                        result = 127;
                    else
                        result = -127;
                }
            }
            else
            {
                if (item > 136)
                {
                    ValueRecord.reference3 = item;
                    result = (sbyte)(item - 256);
                }
                else
                {
                    if (ValueRecord.reference3 < 128)
                        result = 127;
                    else
                        result = -127;
                }
            }
            return result;
        }
    }
}
