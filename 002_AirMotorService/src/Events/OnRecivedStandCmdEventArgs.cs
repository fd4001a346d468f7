/*
 * Event payload carrying one decoded frame object, which may be any StandBaseData subclass.
 */
using System;
using AirMotor.Service.EventData;

namespace AirMotor.Service.Events
{
    public class OnRecivedStandCmdEventArgs : EventArgs
    {
        private StandBaseData _data;

        public StandBaseData Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
