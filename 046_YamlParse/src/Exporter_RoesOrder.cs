/*
 * Turns indented, YAML-like lines into nested dictionaries and lists. Each LineItem holds one raw
 * line, its indent, an array-entry flag and its child lines. Items splits the line into a trimmed
 * key and an unquoted, unescaped value once and then caches them. Objects builds the nested value
 * recursively from the children. The indent, IsArray and children fields must be filled before
 * Items or Objects is read, and later changes to line or indent do not reach the cached pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace YamlParse
{
    public class LineItem
    {
        public string line;
        public int indent { get; set; }
        public bool IsArray = false;
        public List<LineItem> children = new List<LineItem>();
        public LineItem Parent;

        /// <summary>
        /// Adds or overwrites, so a duplicate key keeps the last value instead of throwing as
        /// Dictionary.Add would.
        /// </summary>
        private void AddDict(Dictionary<object, object> dict, object key, object value)
        {
            if (dict.ContainsKey(key))
            {
                dict[key] = value;
            }
            else
            {
                dict.Add(key, value);
            }
        }

        /// <summary>
        /// Returns a one-entry map from this line's key to its value. A leaf maps to its scalar
        /// string, a parent whose first child is an array entry maps to a list, a "|-" value maps
        /// to the joined child lines, and any other parent maps to a nested map of its children.
        /// </summary>
        public Dictionary<object, object> Objects
        {
            get
            {
                var item = this.Items;
                var retn = new Dictionary<object, object>();
                if (!children.Any())
                {
                    AddDict(retn, item.Item1, item.Item2);
                    return retn;
                }

                // Only the first child's IsArray flag picks the branch; every later child goes
                // through that same branch whatever its own flag.
                var IsChildArray = children.First().IsArray;
                bool IsMultiLine = item.Item2 == "|-";
                if (IsChildArray)
                {
                    var list = new List<object>();
                    AddDict(retn, item.Item1, list);
                    var o = new Dictionary<object, object>();
                    foreach (var child in children)
                    {
                        // Each array-flagged child that follows already collected keys closes the
                        // current map as one list element, so keyed children between two array
                        // entries end up in one map.
                        if (child.IsArray && o.Any())
                        {
                            list.Add(o);
                            o = new Dictionary<object, object>();
                        }

                        var cObj = child.Objects.FirstOrDefault();
                        // An empty key marks a bare item with no colon; its value is added
                        // straight to the list.
                        if ((string)cObj.Key == string.Empty)
                        {
                            list.Add(cObj.Value);
                        }
                        else
                        {
                            if (o.ContainsKey(cObj.Key))
                            {
                                o[cObj.Key] = cObj.Value;
                            }
                            else
                            {
                                o.Add(cObj.Key, cObj.Value);
                            }
                        }

                    }

                    // Adds the last map, since no later array entry closed it.
                    if (o.Any())
                    {
                        list.Add(o);
                    }

                }
                else
                {
                    if (IsMultiLine)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var child in children)
                        {
                            // Each child line is trimmed and gets a line break, so lines "  ab"
                            // and "  cd" give "ab", a break, "cd" and a trailing break.
                            sb.AppendLine(child.line.Trim());
                        }

                        AddDict(retn, item.Item1, sb.ToString());
                    }
                    else
                    {
                        var o = new Dictionary<object, object>();
                        AddDict(retn, item.Item1, o);
                        foreach (var child in children)
                        {
                            // Each child is read through its own one-entry Objects map by its key;
                            // a later child with the same key replaces the earlier one.
                            var keyName = child.Items.Item1;
                            var v = child.Objects[keyName];
                            AddDict(o, keyName, v);
                        }
                    }
                }

                return retn;
            }
        }


        /// <summary>
        /// Returns the index of the first colon outside double quotes. The scan starts one
        /// character past the indent so a leading ':' in a key such as ":id" is not taken as the
        /// separator. With indent 2, "  :id: 5" gives 5. With no colon, as in a bare list item
        /// "  - 7", it returns -1.
        /// </summary>
        int GetSplit(string inputLine)
        {
            string str = inputLine.Substring(this.indent + 1);
            bool inString = false;
            // retn starts at indent and grows by one per scanned character, so the returned value
            // is an index into the whole line, not into str.
            var retn = this.indent;
            foreach (var c in str)
            {
                retn++;
                if (c == '\"')
                {
                    // A double quote toggles the in-string state, so a colon inside "a:b" is
                    // skipped; single quotes do not toggle it.
                    inString = inString ? false : true;
                }

                if (!inString && c == ':')
                {
                    return retn;
                }
            }

            return -1;
        }
        (string, string)? _myitems;
        (string, string) Items
        {
            get
            {
                // The split is worked out once per line and then served from _myitems.
                if (_myitems!=null)
                {
                    return _myitems.Value;
                }

                int split2 = GetSplit(this.line);
                string key;
                string value;
                if (split2 == -1)
                {
                    // A bare list item has no key; its value goes into the list as it is.
                    key = "";
                    value = @line.Substring(indent).Trim();
                }
                else
                {
                    // For "  :id: 5" at indent 2, split is 5 and length is 3, giving key ":id";
                    // the value starts one past the colon, and " 5" trims to "5".
                    int length = split2 - this.indent;
                    key = @line.Substring(indent, length);
                    value = this.line.Substring(key.Length + indent + 1).Trim();
                }
                // Only a value that opens with a quote has quotes stripped, from both ends. In a
                // single-quoted value ('12.50'), a doubled quote stands for one.
                if (value.StartsWith("\""))
                {
                    // Trim removes every run of quote characters at both ends, not just one quote
                    // pair.
                    value = value.Trim(new[]{'"'});
                }
                else if (value.StartsWith("'"))
                {
                    value = value.Trim(new[]{'\''}).Replace("''", "'");
                }

                // Unescape runs after quote stripping, so backslash escapes in both quoted and
                // plain values are resolved; for example, "a\tb" gets a real tab.
                value = Decode1.Unescape(value);
                // The key is trimmed but keeps its leading colon, which is why lookups in the
                // wrappers use keys such as ":id".
                this._myitems = (key.Trim() ?? "", value);
                return _myitems.Value;
            }
        }
    }

    public static class Decode1
    {
        /// <summary>
        /// Returns the text unchanged when it has no backslash, and also when Regex.Unescape throws
        /// on a malformed escape such as a trailing backslash.
        /// </summary>
        public static string Unescape(this string txt)
        {
            if (!txt.Contains('\\'))
            {
                return txt;
            }

            try
            {
                return System.Text.RegularExpressions.Regex.Unescape(txt);
            }
            catch (Exception)
            {
                return txt;
            }
        }
    }




}
