using System;
using System.Collections;
using System.Collections.Generic;

namespace MeldaNia
{
    /// <summary>
    /// Compares RalrenoOrder items for a list view; only "OrderNumber" is supported, anything else
    /// throws on the first comparison.
    /// </summary>
    public class ItemSorter : IComparer
    {
        private string PropertyName { get; set; }

        public ItemSorter(string propertyName)
        {
            PropertyName = propertyName;
        }

        public int Compare(object x, object y)
        {
            // Casts throw if the view holds any other item type.
            var orderA = (RalrenoOrder)x;
            var orderB = (RalrenoOrder)y;
            switch (PropertyName)
            {
                case "OrderNumber":
                    return String.Compare(orderA.OrderNumber, orderB.OrderNumber);
                default:
                    throw new InvalidOperationException("Cannot sort by " + PropertyName);
            }

        }
    }
}
