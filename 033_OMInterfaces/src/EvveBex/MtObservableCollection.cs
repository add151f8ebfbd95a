/*
 * Extends ObservableCollection so change events are raised on the thread of the first subscriber
 * that is a WPF DispatcherObject. The collection can then be changed from a worker thread while
 * bound controls still get their events on their own thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace EvveBex {
    public class MtObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Overriding the event gives this class its own handler list, which OnCollectionChanged
        /// reads instead of the base class's list.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var eh = CollectionChanged;
            if (eh != null)
            {
                Dispatcher dispatcher = (from NotifyCollectionChangedEventHandler nh in eh.GetInvocationList()
                                         let dpo = nh.Target as DispatcherObject
                                         where dpo != null
                                         select dpo.Dispatcher).FirstOrDefault();
                // Off the dispatcher's thread, the method calls itself again there synchronously
                // at DataBind priority, so the changing thread waits until every handler has run.
                // Handlers bound to a different dispatcher are still called on this first one.
                if (dispatcher != null && dispatcher.CheckAccess() == false)
                {
                    dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() => OnCollectionChanged(e)));
                }
                else
                {
                    // Handlers run one by one in subscription order, and an exception in one stops
                    // the rest.
                    foreach (NotifyCollectionChangedEventHandler nh in eh.GetInvocationList())
                        nh.Invoke(this, e);
                }
            }
        }
    }
}
