namespace Output.SLDConnector
{
    /// <summary>
    /// enum for printing success states
    /// </summary>
    public enum SuccessStatus
    {
        /// <summary>
        /// not printed yet
        /// </summary>
        NotPrinted,

        /// <summary>
        /// waiting to start
        /// </summary>
        Waiting,

        /// <summary>
        /// error encountered
        /// </summary>
        Error,

        /// <summary>
        /// held for later
        /// </summary>
        Held,

        /// <summary>
        /// skipped, will not be printed
        /// </summary>
        Skipped,

        /// <summary>
        /// printing in progress
        /// </summary>
        Printing,

        /// <summary>
        /// has a minor issue but is being printed
        /// </summary>
        Warning,

        /// <summary>
        /// printing successfully completed
        /// </summary>
        Printed,

        /// <summary>
        /// job was cancelled
        /// </summary>
        Cancelled
    }
}
