namespace OMSettings
{
    /// <summary>
    /// Passes the tree node whose selection changed (an Output or an OutputItem) to the outputs
    /// page: setting Selected raises selectedEvent with the node.
    /// </summary>
    public static class GetSelected
    {
        public delegate void SelectedEvent(OutputEvent outputEvent);

        public static event SelectedEvent selectedEvent;

        public class OutputEvent
        {
            public object Object;
        }

        public static object Selected
        {
            set => selectedEvent?.Invoke(new OutputEvent { Object = value });
        }
    }
}
