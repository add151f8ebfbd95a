/*
 * Event data for print progress and error reports raised per page.
 */
using System;

namespace WinPrinterOutput
{
    public class PrintEventArgs : EventArgs
    {
        public int Page;
        public int TotalPages;
        public string Message;
        public bool IsError;
        public Exception ExceptionError;
    }
}
