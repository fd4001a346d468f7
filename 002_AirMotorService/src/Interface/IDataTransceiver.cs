/*
 * Declares init, start and send operations for a serial transceiver; SendDate takes a whole
 * buffer.
 */
using System;

namespace AirMotor.Service.Interface
{
    public interface IDataTransceiver
    {
        void InitTransceiver(String serialname, int baudrate);
        void StartWork();
        void SendDate(byte[] buf);
    }
}
