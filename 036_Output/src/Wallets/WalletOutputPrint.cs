/*
 * Turns the jobs of a print item into wallet prints. It looks up wallet page settings by each
 * job's channel and checks the job's product size against the wallet product, asking the operator
 * when they differ. It then switches the job to the wallet page size and renders each printable
 * image into a wallet file in the output folder. The first failure sets a status on that job and
 * stops with false. Only when every job succeeds is the item's job list replaced by the wrapped
 * jobs, each marked as printing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ColorConvert;
using MeldaNia;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMInterfaces.Wallet;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;

namespace Output.Wallets
{
    internal sealed class WalletOutputPrint
    {
        private readonly string _minilabName;
        private readonly IPrinterStatusManage _printerStatusManage;
        /// <summary>
        /// Used both by GetMinilabData and for the per-channel page lookup in ProcessImages.
        /// </summary>
        private readonly IWalletData _walletData = new WalletData();

        public WalletOutputPrint(string minilabName,  IPrinterStatusManage printerStatusManage)
        {
            _minilabName = minilabName;
            _printerStatusManage = printerStatusManage;
        }

        public async Task<WalletSettings> GetMinilabData()
        {
            return await _walletData.GetWalletDataAsync(_minilabName);
        }

        /// <summary>
        /// Returns false at the first failing job or image without undoing work already done; files
        /// already written stay in outFolder. The JobList is replaced only when true is returned.
        /// </summary>
        public bool ProcessImages(PrintItem printOutputse, string outFolder)
        {
            var jobs = new List<RalrenoJob>();
            // Shared across all jobs of the call and compared case-insensitively on the full path,
            // so names are unique for the whole print item.
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var j in printOutputse.JobList)
            {
                var job = new RalrenoJob(j);
                jobs.Add(job);
                var channel = job.JobChannel.Channel;
                // Looked up by the print item's minilab name, not the one given to the
                // constructor.
                var walletParams = _walletData.GetWalletPage(printOutputse.MinilabName, channel);

                if (walletParams is null)
                {
                    OnStatus( job, "Invalid Wallet setup data", SuccessStatus.NonFatalError);
                    return false;
                }

                // A non-empty channel in the wallet setup replaces the job's own channel.
                if (!string.IsNullOrEmpty(walletParams.Channel))
                {
                    job.JobChannel.Channel = walletParams.Channel;
                }
                // Always called with clicked true, so a mismatch opens the operator dialog.
                // Declining leaves the Clicked status.
                if (!CheckSize(job, walletParams.ProdWidth, walletParams.ProdHeight, job.WidthIn, job.HeightIn, true))
                {
                    OnStatus(job, "Mismatched size", SuccessStatus.Clicked);
                    return false;
                }

                // The page size replaces the product size only after the check, so later steps see
                // the wallet sheet's dimensions.
                job.WidthIn = walletParams.PageWidIn;
                job.HeightIn = walletParams.PageHtIn;

                var cnt = 0;
                // The total counts every entry, including ignored and non-image ones, so progress
                // can end below it, such as 3/5.
                var total = job.Imagelist.Count;
                foreach (var jobImage in job.Imagelist)
                {
                    if (jobImage.ImageFormat == OMInterfaces.Enums.FileFormat.Image && !jobImage.Ignore)
                    {
                        OnStatus(job, $"Processing images {++cnt}/{total}", SuccessStatus.CutLine);

                        // Output files are named after the short file name; a short name repeated
                        // in one run gets a numbered suffix so each image has its own path.
                        var outputName = Path.Combine(outFolder, jobImage.Filenameshort);
                        var suffix = 1;
                        // For example, "IMG.jpg" then "img.JPG" in the same folder: the second
                        // clashes regardless of case and becomes "img_1.JPG"; a third becomes
                        // "img_2…".
                        while (!usedNames.Add(outputName))
                        {
                            outputName = Path.Combine(outFolder, $"{Path.GetFileNameWithoutExtension(jobImage.Filenameshort)}_{suffix++}{Path.GetExtension(jobImage.Filenameshort)}");
                        }
                        try
                        {
                            if (!GetJobImageFile(jobImage, outputName, walletParams))
                            {
                                OnStatus(job, "Wallet image could not be created", SuccessStatus.NonFatalError);
                                return false;
                            }
                        }
                        catch (ColorConvertException ex)
                        {
                            // Color conversion errors show their own message, while memory and
                            // other errors map to fixed coded messages.
                            OnStatus(job, ErrorMessages.GetMessage("Error", ex.Message), ex);
                            return false;
                        }
                        catch (OutOfMemoryException ex)
                        {
        
                            OnStatus(job, ErrorMessages.GetMessage("Error", "W-10178"), ex);
                            return false;
                        }
                        catch (Exception ex)
                        {
                            OnStatus(job, ErrorMessages.GetMessage("Error", "W-10190"), ex);
                            return false;
                        }
                    }
                }
            }

            printOutputse.JobList = jobs;
            foreach (var job in printOutputse.JobList)
            {
                OnStatus(job, "Wallet image setup complete, printing...", SuccessStatus.CutLine);
            }

            return true;
        }

        /// <summary>
        /// The image's file name is overwritten with the result even when it is empty, so a failed
        /// render leaves the image without a file name. On success the folder is updated to match.
        /// </summary>
        private bool GetJobImageFile(JobImage jobImage, string destFileName, WalletParams walletParams)
        {
            IWallet wallet = new ColorConvert.Wallet(new ProfileSettings());
            jobImage.ImageFilename = wallet.GetWalletFile(jobImage.ImageFilename, destFileName, walletParams);
            if (string.IsNullOrEmpty(jobImage.ImageFilename))
            {
                return false;
            }
            else
            {
                jobImage.ImageFolder = Path.GetDirectoryName(jobImage.ImageFilename);
            }

            return true;
        }

        private bool CheckSize(RalrenoJob job, double walletParamsProdWidth, double walletParamsProdHeight, double jobWidthIn, double jobHeightIn, bool clicked = true)
        {
            if (!SizeMatches(walletParamsProdWidth, walletParamsProdHeight, jobWidthIn, jobHeightIn))
            {
                if (clicked)
                {
                    OnStatus(job, "Product size mismatch?", SuccessStatus.CutLine);
                    var message = new StringBuilder();
                    message.AppendLine($"Image file: {job.Name}, Product size: {job.WidthIn}x{job.HeightIn} in");
                    message.AppendLine($" Wallet product size expected: {(double)walletParamsProdWidth}x{(double)walletParamsProdHeight} in");
                    message.AppendLine("The page size is not what was requested.");
                    message.AppendLine(" Click Yes to print,");
                    message.AppendLine(" No to cancel,");

                    // No is the default button, and any result other than Yes rejects the job.
                    switch (MessageBox.Show(message.ToString(), "Page size mis-match", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        case MessageBoxResult.Yes:
                            return true;
                        case MessageBoxResult.No:
                            return false;
                        default:
                            return false;
                    }
                }
                else
                {
                    OnStatus(job, "Product size mismatch", SuccessStatus.NonFatalError);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares sides regardless of orientation, with 0.1 inch tolerance on each. A 2.5x3.5
        /// product matches a 3.5x2.45 job (differences 0 and 0.05), but not a 4x6 job (long side
        /// off by 2.5).
        /// </summary>
        private static bool SizeMatches(double prodWid, double prodHeight, double imageWid, double imageHeight)
        {
            var bigSide = Math.Max(prodWid, prodHeight);
            var smallSide = Math.Min(prodWid, prodHeight);

            var bigSideImage = Math.Max(imageWid, imageHeight);
            var smallSideImage = Math.Min(imageWid, imageHeight);

            if (Math.Abs(bigSide - bigSideImage) > 0.1) return false;

            return Math.Abs(smallSide - smallSideImage) <= 0.1;
        }

        /// <summary>
        /// This overload does not pass the minilab name on to the status manager.
        /// </summary>
        private void OnStatus(RalrenoJob job, string message, Exception ex)
        {
            _printerStatusManage.SetJobStatus(job, message, ex);
        }

        private void OnStatus(RalrenoJob job, string message, SuccessStatus success)
        {
            _printerStatusManage.SetJobStatus(job, message, success, _minilabName);
        }
    }
}
