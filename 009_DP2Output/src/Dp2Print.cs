/*
 * Prepares a print order for a DP2 command queue in two stages. CopyFilesAsync first checks that
 * the image folder exists. It then runs each job's image through the image processor into that
 * folder under an ASCII, shortened, non-clashing name, and rewrites the job's ImageFilename and
 * DestFilename to match. Print then hands the updated jobs to Dp2Write, which builds a
 * tilde-delimited command script and writes it as the order number plus ".txt" in the output
 * folder. Because the script is built from DestFilename, CopyFilesAsync must succeed before Print
 * is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Converter;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using Size = System.Windows.Size;

namespace DP2Output
{
    public class Dp2Print
    {
        private readonly string _outputPath;
        private readonly string _imageFolder;
        private readonly bool _autoPrint;
        private bool _useRelativeImagePath;
        private readonly IImageProcessor _imageProcessor;

        public Dp2Print(string outputPath, string imageFolder, IImageProcessor imageProcessor, bool autoPrint,
            double? maxSize, bool useRelativePath)
        {
            _outputPath = outputPath;
            _imageFolder = imageFolder;
            _autoPrint = autoPrint;
            _useRelativeImagePath = useRelativePath;
            if (!maxSize.HasValue) maxSize = 0;
            _imageProcessor = imageProcessor;
        }

        public async Task<Tuple<bool, string>> CopyFilesAsync(PrintOrder printOrder)
        {
            if (string.IsNullOrEmpty(_imageFolder)) return new Tuple<bool, string>(false, "Image folder is not set");
            var createdFolder = await FileHelper.DirectoryCreateAsync(_imageFolder);
            // A blank result from DirectoryCreateAsync counts as failure, and that blank value is
            // returned as the message.
            if (string.IsNullOrWhiteSpace(createdFolder)) return new Tuple<bool, string>(false, createdFolder);
            var printJobs = printOrder.PrintJobs;
            for (int i = 0, count = printJobs.Count; i < count; i++)
            {
                var printSize = new Size(printOrder.WidthIn, printOrder.HeightIn);
                // Every job is given the order's print size.
                var result = CopyFile(printJobs[i].ImageFilename, printSize, printJobs[i].AdjustValues);
                // Processing stops at the first failed job, so jobs before it have already been
                // copied and rewritten while later ones keep their original names.
                if (result == null || result.Filename == null)
                {
                    return new Tuple<bool, string>(false, "Invalid image file");
                }

                // ImageFilename keeps only the processed copy's name, while DestFilename keeps its
                // full path for the command script.
                printJobs[i].ImageFilename = Path.GetFileName(result.Filename);
                printJobs[i].DestFilename = result.Filename;
            }

            return new Tuple<bool, string>(true, "");
        }

        public Tuple<bool, string> Print(PrintOrder printOrder, string customerName)
        {
            bool printed;
            try
            {
                // Any exception thrown while building or writing the script is reported as the
                // same failure message.
                printed = Dp2Write.WriteOutput(_outputPath, printOrder.OrderNumber, customerName, printOrder.PrintJobs,
                    _autoPrint);
            }
            catch (Exception)
            {
                return new Tuple<bool, string>(false, "Command write failure");
            }

            if (printed) return new Tuple<bool, string>(true, "Sent to DP2");
            return new Tuple<bool, string>(false, "Command write failure");
        }

        private FileData CopyFile(string sourceFile, Size printSize, AdjustValuesEventArgs adjustValues)
        {
            var fileName = Path.GetFileName(sourceFile);
            fileName = RegexFileConverter.AsciiString(fileName);
            fileName = ShortenFileName(fileName);
            var destFile = GetUniqueDestFile(_imageFolder, fileName);
            // FileNotFoundException and ColorConvertException reach the caller unchanged, and any
            // other error is wrapped with a generic copy message.
            try
            {
                return _imageProcessor.ProcessImage(sourceFile, destFile, adjustValues);
            }
            catch (FileNotFoundException)
            {
                throw;
            }
            catch (ColorConvertException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot copy files", ex);
            }
        }

        /// <summary>
        /// The counter goes before the extension and grows by one per clash. For example, if
        /// "a.jpg" and "a1.jpg" both exist, count 0 and 1 are taken and "a2.jpg" is returned.
        /// </summary>
        private static string GetUniqueDestFile(string folder, string fileName, int count = 0)
        {
            if (count == 0)
            {
                var destFile = Path.Combine(folder, fileName);
                if (!File.Exists(destFile)) return destFile;
                return GetUniqueDestFile(folder, fileName, count + 1);
            }

            var name = Path.GetFileNameWithoutExtension(fileName);
            var ext = Path.GetExtension(fileName);
            var destFile2 = Path.Combine(folder, $"{name}{count}{ext}");
            if (!File.Exists(destFile2)) return destFile2;
            return GetUniqueDestFile(folder, fileName, count + 1);
        }

        private static string ShortenFileName(string fileName)
        {
            // Only names over 33 characters are touched, and only the stem is cut, to 30
            // characters with the extension kept. A 40-character stem plus ".jpg" becomes 30 +
            // ".jpg", 34 characters.
            if (fileName.Length > 33)
            {
                var name = Path.GetFileNameWithoutExtension(fileName);
                var ext = Path.GetExtension(fileName);
                if (name.Length > 30) name = name.Substring(0, 30);
                return name + ext;
            }

            return fileName;
        }
    }

    /// <summary>
    /// Turns the order's jobs into DP2 script commands and writes them to the output folder.
    /// </summary>
    internal static class Dp2Write
    {
        public static bool WriteOutput(string outputFolder, string orderId, string custerName,
            List<PrintJob> printJobs, bool autoPrint)
        {
            var result = new List<string>();
            result.Add("Include: Cmds;");
            result.Add("OrderID = ~" + orderId + "~;");
            // A null customer name becomes empty, and tildes are removed because "~" delimits
            // string values in the script. The order number and paths are inserted unchanged.
            result.Add("AddOrder( ~<OrderID>~,~" + (custerName ?? "").Replace("~", "") + "~);");
            foreach (var printJob in printJobs)
            {
                // The image name is the destination stem with spaces removed, capped at 30
                // characters.
                var name = GetDp2FileName(printJob.DestFilename);
                // The item number is the job's 1-based position, and "#000" pads it, so the first
                // job becomes "001".
                var itemNumber = printJobs.IndexOf(printJob) + 1;
                result.Add(string.Format("AddImage(~<OrderID>~,~{0:#000}~,~{1}~,~{2}~);", itemNumber, name,
                    printJob.DestFilename));
                result.Add(string.Format("CreateOrderItemAndJob(~<OrderID>~,~~,~~,~{0}~,~{1}~,Image,~{2}~);",
                    printJob.Channel, printJob.Quantity, printJob.DestFilename));
            }

            result.Add("MaintainOrderItems(~<OrderID>~, ~1~);");
            // Jobs are set to run at once only when autoPrint was requested.
            if (autoPrint) result.Add("RunJobsForOrder( ~<OrderID>~,~1~);");
            var outputFilename = Path.Combine(outputFolder, orderId + ".txt");
            WriteOutput(result.ToArray(), outputFilename);
            return true;
        }

        private static bool WriteOutput(string[] lines, string fileName, int count = 5)
        {
            try
            {
                File.WriteAllLines(fileName, lines);
                return true;
            }
            catch (IOException)
            {
                // Each IOException waits 500 ms and retries with count one lower, and the error is
                // rethrown once count drops below zero. Starting from 5, that is seven attempts in
                // all, or about three seconds of waiting. Other exceptions are not retried.
                if (count < 0) throw;
                System.Threading.Thread.Sleep(500);
                return WriteOutput(lines, fileName, count - 1);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static string GetDp2FileName(string filename)
        {
            var fnWithoutExt = Path.GetFileNameWithoutExtension(filename);
            var plainName = fnWithoutExt.Replace(" ", "");
            if (plainName.Length > 30) return plainName.Substring(0, 30);
            return plainName;
        }
    }
}
