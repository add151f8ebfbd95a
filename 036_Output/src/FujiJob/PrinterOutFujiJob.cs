/*
 * Prints jobs to a Fuji minilab by copying images into folders and writing text job files, with
 * settings loaded asynchronously by printer id. In split mode each job becomes its own print order
 * with a unique folder name and its own text file, with pauses between orders. Copy failures there
 * are collected so the remaining jobs still run. Otherwise all jobs share one folder named after
 * the order number and are written together in one text file. Index prints are made after a
 * successful copy, and each status change is raised through PrintStatusEvent, per job where an
 * index is known.
 */
using ColorConvert;
using MeldaNia;
using FujiJobmakerOutput;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;
using Output.IndexPrint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BackPrint2;
using Converter;
using System.Threading.Tasks;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;

namespace Output.FujiJob
{
    class PrinterOutFujiJob
    {
        public event EventHandler<PrintingSuccess>? PrintStatusEvent;

        private Guid _id;
        private readonly ProfileSettings _profilesettings;

        public PrinterOutFujiJob(Guid id, ProfileSettings profilesettings)
        {
            _id = id;
            _profilesettings = profilesettings;
        }

        public async Task<SuccessStatus> PrintJobList(List<RalrenoJob> jobs, string outFolder, BackprintInputs backprintInputs, CancellationToken token)
        {
            IFujiJobData fujiJobData = new FujiJobData();
            var settings = await fujiJobData.FujiJobAllSettings(_id);
            // A settings record without a name is treated as not loaded, and nothing is copied.
            if (settings.Name == null)
            {
                OnStatusEvent(SuccessStatus.Failed, "Unable to load printer data");
                return SuccessStatus.Failed;
            }
            OnStatusEvent(SuccessStatus.Info, "Copying files");
            // Only an explicit true clears old folders and text files from both the output folder
            // and the image folder before this order is written.
            if (settings.clearFolders is true)
            {
                FileHelper.ClearFolders(outFolder, OrderStatusEnum.Removed, "*.*");
                FileHelper.ClearFiles(outFolder, OrderStatusEnum.Removed, "*.txt");
                FileHelper.ClearFolders(settings.imageFolder, OrderStatusEnum.Removed, "*.");
                FileHelper.ClearFiles(settings.imageFolder, OrderStatusEnum.Removed, "*.txt");
            }

            // The order number is replaced in backprintInputs itself, so all later folder names
            // and backprint text use the value returned by EndString.
            backprintInputs.Ordernumber = RegexFileConverter.EndString(backprintInputs.Ordernumber, 10);

            IImageProcessor imageProcessor = new ImageProcessor(_profilesettings, settings.maxImageSize);
            // One writer serves both modes. It holds the output folder, image folder, printer,
            // surface, autocorrect flag and image processor.
            PrintFujiJob writer =
                new PrintFujiJob(outFolder, settings.imageFolder, settings.printer, settings.surface, settings.autocorrect, imageProcessor);

            if (settings.splitJobs)
            {
                StringBuilder errors = new StringBuilder();
                List<JobSplitItem> splitPrintOrders = new List<JobSplitItem>();
                Dictionary<JobSplitItem, string?> imagePathsDict = new Dictionary<JobSplitItem, string?>();
                foreach (RalrenoJob job in jobs) // Creates a new Print Order for each job.
                {
                    PrintOrder printOrder = ConvertRalreno2PrintOrder.GetPrintOrder(job);
                    // Folder names already taken by earlier jobs in this run go to GetUniqueName,
                    // so two jobs with the same order number get distinct names even before either
                    // folder exists on disk.
                    string[] usedFolderNames = splitPrintOrders.Select(p => Path.GetFileName(p.imagePath)).ToArray();
                    printOrder.OrderNumber = PrintFujiJob.GetUniqueName(outFolder, printOrder.OrderNumber, usedFolderNames);
                    string imagePath = Path.Combine(outFolder, printOrder.OrderNumber);
                    splitPrintOrders.Add(new JobSplitItem {printOrder = printOrder, imagePath = imagePath, ralrenoJob = job});
                }

                int counter = 0;
                foreach (JobSplitItem jobSplitItem in splitPrintOrders)
                {
                    int? idx = jobs.GetSafeIndex(jobSplitItem.ralrenoJob);

                    // The folder and text file are derived again from the unique order number. The
                    // image path from this call is the one stored and used, not the one built in
                    // the first loop.
                    var folderFileNames = PrintFujiJob.GetFolderFile(outFolder, jobSplitItem.printOrder.OrderNumber);
                    string? imagePath = folderFileNames.imagePath;
                    string txtfile = folderFileNames.txtFile;

                    imagePathsDict.Add(jobSplitItem, imagePath);

                    // Copies this job's images and, only if that succeeds, fills in its backprint
                    // lines.
                    var copyOk = CopyFiles(writer, jobSplitItem.printOrder, settings.backprintid, backprintInputs, imagePath);
                    if (copyOk.Item1)
                    {
                        if (jobSplitItem.printOrder.IndexEnum != OrderIndexEnum.NoIndex)
                        {
                            OnStatusEvent(SuccessStatus.Info, "Index prints...", idx);
                            await OrderPrint.GetIndexPrint(jobSplitItem.printOrder, jobSplitItem.printOrder.IndexEnum, backprintInputs.Labname, jobSplitItem.printOrder.Channel, imagePath, ColorConvert.PrinterType.Fuji);
                        }

                        // Waits one second after copying and index prints before the text file is
                        // written. Cancelling the token ends the wait with an
                        // OperationCanceledException rather than a status event.
                        await Task.Delay(1000, token);
                        OnStatusEvent(SuccessStatus.Info, "Writing txt file...", idx);
                        var imageFolderName = imagePathsDict[jobSplitItem];
                        copyOk = writer.WriteJob(jobSplitItem.printOrder, jobSplitItem.printOrder.OrderNumber, imageFolderName, txtfile);
                        if (copyOk.Item1 is false) // Item 1 is bool result
                        {
                            errors.Append(copyOk.Item2);
                        }

                        counter++;
                        // Pauses again only between orders: with three orders there are pauses
                        // after the first and the second, but not after the third.
                        if (counter < splitPrintOrders.Count)
                        {
                            await Task.Delay(1000, token);
                        }
                    }
                    else
                    {
                        // A copy failure is reported for this job only and the loop goes on; this
                        // job's text file is never written.
                        OnStatusEvent(SuccessStatus.Failed, copyOk.Item2, idx);
                        errors.AppendLine(copyOk.Item2);
                    }
                }

                // Printed events go out only when no job failed. Any error turns the whole run
                // into one Failed event that carries all the messages.
                if (errors.Length == 0)
                {
                    foreach (RalrenoJob job in jobs)
                    {
                        // Copies are the sum of the image quantities, so quantities 2 and 3 report
                        // "Printed 5 prints".
                        int copies = job.Imagelist.Select(p => p.Quantity).Sum();
                        OnStatusEvent(SuccessStatus.Printed, $"Printed {copies} prints", jobs.GetSafeIndex(job));
                    }

                    return SuccessStatus.Printed;
                }

                OnStatusEvent(SuccessStatus.Failed, errors.ToString());
                return SuccessStatus.Failed;
            }


            List<PrintOrder> printOrders = new List<PrintOrder>();
            foreach (RalrenoJob job in jobs)
            {
                PrintOrder printOrder = ConvertRalreno2PrintOrder.GetPrintOrder(job);
                printOrders.Add(printOrder);
            }

            // In combined mode a single folder and a single text file, both taken from the order
            // number, serve all jobs.
            var orderFolderFileNames = PrintFujiJob.GetFolderFile(outFolder, backprintInputs.Ordernumber);

            string orderTxtfile = orderFolderFileNames.txtFile;
            string? orderImagePath = orderFolderFileNames.imagePath;
            // All jobs' images are copied in one call, so one failure fails every job.
            var ok = CopyFiles(writer, printOrders, settings.backprintid, backprintInputs, orderImagePath);
            if (ok.Item1)
            {
                foreach (var printOrder in printOrders)
                {
                    if (printOrder.IndexEnum != OrderIndexEnum.NoIndex)
                    {
                        await OrderPrint.GetIndexPrint(printOrder, printOrder.IndexEnum, backprintInputs.Labname, printOrder.Channel, orderImagePath, 
                        ColorConvert.PrinterType.Fuji);
                    }
                }
            }
            else
            {
                foreach (RalrenoJob job in jobs)
                {
                    OnStatusEvent(SuccessStatus.Failed, ok.Item2, jobs.GetSafeIndex(job));
                }

                return SuccessStatus.Failed;
            }

            await Task.Delay(1000, token);
            // The first order's number is passed to WriteJobs for the whole set; First throws if
            // jobs is empty.
            string ordernumer = printOrders.First().OrderNumber;
            ok = writer.WriteJobs(printOrders, ordernumer, orderImagePath, orderTxtfile);

            // ok.Item2 contains error message
            if (ok.Item1)
            {
                foreach (RalrenoJob job in jobs)
                {
                    int copies = job.Imagelist.Select(p => p.Quantity).Sum();
                    OnStatusEvent(SuccessStatus.Printed, $"Printed {copies} prints", jobs.GetSafeIndex(job));
                }

                return SuccessStatus.Printed;
            }
            else
            {
                OnStatusEvent(SuccessStatus.Failed, ok.Item2);
                return SuccessStatus.Failed;
            }
        }

        /// <summary>
        /// Copies one order and then sets backprints; backprints are applied only after a
        /// successful copy, and the copy's result is returned unchanged.
        /// </summary>
        private (bool, string) CopyFiles(PrintFujiJob printFujiJob, PrintOrder printOrder, Guid? backprintid, BackprintInputs backprintInputs,
             string? imagePath)
        {
            var ok = (printFujiJob).CopyFiles(printOrder.PrintJobs, imagePath);
            if (ok.Item1 is false)
            {
                return (false, ok.Item2);
            }

            if (backprintid != null)
            {
                GetBackprint(printOrder, backprintid.Value, backprintInputs);
            }

            return ok;
        }

        /// <summary>
        /// Flattens the print jobs of all orders into one list for a single copy call, then applies
        /// backprints order by order so each uses its own order number.
        /// </summary>
        private (bool, string) CopyFiles(PrintFujiJob printFujiJob, IList<PrintOrder> printOrders, Guid? backprintid, BackprintInputs backprintInputs, string? imagePath)
        {
            var printJobs = new List<PrintJob>();
            foreach (var order in printOrders)
            {
                printJobs.AddRange(order.PrintJobs);
            }

            var ok = (printFujiJob).CopyFiles(printJobs, imagePath);
            if (ok.Item1 is false)
            {
                return (false, ok.Item2);
            }

            if (backprintid != null)
            {
                foreach (var printOrder in printOrders)
                {
                    GetBackprint(printOrder, backprintid.Value, backprintInputs);
                }
            }

            return ok;
        }


        /// <summary>
        /// Sets only the second backprint line of each print job, and only when that line is not
        /// null; the first returned line is not used here. The text is built from the order number,
        /// short file name, photo date and index flag.
        /// </summary>
        private void GetBackprint(PrintOrder printOrder, Guid backprintid, BackprintInputs backprintInputs)
        {
            BackprintText backprintText = new BackprintText(backprintid, backprintInputs);
            foreach (var job in printOrder.PrintJobs)
            {
                var backprintLines = backprintText.BackPrintText(printOrder.OrderNumber, job.Filenameshort, job.PhotoDate, job.IsIndex);
                if (backprintLines[1] != null)
                {
                    job.BackprintLine2 = backprintLines[1];
                }
            }
        }


        /// <summary>
        /// Always reports Failed with the exception attached; JobItem is left unset.
        /// </summary>
        private void OnStatusEvent(string msg, Exception? ex, int? jobItem = null)
        {
            var onPrintEvent = new PrintingSuccess()
            {
                Message = msg,
                Status = SuccessStatus.Failed,
                ExceptionError = ex
            };
            PrintStatusEvent?.Invoke(this, onPrintEvent);
        }

        /// <summary>
        /// Reports the given status with the optional job index as JobItem.
        /// </summary>
        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            var onPrintEvent = new PrintingSuccess()
            {
                Message = msg,
                Status = successStatus,
                JobItem = jobItem
            };
            PrintStatusEvent?.Invoke(this, onPrintEvent);
        }

        /// <summary>
        /// Links a source job to its converted print order and to the image path built from its
        /// unique order number.
        /// </summary>
        struct JobSplitItem
        {
            public RalrenoJob? ralrenoJob;
            public PrintOrder printOrder;
            public string? imagePath;
        }
    }
}
