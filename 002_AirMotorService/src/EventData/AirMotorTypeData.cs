/*
 * Decodes the 12-byte payload of command 0x85 into settings fields. It reads four single bytes,
 * then three unsigned 16-bit values with BitConverter in host byte order, then two more bytes. A
 * payload of any other length leaves every field zero, while the base still records the command
 * and length.
 */
using System;
using AirMotor.Tools;

namespace AirMotor.Service.EventData
{
    public class AirMotorTypeData : StandBaseData
    {
        private const byte DATA_LEN = 12;
        public byte Sensitivity;
        public byte AttitudeSensitivity;
        public byte BatteryType;
        public byte AirType;
        public ushort FlyHeight;
        public ushort WarningVoltage;
        public ushort LandingVoltage;
        public byte ReturnHeight;
        public byte ReturnSpeed;

        public AirMotorTypeData(byte cmd, byte datalen, byte[] data)
            : base(cmd, datalen)
        {
            // Offsets run 0 to 3 for the single bytes, 4, 6 and 8 for the 16-bit values, and 10
            // and 11 for the last two bytes.
            if (data.Length == DATA_LEN)
            {
                int offset = 0;
                Sensitivity = data[offset];
                offset += DataTypeSize.SIZE_BYTE;
                AttitudeSensitivity = data[offset];
                offset += DataTypeSize.SIZE_BYTE;
                BatteryType = data[offset];
                offset += DataTypeSize.SIZE_BYTE;
                AirType = data[offset];
                offset += DataTypeSize.SIZE_BYTE;
                FlyHeight = BitConverter.ToUInt16(data, offset);
                offset += DataTypeSize.SIZE_INT16;
                WarningVoltage = BitConverter.ToUInt16(data, offset);
                offset += DataTypeSize.SIZE_INT16;
                LandingVoltage = BitConverter.ToUInt16(data, offset);
                offset += DataTypeSize.SIZE_INT16;
                ReturnHeight = data[offset];
                offset += DataTypeSize.SIZE_BYTE;
                ReturnSpeed = data[offset];
            }
        }
    }
}
