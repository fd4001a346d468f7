/*
 * Holds eight static byte slots, one per channel number, shared by every caller and kept for the
 * whole process.
 */
namespace AirMotor.Service.Applaction
{
    public class ValueRecord
    {
        public static byte reference1 = 0;
        public static byte reference2 = 0;
        public static byte reference3 = 0;
        public static byte reference4 = 0;
        public static byte reference5 = 0;
        public static byte reference6 = 0;
        public static byte reference7 = 0;
        public static byte reference8 = 0;
    }
}
