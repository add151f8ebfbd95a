/*
 * Event data carrying a printing result's status, message, exception, optional job item and
 * folder.
 */
namespace OMPrintInterfaces
{
    using System;

    public class PrintingSuccess : EventArgs
    {
        public SuccessStatus Status;
        public string Message;
        public Exception ExceptionError;
        public int? JobItem;
        public string Folder;
    }
}
