using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using OMPrintInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

using System.Windows;
using DWConnection.Properties;

namespace DWConnection
{
    public delegate void AgfaProgressDel(object sender, AgfaEventArgs eventArgs);
    public class AgfaEventArgs : EventArgs
    {
        public string message;
        public bool success;
    }

    public class DwOutput
    {
        /// <summary>
        /// One lock shared by every instance, so only one thread at a time drives the native
        /// DWorkflow calls, which keep their connection and path settings globally.
        /// </summary>
        private static readonly Object DwLock = new Object();
        private readonly string _ipAddress;
        private readonly string _dbPath;
        private readonly string _tempFolder;
        private readonly string _dealerName;
        private readonly bool _dTfs;
        private int _machineNumber;
        private string _port;
        /// <summary>
        /// Static, so StartCK and StopCK are called once per process however many DwOutput
        /// instances exist.
        /// </summary>
        private static bool DWorkflowStarted
        {
            get;
            set;
        }

        private IImageProcessor _imageProcessor;

        public class FileList
        {
            public string PrintFile;
            public string OriginalFile;
            public int Quantity;
            public string Backprint;
            public string PhotoDate;
            public double ProdWidthIn;
            public double ProdHeightIn;
            public AdjustValuesEventArgs AdjustValues;
            /// <summary>
            /// Backprint and OriginalFile are not set here; callers assign them after construction,
            /// otherwise the backprint stays null and none is sent.
            /// </summary>
            public FileList(string printfile, int qty, double prodWidthIn, double prodHeightIn, AdjustValuesEventArgs adjustValues, string photoDate)
            {
                this.PrintFile = printfile;
                this.Quantity = qty;
                
                this.ProdWidthIn = prodWidthIn;
                this.ProdHeightIn = prodHeightIn;
                this.AdjustValues = adjustValues;
                this.PhotoDate = photoDate;
            }
        }

        /// <summary>
        /// maxFileSize is accepted but not stored. A null dealer name falls back to a fixed
        /// default, which JobOrder later cuts to 32 characters.
        /// </summary>
        public DwOutput(IImageProcessor imageProcessor, int machineNumber, string port, string dealername, string ip, string dbPath, bool dTfs, string tempFolder, decimal? maxFileSize)
        {
            _ipAddress = ip;
            _dbPath = dbPath;
            _tempFolder = tempFolder;
            _dTfs = dTfs;
            _dealerName = dealername;
            _machineNumber = machineNumber;
            _port = port;
            if (_dealerName == null)
                _dealerName = "Ralreno";

            _imageProcessor = imageProcessor;
        }

        /// <summary>
        /// Deletes every queued local batch with a number above zero and returns how many numbers
        /// were found, even if a delete stopped early. Returns 0 when the connection fails.
        /// </summary>
        public int Cleanup()
        {
            IntPtr batchcount = IntPtr.Zero;

            lock (DwLock)
            {
                string msg;
                if (Connect(_dbPath, _machineNumber, out msg))
                {
                    int[] jobs = RequestLocalBatches(ref batchcount).Where(batch => batch > 0).ToArray();
                    if (jobs.Length > 0)
                    {
                        DestroyBatches(jobs.ToArray());
                    }
                    return jobs.Count();
                }
            }
            return 0;
        }

        /// <summary>
        /// Resends queued local batches. The count returned is of batches found, not of batches
        /// sent successfully.
        /// </summary>
        public int PrintLocal()
        {
            IntPtr batchcount = IntPtr.Zero;

            lock (DwLock)
            {
                string msg;
                if (Connect(_dbPath, _machineNumber, out msg))
                {
                    int[] jobs = RequestLocalBatches(ref batchcount).Where(batch => batch > 0).ToArray();
                    if (jobs.Length > 0)
                    {
                        PrintBatches(jobs);
                    }
                    return jobs.Count();
                }
            }
            return 0;
        }

        public int CountLocalBatches()
        {
            int numBatches = 0;
            // Starting size only; GetLocalBatchNumbers replaces the array with a bigger one when
            // the native call reports it is too small.
            int[] batchNumbers = new int[20];

            lock (DwLock)
            {
                int num = GetLocalBatchNumbers(ref batchNumbers);
                if (num > 0)
                {
                    numBatches = batchNumbers.Count(p => p > 0);
                }
            }
            return numBatches;
        }

        /// <summary>
        /// A null reply counts as reachable; only a reply with a non-Success status fails. The
        /// timeout is 30 000 ms.
        /// </summary>
        private static bool CheckServer(string ipAddress, out string msg)
        {
            Ping pingSender = new Ping();
            PingReply reply = pingSender.Send(ipAddress, 30 * 1000);

            if (reply != null && reply.Status != IPStatus.Success)
            {
                msg = "Dworkflow server not reachable";
                return false;
            }

            msg = null;
            return true;
        }

        /// <summary>
        /// Ping first, outside the lock, so a server that cannot be reached does not hold up other
        /// callers waiting for DwLock.
        /// </summary>
        public bool Print(AgfaOrder agfaOrder, string orderNumber, out string msg)
        {
            if (!CheckServer(_ipAddress, out msg))
                return false;

            lock (DwLock)
            {
                if (!Connect(_dbPath, _machineNumber, out msg))
                    return false;

                OpenUp();

                OnAgfaProgress("Sending order...");
                // Connect leaves msg empty on success, so this only returns when a message is left
                // over.
                if (!string.IsNullOrEmpty(msg))
                    return false;

                // On failure every local batch is destroyed and the workflow is stopped, so
                // nothing half-built is resent later by PrintLocal.
                if (!Print(agfaOrder: agfaOrder, send: true, msg: out msg))
                {
                    CleanBatches();
                    CloseDown();
                    OnAgfaProgress("Error " + msg);
                    return false;
                }

                OnAgfaProgress("Sent order");
            }
            return true;
        }

        /// <summary>
        /// Returns null with msg set when the temp folder is empty, the paper width is zero, there
        /// are no images, a size is unknown or does not match, or an image cannot be processed.
        /// </summary>
        public AgfaOrder PrepareOrder(List<FileList> images,
            string orderNumber,
            string customerName,
            string labName,
            int paperWidth,
            int paperSurface,
            int? border,
            out string msg)
        {

            if (string.IsNullOrEmpty(_tempFolder))
            {
                msg = "Invalid temp folder";
                return null;
            }

            if (paperWidth == 0)
            {
                msg = "Invalid paper width";
                return null;
            }

            if (images.Count == 0)
            {
                msg = "No images to print";
                return null;
            }

            var agfaOrder = new AgfaOrder();
            msg = null;

            // paperSurface is cast without a check; a value outside 0..11 passes through as an
            // unnamed PaperType.
            AgfaOrder.PaperType papType = (AgfaOrder.PaperType)paperSurface;

            var jobOrder = new AgfaOrder.JobOrder(paperWidth, 1, papType, border);
            jobOrder.DealerName = _dealerName;

            jobOrder.EnvelopeNumber = orderNumber;
            agfaOrder.batch.OrderNumber = orderNumber;
            // The order always holds one copy; the quantity for each image goes on its JobImage.
            jobOrder.Quantity = 1;

            agfaOrder.batch.JobOrder = jobOrder;
            // The batch default is 1; 2 is written only when the flag is set.
            if (_dTfs)
                agfaOrder.batch.DTfs = 2;

            agfaOrder.batch.CustomerName = customerName;
            agfaOrder.batch.LabName = labName;
            agfaOrder.batch.DataPath = _dbPath;

            var dWorkDirectory = _tempFolder;

            PrintLength.LengthSetting lengthSetting = null;

            foreach (FileList tempFile in images)
            {
                // The length setting is taken from the first image only and used for every image
                // that follows, so all images in one order are assumed to be the same size.
                if (lengthSetting == null)
                    lengthSetting = PrintLength.GetPrintLength(AgfaPapers.WidthMm(tempFile.ProdWidthIn), AgfaPapers.WidthMm(tempFile.ProdHeightIn), paperWidth);
                if (lengthSetting == null)
                {
                    msg = "Invalid paper size";
                    return null;
                }

                if (!lengthSetting.IsValid)
                {
                    msg = String.Format("Mismatched paper size: {0}", paperWidth);
                    return null;
                }

                AgfaOrder.Image image;
                Size size = new Size(tempFile.ProdWidthIn, tempFile.ProdHeightIn);
                // Shrink images are processed with crop set to true; later the whole order is
                // switched to Fit.
                if (lengthSetting.IsShrink)
                {
                    image = AddImage(tempFile.PrintFile, dWorkDirectory, size, tempFile.AdjustValues, tempFile.PhotoDate, true);
                }
                else
                {
                    image = AddImage(tempFile.PrintFile, dWorkDirectory, size, tempFile.AdjustValues, tempFile.PhotoDate, false);
                }

                if (image == null)
                {
                    msg = "Image error";
                    return null;
                }


                var jobImage = new AgfaOrder.JobImage(image, tempFile.Quantity, tempFile.Backprint, lengthSetting.Length);
                jobImage.Image = image;

                jobOrder.JobImages.Add(jobImage);
            }

            if (lengthSetting != null && lengthSetting.IsShrink)
                jobOrder.FitFill = AgfaOrder.AgfaFitFill.Fit;

            return agfaOrder;
        }

        /// <summary>
        /// Same clean-up as DestroyBatches, but errors are ignored and no connection is made here;
        /// this relies on one already being open.
        /// </summary>
        private void CleanBatches()
        {
            int[] batchNumbers = new int[20];
            int num = GetLocalBatchNumbers(ref batchNumbers);
            if (num > 0)
            {
                foreach (var i in batchNumbers.Where(p => p > 0).ToArray())
                {
                    // Always false after the Where filter; kept only as a guard.
                    if (i <= 0) continue;
                    IntPtr localbatch = IntPtr.Zero;
                    DllInvoke.LoadLocalBatch(i, ref localbatch);
                    if (localbatch != IntPtr.Zero)
                    {
                        DllInvoke.DestroyBatch(ref localbatch);
                    }
                }

            }
        }

        /// <summary>
        /// Polls every 500 ms until no local batches are left, with no limit on retries.
        /// </summary>
        private void WaitForLocal()
        {
            int[] batchNumbers = new int[10];
            IntPtr count;
            int retries = 0;

            do
            {
                retries++;
                System.Threading.Thread.Sleep(500);
                DllInvoke.GetLocalBatchNumbers(batchNumbers, out count);
            } while (count != IntPtr.Zero);
        }

        private void OpenUp()
        {
            if (!DWorkflowStarted)
            {
                if (DllInvoke.StartCK() == DllInvoke.General.Ok)
                {
                    DWorkflowStarted = true;
                }
            }
        }

        private void CloseDown()
        {
            if (DWorkflowStarted)
            {
                if (DllInvoke.StopCK() == DllInvoke.General.Ok)
                {
                    DWorkflowStarted = false;
                }
            }
        }

        /// <summary>
        /// Returns batch info
        /// </summary>        
        /// <param name="batches">max 20 batches raturned</param>
        /// <returns>Number of batches in queue</returns>
        private int GetLocalBatchNumbers(ref int[] batches)
        {
            IntPtr count = IntPtr.Zero;

            try
            {
                // When the buffer is too small, it grows to the reported count plus one and the
                // call is made again.
                if (DllInvoke.GetLocalBatchNumbers(batches, out count) == DllInvoke.General.ErrBufferToSmall)
                {
                    batches = new int[count.ToInt32() + 1];
                    return GetLocalBatchNumbers(ref batches);
                }
            }
            catch (Exception)
            {
                // The original exception is dropped; callers see only this message.
                throw new Exception("GetLocalBatch Error");
            }
            
            return count.ToInt32();
        }

        /// <summary>
        /// Returns a length in mm. If one side already equals the paper width, the other side is
        /// the length. Otherwise the paper width is scaled by the long-to-short ratio, for example
        /// paper 152 with a 6x9 image gives (int)(152*1.5)=228.
        /// </summary>
        private int GetPrintLength(double formatWidth, double formatLength, int paperWidth)
        {
            int length = AgfaPapers.WidthMm(formatLength);
            int width = AgfaPapers.WidthMm(formatWidth);
            if (width == paperWidth)
                return length;

            if (length == paperWidth)
                return width;

            int num;
            if (formatWidth > formatLength)
            {
                num = (int)(paperWidth * (formatWidth / formatLength));
            }
            else
            {
                num = (int)(paperWidth * (formatLength / formatWidth));
            }
            return num;
        }

        private int[] RequestLocalBatches(ref IntPtr batchcount)
        {
            var jobs = new int[20];
            batchcount = new IntPtr(GetLocalBatchNumbers(ref jobs));
            return jobs;
        }

        /// <summary>
        /// Repeating: LoadLocalBatch
        ///            DestroyBatch
        /// </summary>
        private bool DestroyBatches(int[] jobs)
        {
            var ret = true;
            foreach (var jb in jobs)
            {
                IntPtr localbatch = IntPtr.Zero;
                if ((DllInvoke.LoadLocalBatch(jb, ref localbatch) == DllInvoke.General.Ok) && (localbatch != IntPtr.Zero))
                {
                    // DWorkflow
                    DllInvoke.General general = DllInvoke.DestroyBatch(ref localbatch);
                    if (general == DllInvoke.General.Ok)
                        continue;
                    if (general == DllInvoke.General.ErrNoBmcBatch)
                    {
                        if (DllInvoke.UnrequestBatch(ref localbatch) == DllInvoke.General.Ok)
                            continue;

                        ret = false;
                        break;
                    }

                    ret = false;
                    break;
                }
                // Reached only when loading failed or gave a null handle; each success above uses
                // continue.
                ret = false;
                break;
            }

            return ret;
        }

        /// <summary>
        /// Repeating: LoadLocalBatch
        ///            SendBatch
        /// </summary>
        private bool PrintBatches(int[] jobs)
        {
            var ret = true;
            foreach (var jb in jobs)
            {
                IntPtr localbatch = IntPtr.Zero;
                if ((DllInvoke.LoadLocalBatch(jb, ref localbatch) == DllInvoke.General.Ok) && (localbatch != IntPtr.Zero))
                {
                    // DWorkflow
                    DllInvoke.General general = DllInvoke.SendBatch(ref localbatch);
                    if (general == DllInvoke.General.Ok)
                        continue;
                    if (general == DllInvoke.General.ErrNoBmcBatch)
                    {
                        if (DllInvoke.UnrequestBatch(ref localbatch) == DllInvoke.General.Ok)
                            continue;

                        ret = false;
                        break;
                    }

                    ret = false;
                    break;
                }
                ret = false;
                break;
            }

            return ret;
        }

        /// <summary>
        /// Output goes to destFolder/name.jpg and the thumbnail to name_thumb.jpg; a name already
        /// taken gets the first free number, e.g. name(1).jpg and name(1)_thumb.jpg.
        /// </summary>
        private AgfaOrder.Image AddImage(string filename, string destFolder, Size size, AdjustValuesEventArgs adjustValues, string photoDate, bool crop)
        {
            if (!File.Exists(filename))
                return null;

            FileData fileData;

            string fname = Path.GetFileNameWithoutExtension(filename);
            var outName = FileHelper.GetUniqueFile(Path.Combine(destFolder, fname + ".jpg"));
            var tFname = Path.GetFileNameWithoutExtension(outName) + "_thumb.jpg";

            tFname = Path.Combine(destFolder, tFname);

            fileData = _imageProcessor.ProcessImage(filename, outName, adjustValues, size, crop);
            if (fileData == null || fileData.Filename == null)
                return null;

            // The processor may pick a different output path; the path it returns is the one used.
            outName = fileData.Filename;

            try
            {
                // If the thumbnail fails, the image is still added, with a thumbnail path that may
                // not exist.
                _imageProcessor.GenerateThumbAndCopy(outName, tFname);
            }
            catch (Exception)
            {
            }

            return new AgfaOrder.Image(outName, tFname, photoDate);
        }

        private bool Connect(string dataPath, int machineNumber, out string msg)
        {
            // Static, so every instance shares the last IP address set.
            Connection.IpAddress = _ipAddress;

            msg = "";
            if (DllInvoke.SetPathOptions(dataPath) != DllInvoke.General.Ok)
            {
                msg = "SetPathOptions";
                return false;
            }
            if (DllInvoke.SetConnectionOptions() != DllInvoke.General.Ok)
            {
                msg = "SetConnectionOptions";
                return false;
            }
            if (DllInvoke.SetClientOptions(machineNumber) != DllInvoke.General.Ok)
            {
                msg = "SetClientOptions";
                return false;
            }
            msg = CheckConnection();
            if (msg != null)
            {
                return false;
            }

            return true;
        }

        private static string CheckConnection()
        {
            if (DllInvoke.CheckConnection(5) != DllInvoke.General.Ok)
            {
                return "Could not connect to DWorkflow server";
            }

            return null;
        }

        /// <summary>
        /// On success msg is "". With send set to false it always returns false and msg is
        /// "SaveBatch".
        /// </summary>
        private bool Print(AgfaOrder agfaOrder, bool send, out string msg)
        {
            IntPtr batchhandle = IntPtr.Zero;

            var btch = agfaOrder.batch;
            var res = DllInvoke.CreateBatch(btch, out batchhandle);

            if (res != DllInvoke.General.Ok)
            {
                msg = "CreateBatch: " + res.ToString();
                return false;
            }

            if (!String.IsNullOrWhiteSpace(btch.LabName))
            {
                if (DllInvoke.SetBatchDealerName(batchhandle, btch.LabName) != DllInvoke.General.Ok)
                {
                    msg = "SetBatchDealerName";
                    return false;
                }
            }

            //JobOrder
            AgfaOrder.JobOrder jobOrder = btch.JobOrder;
            if (jobOrder == null)
            {
                msg = "jobOrder";
                return false;
            }

            //Create job
            IntPtr joborderhandle = IntPtr.Zero;
            if (DllInvoke.AddOrderJob(batchhandle, jobOrder, out joborderhandle) != DllInvoke.General.Ok)
            {
                msg = "AddOrderJob";
                return false;
            }

            if (!String.IsNullOrEmpty(btch.OrderNumber))
            {
                //Order info
                if (DllInvoke.SetOrderNumber(batchhandle, btch.OrderNumber) != DllInvoke.General.Ok)
                {
                    msg = "SetOrderNumber";
                    return false;
                }
            }

            //Create job
            if (DllInvoke.SetJobPrintWidth(joborderhandle, jobOrder.PrintWidth)
                != DllInvoke.General.Ok)
            {
                msg = "SetJobPrintWidth";
                return false;
            }
            // The job is finished before the image jobs are added; joborderhandle is still passed
            // to CleanUp after this.
            DllInvoke.FinishJob(ref joborderhandle);

            //SetOrderdTfs
            if (DllInvoke.SetOrderdTfs(batchhandle, btch.DTfs)
                != DllInvoke.General.Ok)
            {
                msg = "SetOrderdTfs";
                return false;
            }

            if (!String.IsNullOrEmpty(jobOrder.EnvelopeNumber))
            {
                //Envelope
                if (DllInvoke.SetOrderEnvelopeNumber(batchhandle, jobOrder.EnvelopeNumber)
                    != DllInvoke.General.Ok)
                {
                    msg = "SetOrderEnvelopeNumber";
                    return false;
                }
                //Reference
                if (DllInvoke.SetOrderReference(batchhandle, jobOrder.EnvelopeNumber) != DllInvoke.General.Ok)
                {
                    msg = "SetOrderReference";
                    return false;
                }
            }
            if (!String.IsNullOrEmpty(btch.CustomerName))
            {
                if (DllInvoke.SetOrderCustomerLastName(batchhandle, btch.CustomerName)
                    != DllInvoke.General.Ok)
                {
                    msg = "SetOrderCustomerLastName";
                    return false;
                }
            }

            int count = jobOrder.JobImages.Count;
            int current = 0;

            var imageHandles = new List<IntPtr>();

            foreach (AgfaOrder.JobImage image in jobOrder.JobImages)
            {
                current++;
                OnAgfaProgress($"Sending image {current}/{count}");

                IntPtr imagehandle;
                if (DllInvoke.AddImage(batchhandle, image.Image, out imagehandle) != DllInvoke.General.Ok)
                {
                    msg = "AddImage";
                    return false;
                }

                imageHandles.Add(imagehandle);

                IntPtr imagejobhandle;
                if (DllInvoke.AddImageJob(imagehandle, ((int)jobOrder.PaperSurface), jobOrder.PrintWidth, jobOrder.Quantity, out imagejobhandle) != DllInvoke.General.Ok)
                {
                    // Removes only the current image, not images added earlier in this loop.
                    CleanUp(batchhandle, imagehandle, joborderhandle);
                    msg = "AddImageJob";
                    return false;
                }

                // For every image set the print length.
                {
                    if (DllInvoke.SetJobPrintLength(imagejobhandle, image.PrintLength) != DllInvoke.General.Ok)
                    {
                        CleanUp(batchhandle, imagehandle, joborderhandle);
                        msg = "SetJobPrintLength";
                        return false;
                    }
                }

                // The failure paths for fit and fill do not call CleanUp, unlike the other image
                // steps.
                if (jobOrder.FitFill == AgfaOrder.AgfaFitFill.Fit)
                {
                    if (DllInvoke.SetImageFitFill(imagehandle, (int)jobOrder.FitFill) != DllInvoke.General.Ok)
                    {
                        msg = "SetImageFitFill";
                        return false;                        
                    }                        
                }

                if (!String.IsNullOrEmpty(image.Backprint))
                {
                    if (DllInvoke.SetImageJobBackprint(imagejobhandle, image.Backprint) != DllInvoke.General.Ok)
                    {
                        CleanUp(batchhandle, imagehandle, joborderhandle);
                        msg = "SetJobBackprint";
                        return false;
                    }
                }
                if (DllInvoke.SetImageJobPrintsRequested(imagejobhandle, image.Quantity) != DllInvoke.General.Ok)
                {
                    CleanUp(batchhandle, imagehandle, joborderhandle);
                    msg = "SetImageJobPrintsRequested";
                    return false;
                }
                
                // A null or zero border leaves the server default in place.
                if (jobOrder.Border.HasValue && jobOrder.Border > 0)
                {
                    if (DllInvoke.SetImageJobBorder(imagejobhandle, jobOrder.Border.Value) != DllInvoke.General.Ok)
                    {
                        CleanUp(batchhandle, imagehandle, joborderhandle);
                        msg = "SetImageJobBorder";
                        return false;
                    }
                }
                if (send)
                {
                    if (DllInvoke.SendImage(imagehandle, 5) != DllInvoke.General.Ok)
                    {
                        CleanUp(batchhandle, imagehandle, joborderhandle);
                        msg = "SendImage failed:  filename= " + Path.GetFileName(image.Image.FileName);
                        return false;
                    }
                }
            }

            if (send)
            {
                // Send batch
                var general = DllInvoke.SendBatch(ref batchhandle);
                if (general != DllInvoke.General.Ok)
                {
                    msg = "SendBatch " + general.ToString();
                    return false;
                }
            }
            else
            {
                msg = "SaveBatch";
                return false;
            }

            msg = "";
            return true;
        }

        private void CleanUp(IntPtr batchhandle, IntPtr imageHandle, IntPtr jobHandle)
        {
            if (DllInvoke.CheckConnection() == DllInvoke.General.Ok)
            {
                if (jobHandle != IntPtr.Zero)
                {
                    DllInvoke.RemoveJob(ref jobHandle);
                }

                if (imageHandle != IntPtr.Zero)
                {
                    DllInvoke.RemoveImage(batchhandle, ref imageHandle);
                }

                DllInvoke.DestroyBatch(ref batchhandle);
            }
        }

        /// <summary>
        /// Overload that removes every image handle collected; not called in this file.
        /// </summary>
        private void CleanUp(IntPtr batchhandle, List<IntPtr> imageHandles, IntPtr jobHandle)
        {
            if (DllInvoke.CheckConnection() == DllInvoke.General.Ok)
            {
                if (jobHandle != IntPtr.Zero)
                {
                    DllInvoke.RemoveJob(ref jobHandle);
                }

                foreach (var ih in imageHandles)
                {
                    var imageHandle = ih;
                    if (imageHandle != IntPtr.Zero)
                    {
                        DllInvoke.RemoveImage(batchhandle, ref imageHandle);
                    }
                }

                DllInvoke.DestroyBatch(ref batchhandle);
            }
        }

        /// <summary>
        /// The handler is copied first, so a subscriber that unsubscribes at the same moment cannot
        /// cause a null call.
        /// </summary>
        protected virtual void OnAgfaProgress(string message, bool success = true)
        {
            var handler = AgfaProgress;
            if (handler != null)
                handler(this, new AgfaEventArgs() { message = message, success = success });
        }

        public event AgfaProgressDel AgfaProgress;
    }
}
