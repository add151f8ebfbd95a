using System;
using System.IO;

namespace OMPrintInterfaces
{
    public static class GetRelativePath
    {
        /// <summary>
        /// The path relative to root, e.g. ("c:\out\1001", "c:\out") gives "1001". A path that is
        /// not below root comes back unchanged.
        /// </summary>
        public static string RelativePathFrom(string path, string root)
        {
            var fullPath = Path.GetFullPath(path);
            var fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
                return path;
            return fullPath.Substring(fullRoot.Length);
        }
    }
}
