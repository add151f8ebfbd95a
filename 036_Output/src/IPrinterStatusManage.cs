/*
 * Defines how a caller records print status on one job or on many jobs at once, by message plus
 * either a status or an exception. Optional printer or minilab name and a url can be attached.
 */
using System;
using System.Collections.Generic;
using MeldaNia;
using OMPrintInterfaces;

namespace Output
{
    public interface IPrinterStatusManage
    {
        void SetJobStatus(RalrenoJob job, string message, SuccessStatus successStatus);

        void SetJobStatus(RalrenoJob job, string message, SuccessStatus successStatus, string minilabName);

        void SetJobStatus(RalrenoJob job, string message, SuccessStatus successStatus, string minilabName, string url);

        void SetJobStatus(RalrenoJob job, string message, Exception exception);

        void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, Exception ex, string printerName = null);

        void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, SuccessStatus successStatus, string printerName,
                            string url);

        void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, SuccessStatus successStatus, string printerName);

        void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, SuccessStatus successStatus);

        /// <summary>
        /// Unlike the other overloads, this one takes the SLDConnector status enum rather than the
        /// SuccessStatus type used above.
        /// </summary>
        void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, SLDConnector.SuccessStatus successStatus1, string printerName,
            string url);
    }
}
