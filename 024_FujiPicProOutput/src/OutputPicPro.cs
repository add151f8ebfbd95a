/*
 * Builds a Fuji PicPro order as a plain-text file and carries out the file-based handshake with
 * the PicPro server. WriteOutput picks a unique order id, changes the order number to it, maps
 * each image's short name to a neg number of at most 15 characters, and writes the
 * [Order]/[Neg]/[Unit] text. The id and the neg map are shared fields, so WriteOutput must run
 * before WaitForCon, CopyFiles and ReleaseOrder. WaitForCon polls for the order's .con file,
 * CopyFiles stages processed images into the digin folder, and ReleaseOrder writes a release file
 * once the .con file is gone.
 */
namespace FujiPicProOutput
{
    using ImageInterfaces.ColorConvert;
    using OMPrintInterfaces;
    using OMPrintInterfaces.Order;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Threading;

    public sealed class OutputPicPro
    {
        private readonly IImageProcessor _imageProcessor;
        /// <summary>
        /// Set by WriteOutput to the base name of the txt file. It names the awaited .con file, the
        /// temp and digin order folders, and the release file.
        /// </summary>
        private string _orderId;
        private readonly string _orderDataFolder;
        private readonly string _diginFolder;
        private readonly string _mergeFolder;
        private readonly string _tempFolder;
        /// <summary>
        /// PicPro version string. CompareVersions tests it to decide which tags Order and Neg
        /// write.
        /// </summary>
        private readonly string _version;
        /// <summary>
        /// Maps each short file name to its neg number. WriteOutput builds it; Order and CopyFiles
        /// look names up in it, so CopyFiles expects images from the same order.
        /// </summary>
        private Dictionary<string, string> _negDictionary;

        #region Constructor

        public OutputPicPro(string orderDataFolder, IImageProcessor imageProcessor, string mergeFolder, string diginFolder, string tempFolder, string version)
        {
            _imageProcessor = imageProcessor;
            _orderDataFolder = orderDataFolder;
            _diginFolder = diginFolder;
            _mergeFolder = mergeFolder;
            _tempFolder = tempFolder;
            _version = version;
        }

        #endregion

        #region Progress

        /// <summary>
        /// Ok is true only for progress messages. Error events set it false, and Exception is set
        /// only when an exception was caught.
        /// </summary>
        public class PicProEventArgs : EventArgs
        {
            public bool Ok;
            public string Message;
            public Exception Exception;
        }

        public event Progress PicProProgress;

        public delegate void Progress(object sender, PicProEventArgs picProEventArgs);

        #endregion

        #region Write txt print order

        /// <summary>
        /// Returns (true, path of the written txt file) or (false, message). The order's
        /// OrderNumber is changed in place to the chosen id, which carries a numeric suffix when
        /// the plain number is already taken.
        /// </summary>
        public Tuple<bool, string> WriteOutput(PrintOrder printOrder)
        {
            string errorMessage;
            string txtFile = UniqueFileName(_orderDataFolder, _mergeFolder, printOrder.OrderNumber);
            // UniqueFileName already skips existing names, so this only trips if the file appears
            // after that check.
            if (File.Exists(txtFile))
            {
                errorMessage = txtFile + " already exists";
                return new Tuple<bool, string>(false, errorMessage);
            }

            _orderId = Path.GetFileNameWithoutExtension(txtFile);
            printOrder.OrderNumber = _orderId;

            // This is built before Order runs, because Order looks up every group's neg number in
            // it.
            _negDictionary = NegNumbers(printOrder);

            try
            {
                File.WriteAllText(txtFile, Order(printOrder));
                OnPicProProgressOk("Written txt file");
                return new Tuple<bool, string>(true, txtFile);
            }
            catch (Exception exception)
            {
                // DirectoryNotFoundException derives from IOException, so a missing order data
                // folder also gets the "Cannot write file" message.
                if (exception is IOException)
                {
                    errorMessage = ErrorMessages.GetMessage("Cannot write file", "O-10124");
                }
                else if (exception is UnauthorizedAccessException || exception is SecurityException)
                {
                    errorMessage = ErrorMessages.GetMessage("Path is not authorised", "O-10130");
                }
                else
                {
                    errorMessage = ErrorMessages.GetMessage("Failed to write file", "O-10135");
                }
            }
            return new Tuple<bool, string>(false, errorMessage);
        }

        private delegate bool WaitForConFileDel(string mergeFolder, string orderNumber, CancellationToken token);
        /// <summary>
        /// This runs the wait through a delegate, but EndInvoke blocks right away. The caller
        /// therefore waits up to two minutes for the txt file to disappear.
        /// </summary>
        private bool WaitForTxtFileDelete(string txtFile, CancellationToken token)
        {
            OnPicProProgressOk("Waiting for server response");
            WaitForTxtFileDel waitForConFileDel = new WaitForTxtFileDel(new WaitForCon().WaitForTxtDeleted);
            IAsyncResult asyncResult = waitForConFileDel.BeginInvoke(txtFile, token, null, null);
            return waitForConFileDel.EndInvoke(asyncResult);
        }
        private delegate bool WaitForTxtFileDel(string orderNumber, CancellationToken token);
        #endregion 

        #region Write release file

        /// <summary>
        /// Writes "&lt;id&gt;rel.txt" containing "[release]&lt;id&gt;" into the order data folder,
        /// but only after the id's .con file has left the merge folder. A timeout or cancel returns
        /// false and writes nothing.
        /// </summary>
        public bool ReleaseOrder(CancellationToken token)
        {
            OnPicProProgressOk("Releasing order");

            if (WaitForConCompleted(_orderId, token))
            {
                string relFile = Path.Combine(_orderDataFolder, _orderId + "rel.txt");
                try
                {
                    File.WriteAllText(relFile, "[release]" + _orderId);
                    return true;
                }
                catch (Exception exception)
                {
                    OnPicProProgressException(exception, ErrorMessages.GetMessage("Failed to write file", "O-10173"));
                    return false;
                }
            }
            return false;
        }

        #endregion 

        #region Wait for conFile
        /// <summary>
        /// Waits for the presence of the PicPro .con file for up to 2 minutes.
        /// </summary>
        /// <returns>True if the .con file arrived within the time limit, or false otherwise.</returns>
        public bool WaitForCon(CancellationToken token)
        {
            OnPicProProgressOk("Waiting for Fuji server");

            // EndInvoke blocks until the poll ends, so this call holds its caller for up to about
            // two minutes.
            WaitForConFileDel waitForConFileDel = new WaitForConFileDel(new WaitForCon().WaitForConFile); 

            IAsyncResult asyncResult = waitForConFileDel.BeginInvoke(_mergeFolder, _orderId, token, null,null);
            bool ok = waitForConFileDel.EndInvoke(asyncResult);
            // On cancellation it returns false without raising the timeout error event, so a
            // cancel produces no timeout message.
            if (token.IsCancellationRequested)
            {
                return false;
            }
            if (ok)
            {
                OnPicProProgressOk("Fuji server responded");
            }
            else
            {
                OnPicProProgressError(ErrorMessages.GetMessage("Fuji server timeout", "O-10199"));
            }

            return ok;
        }

        /// <summary>
        /// Unlike WaitForCon, this does not check the token afterwards, so a cancel is reported as
        /// a Fuji server timeout.
        /// </summary>
        private bool WaitForConCompleted(string orderNumber, CancellationToken token)
        {
            WaitForConFileDel waitForConFileDel = new WaitForConFileDel(new WaitForCon().WaitForConFileRemoved);
            IAsyncResult asyncResult = waitForConFileDel.BeginInvoke(_mergeFolder, orderNumber, token, null, null);
            bool ok = waitForConFileDel.EndInvoke(asyncResult);
            if (ok)
            {
                OnPicProProgressOk("Fuji server processed order");
            }
            else
            {
                OnPicProProgressError(ErrorMessages.GetMessage("Fuji server timeout", "O-10219"));
            }

            return ok;
        }
        #endregion 

        #region Copy images

        /// <summary>
        /// Returns false after raising an error event at the first missing source image, failed
        /// conversion or copy error; in those cases the temp folder is left in place. Each image is
        /// written as its neg number plus the original extension, e.g. "IMG_0001.jpg" mapped to
        /// "IMG_0001" becomes "IMG_0001.jpg".
        /// </summary>
        public bool CopyFiles(List<PrintJob> images)
        {
            string tempOrderFolder = Path.Combine(_tempFolder, _orderId ?? "");
            string datastoreFolder = Path.Combine(_diginFolder, _orderId);

            try
            {
                FileHelper.DirectoryCreate(tempOrderFolder, 3);
            }
            catch (Exception exception)
            {
                OnPicProProgressException(exception, ErrorMessages.GetMessage("Folder creation error", "O-10243"));
                return false;
            }

            var tempImages = new List<string>();
            for (int index = 0; index < images.Count; index++)
            {
                FileInfo fileInfo = new FileInfo(images[index].ImageFilename);
                if (!fileInfo.Exists)
                {
                    OnPicProProgressError(ErrorMessages.GetMessage("Missing file:" + fileInfo.FullName, "O-10252"));
                    return false;
                }

                string tempName = _negDictionary[images[index].Filenameshort];
                string extension = Path.GetExtension(images[index].Filenameshort);
                string filename = Path.Combine(tempOrderFolder, tempName + extension);

                // Jobs that share an image map to the same target name, so the image is processed
                // once. A file that already exists, from an earlier job or an earlier attempt, is
                // still copied, once.
                if (!File.Exists(filename))
                {
                    try
                    {
                        // ProcessImage receives the job's adjustments and the target path. A null
                        // result counts as failure; otherwise the returned Filename is what gets
                        // copied on.
                        var fileData = _imageProcessor.ProcessImage(images[index].ImageFilename, filename, images[index].AdjustValues);
                        if (fileData == null)
                        {
                            OnPicProProgressError(ErrorMessages.GetMessage("Failed to copy file", "O-10272"));
                            return false;
                        }
                        tempImages.Add(fileData.Filename);
                    }
                    catch (ColorConvertException exception)
                    {
                        // Colour conversion errors pass their own message through instead of a
                        // coded one.
                        OnPicProProgressException(exception, exception.Message);
                        return false;
                    }
                    catch (Exception exception)
                    {
                        OnPicProProgressException(exception, ErrorMessages.GetMessage("Failed to write file", "O-10286"));
                        return false;
                    }
                }
                else if (!tempImages.Contains(filename))
                {
                    tempImages.Add(filename);
                }
            }

            try
            {
                // Copies overwrite files of the same name in the digin order folder, so a rerun
                // replaces earlier output.
                FileHelper.DirectoryCreate(datastoreFolder, 3);
                foreach (var fileName in tempImages)
                {
                    string fileNameshort = Path.GetFileName(fileName);
                    File.Copy(fileName, Path.Combine(datastoreFolder, fileNameshort), true);
                }
            }
            catch (Exception exception)
            {
                OnPicProProgressException(exception, ErrorMessages.GetMessage("Failed to copy file", "O-10316"));
                return false;
            }

            try
            {
                // Removing the temp folder is best effort, and a failure here does not change the
                // result.
                if (Directory.Exists(tempOrderFolder))
                {
                    Directory.Delete(tempOrderFolder, true);
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch (Exception){}

            OnPicProProgressOk("Copy images complete");

            return true;
        } 
        #endregion 

        #region Helpers

        /// <summary>
        /// Tries "&lt;number&gt;.txt" first, then appends 1, 2 and so on directly: order "4711"
        /// gives 4711.txt, then 47111.txt, then 47112.txt. A name is skipped if the txt exists in
        /// the order folder or a .con with that base name exists anywhere under the merge folder.
        /// The merge folder is rescanned on each try.
        /// </summary>
        private static string UniqueFileName(string orderFolder, string mergeFolder, string orderNumber, int count = 0)
        {
            string uniqueFileName;
            List<string> conList = FujiPicProOutput.WaitForCon.GetConList(mergeFolder);
            if (count > 0)
            {
                uniqueFileName = Path.Combine(orderFolder, string.Format("{0}{1}.txt", orderNumber, count));
            }
            else
            {
                uniqueFileName = Path.Combine(orderFolder, (orderNumber + ".txt"));
            }


            if (File.Exists(uniqueFileName) || conList.Contains(Path.GetFileNameWithoutExtension(uniqueFileName)))
            {
                count++;
                return UniqueFileName(orderFolder, mergeFolder, orderNumber, count);
            }
            return uniqueFileName;
        }

        /// <summary>
        /// Parses both strings as System.Version after turning commas into dots, so "2,5,56" equals
        /// "2.5.56". It returns a negative, zero or positive value, as CompareTo does.
        /// </summary>
        private static int CompareVersions(string strA, string strB)
        {
            var a = new Version(strA.Replace(",", "."));
            var b = new Version(strB.Replace(",", "."));
            return a.CompareTo(b);
        }

        /// <summary>
        /// Jobs are grouped by short name and both backprint lines. One image with two different
        /// backprints therefore becomes two [Neg] sections sharing one neg number, and each job in
        /// a group adds its own [Unit].
        /// </summary>
        private string Order(PrintOrder printOrder)
        {
            StringBuilder orderStringBuilder = new StringBuilder();
            orderStringBuilder.AppendLine("[Order]");
            orderStringBuilder.AppendLine("OrderId=" + printOrder.OrderNumber);
            orderStringBuilder.AppendLine("CustomerName=" + printOrder.CustomerName);

            // Custinfo is written only from PicPro 2.6.24 on, and only when the order has a
            // comment.
            if (CompareVersions(_version, "2.6.24") >= 0)
            {
                if(!string.IsNullOrEmpty(printOrder.Comment))
                    orderStringBuilder.AppendLine("Custinfo=" + printOrder.Comment);
            }


            // PicPro 2.5.56 introduced new backprint tags for frame border.
            if (CompareVersions(_version, "2.5.56") >= 0)
            {
                if (!string.IsNullOrEmpty(printOrder.BackprintLine1))
                    orderStringBuilder.AppendLine("JBackprint1=" + printOrder.BackprintLine1);
                if (!string.IsNullOrEmpty(printOrder.BackprintLine2))
                    orderStringBuilder.AppendLine("JBackprint2=" + printOrder.BackprintLine2);
            }
            else
            {
                if (!string.IsNullOrEmpty(printOrder.BackprintLine1))
                    orderStringBuilder.AppendLine("Backprint1=" + printOrder.BackprintLine1);
                if (!string.IsNullOrEmpty(printOrder.BackprintLine2))
                    orderStringBuilder.AppendLine("Backprint2=" + printOrder.BackprintLine2);
            }

            var groupedPrintJobs = printOrder.PrintJobs.GroupBy(p => new { p.Filenameshort, p.BackprintLine1, p.BackprintLine2 });

            foreach (var printJobGroup in groupedPrintJobs)
            {
                var key = printJobGroup.Key;

                var unitList = new List<UnitStruct>();

                foreach (var printJob in printJobGroup)
                {
                    var unit = new UnitStruct {Channel = printJob.Channel, Quantity = printJob.Quantity};
                    unitList.Add(unit);
                }
                string negnumber = _negDictionary[key.Filenameshort];
                orderStringBuilder.Append(Neg(negnumber, key.BackprintLine1, key.BackprintLine2, unitList));
            }

            return orderStringBuilder.ToString();
        }

        /// <summary>
        /// Holds one [Unit] entry: the job's channel is written as Code and its quantity as Qty.
        /// </summary>
        private struct UnitStruct
        {
            public string Channel;
            public int Quantity;
        }

        /// <summary>
        /// Maps each distinct short file name to a neg number of at most 15 characters. Names of 15
        /// characters or fewer are used unchanged, without their extension, unless already taken.
        /// </summary>
        public static Dictionary<string, string> NegNumbers(PrintOrder printOrder)
        {
            var returnNegDictionary = new Dictionary<string, string>();
            foreach (PrintJob printJob in printOrder.PrintJobs)
            {
                if (!returnNegDictionary.ContainsKey(printJob.Filenameshort))
                {
                    string tempName = Path.GetFileNameWithoutExtension(printJob.Filenameshort);
                    // A longer name is cut to 15 characters. If that, or a shorter name, collides,
                    // 14 characters at most plus a counter are used: "ABCDEFGHIJKLMNOPQ.jpg" gives
                    // "ABCDEFGHIJKLMNO", and the next clash gives "ABCDEFGHIJKLMN0".
                    if (tempName.Length > 15 || returnNegDictionary.ContainsValue(tempName))
                    {
                        int count = 0;
                        string uniqueString = tempName.Substring(0, Math.Min(15, tempName.Length));
                        tempName = tempName.Substring(0, Math.Min(14, tempName.Length));
                        // The 15-character cut is tried first. Only if it is taken does the
                        // counter start, replacing the last character with 0, 1 and so on.
                        while (returnNegDictionary.ContainsValue(uniqueString))
                        {
                            // Shortening keeps long names at 15 characters once the counter has
                            // more digits. From count 10, 13 kept characters plus two digits make
                            // 15; from count 100, 12 plus three make 15.
                            if (count > 99)
                            {
                                tempName = tempName.Substring(0, 12);
                            }
                            else if (count > 9)
                            {
                                tempName = tempName.Substring(0, 13);
                            }
                            uniqueString = string.Format("{0}{1}", tempName, count++);
                        }
                        returnNegDictionary.Add(printJob.Filenameshort, uniqueString);
                    }
                    else
                    {
                        returnNegDictionary.Add(printJob.Filenameshort, tempName);
                    }
                }
            }
            return returnNegDictionary;
        }

        /// <summary>
        /// Returns the base name cut to 15 characters, or "unknown" when
        /// Path.GetFileNameWithoutExtension returns null for a null path.
        /// </summary>
        private static string GetNegNumber(string fileName)
        {
            string negNumber = Path.GetFileNameWithoutExtension(fileName);
            return negNumber == null ? "unknown" : (negNumber.Length > 15 ? negNumber.Substring(0, 15) : negNumber);
        }

        /// <summary>
        /// Writes one [Neg] section. Per-neg Backprint lines are written only from 2.5.56 on, and
        /// every [Unit] is written with Color=C.
        /// </summary>
        private string Neg(string filename, string backprint1, string backprint2, List<UnitStruct> channelsList)
        {
            StringBuilder orderStringBuilder = new StringBuilder();

            orderStringBuilder.AppendLine("[Neg]");
            orderStringBuilder.AppendLine("Negnumber=" + filename);

            if (CompareVersions(_version, "2.5.56") >= 0)
            {
                if (!string.IsNullOrEmpty(backprint1))
                    orderStringBuilder.AppendLine("Backprint1=" + backprint1);
                if (!string.IsNullOrEmpty(backprint2))
                    orderStringBuilder.AppendLine("Backprint2=" + backprint2);
            }

            foreach (UnitStruct unitStruct in channelsList)
            {
                orderStringBuilder.AppendLine("[Unit]");
                orderStringBuilder.AppendLine("Code=" + unitStruct.Channel);
                orderStringBuilder.AppendLine(string.Format("Qty={0}", unitStruct.Quantity));
                orderStringBuilder.AppendLine("Color=C");
            }
            return orderStringBuilder.ToString();
        }
        /// <summary>
        /// PicProProgress is raised only when a handler is attached; Ok events carry no exception.
        /// </summary>
        private void OnPicProProgressOk(string Message)
        {
            if (PicProProgress != null)
            {
                PicProProgress(this, new PicProEventArgs { Message = Message, Ok = true });
            }
        }

        private void OnPicProProgressError(string Message)
        {
            if (PicProProgress != null)
            {
                PicProProgress(this, new PicProEventArgs { Message = Message, Ok = false });
            }
        }

        private void OnPicProProgressException(Exception exception, string message)
        {
            if (PicProProgress != null)
            {
                PicProProgress(this, new PicProEventArgs { Exception = exception, Message = message, Ok = false });
            }
        }
        #endregion
    }
}
