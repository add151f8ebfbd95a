/*
 * Treats each character of the string as one byte and decodes those bytes as UTF-8. Null or
 * whitespace-only input is returned unchanged.
 */
using System.Text;

namespace YamlParse
{
    public static class Decode
    {
        public static string DecodeFromUtf8(this string utf8String)
        {
            // copy the string as UTF-8 bytes.
            if (string.IsNullOrWhiteSpace(utf8String))
            {
                return utf8String;
            }
            var utf8Bytes = new byte[utf8String.Length];
            for (var i = 0; i < utf8String.Length; ++i)
            {
                // The cast keeps only the low eight bits, so characters above 255 lose their high
                // bits.
                utf8Bytes[i] = (byte) utf8String[i];
            }

            return Encoding.UTF8.GetString(utf8Bytes, 0, utf8Bytes.Length);
        }
    }
}
