/*
 * Wraps a pre-rendered file map and reads its file name from the ":filename" key on each access.
 */
using System.Collections.Generic;

namespace YamlParse
{
    public class PreRenderedFile
    {


        readonly Dictionary<object, object> _prerendered;

        public PreRenderedFile(Dictionary<object, object> prerendered)
        {
            _prerendered = prerendered;
        }

        public string FileName => GetValues.GetValueString(_prerendered, ":filename");
    }
}
