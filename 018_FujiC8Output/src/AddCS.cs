/*
 * Reads the image count and names from the ImageList section of condition.txt in the given folder.
 * It derives a checksum from those images' file sizes and name lengths and writes it back as
 * OutDevice/CheckSum. On failure it stores the message in lastError and returns false.
 */
using iniMgr.INI;
using System;
using System.Collections.Generic;
using System.IO;

namespace FujiC8Output
{
    public static class AddCS
    {
        public static string lastError { get; set; }


        public static bool ParseCondition(string conditionPath)
        {
            var conditionFile = Path.Combine(conditionPath, "condition.txt");

            var images = new List<string>();
            var imageCnt = INIAccess.INIRead(conditionFile, "ImageList", "ImageCnt");
            if (imageCnt == "")
            {
                lastError = conditionFile + ": condition.txt error";
                return false;
            }

            var icount = int.Parse(imageCnt);
            for (var imageNum = 0; imageNum < icount; imageNum++)
            {
                var imageName = INIAccess.INIRead(conditionFile, "ImageList", (imageNum + 1).ToString());
                images.Add(Path.Combine(conditionPath, imageName));
            }

            try
            {
                // The checksum runs inside the try because reading the length of a missing image
                // throws, and that exception becomes lastError.
                INIAccess.INIWrite(conditionFile, "OutDevice", "CheckSum", cs(images));
            }
            catch (Exception e)
            {
                lastError = e.Message;
                return false;
            }

            return true;
        }


        private static string cs(List<string> fnames)
        {
            // 重くなるので string.Format禁止

            long sum = 0;
            var len = 0;
            foreach (var fname in fnames)
            {
                var fi = new FileInfo(fname);
                sum += fi.Length;
                len += fi.Name.Length;
            }
            // Example: files of 100 and 300 bytes named "1.jpg" and "2.jpg" give 400 × 2 = 800 and
            // a name length of 10, so the result is "80".
            var sum2 = sum * fnames.Count;
            while (sum2 > int.MaxValue)
                sum2 -= 1L << 32;
            return (len == 0 ? 0 : sum2 / len).ToString();
        }
    }
}
