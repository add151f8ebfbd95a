/*
 * Wraps a shipping map and reads its method and price as strings from their colon-prefixed keys on
 * each access.
 */
using System.Collections.Generic;

namespace YamlParse
{
    public class Shipping
    {
        readonly Dictionary<dynamic, dynamic> _shipping;

        public Shipping(Dictionary<dynamic, dynamic> shipping)
        {
            _shipping = shipping;
        }

        public string Method => GetValues.GetValueString(_shipping, ":method");
        public string Price => GetValues.GetValueString(_shipping, ":price");
    }
}
