/*
 * Copies the images of a print order into a per-order image folder and writes a plain-text,
 * INI-style job file that lists them. GetImagePath picks or creates that folder. CopyFiles passes
 * each job's source image through the image processor into it and stores the resulting path in the
 * job's DestFilename. CheckFiles can then wait for those files to appear. WriteJob or WriteJobs
 * serialise the order into [OrderInfo], [ImageInfo] and [Print] sections. The copy step must come
 * first, because the job file names images by their DestFilename. The static naming helpers add
 * numeric counters so that new folders and files do not collide with existing ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Converter;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;


namespace FujiJobmakerOutput
{
    public class PrintFujiJob
    {
        /// <summary>
        /// WriteJob and WriteJobs require this folder to exist. When no image folder is configured,
        /// each order's image subfolder is created here.
        /// </summary>
        private readonly string _outputFolder;
        /// <summary>
        /// Optional. When it is null or whitespace, image subfolders go under the output folder
        /// instead; otherwise this folder is created on demand.
        /// </summary>
        private readonly string _imageFolder;
        private readonly IImageProcessor _imageProcessor;
        private readonly string _printer;
        private readonly string _surface;
        /// <summary>
        /// Three-state setting. When null, the AutoCorrect line is left out of the job file; true
        /// writes 1 and false writes 0.
        /// </summary>
        private readonly bool? _autoCorrect;


        public PrintFujiJob(string outputFolder, string imageFolder, string printer, string surface, bool? autoCorrect, IImageProcessor imageProcessor)
        {
            _outputFolder = outputFolder;
            _imageFolder = imageFolder;
            _printer = printer;
            _surface = surface;
            _autoCorrect = autoCorrect;
            _imageProcessor = imageProcessor;
        }

        /// <summary>
        /// Writes one order header, then an [ImageInfo] and a [Print] section for each job.
        /// OrderInfoString's text already ends in a newline and AppendLine adds one more, so a
        /// blank line follows the header. Because the [Print] section is also added with
        /// AppendLine, a blank line follows every job as well.
        /// </summary>
        public (bool IsSuccess, string ErrorString) WriteJob(PrintOrder printOrder, string orderNumber, string imagePath, string file)
        {
            if (!Directory.Exists(_outputFolder))
            {
                return (IsSuccess: false, ErrorMessages.GetMessage("Folder is missing", "J-10054"));
            }

            var sb = new StringBuilder();

            sb.AppendLine(OrderInfoString(printOrder, imagePath, _printer, _surface));
            foreach (var printJob in printOrder.PrintJobs)
            {
                sb.Append(ImageInfoString(printJob,0));
                sb.AppendLine(PrintString(printJob));
            }
            try
            {
                // Writes UTF-8 without a byte order mark. Any write failure is returned as an
                // error tuple rather than thrown.
                File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception)
            {
                return (IsSuccess: false, ErrorMessages.GetMessage("Failed to write file", "J-10077"));
            }

            return (IsSuccess: true, ErrorString: null);
        }


        /// <summary>
        /// Combines several orders into one file. The header is built only from the first order, so
        /// later orders contribute images and quantities but not their Order_ID or customer fields.
        /// An empty list makes First() throw once the folder check has passed.
        /// </summary>
        public (bool IsSuccess, string ErrorString) WriteJobs(List<PrintOrder> printOrders, string orderNumber, string imagePath, string file)
        {
            if (!Directory.Exists(_outputFolder))
            {
                return (IsSuccess: false, ErrorMessages.GetMessage("Folder is missing", "J-10054"));
            }

            var sb = new StringBuilder();

            sb.AppendLine(OrderInfoString(printOrders.First(), imagePath, _printer, _surface));

            foreach (var printOrder in printOrders)
            {
                foreach (var printJob in printOrder.PrintJobs)
                {
                    sb.Append(ImageInfoString(printJob,0));
                    sb.AppendLine(PrintString(printJob));
                }
            }

            try
            {
                File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception)
            {
                return (IsSuccess: false, ErrorMessages.GetMessage("Failed to write file", "J-10077"));
            }

            return (IsSuccess: true, ErrorString: null);
        }


        /// <summary>
        /// Returns a folder and a sibling .txt path that are both free. The counter is appended
        /// with no separator: if order A1 already has a folder or file, the next try is A11 and
        /// A11.txt, then A12. The chosen folder is created here, and any failure is rethrown
        /// wrapped, with the original as inner exception.
        /// </summary>
        public static (string imagePath, string txtFile) GetFolderFile(string folder, string orderNumber, int addn=0)
        {
            string newFolder;
            string newFile;
            if (addn == 0)
            {
                newFolder = Path.Combine(folder, orderNumber);
                newFile = Path.Combine(folder, orderNumber + ".txt");
            }
            else
            {
                newFolder = Path.Combine(folder, $"{orderNumber}{addn}");
                newFile = Path.Combine(folder, $"{orderNumber}{addn}.txt");
            }
            if (Directory.Exists(newFolder))
            {
                return GetFolderFile(folder, orderNumber, ++addn);
            }
            if (File.Exists(newFile))
            {
                return GetFolderFile(folder, orderNumber, ++addn);
            }

            try
            {
                FileHelper.DirectoryCreate(newFolder, 3);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot create Job folder",ex);
            }
            return (newFolder, newFile);
        }


        /// <summary>
        /// Failures are reported in the returned tuple rather than thrown. The order subfolder
        /// itself is always made by CreateImageFolder, under whichever parent applies.
        /// </summary>
        public (string ImagePath, string ErrorMessage) GetImagePath(string orderNumber)
        {
            (string ImagePath, string ErrorMessage) res;

            if (string.IsNullOrWhiteSpace(_imageFolder))
            {
                res = CreateImageFolder(_outputFolder, orderNumber);
                return res;
            }

            if (!Directory.Exists(_imageFolder))
            {
                try
                {
                    FileHelper.DirectoryCreate(_imageFolder, 3);
                }
                catch (Exception ex)
                {
                    return (ImagePath: null, ErrorMessages.GetMessage("Folder creation error", "J-10110") + " " + ex.Message);
                }
            }

            res = CreateImageFolder(_imageFolder, orderNumber);
            return res;
        }


        /// <summary>
        /// Stops at the first failed image. Jobs processed before that keep their updated
        /// DestFilename and their written files.
        /// </summary>
        public (bool IsSuccess, string ErrorString) CopyFiles(List<PrintJob> printJobs, string imagePath)
        {
            foreach (var printJob in printJobs)
            {
                var (fd, error) = CopyFile(printJob.ImageFilename, imagePath, printJob.AdjustValues);
                if (fd?.Filename != null)
                {
                    printJob.DestFilename = fd.Filename;
                }
                else
                {
                    return (false, error);
                }
            }

            return (true, null);
        }


        /// <summary>
        /// Each job gets its own 10-second window, polled every 500 ms, so the calling thread may
        /// block for up to ten seconds per job. The first file that does not appear in time returns
        /// false.
        /// </summary>
        public bool CheckFiles(PrintOrder printOrder)
        {
            foreach (var printJob in printOrder.PrintJobs)
            {
                var dt = DateTime.Now.AddSeconds(10);
                while (!File.Exists(printJob.DestFilename))
                {
                    Thread.Sleep(500);
                    if (DateTime.Now > dt)
                        return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Same polling as CheckFiles but with a single 5-second limit. CopyFile uses it to confirm
        /// the processor's output.
        /// </summary>
        private static bool CheckFile(string file)
        {
            var dt = DateTime.Now.AddSeconds(5);
            while (!File.Exists(file))
            {
                Thread.Sleep(500);
                if (DateTime.Now > dt)
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Keeps the extension and passes only the file stem through
        /// RegexFileConverter.AsciiString. The result may differ from newFile: the path returned by
        /// the processor is the one checked and returned.
        /// </summary>
        private (FileData FileData, string ErrorMessage) CopyFile(string sourceFile, string imagePath,
            AdjustValuesEventArgs adjustValues)
        {
            var fn = RegexFileConverter.AsciiString(Path.GetFileNameWithoutExtension(sourceFile)) + Path.GetExtension(sourceFile);
            var newFile = Path.Combine(imagePath, fn);
            // GetUniqueFile has already chosen a name that is free. The loop below only runs if
            // that file appears in the meantime, and it appends the counter after the extension,
            // as in photo.jpg1.
            newFile = GetUniqueFile(newFile);
            var cd = 0;
            while (File.Exists(newFile))
            {
                cd++;
                newFile = Path.Combine(imagePath, fn + cd);
            }

            try
            {
                // A null result counts as a failure. FileNotFoundException and
                // ColorConvertException pass their own messages through; any other exception gets
                // a generic message.
                var fs = _imageProcessor.ProcessImage(sourceFile, newFile, adjustValues);

                if (fs == null)
                {
                    return (FileData: null,
                        ErrorMessages.GetMessage("Failed to copy file", "J-10198"));
                }

                if (CheckFile(fs.Filename))
                {
                    return (FileData: fs, ErrorMessage: string.Empty);
                }
                return (FileData: null, ErrorMessages.GetMessage("Failed to copy file", "J-10207"));
            }
            
            catch (FileNotFoundException ex)
            {
                return (FileData: null, ErrorMessage: ex.Message);
            }

            catch (ColorConvertException ex)
            {
                return (FileData: null, ErrorMessage: ex.Message);
            }
            catch (Exception)
            {
                return (FileData: null, ErrorMessages.GetMessage("Failed to copy file", "J-10209"));
            }
        }


        /// <summary>
        /// DuplicateFolder only picks a free name and the directory is created afterwards. Each
        /// stage reports its own error code.
        /// </summary>
        private (string Folder, string ErrorMessage) CreateImageFolder(string outFolder, string orderNumber)
        {
            string newFolder;

            try
            {
                newFolder = DuplicateFolder(outFolder, orderNumber);
            }
            catch (Exception)
            {
                return (Folder: null, ErrorMessages.GetMessage("Folder creation error", "J-10234"));
            }

            try
            {
                FileHelper.DirectoryCreate(newFolder, 3);
            }
            catch (Exception ex)
            {
                return (Folder: null, ErrorMessages.GetMessage("Folder creation error", "J-10244") + " " + ex.Message);
            }

            return (Folder: newFolder, ErrorMessage: null);
        }


        /// <summary>
        /// Trims the order number to its last 9 characters, so 13-character ORD1234567890 becomes
        /// 234567890. The first candidate is 2345678900 (counter 0). A candidate is rejected if any
        /// top-level file or folder has that name ignoring extension, or if any assigned entry
        /// contains it as a substring. The counter then rises until neither test matches.
        /// </summary>
        public static string GetUniqueName(string folder, string orderNumber, IList<string> assignedFolders, string newOrderName = null, int counter = 0)
        {
            if (orderNumber.Length > 9)
            {
                var ix = orderNumber.Length - 9;
                orderNumber = orderNumber.Substring(ix);
            }

            if (newOrderName == null)
            {
                newOrderName = $"{orderNumber}{counter}";
            }

            var di = new DirectoryInfo(folder);
            var exist = di.GetFileSystemInfos("*.*", SearchOption.TopDirectoryOnly).Any(p => Path.GetFileNameWithoutExtension(p.Name) == newOrderName);
            var assigned = assignedFolders.Any(p => p.Contains(newOrderName));
            if (exist == false && assigned == false)
            {
                return newOrderName;
            }

            counter++;
            return GetUniqueName(folder, orderNumber, assignedFolders, $"{orderNumber}{counter}", counter);
        }

        /// <summary>
        /// Unlike the other overloads, the first candidate is the trimmed order number without a
        /// suffix. Later tries append 1, 2 and so on, and the assigned list is not consulted.
        /// </summary>
        public static string GetUniqueName(string folder, string orderNumber, string newOrderName = null, int counter = 0)
        {
            if (orderNumber.Length > 9)
            {
                var ix = orderNumber.Length - 9;
                orderNumber = orderNumber.Substring(ix);
            }

            if (newOrderName == null)
            {
                newOrderName = $"{orderNumber}";
            }

            var di = new DirectoryInfo(folder);
            if (di.GetFileSystemInfos("*.*", SearchOption.TopDirectoryOnly).Any(p => Path.GetFileNameWithoutExtension(p.Name) == newOrderName))
            {
                counter++;
                return GetUniqueName(folder, orderNumber, $"{orderNumber}{counter}", counter);
            }

            return newOrderName;
        }


        /// <summary>
        /// Same as the overload above, except the first candidate already ends in counter 0, as in
        /// the assigned-list version.
        /// </summary>
        public static string GetUniqueName1(string folder, string orderNumber, string newOrderName = null, int counter = 0)
        {
            if (orderNumber.Length > 9)
            {
                var ix = orderNumber.Length - 9;
                orderNumber = orderNumber.Substring(ix);
            }

            if (newOrderName == null)
            {
                newOrderName = $"{orderNumber}{counter}";
            }

            var di = new DirectoryInfo(folder);
            if (di.GetFileSystemInfos("*.*", SearchOption.TopDirectoryOnly).Any(p => Path.GetFileNameWithoutExtension(p.Name) == newOrderName))
            {
                counter++;
                return GetUniqueName1(folder, orderNumber, $"{orderNumber}{counter}", counter);
            }

            return newOrderName;
        }


        /// <summary>
        /// Only checks existence and creates nothing. Counter 0 uses the bare order number and
        /// later tries append the counter directly, as in A1, A11, A12.
        /// </summary>
        private static string DuplicateFolder(string folder, string orderNumber, int dirCounter = 0)
        {
            string newFolder;
            if (dirCounter == 0)
            {
                newFolder = Path.Combine(folder, orderNumber ?? "");
            }
            else
            {
                newFolder = Path.Combine(folder, $"{orderNumber}{dirCounter}");
            }

            if (Directory.Exists(newFolder))
            {
                return DuplicateFolder(folder, orderNumber, ++dirCounter);
            }
            return newFolder;
        }


        /// <summary>
        /// Every candidate is built from the original name, so suffixes never stack: photo.jpg
        /// becomes photo_1.jpg, then photo_2.jpg, not photo_1_2.jpg.
        /// </summary>
        private static string GetUniqueFile(string filename, string originalFile = null, int counter = 0)
        {
            if (!File.Exists(filename))
            {
                return filename;
            }

            if (originalFile == null)
            {
                originalFile = filename;
            }

            var ext = Path.GetExtension(originalFile) ?? string.Empty;
            var fn = Path.GetFileNameWithoutExtension(originalFile);
            var folder = Path.GetDirectoryName(originalFile);
            if (folder == null)
            {
                folder = string.Empty;
            }

            fn = $"{fn}_{++counter}";
            return GetUniqueFile(Path.Combine(folder, fn + ext), originalFile, counter);
        }


        /// <summary>
        /// On success with a nonzero counter, the ref parameter is rewritten to the suffixed base.
        /// If A1.txt exists and A11.txt is free, it returns folder/A11.txt and the caller's
        /// orderNumber becomes A11.
        /// </summary>
        private static string DuplicateFile(string folder, ref string orderNumber, string ext, int dirCounter = 0)
        {
            string newFile;
            if (dirCounter > 0)
            {
                newFile = Path.Combine(folder, $"{orderNumber}{dirCounter}{ext}");
            }
            else
            {
                newFile = Path.Combine(folder, orderNumber + ext);
            }

            if (File.Exists(newFile))
            {
                return DuplicateFile(folder, ref orderNumber, ext, dirCounter + 1);
            }
            if (dirCounter > 0)
            {
                orderNumber = $"{orderNumber}{dirCounter}";
            }
            return newFile;
        }


        /// <summary>
        /// Order_ID and ImagePath are written unconditionally. Printer, Surface and the customer
        /// contact lines appear only when non-blank, and AutoCorrect only when the setting is not
        /// null.
        /// </summary>
        private string OrderInfoString(PrintOrder printOrder, string imagePath, string printer, string surface)
        {
            var sb = new StringBuilder();
            
            sb.AppendLine("[OrderInfo]");
            sb.AppendLine("Order_ID=" + printOrder.OrderNumber);
            sb.AppendLine("ImagePath=" + imagePath);
            if (!string.IsNullOrWhiteSpace(printer))
            {
                sb.AppendLine("Printer=" + printer);
            }

            if (!string.IsNullOrWhiteSpace(surface))
            {
                sb.AppendLine("Surface=" + surface);
            }

            if (_autoCorrect != null)
            {
                sb.AppendLine((bool)_autoCorrect ? "AutoCorrect=1" : "AutoCorrect=0");
            }
            if (!string.IsNullOrWhiteSpace(printOrder.CustomerName))
            {
                sb.AppendLine("CustomerName=" + printOrder.CustomerName);
            }

            if (!string.IsNullOrWhiteSpace(printOrder.Phone))
            {
                sb.AppendLine("Phone=" + printOrder.Phone);
            }

            if (!string.IsNullOrWhiteSpace(printOrder.Email))
            {
                sb.AppendLine("Email=" + printOrder.Email);
            }

            return sb.ToString();
        }
        

        /// <summary>
        /// Writes only the file name, without the directory, so the entry depends on ImagePath in
        /// the header pointing at the folder the image was copied into. BackPrint is written
        /// whenever BackprintLine2 is non-null.
        /// </summary>
        private string ImageInfoString(PrintJob printJob, int cd)
        {
            var sb = new StringBuilder();

            sb.AppendLine("[ImageInfo]");
            sb.AppendLine("ImageFile=" + Path.GetFileName(printJob.DestFilename));

            if (printJob.BackprintLine2 != null)
            {
                sb.AppendLine("BackPrint=" + printJob.BackprintLine2);
            }

            return sb.ToString();
        }
        

        /// <summary>
        /// The job's Channel goes out as PrintCode and its Quantity as PrintQty.
        /// </summary>
        private string PrintString(PrintJob printJob)
        {
            var sb = new StringBuilder();
            sb.AppendLine("[Print]");
            sb.AppendLine("PrintCode=" + printJob.Channel);
            sb.AppendLine("PrintQty=" + printJob.Quantity);
            return sb.ToString();
        }
    }
}
