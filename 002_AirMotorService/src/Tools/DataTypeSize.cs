namespace AirMotor.Tools
{
    /// <summary>
    /// Field widths in bytes that the frame decoders step their offsets by.
    /// </summary>
    public static class DataTypeSize
    {
        public const int SIZE_BYTE = 1;
        public const int SIZE_INT16 = 2;
        public const int SIZE_INT32 = 4;
    }
}
