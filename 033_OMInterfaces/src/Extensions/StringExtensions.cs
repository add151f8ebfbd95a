/*
 * String cleanup helpers. ValidFolderFilename can first reduce the text to letters, digits,
 * backslash and space, then strips characters that are invalid in file names or paths, and finally
 * trims it.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace OMInterfaces.Extensions
	{
	public static class StringExtensions
		{
		public static string Truncate(this string input, int length)
			{
			// Null or empty input comes back unchanged, and so does any string no longer than
			// length.
			if (string.IsNullOrEmpty(input)) return input;

			if (input.Length > length)
				input = input.Substring(0, length);
			return input;
			}

		public static string AlphaNumericSlashString(this string s)
			{
			if (string.IsNullOrWhiteSpace(s))
				return s;

			// Keeps only ASCII letters, digits, backslash and space, so "Lab-01/A" becomes
			// "Lab01A".
			Regex rgx = new Regex("[^a-zA-Z0-9\\\\ ]");
			return rgx.Replace(s, "");
			}

		public static string ValidFolderFilename(this string inp, bool alphaNumeric)
			{
			if (string.IsNullOrWhiteSpace(inp)) return inp;

			if (alphaNumeric)
				inp = AlphaNumericSlashString(inp);
			string newInp = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
			string pattern = "[" + Regex.Escape(newInp) + "]";
			Regex rgx = new Regex(pattern);
			string output = rgx.Replace(inp, "");
			return output.Trim();
			}
		}
	}
