namespace OMPrintInterfaces
{
    /// <summary>
    /// The outcome of printing a job or order. The first nine members match
    /// Output.SLDConnector.SuccessStatus in order, which is cast to this enum by number; the names
    /// are saved in the print status XML, so they must not be renamed.
    /// </summary>
    public enum SuccessStatus
    {
        NotPrinted,
        Waiting,
        Error,
        Held,
        Skipped,
        Printing,
        Warning,
        Printed,
        Cancelled,
        Failed,
        Success,
        PrintError,
        NonFatalError,
        Completed,
        Processing,
        Processed,
        Info,
        NoError,
        Busy,
        NoPrint,
        Started,
        StartPrinting,
        CutLine,
        Clicked,
        PrintRetryable,
        PrintUnknown,
        NoResponce,
        active,
        Cancelling,
        Partial,
        Pending,
        Missing,
        MinilabError,
        None,
        OtherFileError,
        PartialSuccess,
        CanceledByUser,
        FailedToPrint,
        FailedToProcess,
        Resume
    }
}
