using System.Collections.ObjectModel;
using OMInterfaces.Messages;

namespace Notify
{
    /// <summary>
    /// The alerts shown by the Notifications window (order received, removed, ...), newest first.
    /// </summary>
    public static class Notifications
    {
        public static ObservableCollection<MessageItem> AlertsList { get; } = new ObservableCollection<MessageItem>();

        internal static void Add(MessageItem item)
        {
            UiThread.Run(() =>
            {
                lock (AlertsList)
                {
                    AlertsList.Insert(0, item);
                }
            });
        }
    }
}
