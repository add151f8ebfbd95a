using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using OMPrintInterfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace NoritsuHFOutput
{
    public class NoritsuHf
    {
        private readonly string _outptFolder;
        private readonly IImageProcessor? _imageProcessor;

        public NoritsuHf(string outputFolder)
        {
            _outptFolder = outputFolder;
        }

        public NoritsuHf(string outputFolder, IImageProcessor imageProcessor)
        {
            _outptFolder = outputFolder;
            _imageProcessor = imageProcessor;
        }

        public (string? folder, string? message) Print(string folder, HfOrder orderInfo)
        {
            // A null CmsFlag is turned into false here, so Command always writes a CmsFlag line
            // for orders sent through Print.
            if (orderInfo.CmsFlag.HasValue && orderInfo.CmsFlag.Value)
            {
                orderInfo.CmsFlag = true;
            }
            else
            {
                orderInfo.CmsFlag = false;
            }

            var resultofsend = SendOrders(folder, orderInfo);

            return resultofsend;
        }

        private (string? folder, string? message) SendOrders(string folder, HfOrder orderInfo)
        {
            var command = Command(orderInfo);
            // The error log from AddFrames is discarded; frames with no valid paper length are
            // simply left out of the command file.
            var frameResult = AddFrames(orderInfo.Frames);
            command.Append(frameResult.frames);
            try
            {
                File.WriteAllText(Path.Combine(folder, "command.nhf"), command.ToString());
            }
            catch (Exception)
            {
                return (null, "Cannot write command");
            }

            // The rename to ".r" runs only after command.nhf is fully written, so the folder is
            // never handed over with a partial command file.
            var renameResult = RenameFolder(folder);

            return renameResult;
        }

        private (string folder, int counter) ValidFolder(string folder, string originalfolder, int counter = 0)
        {
            //1. Does the destination folder exist?
            var normalFolder = folder + ".n";
            var errorFolder = folder + ".r";
            var suspendFolder = folder + ".s";
            var quoteFolder = folder + ".q";
            var cancelFolder = folder + ".c";
            var finish = folder + ".e";

            if (Directory.Exists(normalFolder) || Directory.Exists(errorFolder) || Directory.Exists(suspendFolder) ||
                Directory.Exists(quoteFolder) || Directory.Exists(cancelFolder) || Directory.Exists(finish))
            {
                // Each retry is built from the original folder plus the counter, so names become
                // "A_1", "A_2", never "A_1_2".
                counter++;
                var nextfolder = originalfolder + "_" + counter;
                return ValidFolder(nextfolder, originalfolder, counter);
            }

            return (folder + ".n", counter);
        }

        public async Task<(string? jobFolder, int folderCounter)> GetFolder(string subFolder)  // C# 7.0 tuple shorthand syntax
        {
            if (!Directory.Exists(_outptFolder))
                return (null, 0);

            var fullfilenameandPath = Path.Combine(_outptFolder, subFolder);
            var folderCounter = ValidFolder(fullfilenameandPath, fullfilenameandPath);
            try
            {
                // Creation happens after the name is chosen, so another process taking the same
                // name in between is not detected here.
                await FileHelper.DirectoryCreateAsync(folderCounter.folder);
            }
            catch (Exception e)
            {
                throw new Exception("NHF directory error", e);
            }

            return folderCounter;
        }

        private string GetShrinkFilename(HfFrame frame, int shrinkCount, string folder)
        {
            var unadornedName = Path.GetFileNameWithoutExtension(frame.FileName);
            var newname = unadornedName + shrinkCount;

            // The extension comes from the source file, not from FileName.
            var extension = Path.GetExtension(frame.SourcePath);

            var fullFileName = Path.Combine(folder, newname + extension);
            return fullFileName;
        }
        public bool CopyFiles(string folder, HfOrder orderinfo, double? maxImageSize)
        {
            int shrinkCount = 0;
            foreach (var frame in orderinfo.Frames)
            {
                FileData? hffiledata = null;
                if (frame.IsShrink)
                {
                    // The counter rises only for shrunk frames and is appended to the name so two
                    // frames sharing a FileName still get distinct output files.
                    shrinkCount++;
                    var productsize = new Size { Height = frame.ProductHeight, Width = frame.ProductWidth };
                    var newShrinkFile = GetShrinkFilename(frame, shrinkCount, folder);
                    hffiledata = _imageProcessor.ProcessImage(frame.SourcePath, newShrinkFile,
                        frame.AdjustValues, productsize);
                }
                else
                {
                    // A frame with no FileName and no shrink yields null data, which makes the
                    // whole copy fail on the next check.
                    if (frame.FileName != null)
                        hffiledata = _imageProcessor.ProcessImage(frame.SourcePath, FileHelper.GetUniqueFile(Path.Combine(folder, frame.FileName)), frame.AdjustValues);
                }

                // Stops at the first failed frame; frames already processed keep their updated
                // FileName and HfFileData.
                if (hffiledata == null || string.IsNullOrEmpty(hffiledata.Filename))
                {
                    return false;
                }

                // Only the name is kept because the command file refers to images relative to the
                // job folder.
                frame.FileName = Path.GetFileName(hffiledata.Filename);
                frame.HfFileData = hffiledata;
            }

            return true;
        }

        private StringBuilder Command(HfOrder orderInfo)
        {
            var command = new StringBuilder();

            command.AppendLine("[Order]");
            if (!string.IsNullOrEmpty(orderInfo.ResponseFilePath))
                command.AppendLine("ResponseFilePath=" + orderInfo.ResponseFilePath);

            command.AppendLine("JobID=" + orderInfo.JobID);

            if (orderInfo.CmsFlag.HasValue)
            {
                command.AppendLine("CmsFlag=" + GetOnOff(orderInfo.CmsFlag.Value));
            }

            if (!string.IsNullOrEmpty(orderInfo.BackPrint1))
                command.AppendLine("BackPrint1=" + orderInfo.BackPrint1);

            if (!string.IsNullOrEmpty(orderInfo.BackPrint2))
                command.AppendLine("BackPrint2=" + orderInfo.BackPrint2);

            if (orderInfo.DeleteImage != null)
            {
                command.AppendLine("DeleteImage=" + GetOnOff(orderInfo.DeleteImage.Value));
            }

            if (orderInfo.OrderPunch != null)
            {
                command.AppendLine("OrderPunch=" + GetOnOff(orderInfo.OrderPunch.Value));
            }

            if (orderInfo.PaperCut != null)
            {
                command.AppendLine("PaperCut=" + GetOnOff(orderInfo.PaperCut.Value));
            }

            command.AppendLine("PaperFittingFlag=" + GetCrop(orderInfo.PaperFitting));
            if (!string.IsNullOrEmpty(orderInfo.SorterNum))
                command.AppendLine("SorterNum=" + orderInfo.SorterNum);

            command.AppendLine();

            return command;
        }

        private (StringBuilder frames, StringBuilder errorLog) AddFrames(List<HfFrame> frames)
        {
            var command = new StringBuilder();
            var errorlog = new StringBuilder();
            foreach (var frame in frames)
            {
                // Reading PaperLength also resets IsShrink from the length setting, so this must
                // run after SetPrintLength and its side effect applies even to frames that are
                // skipped.
                var productlength = frame.PaperLength;
                if (string.IsNullOrEmpty(productlength))
                {
                    errorlog.AppendLine("Invalid paper width " + frame.JobName);
                }
                else
                {
                    command.AppendLine("[Frame]");
                    if (!string.IsNullOrEmpty(frame.BackPrint1))
                        command.AppendLine("BackPrint1=" + frame.BackPrint1);

                    if (!string.IsNullOrEmpty(frame.BackPrint2))
                        command.AppendLine("BackPrint2=" + frame.BackPrint2);

                    // Border is written only when it parses as a number from 0 to 9.9 inclusive;
                    // anything else leaves the line out.
                    if (!string.IsNullOrEmpty(frame.Border) && double.TryParse(frame.Border, NumberStyles.Float, CultureInfo.InvariantCulture, out var dBorder) &&
                        !(dBorder > 9.9) && !(dBorder < 0))
                        command.AppendLine("Border=" + frame.Border);

                    command.AppendLine("FileName=" + frame.FileName);
                    command.AppendLine("FrameNum=" + frame.FrameNum);
                    command.AppendLine("ImageFormat=" + GetImageFormat(frame.ImageFormat));
                    command.AppendLine("RepeatNum=" + frame.RepeatNum);
                    command.AppendLine("PaperLength=" + productlength);
                    command.AppendLine("PaperWidth=" + frame.PaperWidth);
                    // Surface is written as the enum's integer, so Na is 0 and S1 to S4 (Glossy,
                    // Standard, Lustre, GlossMatt) are 1 to 4; reordering the enum changes the output.
                    command.AppendLine("Surface=" + ((int)frame.Surface ));
                    command.AppendLine();
                }
            }

            return (command, errorlog);
        }

        private static string GetOnOff(bool value)
        {
            if (value)
                return "ON";

            return "OFF";
        }

        private static string GetCrop(SPaperFitting flag)
        {
            switch (flag)
            {
                case SPaperFitting.Crop:
                    return "Crop";

                case SPaperFitting.Shrink:
                    return "Shrink";

                case SPaperFitting.BackPrintSet:
                    return "BackPrintSet";

                default:
                    return "Real";

            }
        }

        private static string GetImageFormat(SImageFormat flag)
        {
            switch (flag)
            {
                case SImageFormat.Bmp:
                    return "bmp";

                case SImageFormat.Tiff:
                    return "tiff";

                case SImageFormat.tiff8:
                    return "tiff8";

                default:
                    return "jpeg";
            }
        }

        private (string? folder, string? message) RenameFolder(string folder)
        {
            var folderinfo = new DirectoryInfo(folder);

            if (!folderinfo.Name.EndsWith(".n"))
                return (null, "Invalid folder");

            // Replace swaps every ".n" in the name, not only the suffix, so a name holding ".n"
            // elsewhere is changed there too.
            var newfolderName = folderinfo.Name.Replace(".n", ".r");

            // The new name is built under the output folder, so this assumes the job folder sits
            // directly in it, as GetFolder creates it.
            newfolderName = Path.Combine(_outptFolder, newfolderName);

            // Checked before Move so an existing ".r" folder is reported as its own message rather
            // than as a rename failure.
            if (Directory.Exists(newfolderName))
                return (null, "Folder already exists");

            try
            {
                Directory.Move(folder, newfolderName);
            }
            catch (Exception)
            {
                return (null, "Error renaming folder");
            }

            folderinfo = null;

            return (newfolderName, null);
        }

        //Lab uses inches on product sizes Noritsu uses mm. We store product in NHF in inches, but now we want to
        //determine if the image should be shrunk before loading to Noritsu.
        public static int WidthMm(double inch)
        {
            // The cast truncates, so 3.5 inches gives 350 but a value like 3.249 gives 324 and
            // misses the 325 entry.
            var workinginch = (int)(inch * 100);

            switch (workinginch)
            {
                // Listed sizes use fixed millimetre values that differ from plain rounding in
                // places, e.g. 3.25 inches maps to 82 rather than 83.
                case 325:
                    return 82;

                case 350:
                    return 89;

                case 375:
                    return 95;

                case 400:
                    return 102;

                case 475:
                    return 120;

                case 500:
                    return 127;

                case 600:
                    return 152;

                case 650:
                    return 165;

                case 700:
                    return 178;

                case 800:
                    return 203;

                case 825:
                    return 210;

                case 850:
                    return 216;

                case 1000:
                    return 254;

                case 1100:
                    return 279;

                case 1200:
                    return 305;

                default:
                    // Sizes without a table entry use 25.4 mm per inch on the hundredths value,
                    // e.g. 13.00 inches gives 1300 * .254 = 330.2, rounded to 330.
                    return (int)Math.Round((workinginch * .254));
            }
        }

        public class HfOrder
        {
            public string? ResponseFilePath;
            public string JobID;
            public SPaperFitting PaperFitting;
            public bool? CmsFlag;
            public string? BackPrint1;
            public string? BackPrint2;
            public string? SorterNum;
            public bool? PaperCut;
            public bool? OrderPunch;
            public bool? DeleteImage;

            public List<HfFrame> Frames;
            public HfOrder(string jobID)
            {
                JobID = jobID;
                Frames = new List<HfFrame>();
            }
        }

        public class HfFrame
        {
            private PrintLength.LengthSetting _lengthSetting;
            public bool isIndex;
            public string? PhotoDate;
            public string JobName;

            public FileData HfFileData;

            private bool _isShrink;
            internal readonly AdjustValuesEventArgs? AdjustValues;
            public HfFrame(string fileNamepath, string jobName, string fileName, SImageFormat imageFormat, int paperWidthmm, double productWidth, double productHeight, double? border, int qty, SSurface surface, AdjustValuesEventArgs? adjustValues, string photoDate)
            {
                SourcePath = fileNamepath;
                FileName = fileName;
                JobName = jobName;
                ImageFormat = imageFormat;
                ProductWidth = productWidth;
                ProductHeight = productHeight;
                Surface = surface;
                PaperWidthMm = paperWidthmm;
                if (border != null)
                {
                    Border = string.Format(CultureInfo.InvariantCulture, "{0}", border.Value);
                }

                // Quantities above 999 are capped at 999 copies.
                if (qty > 999)
                {
                    qty = 999;
                }

                RepeatNum = string.Format("{0}", qty);
                AdjustValues = adjustValues;
                PhotoDate = photoDate;
            }

            public bool SetPrintLength()
            {
                // Both product sides are converted to millimetres before being checked against the
                // paper width.
                _lengthSetting = PrintLength.GetPrintLength(NoritsuHf.WidthMm(ProductWidth), NoritsuHf.WidthMm(ProductHeight), PaperWidthMm);

                // Only ever sets IsShrink to true here; PaperLength is what can clear it again.
                if (_lengthSetting.IsShrink)
                    IsShrink = true;

                return _lengthSetting.IsValid;
            }

            public string FrameNum { get; set; }
            public string FileName { get; set; }
            public string RepeatNum { get; set; }
            public SImageFormat ImageFormat { get; set; }
            public string? BackPrint1 { get; set; }
            public string? BackPrint2 { get; set; }

            public string PaperWidth => $"{PaperWidthMm}";

            public string? PaperLength
            {
                get
                {
                    // Null whenever SetPrintLength has not been called or found no valid length,
                    // which makes AddFrames drop the frame.
                    if (_lengthSetting == null || !_lengthSetting.IsValid)
                        return null;
                    IsShrink = _lengthSetting.IsShrink;
                    return $"{_lengthSetting.Length}";
                }
            }

            public bool IsShrink
            {
                set
                {
                    _isShrink = value;
                }
                get
                {
                    return _isShrink;
                }
            }
            public SSurface Surface { get; set; }
            public string? Border { get; set; }
            public string SourcePath { get; set; }
            public string? DestFilename { get; set; }
            public int PaperWidthMm { get; set; }
            public double ProductWidth { get; set; }
            public double ProductHeight { get; set; }
        }

        public enum SImageFormat
        {
            Bmp,
            Tiff,
            Jpeg,
            tiff8
        }

        public enum SPaperFitting
        {
            Crop,
            Shrink,
            Real,
            BackPrintSet
        }

        public enum SSurface
        {
            Na,
            S1,
            S2,
            S3,
            S4,
            // The surface codes 1 to 4 of the lab's channels ("3:152" is Lustre at 152 mm).
            Glossy = S1,
            Standard = S2,
            Lustre = S3,
            GlossMatt = S4
        }
    }
}
