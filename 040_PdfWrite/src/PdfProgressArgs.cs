/*
 * Progress event data: page counters, a message, the order being processed and its status.
 */
using System;
using OMPrintInterfaces;

namespace PdfWrite
{
    public class PdfProgressArgs : EventArgs
    {
        public int TotalPages;
        public int CurrentPage;
        public string Message;
        public PdfOrder PdfOrder;
        public SuccessStatus Status;
    }
}
