/*
 * Keeps the application's single shared list of orders and the operations that read and change it
 * from worker threads. The methods that add, remove or flag orders take orderLock, as do most
 * queries. The static constructor registers that same lock with WPF so bound views lock it while
 * reading, which lets background threads change Orders while the UI shows it. Queries return lists
 * built inside the lock, so callers can walk them after it is released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;


namespace MeldaNia
{
    public static class OrderCollection
    {
        public static ObservableCollection<RalrenoOrder> Orders { get; set; } = new ObservableCollection<RalrenoOrder>();
        public static object orderLock = new object();

        static OrderCollection()
        {
            // Runs before the first use of the class, so the registration is in place before any
            // order is added.
            BindingOperations.EnableCollectionSynchronization(Orders, orderLock);
        }
        public static void Clear()
        {
            lock (orderLock)
            {
                Orders.Clear();
            }
        }
        /// <summary>
        /// Copies the given list, not Orders, into a new list in the same order while holding the
        /// lock.
        /// </summary>
        public static List<RalrenoOrder> GetOrderList(List<RalrenoOrder> orders)
        {
            var meldaNia = new List<RalrenoOrder>();

            lock (orderLock)
            {
                foreach (var order in orders)
                {
                    meldaNia.Add(order);
                }
            }

            return meldaNia;
        }

        public static void SetIsPrinted(RalrenoOrder order, bool isPrinted)
        {
            lock (orderLock)
            {
                order.IsPrinted = isPrinted;
            }
        }

        public static RalrenoOrder GetOrderFromPath(string path)
        {
            lock (orderLock)
            {
                // Matches Path by ordinal, case-sensitive equality; returns null when no order
                // matches.
                var order = Orders.FirstOrDefault(p => p.Path == path);

                return order;
            }
        }

        public static IList<RalrenoOrder> GetOrdersList()
        {
            lock (orderLock)
            {
                // ToList runs the query inside the lock, so later changes to Orders do not affect
                // the returned list.
                var list = Orders.ToList();
                return list;
            }
        }

        public static IList<RalrenoOrder> GetOrdersList(bool isPrinted)
        {
            lock (orderLock)
            {
                var list = Orders.Where(p => p.IsPrinted == isPrinted).ToList();
                return list;
            }
        }

        public static bool Contains(RalrenoOrder order)
        {
            return Orders.Contains(order); 
        }

        /// <summary>
        /// An order whose Path matches an existing one replaces it: the first match is removed and
        /// the new order appended at the end, so its position in the list changes.
        /// </summary>
        public static void AddOrder(RalrenoOrder ralrenoOrder)
        {
            lock (orderLock)
            {
                var exists = Orders.FirstOrDefault(p => p.Path == ralrenoOrder.Path);
                if (exists != null)
                {
                    Orders.Remove(exists);
                }

                Orders.Add(ralrenoOrder);
            }
        }
        /// <summary>
        /// Adds every order in the bag without the Path check that AddOrder makes; a ConcurrentBag
        /// has no defined enumeration order, so neither does the order of the added items.
        /// </summary>
        public static void AddOrders(ConcurrentBag<RalrenoOrder> meldaNia)
        {
            lock (orderLock)
            {
                foreach (var order in meldaNia)
                {
                    Orders.Add(order);
                }
            }
        }


        public static List<RalrenoOrder> GetSelectedOrders(bool isprinted)
        {
            lock (orderLock)
            {
                var order = Orders.Where(p => p.IsSelected && p.IsPrinted == isprinted).ToList();

                return order;
            }
        }

        /// <summary>
        /// Without an argument, looks among the printed orders (the Printed tab).
        /// </summary>
        public static RalrenoOrder GetFirstSelectedOrder(bool isprinted = true)
        {
            lock (orderLock)
            {
                var order = Orders.Where(p => p.IsSelected&& p.IsPrinted == isprinted).FirstOrDefault();

                return order;
            }
        }

        /// <summary>
        /// Despite the name, selection is not checked: returns the first active job of the first
        /// order with the given printed state that has one. Without an argument, looks among the
        /// printed orders (the Printed tab).
        /// </summary>
        public static RalrenoJob GetFirstSelectedJob(bool isprinted = true)
        {
            lock (orderLock)
            {
                var job = Orders.Where(p =>  p.IsPrinted== isprinted).Select(order => order.JobsinOrder.Where(q => q.isActive).FirstOrDefault()).
                            Where(j => j != null).FirstOrDefault();

                  return job;
            }
        }

        public static void UnselectOrders()
        {
            lock (orderLock)
            {
                // Selected orders are collected into a list first, then cleared one by one.
                var selectedOrders = Orders.Where(p => p.IsSelected).ToList();
                foreach (var order in selectedOrders)
                {
                    order.IsSelected= false;
                }
            }
        }

        public static void RemoveOrder(RalrenoOrder order)
        {
            lock (orderLock)
            {
                // Removing an order that is not in the list does nothing.
                if (Orders.Contains(order))
                {
                    Orders.Remove(order);
                }
            }
        }

        /// <summary>
        /// Sorts the job's image list in place and, if Sort throws, tries again with retry lowered
        /// by one until it is below zero: from the default 2 the calls run with 2, 1, 0 and -1,
        /// four attempts, after which the failure is swallowed and the list stays as Sort left it.
        /// This method does not take orderLock.
        /// </summary>
        public static void SortImages(RalrenoJob ralrenoJob, bool reverse, bool useDateTaken, int retry = 2)
        {

            var sorter = new ImageSorter(reverse, useDateTaken);

            try
            {
                ralrenoJob.Imagelist.Sort(sorter);
            }
            catch (Exception)
            {
                if (retry < 0)
                {
                    return;
                }
                SortImages(ralrenoJob, reverse, useDateTaken, --retry);
            }
        }
    }
}
