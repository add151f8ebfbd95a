/*
 * Lets the user pick a folder, then replaces the stored channel rows for one minilab name with the
 * distinct entries read from that folder's .txt files. GetChannels shows the folder dialog, writes
 * the chosen path back through its ref parameter and hands the folder to LoadChannels.
 * LoadChannels clears the minilab's rows, reads each file through Format and stores the
 * de-duplicated set in one AddRows call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using OMInterfaces;
using OMInterfaces.Channels;
using OMSqlite2020a;
using iniMgr.INI;


namespace FujiChannels
{
    public class FujiJobGetChannels
    {
        public static int GetChannels(string minilabname, string prompt, ref string selectedPath)
         {
             var folderDialog = new FolderBrowserDialog
             {
                 SelectedPath = selectedPath,
                 Description = prompt,
                 ShowNewFolderButton = false
             };
         
             // Cancelling returns -1 and leaves selectedPath unchanged, so callers can tell a
             // cancel apart from zero channels loaded.
             if (folderDialog.ShowDialog() != DialogResult.OK)
                 return -1;
         
             selectedPath = folderDialog.SelectedPath;
             return LoadChannels(minilabname, folderDialog.SelectedPath);
         }

        private static int LoadChannels(string mlName, string folder)
        {
            int addcount = 0;
            Dictionary<string, string> items = new Dictionary<string, string>();

            DirectoryInfo d = new DirectoryInfo(folder);
            FileInfo[] files = d.GetFiles("*.txt");
            // Because this return comes before the delete, a folder with no .txt files keeps the
            // existing rows.
            if (files.Length == 0)
                return 0;

            IChannnel channelData = new ChannelsData();
            //clear all rows for this ML
            channelData.DeleteRows(mlName);

            foreach (FileInfo fi in files)
            {
                string[] readfile = Format(fi.FullName);
                if (readfile != null)
                {
                    foreach (string item in readfile)
                    {
                        // The dictionary removes duplicates across all files, and addcount counts
                        // only distinct entries: two files both listing "A", one also listing "B",
                        // give 2.
                        if (!items.ContainsKey(item))
                        {
                            items.Add(item, item);
                            addcount++;
                        }
                    }
                }
            }

            channelData.AddRows(items, mlName);
            return addcount;
        }

        private static string[] Format(string filename)
        {
            try
            {
                return INIAccess.INIReadArray(filename);
            }
            catch (Exception)
            {
                // Returning null lets LoadChannels skip a file that fails to read instead of
                // stopping the whole load.
                return null;
            }
        }
    }
}
