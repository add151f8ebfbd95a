using System;
using System.Collections.Generic;

namespace OMInterfaces
{
    /// <summary>
    /// Used for format surfaces, paper types,  &amp;  emulsions. 
    /// </summary>
    public class FormatValueGroup
    {
        public Guid Id;
        /// <summary>
        /// The list reference is readonly but its contents are not. Duplicate keys are allowed.
        /// </summary>
        public readonly List<KeyValuePair<string,string>> ValuesList = new List<KeyValuePair<string,string>>();
    }
}
