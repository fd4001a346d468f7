/*
 * Signature for handlers of decoded-frame events raised by DataProcess.
 */
using System;

namespace AirMotor.Service.Events
{
    public delegate void OnRecivedStandCmdEventHandler(Object sender, OnRecivedStandCmdEventArgs e);
}
