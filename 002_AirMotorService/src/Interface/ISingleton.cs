/*
 * Generic contract for a type exposing one instance through GetInstance.
 */
namespace AirMotor.Service.Interface
{
    public interface ISingleton<T>
    {
        T GetInstance();
    }
}
