/*
 * Divides a value by the number written before "dpi" in the scale string, so "300dpi" turns 600
 * into 2. A blank or unparsable scale returns the value unchanged.
 */
using System;

namespace MeldaNia
{
    public static class PrintSize
    {

        public static double GetInch(string scale, double value)
        {
            var dpi = GetDpi(scale);
            if (dpi.HasValue)
                return value / dpi.Value;

            return value;
        }

        private static int? GetDpi(string size)
        {
            if (string.IsNullOrWhiteSpace(size))
                return null;
            // This check is case-sensitive, so "300DPI" gives null even though the IndexOf below
            // ignores case.
            if (!size.Contains("dpi"))
                return null;
            if (int.TryParse(size.Substring(0, size.IndexOf("dpi", StringComparison.OrdinalIgnoreCase)),
                out var dpi))
            {
                return dpi;
            }

            return null;
        }
    }
}
