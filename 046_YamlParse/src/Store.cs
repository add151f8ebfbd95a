/*
 * Wraps a store map and reads its id and name as strings from the ":id" and ":name" keys on each
 * access.
 */
using System.Collections.Generic;

namespace YamlParse
{
    public class Store
    {
        readonly Dictionary<dynamic, dynamic> _store;

        public Store(Dictionary<dynamic, dynamic> store)
        {
            _store = store;
        }

        public string Id => GetValues.GetValueString(_store, ":id");
        public string Name => GetValues.GetValueString(_store, ":name");
    }
}
