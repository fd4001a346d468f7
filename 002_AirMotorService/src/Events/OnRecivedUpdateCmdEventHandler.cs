/*
 * Signature for handlers of firmware upload progress events.
 */
using System;

namespace AirMotor.Service.Events
{
    public delegate void OnRecivedUpdateCmdEventHandler(Object sender, OnRecivedUpdateCmdEventArgs e);
}
