/*
 * Builds Noritsu hot folder print orders from lists of jobs and writes them out, reporting each
 * outcome through PrintStatusEvent. PrintJobList parses each job's channel into a surface code and
 * a paper width, then makes one frame per TIFF image. Frames are split into two orders: one uses
 * the configured paper fitting, and the other is fixed to BackPrintSet and holds frames flagged
 * IsShrink. Each order that has frames goes through Print, which gets a numbered folder, copies
 * the images, adds backprint text when an id is configured, writes the order and can add a trigger
 * file. The _sSurface field is shared state that PrintJobList reassigns for every job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BackPrint2;
using ColorConvert;
using ImageInterfaces.ColorConvert;
using NoritsuHFOutput;
using static NoritsuHFOutput.NoritsuHf;
using MeldaNia;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;

namespace Output.NoritsuHF
{
    class NoritsuHotFolder
    {
        public event EventHandler<PrintingSuccess> PrintStatusEvent;
        readonly string _minilabname;
        readonly ProfileSettings _profileSettings;
        /// <summary>
        /// Not readonly because PrintJobList overwrites it for each job before any frame is built,
        /// so the constructor value is replaced whenever the job list is non-empty.
        /// </summary>
        SSurface _sSurface;

        public NoritsuHotFolder(string minilabname, SSurface hfSurface, ProfileSettings profileSettings)
        {
            _minilabname = minilabname;
            _profileSettings = profileSettings;
            _sSurface = hfSurface;
        }

        /// <summary>
        /// Any exception while loading the settings yields null rather than propagating, so callers
        /// must check for null before passing the result to PrintJobList.
        /// </summary>
        public async Task<NoritsuHfSettings> GetSettingsAsync()
        {
            OMInterfaces.MinilabInterfaces.INoritsuHotFolder noritsuHotFolder = new NoritsuHfData();
            try
            {
                return await noritsuHotFolder.NoritsuHFAllSettingsAsync(_minilabname);
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Stops with NotPrinted at the first job whose channel is malformed, and then nothing is
        /// written, including frames already built from earlier jobs. A frame whose print length
        /// cannot be set is only reported and skipped, and the run goes on.
        /// </summary>
        public async Task<SuccessStatus> PrintJobList(List<RalrenoJob> jobs, string outFolder, BackprintInputs backprintInputs,
            NoritsuHfSettings noritsuHfSettings, bool printBorder)
        {
            HfOrder hfOrder = new HfOrder(backprintInputs.Ordernumber)
            {
                DeleteImage = noritsuHfSettings.deleteimage,
                CmsFlag = noritsuHfSettings.cmsflag
            };
            if (noritsuHfSettings.noritsuPageFitting.HasValue)
                hfOrder.PaperFitting = (SPaperFitting)noritsuHfSettings.noritsuPageFitting.Value;

            // Takes the same delete and CMS flags as the first order, but its fitting is always
            // BackPrintSet; only frames flagged IsShrink are added to it.
            HfOrder hfOrder2 = new HfOrder(backprintInputs.Ordernumber)
            {
                DeleteImage = noritsuHfSettings.deleteimage,
                CmsFlag = noritsuHfSettings.cmsflag
            };
            hfOrder2.PaperFitting = SPaperFitting.BackPrintSet;


            List<RalrenoJob> processedJobs = new List<RalrenoJob>();
            List<RalrenoJob> processedJobs2 = new List<RalrenoJob>();
            // Each order keeps its own counter, so frame numbers in both orders start at 1.
            int framenum = 0;
            int framenum2 = 0;

            foreach (var ralrenoJob in jobs)
            {
                // The channel must be "surface:width"; for example "3:152" gives the Lustre
                // surface and a width of 152, while "3" or "3:152:x" fails this length check.
                var channelSplit = ralrenoJob.JobChannel.Channel.Split(':');
                if (channelSplit.Length != 2)
                {
                    OnStatusEvent(SuccessStatus.NotPrinted, "Invalid channel", jobs.GetSafeIndex(ralrenoJob));
                    return SuccessStatus.NotPrinted;
                }
                if (!int.TryParse(channelSplit[1], out int width))
                {
                    OnStatusEvent(SuccessStatus.NotPrinted, "Invalid paper width", jobs.GetSafeIndex(ralrenoJob));
                    return SuccessStatus.NotPrinted;
                }

                string surface = channelSplit[0];
                if (string.IsNullOrWhiteSpace(surface))
                {
                    OnStatusEvent(SuccessStatus.NotPrinted, "Invalid surface", jobs.GetSafeIndex(ralrenoJob));
                    return SuccessStatus.NotPrinted;
                }

                // Any code other than 2, 3 or 4, for example "1", falls back to Glossy.
                switch (surface)
                {
                    case "2":
                        _sSurface = SSurface.Standard;
                        break;
                    case "3":
                        _sSurface = SSurface.Lustre;
                        break;
                    case "4":
                        _sSurface = SSurface.GlossMatt;
                        break;
                    default:
                        _sSurface = SSurface.Glossy;
                        break;
                }

                // The border stays null when printBorder is false, so the configured border is
                // ignored.
                double? border = null;
                if (printBorder)
                    border = noritsuHfSettings.border;

                // Only TIFF images are printed; images in other formats are skipped without a
                // status event.
                foreach (var job in ralrenoJob.Imagelist.Where(p => p.ImageFormat == OMInterfaces.Enums.FileFormat.Tiff))
                {
                    string imageFilename = job.ImageFilename;


                    SImageFormat imageFormat = SImageFormat.tiff8;

                    double widthIn = ralrenoJob.WidthIn;
                    double heightIn = ralrenoJob.HeightIn;

                    HfFrame hfFrame = new HfFrame(job.ImageFilename, ralrenoJob.Name, job.Filenameshort, imageFormat, width, widthIn, heightIn, border, job.Quantity, _sSurface, job.AdjustValues, job.PhotoDate);

                    // When this fails, a status event is raised and only this image is skipped;
                    // the rest of the job is still processed.
                    if (!hfFrame.SetPrintLength())
                    {
                        OnStatusEvent(SuccessStatus.NotPrinted,
                            $"Invalid print size setting does not match {hfFrame.PaperWidthMm} or {hfFrame.PaperLength}  ",
                            jobs.GetSafeIndex(ralrenoJob));
                        continue;
                    }

                    if (hfFrame.IsShrink)
                    {
                        framenum2++;
                        hfFrame.FrameNum = $"{framenum2}";
                        hfOrder2.Frames.Add(hfFrame);
                        // Contains stops a job from being listed twice when several of its images
                        // become frames; a job can be in both lists if its frames are split
                        // between the orders.
                        if (!processedJobs2.Contains(ralrenoJob))
                            processedJobs2.Add(ralrenoJob);
                    }
                    else
                    {
                        framenum++;
                        hfFrame.FrameNum = $"{framenum}";
                        hfOrder.Frames.Add(hfFrame);
                        if (!processedJobs.Contains(ralrenoJob))
                            processedJobs.Add(ralrenoJob);
                    }
                }
            }


            // Reached when every image was either not a TIFF or failed SetPrintLength.
            if (hfOrder.Frames.Count == 0 && hfOrder2.Frames.Count == 0)
            {
                OnStatusEvent(SuccessStatus.NotPrinted, "Nothing to print");
                return SuccessStatus.NotPrinted;
            }

            if (hfOrder.Frames.Count > 0)
            {
                // If the first order fails, the second is never attempted; if the second fails,
                // the first has already been written to its folder.
                bool printStat = await Print(outFolder, hfOrder, processedJobs, backprintInputs, noritsuHfSettings.backprintid, noritsuHfSettings.maxFileSize, noritsuHfSettings.TriggerTxt);
                if (printStat == false)
                    return SuccessStatus.NotPrinted;
            }

            if (hfOrder2.Frames.Count>0)
            {
                bool printStat = await Print(outFolder, hfOrder2, processedJobs2, backprintInputs, noritsuHfSettings.backprintid, noritsuHfSettings.maxFileSize, noritsuHfSettings.TriggerTxt);
                if (printStat == false)
                    return SuccessStatus.NotPrinted;
            }

            // A Printed event is raised for every input job, even one whose frames were skipped,
            // and its count sums the quantities of all of the job's images, not only the TIFFs.
            foreach (var ralrenoJob in jobs)
            {
                string msg = $"Printed {ralrenoJob.Imagelist.Sum(p => p.Quantity)}";
                OnStatusEvent(SuccessStatus.Printed, msg, jobs.GetSafeIndex(ralrenoJob));
            }

            return SuccessStatus.Printed;

        }

        async Task<bool> Print(string outFolder, HfOrder hfOrder, List<RalrenoJob> jobs, BackprintInputs backprintInputs, Guid? backprintId, double? maxImageSize, bool triggerTxt)
        {
            string msg;
            // When profile settings are set, the order's CMS flag is cleared, overriding the value
            // that came from the hot folder settings.
            if (_profileSettings.IsSet)
                hfOrder.CmsFlag = false;

            IImageProcessor imageProcessor = new ImageProcessor(_profileSettings, maxImageSize);
            NoritsuHFOutput.NoritsuHf noritsuHf = new NoritsuHFOutput.NoritsuHf(outFolder, imageProcessor);

            (string fullpath, int number) result;
            try
            {
                result = await noritsuHf.GetFolder(backprintInputs.Ordernumber);
            }
            catch (Exception exception)
            {
                OnStatusEvent("There was an error getting folder", exception);
                return false;
            }

            // The folder number is appended to the JobID before the path is checked, so the ID
            // changes even when the empty-path check that follows fails.
            hfOrder.JobID += result.number.ToString();
            if (string.IsNullOrEmpty(result.fullpath))
            {
                msg = "Invalid folder";
                OnStatusEvent(SuccessStatus.NotPrinted, msg);
                return false;
            }

            try
            {
                if (!noritsuHf.CopyFiles(result.fullpath, hfOrder, maxImageSize))
                {
                    msg = "Cannot copy files";
                    OnStatusEvent(SuccessStatus.NotPrinted, msg);
                    return false;
                }
            }
            catch (System.IO.FileNotFoundException e)
            {
                OnStatusEvent(SuccessStatus.NotPrinted, e.Message);
                return false;
            }
            catch (ColorConvertException e)
            {
                OnStatusEvent(SuccessStatus.NotPrinted, e.Message);
                return false;
            }
            catch (Exception e)
            {
                OnStatusEvent(SuccessStatus.NotPrinted, e.Message);
                return false;
            }

            // Backprint text is added only after the images have been copied, and only when a
            // backprint id is configured.
            if (backprintId != null)
                GetBackPrints(hfOrder, (Guid)backprintId, backprintInputs);

            (string copiedfolder, string message) r = noritsuHf.Print(result.fullpath, hfOrder);
            // A null copied folder signals failure, and the returned message is passed on in the
            // status event.
            if (r.copiedfolder == null)
            {
                OnStatusEvent(SuccessStatus.NotPrinted, r.message);
                return false;
            }

            // Sums the quantities of the jobs given to this order only, so each of the two orders
            // reports its own total.
            int totalPrinted = jobs.Sum(ralrenoJob => ralrenoJob.Imagelist.Sum(p => p.Quantity));
            msg = $"Printed {totalPrinted}";
            if (triggerTxt)
            {
                QuickServer.WriteTriggerTxtFile(r.copiedfolder, 5);
                msg += " + Quicksilver";
            }

            OnStatusEvent(SuccessStatus.Printed, msg);
            return true;
        }


        /// <summary>
        /// Fills in backprint lines for every frame in the order, using the frame's job name, file
        /// name, photo date and index flag.
        /// </summary>
        void GetBackPrints(HfOrder hfOrder, Guid backprintId, BackprintInputs backprintInputs)
        {
            BackprintText backprintText = new BackprintText(backprintId, backprintInputs);

            foreach (var frame in hfOrder.Frames)
            {
                List<string> backs = backprintText.BackPrintText(frame.JobName, frame.FileName, frame.PhotoDate, frame.isIndex);
                // Text is applied only when exactly two lines come back, and a null line leaves
                // that frame's existing backprint value as it is.
                if (backs.Count == 2)
                {
                    if (backs[0] != null)
                        frame.BackPrint1 = backs[0];
                    if (backs[1] != null)
                        frame.BackPrint2 = backs[1];
                }
            }
        }

        /// <summary>
        /// Always reports NotPrinted with the exception attached; the jobItem argument is accepted
        /// but never copied into the event.
        /// </summary>
        void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
        {
            PrintingSuccess printingSuccess = new PrintingSuccess
            {
                Message = msg,
                Status = SuccessStatus.NotPrinted,
                ExceptionError = ex
            };

            PrintStatusEvent?.Invoke(this, printingSuccess);
        }

        /// <summary>
        /// Carries the given status and job index to subscribers; when nothing is subscribed, the
        /// event is simply not raised.
        /// </summary>
        void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            PrintingSuccess printingSuccess = new PrintingSuccess
            {
                Message = msg,
                Status = successStatus,
                JobItem = jobItem
            };

            PrintStatusEvent?.Invoke(this, printingSuccess);
        }
    }
}
