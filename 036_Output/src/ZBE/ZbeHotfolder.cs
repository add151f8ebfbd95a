/*
 * Writes the images of RalrenoJobs into each job's channel folder, naming each file from the order
 * number, image name and quantity. An ImageProcessor built from the profile settings writes either
 * TIFF or its default output. The first failure stops the whole list and returns PrintError, and
 * files already written stay where they are. Each finished job raises Success with its list
 * position, and a final Success follows the last job.
 */
using BackPrint2;
using ColorConvert;
using MeldaNia;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;
using Notify;
using OMInterfaces.Enums;
using OMInterfaces;
using OMPrintInterfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace Output.ZBE
{
    public class ZbeHotfolder
    {
        private readonly IImageProcessor _imageprocessor;

        public event EventHandler<PrintingSuccess> PrintStatusEvent;

        public ZbeHotfolder(ProfileSettings profileSettings)
        {
            _imageprocessor = new ImageProcessor(profileSettings);
        }

        public SuccessStatus PrintJobList(List<RalrenoJob> jobs, bool writeTiff, BackprintInputs backprintInputs)
        {
            foreach (var ralrenoJob in jobs)
            {
                var channel = ralrenoJob.JobChannel;
                // A missing channel folder is created, and a failure to create it aborts all
                // remaining jobs.
                if (!Directory.Exists(channel.Channel))
                {
                    try
                    {
                        FileHelper.DirectoryCreate(channel.Channel);
                    }
                    catch (Exception e)
                    {
                        OnStatusEvent("Error encountered due to missing folder " + e.Message, e);
                        return SuccessStatus.PrintError;
                    }
                }

                foreach (var jobImage in ralrenoJob.Imagelist)
                {
                    // Only non-ignored image entries are written, the same filter the order
                    // conversion uses.
                    if (jobImage.ImageFormat == FileFormat.Image && !jobImage.Ignore)
                    {
                        var filename = WorkstreamFileName(ralrenoJob.RalrenoOrder.OrderNumber, jobImage.Filenameshort, jobImage.Quantity);
                        filename = Path.Combine(channel.Channel, filename);

                        try
                        {
                            var fileData = writeTiff
                                ? _imageprocessor.ProcessImage2Tif(jobImage.ImageFilename, filename, jobImage.AdjustValues)
                                : _imageprocessor.ProcessImage(jobImage.ImageFilename, filename, jobImage.AdjustValues);
                            // A null result or an empty output filename counts as a failed copy.
                            if (fileData == null || string.IsNullOrEmpty(fileData.Filename))
                            {
                                OnStatusEvent(SuccessStatus.PrintError, "Cannot copy file to Workstream folder");
                                return SuccessStatus.PrintError;
                            }
                        }
                        catch (Exception e)
                        {
                            OnStatusEvent("Error", e);
                            return SuccessStatus.PrintError;
                        }
                    }
                }
                OnStatusEvent(SuccessStatus.Success, "Printed", jobs.GetSafeIndex(ralrenoJob));
            }

            OnStatusEvent(SuccessStatus.Success, "Copied to Workstream folder");
            return SuccessStatus.Success;
        }

        /// <summary>
        /// E.g. order "1001", file "C:\img\photo.jpg" and quantity 3 give "1001_photo_Qty.003.jpg".
        /// Quantities above 250 are capped with a PrintError event, but the file is still written.
        /// </summary>
        private string WorkstreamFileName(string ordernumber, string filename, int qty)
        {
            if (qty > 250)
            {
                qty = 250;
                OnStatusEvent(SuccessStatus.PrintError, "maximum print count exceeded: set to 250");
            }

            var qtys = $"_Qty.{qty:D3}";
            // FileInfo only parses the path here; the file itself is not touched.
            var finfo = new FileInfo(filename);
            var fileNameOnly = finfo.Name;
            fileNameOnly = Path.GetFileNameWithoutExtension(fileNameOnly);
            var extension = finfo.Extension;
            var op = ordernumber + "_" + fileNameOnly + qtys + extension;
            return op;
        }

        private void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
        {
            var printingSuccess = new PrintingSuccess { Message = msg, Status = SuccessStatus.PrintError, ExceptionError = ex };

            PrintStatusEvent?.Invoke(this, printingSuccess);
        }

        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            var printingSuccess = new PrintingSuccess { Message = msg, Status = successStatus, JobItem = jobItem };

            PrintStatusEvent?.Invoke(this, printingSuccess);
        }
    }
}
