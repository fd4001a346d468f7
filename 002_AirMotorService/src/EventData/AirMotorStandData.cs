/*
 * Carries a frame's payload bytes undecoded next to the base's command and length; the array is
 * kept by reference.
 */
namespace AirMotor.Service.EventData
{
    public class AirMotorStandData:StandBaseData
    {
        private byte[] _data;

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public AirMotorStandData(byte cmd, byte datalen, byte[] data)
            : base(cmd, datalen)
        {
            this.Data = data;
        }
    }
}
