/*
 * Renders one [JOB] section of DPOF text for a single image: a three-digit frame ID, quantity, the
 * relative image path, and a vendor region with optional backprint lines and, for Noritsu, the
 * original image name. Values are copied from DpofImage at construction, and ToString reads them,
 * using ShortFileName to trim the original name.
 */
using System;
using System.IO;
using System.Text;

namespace Output.Dpof
{
    public class DpofJob
    {
        public DpofJob(Manufacturer manufacture, string imageFolder, DpofImage dpofImage, int frameNum, bool isDuplex, string origImage)
        {
            Manufacture = manufacture;
            ImageFolder = imageFolder;
            Filename = dpofImage.Filename;
            Quantity = dpofImage.Quantity;
            FrameNum = frameNum;
            BackprintLine1 = dpofImage.BackprintLine1;
            BackprintLine2 = dpofImage.BackprintLine2;
            IsDuplex = isDuplex;
            OrigImage = origImage;
        }
        private Manufacturer Manufacture { get; set; }
        private string ImageFolder { get; set; }
        private string Filename { get; set; }
        private string OrigImage { get; set; }
        private int FrameNum { get; set; }
        private int Quantity { get; set; }
        private bool IsDuplex { get; set; }
        private string BackprintLine1 { get; set; }
        private string BackprintLine2 { get; set; }

        public string ToString()
        {
            // Only the last path segment of Filename is written, so any directories in it are
            // dropped before joining with ImageFolder.
            var filename = Path.GetFileName(Filename);

            var sb = new StringBuilder();
            sb.AppendLine("");
            sb.AppendLine("[JOB]");
            sb.AppendLine($"PRT PID = {FrameNum:000}");
            sb.AppendLine("PRT TYP = STD");
            // Duplex jobs carry no per-image quantity; for Noritsu the header's PRT SET line
            // carries the count instead.
            if (!IsDuplex)
                sb.AppendLine($"PRT QTY = {Quantity}");
            sb.AppendLine("IMG FMT = EXIF2 -J");


            // Paths point one level up: an empty folder gives ../a.jpg, and folder IMAGE gives
            // ../IMAGE/a.jpg.
            if (string.IsNullOrWhiteSpace(ImageFolder))
                sb.AppendLine("<IMG SRC = \"../" + filename + "\">");
            else
                sb.AppendLine("<IMG SRC = \"../" + ImageFolder + "/" + filename + "\">");

            sb.AppendLine("VUQ RGN = BGN");

            if (Manufacture == Manufacturer.Epson)
                sb.AppendLine("VUQ VNM = \"SEIKO EPSON\" -ATR \"SureLab OrderController\"");
            else
                sb.AppendLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");

            sb.AppendLine("VUQ VER = 01.00");

            // Backprint text is dropped for duplex jobs, and each line is written only when it has
            // visible characters.
            if (!IsDuplex)
            {
                if (!string.IsNullOrWhiteSpace(BackprintLine1))
                    sb.AppendLine("PRT CVP1 = 1 -STR \"" + BackprintLine1 + "\"");

                if (!string.IsNullOrWhiteSpace(BackprintLine2))
                    sb.AppendLine("PRT CVP2 = 1 -STR \"" + BackprintLine2 + "\"");
            }


            // The check is on the stripped Filename, but the value written is OrigImage after
            // ShortFileName.
            if(Manufacture == Manufacturer.Noritsu && !string.IsNullOrEmpty(filename))
                sb.AppendLine("IMG ORG = \"" + ShortFileName(OrigImage) + "\"");


            sb.AppendLine("VUQ RGN = END");


            return sb.ToString();
        }

        /// <summary>
        /// Names up to 37 characters are returned unchanged; longer ones keep their last 37
        /// characters behind "...", so a 50-character name becomes "..." plus characters 13 to 49,
        /// 40 characters in all.
        /// </summary>
        private string ShortFileName(string filename)
        {
            string returnString;
            if (filename.Length > 37)
            {
                try
                {
                    returnString = "..." + filename.Substring(filename.Length - 37, 37);
                }
                catch (Exception)
                {
                    returnString = string.Empty;
                }
            }
            else
            {
                return filename;
            }

            return returnString;
        }
    }
}
