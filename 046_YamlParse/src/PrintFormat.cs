/*
 * Wraps a print format map, giving its id, its English name decoded from UTF-8, and an
 * instant-print flag.
 */
using System.Collections.Generic;

namespace YamlParse
{
    public class PrintFormat
    {
        readonly Dictionary<dynamic, dynamic> _printFormat;

        public PrintFormat(Dictionary<dynamic, dynamic> printFormat)
        {
            _printFormat = printFormat;
        }

        public string Id => GetValues.GetValueString(_printFormat, ":id");
        public string Name => Decode.DecodeFromUtf8(GetValues.GetValueString(_printFormat, ":name_en"));
        
        public bool InstantPrint { 
            get
            {
                // TryParse writes false whenever parsing fails, so a missing or unparsable flag
                // reads as false; only "true", in any letter case, reads as true.
                bool test = true;
                bool.TryParse(GetValues.GetValueString(_printFormat, ":instant_print"), out test);
                return test;
            }
        }
    }
}
