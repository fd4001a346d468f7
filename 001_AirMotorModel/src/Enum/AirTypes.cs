/*
 * Int codes for UIModel.Airtype, 0x01 to 0x0B, with None (0x00) as its default.
 */
namespace AirMotor.Model.Enum
{
    public enum AirTypes : int
    {
        Quadro=0x01,
        Quadro_X=0x02,
        Q4_Y4=0x03,
        Q4_Y4_2=0x04,
        Hexa=0x05,
        Hexa_X=0x06,
        Q4_Y6=0x07,
        Q4_Y6_2=0x08,
        Octo=0x09,
        Octo_X=0x0A,
        Q4_X4=0x0B,
        None=0x00
    }
}
