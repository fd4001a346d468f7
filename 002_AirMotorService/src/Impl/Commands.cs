/*
 * Enumerates two command kinds, Stand and None, valued zero and one.
 */
namespace AirMotor.Service.Impl
{
    public enum Commands
    {
        Stand,
        None
    }
}
