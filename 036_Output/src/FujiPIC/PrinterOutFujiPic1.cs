/*
 * Exports a list of print jobs into per-channel folders and then writes one summary text file
 * describing them. PrintJobList loads the FujiPic settings for the stored id and builds one
 * OutputPic that every image passes through. For each job it creates a channel subfolder and sends
 * each image through ProcessImage, which copies the image and records its data in that same
 * OutputPic. Only after all jobs succeed is the collected data written next to the order folder.
 * Progress and failures reach callers only through PrintStatusEvent.
 */
using BackPrint2;
using ColorConvert;
using MeldaNia;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Converter;
using FujiPICOutput;

namespace Output.FujiPIC
{
    public class PrinterOutFujiPic1
    {
        /// <summary>
        /// Key used to look up this printer's FujiPic settings each time PrintJobList runs.
        /// </summary>
        private readonly Guid _id;
        private readonly ProfileSettings _profilesettings;

        /// <summary>
        /// Carries progress, failure and per-job success messages; where given, JobItem holds the
        /// job's index from GetIndex.GetSafeIndex.
        /// </summary>
        public event EventHandler<PrintingSuccess>? PrintStatusEvent;

        public PrinterOutFujiPic1(Guid id, ProfileSettings profilesettings)
        {
            _id = id;
            _profilesettings = profilesettings;
        }

        /// <summary>
        /// Returns Success only after every image is copied and the summary file is written. Each
        /// failure path raises a status event and returns Completed, stopping at the first error
        /// without removing files already copied.
        /// </summary>
        public async Task<SuccessStatus>  PrintJobList(List<RalrenoJob> jobs, string outFolder,
                                            BackprintInputs backprintInputs)
        {
            FujiPicSettings   fujipicsettings = await ((IFujiPic)new FujiPicData()).FujiPicAllSettings(_id);

            var       name      = fujipicsettings.Name;
            var       imageProcessor = new ColorConvert.ImageProcessor(_profilesettings, fujipicsettings.maxImageSize);

          

            // A single OutputPic collects the image entries of all jobs, so the WriteOutput call
            // after the loop covers the whole list.
            var      pic = new OutputPic(backprintInputs, fujipicsettings.autocorrect,fujipicsettings.sparseoutput, imageProcessor);
            DirectoryInfo orderDir;
            try
            {
                orderDir = FileHelper.DirectoryCreate(outFolder);
            }
            catch (Exception exception)
            {
                OnStatusEvent($"Error while creating {outFolder}", exception);
                return SuccessStatus.Completed;
            }

            // The summary file is written into the parent of outFolder, so a root folder with no
            // parent cannot be used.
            if (orderDir.Parent == null)
            {
                OnStatusEvent(SuccessStatus.Completed, $"Invalid {outFolder}");
                return SuccessStatus.Completed;
            }

            foreach (var job in jobs)
            {
                var printOrder = ConvertRalreno2PrintOrder.GetPrintOrder(job);
                // Index prints are made only when the first job's channel option has the Index
                // flag and this job asks for an index kind other than None; the first job's
                // channel name is passed for every job.
                if (jobs.First().JobChannel.Option.HasFlag(CheckOption.Index)&& job.JobChannel.IndexEnum !=OrderIndexEnum.None)
                {
                    await Output.IndexPrint.OrderPrint.GetIndexPrint(printOrder, job.JobChannel.IndexEnum, backprintInputs.Labname,  jobs.First().JobChannel.Channel, PrinterType.Microlab);
                }

                string currentFolder;
                try
                {
                     currentFolder = GetSubFolder(job.JobChannel.Channel,  outFolder);
                }
                catch (Exception exception)
                {
                    OnStatusEvent($"Error while getting folder",exception);
                    return SuccessStatus.Completed;
                }
                job.JobStatusProperty.UrlString = currentFolder;


                OnStatusEvent(SuccessStatus.Started, "Copying files...", GetIndex.GetSafeIndex(jobs, job));
                foreach (var image in printOrder.PrintJobs)
                {
                    // Entries without a filename are skipped rather than treated as errors.
                    if (image.ImageFilename != null)
                    {
                         // The product size comes from the print order's WidthIn and HeightIn and
                         // is handed on to OutputPic.CopyFile.
                         var ok = ProcessImage(pic, job.JobChannel.Channel,
                                                                       image,
                                                                       currentFolder,
                                                                       new Size(printOrder.WidthIn, printOrder.HeightIn));
                         if (!ok.ok)
                         {
                             OnStatusEvent(SuccessStatus.Completed,
                                           ErrorMessages.GetMessage(ok.error, "P-10094"),
                                           GetIndex.GetSafeIndex(jobs, job));
                             return SuccessStatus.Completed;
                         }
                    }
                }

                job.JobStatusProperty.UrlString = currentFolder;
            }


            // For outFolder D:\Out\Order1 this yields D:\Out\Order1.txt, beside the order folder
            // rather than inside it.
            var file = Path.Combine(orderDir.Parent.FullName, $"{orderDir.Name}.txt");
            Thread.Sleep(1500);

            try
            {
                var ok = pic.WriteOutput(file);
                if (!ok.ok)
                {
                    OnStatusEvent(SuccessStatus.Completed,
                                  ErrorMessages.GetMessage(ok.error, "P-10114"));
                    return SuccessStatus.Completed;
                }
            }
            catch (Exception exception)
            {
                OnStatusEvent(ErrorMessages.GetMessage($"Failed to write file{outFolder}", "P-10122"),
                              exception);
                return SuccessStatus.Completed;
            }

            // Success events are raised only once the summary file exists, one per job, each with
            // that job's print count.
            foreach (var job in jobs)
            {
                var message = $"Printed {job.Printcount}";
                OnStatusEvent(SuccessStatus.Success,
                              message,
                              GetIndex.GetSafeIndex(jobs, job));
            }

            return SuccessStatus.Success;
        }

        /// <summary>
        /// Sanitizes the channel name with ValidFilename, creates outFolder\channel if needed and
        /// returns its path; a creation failure is rethrown as a plain Exception, which the caller
        /// turns into a Completed status.
        /// </summary>
        private string GetSubFolder(string channel,  string outFolder)
        {
            var channelNoInvalid = RegexFileConverter.ValidFilename(channel);
            var subfolder = Path.Combine(outFolder, channelNoInvalid);
            
            try
            {
                FileHelper.DirectoryCreate(subfolder);
            }
            catch (Exception exception)
            {
                throw new Exception($"Error while creating {subfolder}");
            }

            return subfolder;
        }


        /// <summary>
        /// Fails with a "missing" message if the source file does not exist; otherwise copies it
        /// into the subfolder under a name from MakeUnique, then records that file, the channel and
        /// the quantity in pic.
        /// </summary>
        private (bool ok, string error) ProcessImage(OutputPic pic, string channel, PrintJob img, string subfolder,
                                           Size productSize)
        {
            var fileInfo = new FileInfo(img.ImageFilename);
            if (!fileInfo.Exists)
            {
                return (false, $"{img.ImageFilename} missing");
            }

            var destFile = RegexFileConverter.MakeUnique(Path.Combine(subfolder, fileInfo.Name), 40);
           
            // destFile is passed by ref, so WriteImageData receives whatever final name CopyFile
            // settles on.
            var okcopy = pic.CopyFile(img.ImageFilename, ref destFile,
                                      productSize, img.AdjustValues);
            if (!okcopy.ok) return (false, okcopy.error);

            pic.WriteImageData(destFile, channel, img.Quantity);
            return (true, string.Empty);
            
        }


        /// <summary>
        /// The status is fixed at Completed and the exception is attached to the event.
        /// </summary>
        private void OnStatusEvent(string msg, Exception? ex, int? jobItem = null)
        {
            var args = new PrintingSuccess
            {
                Message        = msg,
                Status         = SuccessStatus.Completed,
                ExceptionError = ex
            };
            PrintStatusEvent?.Invoke(this, args);
        }

        /// <summary>
        /// The caller chooses the status; no exception is attached.
        /// </summary>
        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            var args = new PrintingSuccess
            {
                Message = msg,
                Status  = successStatus,
                JobItem = jobItem
            };
            PrintStatusEvent?.Invoke(this, args);
        }
    }
}
