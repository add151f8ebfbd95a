/*
 * Finds an item's position by copying the list to an array, returning -1 when the item is absent
 * or the lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace OMPrintInterfaces
{
    public static class GetIndex
    {
        public static int GetSafeIndex<T>(this List<T> lst, T item)
        {
            try
            {
                return Array.IndexOf(lst.ToArray(), item);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
