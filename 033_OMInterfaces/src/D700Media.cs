/*
 * Returns a new dictionary on each call that maps three string codes to surface names, so callers
 * may change their copy.
 */
using System.Collections.Generic;

namespace OMInterfaces
{
    public static class D700Media
    {
        public static Dictionary<string, string> Surfaces()
        {
            return new Dictionary<string, string>
            {
                {"700","Glossy"},
                {"701","Lustre"},
                {"702","Matte"}
            };
        }
    }
}
