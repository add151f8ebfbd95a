/*
 * Turns a list of option maps into a dictionary from English group text to English option text,
 * both decoded from UTF-8.
 */
using System.Collections.Generic;

namespace YamlParse
{

    public class PrintingOrderOptions
    {

        readonly List<object> _printOrderOptions;

   

        public PrintingOrderOptions(List<object> printOrderOptions)
        {
            _printOrderOptions = printOrderOptions;
        }

        public Dictionary<string, string> GetPrintingOrderOptions
        {
            get
            {
                var retn = new Dictionary<string, string>();
                // A null list gives an empty dictionary.
                if (_printOrderOptions == null) return retn;
                foreach (Dictionary<dynamic, dynamic> item in _printOrderOptions)
                {
                    var key = Decode.DecodeFromUtf8(GetValues.GetValueString(item, ":group_text_en"));
                    // Only the first option of each group is kept; later options with the same
                    // group text are ignored rather than throwing.
                    if (!retn.ContainsKey(key))
                    {
                        var value = GetValues.GetValueString(item, ":text_en");
                        retn.Add(key, Decode.DecodeFromUtf8(value));
                    }
                }

                return retn;
            }
        }
    }
}
