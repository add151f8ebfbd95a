/*
 * Turns a YAML-like file into a nested dictionary without a YAML library. FileHelper reads the
 * lines, and an optional date test can reject the file first. Each line that is not blank and not
 * "---" becomes a LineItem holding its indent and whether a dash starts it, and these items are
 * linked into a tree by indentation. The Objects of the top-level items are then merged into one
 * dictionary, where later keys overwrite earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMPrintInterfaces;

namespace YamlParse
{
    public static class ParseLines
    {
        /// <summary>
        /// When dateTime is given, a file whose date is not later returns null. An exception from
        /// the date test is ignored, and the file is parsed anyway.
        /// </summary>
        public static async Task<Dictionary<object, object>> GetDictionaryAsync(string file, DateTime? dateTime = null)
        {
            var lines = await FileHelper.ReadLinesAsync(file, 5);
            if (dateTime != null)
            {
                try
                {
                    if (!Parse.IsDate(lines, dateTime.Value))
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                }
            }

            return (GetDictionary(GetTopLineItems(LineItems(lines))));
        }

        /// <summary>
        /// The dictionary maps each indent to the latest item at that indent along the current
        /// branch. An indent-0 line starts a new top-level item, and lines before the first such
        /// line are dropped. For indents 0, 2, 4, 2, the second 2 finds parent 4, removes the
        /// deeper levels and attaches to the indent-0 item. An equal indent becomes a sibling under
        /// the parent's parent.
        /// </summary>
        private static List<LineItem> GetTopLineItems(List<LineItem> lineItems)
        {
            var result = new List<LineItem>();
            var dic = new Dictionary<int, LineItem>();
            foreach (var lineItem in lineItems)
            {
                if (string.IsNullOrEmpty(lineItem.line))
                    continue;
                if (lineItem.indent == 0)
                {
                    dic.Clear();
                    dic.Add(lineItem.indent, lineItem);
                    result.Add(lineItem);
                    continue;
                }

                if (!dic.Any())
                    continue;
                // The parent is taken before this line enters the dictionary, so it is the deepest
                // item seen so far.
                var parent = dic[dic.Keys.Max()];
                if (dic.ContainsKey(lineItem.indent))
                {
                    dic[lineItem.indent] = lineItem;
                }
                else
                {
                    dic.Add(lineItem.indent, lineItem);
                }

                if (lineItem.indent > parent.indent)
                {
                    lineItem.Parent = parent;
                    parent.children.Add(lineItem);

                    continue;
                }

                // Indent 0 is never removed here, so a lower level always remains to serve as the
                // new parent.
                if (lineItem.indent < parent.indent)
                {
                    foreach (var key in dic.Keys.Where(p => p > lineItem.indent).ToList())
                    {
                        dic.Remove(key);
                    }

                    var newParent = dic[dic.Keys.Where(p => p < lineItem.indent).Max()];
                    newParent.children.Add(lineItem);
                    lineItem.Parent = newParent;
                    continue;
                }

                lineItem.Parent = parent.Parent;
                parent.Parent.children.Add(lineItem);
            }

            return result;
        }


        /// <summary>
        /// Blank lines and "---" separators give null and are left out.
        /// </summary>
        private static List<LineItem> LineItems(IList<string> lines)
        {
            var result = new List<LineItem>();
            foreach (var l in lines)
            {
                var line = LineItem(l);
                if(line!=null)
                    result.Add(line);
            }

            return result;
        }

        private static LineItem LineItem(string line)
        {
            LineItem result;

            if (string.IsNullOrWhiteSpace(line))
                return null;
            if (line.Trim() == "---")
                return null;

            var (item1, item2) = FindIndent(line);

            // A dash anywhere in the leading run of spaces and dashes marks the line as an array
            // entry.
            var isArray = item2 > -1;

            result = new LineItem {indent = item1, line = line, IsArray = isArray};

            return result;
        }

        /// <summary>
        /// Returns the index of the first character that is neither a space nor a dash, plus the
        /// index of the last dash before it. "  - name: x" gives indent 4 and dash 2.
        /// </summary>
        private static (int itemcnt, int indexOfDash) FindIndent(string line)
        {
            var itemCnt = -1;
            var indexOfDash = -1;
            foreach (var c in line)
            {
                itemCnt++;
                if (c == ' ')
                    continue;
                if (c == '-')
                {
                    indexOfDash = itemCnt;
                    continue;
                }

                break;
            }

            return (itemCnt, indexOfDash);
        }

        

        /// <summary>
        /// When several top-level items yield the same key, the value seen last is the one kept.
        /// </summary>
        public static Dictionary<object, object> GetDictionary(List<LineItem> lineItems)
        {
            var result = new Dictionary<object, object>();
            foreach (var item in lineItems)
            {
                foreach (var keyValuePair in item.Objects)
                {
                    if (result.ContainsKey(keyValuePair.Key))
                    {
                        result[keyValuePair.Key] = keyValuePair.Value;
                    }
                    else
                    {
                        result.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }

            return result;
        }
    }
}
