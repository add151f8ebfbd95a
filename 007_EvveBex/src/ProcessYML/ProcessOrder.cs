using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Windows.Threading;

using MeldaNia;
using OrderEnvelope;

namespace EvveBex.ProcessYML
{
    /// <summary>
    /// Event data for order changes. It carries the affected order and whether a message should be
    /// shown.
    /// </summary>
    public class OrderEventArgs : EventArgs
    {
        public ProcessOrder.OrderEventEnum isAdded;
        public RalrenoOrder ralrenoOrder;

        public bool showMessage = false;
    }

    /// <summary>
    /// Loading progress: the current value, the item being loaded, and whether loading was
    /// cancelled.
    /// </summary>
    public class LoadProgressEventArgs : EventArgs
    {
        public int Progress { get; set; }
        public string Item { get; set; }
        public bool IsCancelled { get; set; }
    }
}
