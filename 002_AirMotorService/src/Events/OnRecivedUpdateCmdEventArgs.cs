/*
 * Upload progress: Step is 1 for the header, 2 per data block, 3 for closing and 4 on success; Max
 * and Value give the block count and current block.
 */
using System;

namespace AirMotor.Service.Events
{
    public class OnRecivedUpdateCmdEventArgs : EventArgs
    {
        public int Step { get; private set; }
        public int Max { get; private set; }
        public int Value { get; private set; }

        public OnRecivedUpdateCmdEventArgs(int step, int max, int value)
        {
            this.Step = step;
            this.Max = max;
            this.Value = value;
        }
    }
}
