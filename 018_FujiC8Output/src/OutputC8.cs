using Converter;
using ImageInterfaces.ColorConvert;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FujiC8Output
{
    public class OutputC8
    {
        #region privates

        private readonly bool compat = false;
        private readonly IImageProcessor _imageProcessor;
        private readonly C8Backprint _c8Backprint;

        private string OrderNumberFolder { get; set; }

        private string DeviceName { get; set; }

        #endregion

        public OutputC8(string outfolder,
            string device,
            IImageProcessor imageProcessor,
            C8Backprint c8Backprint,
            bool convertTif)
        {
            this._imageProcessor = imageProcessor;

            // Only the user-level variable is read, and only the exact value "1" switches on
            // checksum output.
            var d = Environment.GetEnvironmentVariable("IPSOM", EnvironmentVariableTarget.User);
            if (d != null && d == "1")
            {
                this.compat = true;
            }

            this.OrderNumberFolder = outfolder;
            this.DeviceName = device;
            this._c8Backprint = c8Backprint;
        }

        /// <summary>
        /// The order's folder under the output folder; when one with this name already exists, a
        /// different name with "_" is given, so earlier orders are not overwritten.
        /// </summary>
        public string GetOrderFolder(string orderNumber)
        {
            var orderFolder = Path.Combine(OrderNumberFolder, orderNumber);
            return RegexFileConverter.DuplicateFolder(orderFolder, orderFolder, "_");
        }

        public bool CreateOutputFolder(string folder, bool overwrite)
        {
            // Without overwrite, an existing folder is an error. With overwrite, it is deleted
            // recursively before being recreated.
            var di = new DirectoryInfo(folder);
            if (di.Exists)
            {
                if (overwrite)
                {
                    try
                    {
                        di.Delete(true);
                    }
                    catch (Exception e)
                    {
                        this.ReportError("Delete", e.Message, null, true);
                        return false;
                    }

                }
                else
                {
                    ReportError("overwrite", di.ToString() + ": folder already exists.", "", true);
                    return false;
                }
            }
            try
            {
                di.Create();
            }
            catch (Exception e)
            {
                ReportError("Create", e.Message, "", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Names the jobs in list order as FrameNum 1..n with destination "&lt;n&gt;.jpg", the names
        /// condition.txt lists, and copies each image under its name. Stops at the first missing
        /// or failed image. A null or empty result from the processor fails without reporting an
        /// error.
        /// </summary>
        public bool CopyFiles(string outputFolder, List<PrintJob> printJobs)
        {
            var proccount = printJobs.Count;
            var procindex = 0;
            // proccount of zero makes this infinity, but the loop body never runs in that case.
            var scale = 80.0 / proccount;
            var frame = 0;

            foreach (var printjob in printJobs)
            {
                printjob.FrameNum = ++frame;
                printjob.DestFilename = string.Format("{0}.jpg", printjob.FrameNum);

                if (!File.Exists(printjob.ImageFilename))
                {
                    this.ReportError("OrderList", "Missing file in " + outputFolder + ": " + printjob.ImageFilename, "", true);
                    return false;
                }

                try
                {
                    var destpathname = Path.Combine(outputFolder, printjob.DestFilename);
                    var fileData = this._imageProcessor.ProcessImage(printjob.ImageFilename, destpathname, printjob.AdjustValues);
                    if (fileData == null || string.IsNullOrEmpty(fileData.Filename))
                        return false;

                    procindex++;
                    // The processor may change the output name or extension, so the job keeps the
                    // name it actually produced.
                    printjob.DestFilename = Path.GetFileName(fileData.Filename);
                }
                catch (Exception e)
                {
                    ReportError("copyfile", e.Message, "", true);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Writes condition.txt into orderFolder (from GetOrderFolder(orderNumber) when none is
        /// given), optionally adds the checksum, then creates end.txt last. The marker must come
        /// after the settings are complete. Returns true with the order folder, or false with the
        /// error. convertTif and the fourth argument (036 passes false) are not used.
        /// </summary>
        public (bool, string) OutputOrder(PrintOrder printOrder, string orderNumber, bool convertTif, bool option, string orderFolder)
        {
            if (string.IsNullOrEmpty(orderFolder))
                orderFolder = GetOrderFolder(orderNumber);

            if (printOrder != null)
            {
                var lines = PrepareOutput(this.DeviceName, printOrder, this._c8Backprint);
                if (lines != null)
                {
                    if (!WriteOutput(lines, orderFolder, "condition.txt"))
                        return (false, "Output error: " + orderFolder);
                    // The checksum reads image sizes from the order folder, so the images must
                    // already be there before OutputOrder runs.
                    if (compat && !AddCS.ParseCondition(orderFolder))
                    {
                        this.ReportError("OutputC8", "Parse error: " + AddCS.lastError, "", true);
                        return (false, "Parse error: " + AddCS.lastError);

                    }
                    // The return value depends on end.txt being created.
                    if (!this.WriteEndTxt(orderFolder))
                        return (false, "Write end txt error: " + orderFolder);
                    return (true, orderFolder);
                }
                else
                {
                    this.ReportError("OutputC8", "Output error: " + orderFolder, "", true);
                    return (false, "Output error: " + orderFolder);
                }
            }
            else
            {
                this.ReportError("OutputC8", "Output error: " + orderFolder, "", true);
                return (false, "Output error: " + orderFolder);
            }
        }

        private bool WriteOutput(string lines, string outFolder, string fileName)
        {
            try
            {
                // The second argument is passed through as given.
                FileHelper.DirectoryCreate(outFolder, 3);
                // UTF-8 is written without a byte order mark, so the first line starts with the
                // section header.
                File.WriteAllText(Path.Combine(outFolder, fileName), lines, new UTF8Encoding(false));
            }
            catch (Exception e)
            {
                ReportError("C8:writeOutput", e.Message, "", true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Numbers the jobs in list order as FrameNum 1..n and renames each destination to
        /// "&lt;n&gt;.jpg", as CopyFiles named the copies. Section names and ImageList entries
        /// depend on this numbering.
        /// </summary>
        private string PrepareOutput(string deviceName, PrintOrder printOrder, C8Backprint c8Backprint)
        {
            var sb = new StringBuilder();

            var printJobs = printOrder.PrintJobs;

            sb.AppendLine("[OutDevice]");
            sb.AppendLine("DeviceName=" + deviceName);

            var totprints = printJobs.Count;

            sb.AppendLine();
            sb.AppendLine("[ImageList]");
            sb.AppendLine(string.Format("ImageCnt={0}", totprints));
            var i = 0;
            foreach (var printJob in printJobs)
            {
                // The same names CopyFiles gave, in the same order.
                printJob.FrameNum = ++i;
                printJob.DestFilename = string.Format("{0}.jpg", printJob.FrameNum);
                sb.AppendLine(string.Format("{0}={1}.jpg", i, i));
            }

            // Every job gets its own section, but back print, resize and auto correction come from
            // order-wide settings.
            foreach (var printJob in printJobs)
            {
                sb.AppendLine();
                sb.AppendLine(string.Format("[{0}.jpg]", printJob.FrameNum));
                sb.AppendLine("SizeName=" + printJob.Channel);
                sb.AppendLine(string.Format("PrintCnt={0}", printJob.Quantity));
                switch (c8Backprint)
                {
                    case C8Backprint.FILE:
                        // カレンダー印刷
                        sb.AppendLine("BackPrint=FILE");
                        break;
                    case C8Backprint.NONE:
                        // 無視
                        sb.AppendLine("BackPrint=NONE");
                        break;
                    // Any value other than FILE or NONE is treated as free text and writes
                    // both back print lines, even when they are empty.
                    default:
                        // Free
                        sb.AppendLine("BackPrint=FREE");
                        sb.AppendLine("BackPrintLine1=" + printJob.BackprintLine1);
                        sb.AppendLine("BackPrintLine2=" + printJob.BackprintLine2);
                        break;
                }
                switch (printOrder.FitFill)
                {
                    case PageFill.Fit:
                        sb.AppendLine("Resize=FITIN");
                        break;
                    case PageFill.Fill:
                        sb.AppendLine("Resize=FILLIN");
                        break;
                    default:
                        sb.AppendLine("Resize=NONE");
                        break;
                }
                // A null AutoCorrect counts as false.
                if (printOrder.AutoCorrect.HasValue && printOrder.AutoCorrect.Value)
                {
                    sb.AppendLine("DSC_Chk=TRUE");
                }
                else
                {
                    sb.AppendLine("DSC_Chk=FALSE");
                }
                sb.AppendLine("AutoEnhanced=FALSE");
                sb.AppendLine("RedEyeFixed=FALSE");
                sb.AppendLine("Index=FALSE");
                sb.AppendLine("Exif=FALSE");
            }

            return sb.ToString();
        }

        private bool WriteEndTxt(string OutputFolder)
        {
            var endstr = new FileInfo(Path.Combine(OutputFolder, "end.txt"));
            try
            {
                // end.txt is created empty, and any existing file is truncated.
                endstr.CreateText().Close();
            }
            catch (Exception e)
            {
                this.ReportError("Write end txt", e.Message, "", true);
                return false;
            }

            return true;
        }

        public void ReportError(string type, string error, string message
            , bool report2Web)
        {
            ErrorReporter.Errors.FileError(type, error, message, report2Web);
        }
    }
}
