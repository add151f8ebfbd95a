/*
 * Records print outcomes on RalrenoJobs and in the shared MessageLog. One lazily created instance
 * serves all callers. Each single-job overload writes to the job's OriginalJob when one is set, so
 * copies made for output report against the job they came from. Index jobs get their message in
 * PrintingMessage1 with an "idx:" prefix, other jobs in PrintingMessage. The list overloads apply
 * the matching single-job overload to each job in turn.
 */
using MeldaNia;
using Notify;
using OMInterfaces.Messages;
using OMPrintInterfaces;
using System;
using System.Collections.Generic;

namespace Output
{

    public class PrinterStatusManage : IPrinterStatusManage
    {
        private static PrinterStatusManage _printerStatusManageInstance;
        /// <summary>
        /// Created on the first read and reused by every later one.
        /// </summary>
        public static PrinterStatusManage PrinterStatusManageInstance
        {
            get
            {
                if (_printerStatusManageInstance == null)
                {
                    _printerStatusManageInstance = new PrinterStatusManage();
                }

                return _printerStatusManageInstance;
            }
        }

        /// <summary>
        /// Private so the single instance is reached only through PrinterStatusManageInstance.
        /// </summary>
        private PrinterStatusManage()
        {
        }

        public void SetJobStatus(RalrenoJob job, string message, SuccessStatus successStatus)
        {
            var isIndex = job.IsIndex;
            // isIndex comes from the job passed in, not from the original, so an index copy writes
            // to its original's index message.
            SetRalrenoJob(job.OriginalJob ?? job, isIndex, message, successStatus, string.Empty);
        }

        public void SetJobStatus(RalrenoJob job, string message, SuccessStatus successStatus, string minilabName)
        {
            var isIndex = job.IsIndex;
            SetRalrenoJob(job.OriginalJob ?? job, isIndex, message, successStatus, minilabName);
        }

        /// <summary>
        /// This overload alone returns quietly on a null job. The URL is stored only for non-index
        /// jobs, so an index print leaves the original job's URL as it was.
        /// </summary>
        public void SetJobStatus(RalrenoJob job, string message, SuccessStatus successStatus, string minilabName, string url)
        {
            if (job == null)
            {
                return;
            }

            var originalJob = job.OriginalJob ?? job;

            if (!job.IsIndex)
            {
                originalJob.JobStatusProperty.UrlString = url;
            }

            SetRalrenoJob(originalJob, job.IsIndex, message, successStatus, minilabName);
        }

        /// <summary>
        /// Logs once with the order number here, then SetJobStatus1 logs the exception again and
        /// marks the job as PrintError.
        /// </summary>
        public void SetJobStatus(RalrenoJob job, string message, Exception exception)
        {
            MessageLog.MessageLogInstance.AddMessage(job.RalrenoOrder.OrderNumber, message, exception);
            var isIndex = job.IsIndex;
            SetJobStatus1(job.OriginalJob ?? job, isIndex, message, exception);
        }

        public void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, Exception ex, string printerName = null)
        {


            foreach (var ralrenoJob in ralrenoJobs)
            {
                // A null printerName yields a message starting with a space.
                SetJobStatus(ralrenoJob, printerName + " " + message, ex);
            }

        }

        public void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, SuccessStatus successStatus, string printerName, string url)
        {


            foreach (var ralrenoJob in ralrenoJobs)
            {
                SetJobStatus(ralrenoJob, message, successStatus, printerName, url);
            }

        }

        public void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, SuccessStatus successStatus, string printerName)
        {


            foreach (var ralrenoJob in ralrenoJobs)
            {
                SetJobStatus(ralrenoJob, message, successStatus, printerName);
            }

        }


        public void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, SuccessStatus successStatus)
        {
            foreach (var ralrenoJob in ralrenoJobs)
            {
                SetJobStatus(ralrenoJob, message, successStatus);
            }

        }

        public void SetJobStatuses(IList<RalrenoJob> ralrenoJobs, string message, SLDConnector.SuccessStatus successStatus1, string printerName, string url)
        {


            // The connector's status is cast by numeric value, so both enums must use the same
            // numbers.
            var successStatus = (SuccessStatus)successStatus1;

            foreach (var ralrenoJob in ralrenoJobs)
            {
                SetJobStatus(ralrenoJob, message, successStatus, printerName, url);
            }

        }

        /// <summary>
        /// The exception path stamps the time, clears the URL and always sets PrintError.
        /// </summary>
        private static void SetJobStatus1(RalrenoJob ralrenoJob, bool isIndex, string message, Exception ex)
        {
            MessageLog.MessageLogInstance.AddMessage(ex, message);

            ralrenoJob.JobStatusProperty.PrintedDatetime = DateTime.Now;
            AddJobMessage(ralrenoJob, message, isIndex);
            ralrenoJob.JobStatusProperty.UrlString = "";
            ralrenoJob.JobStatusProperty.PrintedSuccess = SuccessStatus.PrintError;
        }


        private static void SetRalrenoJob(RalrenoJob ralrenoJob, bool isIndex, string message, SuccessStatus successStatus, string printerName)
        {

            // Prefixes the printer name, e.g. "Lab1: Printed"; an empty name gives ": Printed".
            message = printerName + ": " + message;

            AddJobMessage(ralrenoJob, message, isIndex);

            ralrenoJob.JobStatusProperty.PrintedSuccess = successStatus;
            MessageLog e = MessageLog.MessageLogInstance;

            // Only Success stamps PrintedDatetime and logs the job's stored PrintingMessage as
            // information. PrintError is logged as an error, and any other status is only recorded
            // on the job.
            if (successStatus == SuccessStatus.Success)
            {
                ralrenoJob.JobStatusProperty.PrintedDatetime = DateTime.Now;
                e.AddMessage(ralrenoJob.RalrenoOrder.OrderNumber, ralrenoJob.JobStatusProperty.PrintingMessage,MessageStatus.Information);
                return;
            }

            if (successStatus == SuccessStatus.PrintError)
            {
                e.AddMessage(ralrenoJob.RalrenoOrder.OrderNumber, message,MessageStatus.Error);
            }
        }

        private static void AddJobMessage(RalrenoJob ralrenoJob, string message, bool isIndex)
        {
            if (!isIndex)
            {
                ralrenoJob.JobStatusProperty.PrintingMessage = message;
            }
            else
            {
                ralrenoJob.JobStatusProperty.PrintingMessage1 = "idx:" + message;
            }
        }
    }
}
