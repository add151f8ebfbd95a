namespace OMInterfaces
{
    /// <summary>
    /// Which index prints an order or job gets. Stored as a number with each output's settings.
    /// </summary>
    public enum OrderIndexEnum
    {
        None,
        Default,
        NoIndex,
        FirstOnly,
        LastOnly,
        FirstAndLast,
        AllLast,
        Ignore
    }
}
