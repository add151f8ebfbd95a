namespace Output.SLDConnector
{
    /// <summary>
    /// the various stages of printing
    /// </summary>
    public enum JobProgress
    {
        /// <summary>
        /// Progress stages reported for a print run, from not started through to finished or
        /// cancelled.
        /// </summary>
        NotStarted,
        Started,
        Event,
        TimedOut,
        Cancelling,
        Finished,
        Cancelled
    }
}
