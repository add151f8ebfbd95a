/*
 * Polls the file system for up to two minutes to follow the PicPro handshake: a txt order file
 * disappearing, an order's .con file appearing, and that .con file going away. Each loop checks
 * the token first, so a cancel is seen within one sleep interval and returns false, like a
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FujiPicProOutput
{
    class WaitForCon
    {
        /// <summary>
        /// Sleeps two seconds before each check, so even an already deleted file takes two seconds
        /// to report.
        /// </summary>
        public bool WaitForTxtDeleted(string orderNumberTxtFile, CancellationToken token)
        {
            DateTime endTime = DateTime.Now.AddMinutes(2);
            do
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }
                Thread.Sleep(2000);
                if (!File.Exists(orderNumberTxtFile))
                {
                    return true;
                }
            } while (DateTime.Now < endTime);

            return false;
        }

        /// <summary>
        /// Checks before sleeping five seconds, so an existing .con file is found at once. The
        /// deadline is tested only after a sleep, so the wait can run a few seconds past two
        /// minutes.
        /// </summary>
        public bool WaitForConFile(string mergeFolder, string orderNumber, CancellationToken token)
        {
            DateTime endTime = DateTime.Now.AddMinutes(2);
            do
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }
                List<string> conList = GetConList(mergeFolder);

                if (conList.Contains(orderNumber))
                {
                    return true;
                }

                Thread.Sleep(5000);
            } while (DateTime.Now < endTime);

            return false;
        }

        /// <summary>
        /// Sleeps one second, then returns true once no .con file in the tree has the given base
        /// name.
        /// </summary>
        public bool WaitForConFileRemoved(string mergeFolder, string conFile, CancellationToken token)
        {
            DateTime endTime = DateTime.Now.AddMinutes(2);
            do
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }
                Thread.Sleep(1000);
                List<string> conList = GetConList(mergeFolder);
                if (!conList.Contains(conFile))
                {
                    return true;
                }
            } while (DateTime.Now < endTime);

            return false;
        }

        /// <summary>
        /// Searches all subdirectories for *.con and returns base names without duplicates. Any
        /// exception, such as a missing folder, yields an empty list, which WaitForConFileRemoved
        /// reads as removed and UniqueFileName as no clash.
        /// </summary>
        public static List<string> GetConList(string mergeFolder)
        {
            try
            {
                var values = Directory.GetFileSystemEntries(mergeFolder, "*.con", SearchOption.AllDirectories).Select(Path.GetFileNameWithoutExtension).Distinct();
                return values.ToList();
            }
            catch (Exception)
            {

                return new List<string>();
            }
        }
    }
}
