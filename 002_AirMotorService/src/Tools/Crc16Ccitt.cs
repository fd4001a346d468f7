namespace AirMotor.Tools
{
    /// <summary>
    /// Starting value of the CRC register.
    /// </summary>
    public enum InitialCrcValue
    {
        Zeros = 0x0000
    }

    /// <summary>
    /// CRC-16 with polynomial 0x1021, the checksum that closes every YModem block.
    /// </summary>
    public class Crc16Ccitt
    {
        private const ushort POLYNOMIAL = 0x1021;
        private readonly ushort initialValue;

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
        }

        /// <summary>
        /// Returns the CRC high byte first, the order in which a YModem receiver reads it.
        /// </summary>
        public byte[] ComputeChecksumBytes(byte[] data)
        {
            ushort crc = initialValue;
            foreach (byte item in data)
            {
                crc ^= (ushort)(item << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ POLYNOMIAL);
                    else
                        crc = (ushort)(crc << 1);
                }
            }
            return new byte[] { (byte)(crc >> 8), (byte)crc };
        }
    }
}
