using System;

namespace Output.SLDConnector
{
    /// <summary>
    /// delegate to track progress of printing
    /// </summary>
    /// <param name="sender">object sending event (this)</param>
    /// <param name="sldEvent">object containing information specific to this stage of printing</param>
    public delegate void ProgressDel(Object sender, SLDEvent sldEvent);
}
