/*
 * Mutable holder for one print job's progress, success status, message, machine id and last update
 * time. LastTime's setter only stores the value.
 */
using System;

namespace Output.SLDConnector
{
    /// <summary>
    /// holds status of printjobs im the JobList
    /// </summary>
    public class JobStatus
    {
        public JobProgress Progress { get; set; }
        public SuccessStatus IsError;
        public string Message;
        public string MachineId;
        private DateTime _lastTime;
        public DateTime LastTime
        {
            get { return _lastTime; }
            set
            {
                _lastTime = value;
            }
        }
    }
}
