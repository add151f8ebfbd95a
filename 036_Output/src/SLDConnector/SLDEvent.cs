/*
 * Event data carrying a machine id, status, message and an optional printed count that starts as
 * null.
 */
using System;

namespace Output.SLDConnector
{
    public class SLDEvent : EventArgs
    {
        public string MachineID;
        public SuccessStatus Progress;
        public string Message;
        public int? PrintedNum = null;
    }
}
