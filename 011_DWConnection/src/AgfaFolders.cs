/*
 * Builds the paths of eight db subfolders under a root folder, such as data, pict, recv and send,
 * by combining each relative path with the root. It does not create or check any folder.
 */
using System.Collections.Generic;
using System.IO;


namespace DWConnection
{
    public class AgfaFolders
    {
        public static List<string> Folders(string folder)
        {
            return new List<string>()
            {
                Path.Combine(folder, @"db\data"),
                Path.Combine(folder, @"db\delete"),
                Path.Combine(folder, @"db\pict"),
                Path.Combine(folder, @"db\prot"),
                Path.Combine(folder, @"db\recv"),
                Path.Combine(folder, @"db\send"),
                Path.Combine(folder, @"db\serialize"),
                Path.Combine(folder, @"db\version")
            };
        }
        /// <summary>
        /// Creates or overwrites filename with contents and returns true. Exceptions from
        /// WriteAllText are not caught.
        /// </summary>
        static bool WriteFile(string contents, string filename)
        {
            System.IO.File.WriteAllText(filename, contents);
            return true;
        }
    }
}
