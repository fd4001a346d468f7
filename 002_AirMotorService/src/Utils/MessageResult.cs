/*
 * Operation outcome: Status starts false and Massage carries the failure text.
 */
namespace AirMotor.Service.Utils
{
    public class MessageResult
    {
        public bool Status { get; set; }
        public string Massage { get; set; }
        public MessageResult()
        {
            Status = false;
        }
    }
}
