/*
 * Reads typed values by string key out of a nested Dictionary<object, object> tree. Every getter
 * returns a default (null, 0 or false) instead of throwing when the map is null, the key is absent
 * or the value can't be converted. The scalar getters all go through GetValueString, and
 * GetSubValue chains SubValues into it to read one level down.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace YamlParse
{
    public static class GetValues
    {
        public static string GetValueString(Dictionary<object, object> deserialize, string item)
        {
            if (deserialize == null) return null;
            // A null map and a missing key both give null, so callers can chain lookups without
            // checking first.
            if (!deserialize.ContainsKey(item)) return null;
            var obj = deserialize[item];
            // A key stored with a null value also yields null, the same as a missing key.
            return obj?.ToString();
        }
        public static int GetIntValue(Dictionary<object, object> deserialize, string item)
        {
            var value = GetValueString(deserialize, item);
            if (value == null) return 0;
            // A missing key, text like "3.7" or "abc", and a stored 0 all come back as 0.
            if (!int.TryParse(value, out var result)) return 0;
            return result;
        }
        public static double GetDoubleValue(Dictionary<object, object> deserialize, string item)
        {
            // AllowThousands also lets "1,234.5" parse to 1234.5, and unparsable text gives 0.
            var value = GetValueString(deserialize, item);
            if (value == null) return 0;
            // Parsing uses the invariant culture's decimal separator, so "2.5" reads the same on
            // every machine.
            if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result)) return 0;
            return result;
        }
        public static bool GetBoolValue(Dictionary<object, object> deserialize, string item)
        {
            var value = GetValueString(deserialize, item);
            if (value == null) return false;
            // bool.TryParse accepts only "true" or "false" in any letter case, so "yes" or "1"
            // give false.
            if (!bool.TryParse(value, out var result)) return false;
            return result;
        }
        public static Dictionary<object, object> SubValues(Dictionary<object, object> deserialize, string item)
        {
            if (deserialize == null) return null;
            if (!deserialize.ContainsKey(item)) return null;
            var items = deserialize[item];
            // Only a nested map is returned; a list or scalar under the key gives null.
            if (items is Dictionary<object, object> d)
            {
                return d;
            }
            return null;
        }
        public static List<object> SubValuesList(Dictionary<object, object> deserialize, string item)
        {
            if (deserialize == null) return null;
            if (!deserialize.ContainsKey(item)) return null;
            var items = deserialize[item];
            if (items is List<object> l) return l;
            // A single map is wrapped in a one-element list, so callers iterate one entry or many
            // the same way.
            if (items is Dictionary<object, object> d) return new List<object> { d };
            return null;
        }
        public static List<string> SubValuesListString(Dictionary<object, object> deserialize, string item)
        {
            if (deserialize == null) return null;
            if (!deserialize.ContainsKey(item)) return null;
            var items = deserialize[item];
            // Only a list is accepted; its elements become strings, and null elements stay null.
            if (!(items is List<object> l)) return null;
            return l.Select(subitem => subitem?.ToString()).ToList();
        }
        public static string GetSubValue(Dictionary<object, object> deserialize, string item, string subItem)
        {
            if (deserialize == null) return null;
            if (!deserialize.ContainsKey(item)) return null;
            // SubValues repeats these null and key checks and also gives null when the value is
            // not a map.
            var kv = SubValues(deserialize, item);
            if (kv == null) return null;
            return GetValueString(kv, subItem);
        }


    }

}
