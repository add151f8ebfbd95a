/*
 * Observable collection that raises CollectionChanged on a subscriber's UI thread. It overrides
 * the event so it can walk the handlers, and it takes the dispatcher of the first handler whose
 * target is a DispatcherObject. When called from another thread, it runs itself again on that
 * dispatcher and blocks until done. Otherwise it calls every handler in turn on the current
 * thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace OMInterfaces
	{
	public class MtObservableCollection<T> : ObservableCollection<T>
		{
		public override event NotifyCollectionChangedEventHandler CollectionChanged;

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
			{
			NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler = CollectionChanged;

			if (notifyCollectionChangedEventHandler != null)
				{
				//
				// Walk thru invocation list
				//
				Dispatcher dispatcher =
					notifyCollectionChangedEventHandler.GetInvocationList()
						.Cast<NotifyCollectionChangedEventHandler>()
						.Select((nh) => new
							{
							nh,
							dpo = nh.Target as DispatcherObject
							})
						.Where(d => d.dpo != null)
						.Select(d => d.dpo.Dispatcher)
						.FirstOrDefault();

				if (dispatcher != null && !dispatcher.CheckAccess())
					{
					// Invoke handler in the target dispatcher's thread 
					dispatcher.Invoke(DispatcherPriority.DataBind, new Action(() => OnCollectionChanged(e)));
					// The call made on the dispatcher thread passes CheckAccess and delivers to
					// the handlers itself, so delivering here too would notify twice.
					return; // 2-phase invoke => return
					}
				//
				// Dispatcher not required or Dispatcher not found, invoke handlers directly
				//
				foreach (NotifyCollectionChangedEventHandler nh in notifyCollectionChangedEventHandler.GetInvocationList())
					{
					nh(this, e);
					}
				}
			}
		}
	}
