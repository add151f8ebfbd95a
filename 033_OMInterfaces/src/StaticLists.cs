using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace OMInterfaces
{
    public static class StaticLists
    {
        public const string DatabaseFile = "OM2020a.db";
        public const string BackupFileExt = ".om7backup";

        public const string Database2017File = "OM2017a.db";
        public const string Backup2017FileExt = ".om6backup";

        public const string Database2016File = "OM2016a.db";
        public const string Backup2016FileExt = ".om5backup";

        public const string DatabaseOldFile = "OM2015a.db";
        public const string OldBackupFileExt = ".om4backup";

        static public bool UseCategory = false;

        /// <summary>
        /// Null or empty input comes back unchanged. Otherwise the result has at most length
        /// characters. A negative length throws from Substring.
        /// </summary>
        public static string Truncate(this string input, int length)
        {
            if (String.IsNullOrEmpty(input))
                return input;

            if (input.Length > length)
                input = input.Substring(0, length);
            return input;
        }

        public static string AlphaNumericSlashString(this string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return s;
            // The character class keeps backslashes only, so forward slashes are removed with all
            // other non-ASCII-letter or non-digit characters.
            Regex rgx = new Regex("[^a-zA-Z0-9\\\\ ]");   //only allow spaces, slashes, letters, and numbers

            return rgx.Replace(s, "");
        }

        //This one strips out invalid filename characters 
        public static string ValidFolderFilename(this string inp, bool alphaNumeric)
        {
            if (string.IsNullOrWhiteSpace(inp))
                return inp;
            if (alphaNumeric)
                inp = (inp.AlphaNumericSlashString());
            // Backslash and forward slash are invalid filename characters, so they are removed
            // here even when alphaNumeric kept them. Regex.Escape makes every collected character
            // literal inside the class.
            var invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            var regex = new Regex($"[{Regex.Escape(invalidChars)}]");
            // Trim runs after removal, so spaces left at either end by removed characters are
            // dropped too.
            return regex.Replace(inp, "").Trim();
        }

        /// <summary>
        /// Check if an image is low resolution. Gives a message if it is.
        /// </summary>
        /// <param name="jobImageHeightIn">The job's requested height image (in inches).</param>
        /// <param name="jobImageWidthIn">The job's requested width image (in inches).</param>
        /// <param name="pixelHeight">The height of the image being considered (in pixels).</param>
        /// <param name="pixelWidth">The width of the image being considered (in pixels).</param>
        /// <param name="lowResolution">Minimum impactful resolution goal setting.</param>
        /// <param name="message">The result message to the user.</param>
        /// <returns></returns>
        public static bool IsLowRes(double jobImageHeightIn, double jobImageWidthIn, int pixelHeight, int pixelWidth, int lowResolution, out string message)
        {
            // The longer side of each is used, so orientation does not matter. A 3000x2000 image
            // for a 10x8 inch print gives 3000 / 10 = 300 ppi.
            var jobDim = Math.Max(jobImageHeightIn, jobImageWidthIn);
            var imgpixDim = Math.Max(pixelHeight, pixelWidth);
            // A zero job size gives infinity, or NaN if the pixels are also zero. Neither compares
            // below lowResolution, so such input is never reported as low.
            var imgResolution = imgpixDim / jobDim;

            if (imgResolution < lowResolution)
            {
                // Shown rounded to whole ppi, with a leading newline.
                message = $"\nLow resolution image: {imgResolution:F0} ppi";
                return true;
            }
            message = null;
            return false;
        }

        /// <summary>
        /// readonly fixes the reference only; the list contents can still change.
        /// </summary>
        public static readonly IList<Guid> FormatIDs = new List<Guid>();

        public static IList<FormatValueGroup> FormatValueGroups = new List<FormatValueGroup>();

    }

    public class CategoryLookup
    {
        public string Category; public string Text;
    }
}
