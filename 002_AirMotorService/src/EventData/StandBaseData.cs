/*
 * Base of the decoded frame types, holding the command byte and the payload length from the frame
 * header.
 */
namespace AirMotor.Service.EventData
{
    public class StandBaseData
    {
        public byte Cmd;
        public byte DataLen;
        public StandBaseData(byte cmd, byte datalen)
        {
            this.Cmd = cmd;
            this.DataLen = datalen;
        }
    }
}
