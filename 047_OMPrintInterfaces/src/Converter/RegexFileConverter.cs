using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Converter
{
    /// <summary>
    /// Makes names safe for the file systems and devices the outputs write to.
    /// </summary>
    public static class RegexFileConverter
    {
        private static readonly Regex InvalidFileChars = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).Distinct().ToArray())) + "]");

        /// <summary>
        /// The name without the characters a file name cannot hold, e.g. "a/b:c" gives "abc".
        /// </summary>
        public static string ValidFilename(string name)
        {
            return string.IsNullOrEmpty(name) ? name : InvalidFileChars.Replace(name, "").Trim();
        }

        /// <summary>
        /// A Noritsu folder or file name: letters, digits, '-' and '_' only; any other character
        /// becomes '_', e.g. "6x4 Gloss" gives "6x4_Gloss".
        /// </summary>
        public static string ValidNoritsuFilename(string name)
        {
            return string.IsNullOrEmpty(name) ? name : Regex.Replace(name.Trim(), "[^A-Za-z0-9_-]", "_");
        }

        /// <summary>
        /// The text with every character outside printable ASCII removed.
        /// </summary>
        public static string AsciiString(string text)
        {
            return string.IsNullOrEmpty(text) ? text : Regex.Replace(text, "[^\\x20-\\x7E]", "");
        }

        /// <summary>
        /// The last length characters of the text, e.g. ("ORD123456789", 10) gives "D123456789".
        /// </summary>
        public static string EndString(string text, int length)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= length)
                return text;
            return text.Substring(text.Length - length);
        }

        /// <summary>
        /// The folder itself when it does not exist yet; else the first free name made of
        /// baseFolder, the separator and a number, e.g. "1001" then "1001_1", "1001_2".
        /// </summary>
        public static string DuplicateFolder(this string folder, string baseFolder = null, string separator = "")
        {
            if (!Directory.Exists(folder))
                return folder;
            baseFolder = baseFolder ?? folder;
            var count = 1;
            string newFolder;
            while (Directory.Exists(newFolder = baseFolder + separator + count))
                count++;
            return newFolder;
        }

        /// <summary>
        /// The file path with its name cut to maxLength characters (extension included) and, when
        /// that file exists, a number added before the extension to make it free.
        /// </summary>
        public static string MakeUnique(string path, int maxLength)
        {
            var folder = Path.GetDirectoryName(path) ?? "";
            var extension = Path.GetExtension(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var nameLength = maxLength - extension.Length;
            if (name.Length > nameLength)
                name = name.Substring(0, nameLength);
            var unique = Path.Combine(folder, name + extension);
            for (var count = 1; File.Exists(unique); count++)
            {
                var suffix = count.ToString();
                var shortName = name.Length + suffix.Length > nameLength ? name.Substring(0, nameLength - suffix.Length) : name;
                unique = Path.Combine(folder, shortName + suffix + extension);
            }
            return unique;
        }
    }
}
