/*
 * Sends a list of print jobs to an Agfa minilab through DwOutput, one job at a time, and reports
 * each step through PrintStatusEvent. For every job the channel string is split into a surface and
 * a paper width, and the JPEG images not marked ignored become the file list. An order is then
 * prepared, backprint text is attached to each image when a backprint id was given, and the order
 * is printed. The first failing step raises an Error event and ends the whole call, so later jobs
 * are not sent.
 */
using System;
using System.Collections.Generic;
using DWConnection;
using OMPrintInterfaces;
using OMSqlite2020a;

namespace Output.Agfa
{
    /// <summary>
    /// Connection settings are fixed at construction and reused for every DwOutput that
    /// PrintJobList creates.
    /// </summary>
    internal class PrinterOutAgfa
    {
        private readonly string _ip;
        private readonly string _dbPath;

        private readonly int _machineNumber;
        private readonly string _port;
        private readonly string _minilabName;

        /// <summary>
        /// Raised for every status change. JobItem holds the job's index from
        /// GetIndex.GetSafeIndex, and is null only when the temp folder cannot be made.
        /// </summary>
        public event EventHandler<PrintingSuccess> PrintStatusEvent;

        public PrinterOutAgfa(string ip, int machineNumber, string port, string dbPath, string minilabName)
        {
            _ip = ip;
            _dbPath = dbPath;
            _machineNumber = machineNumber;
            _port = port;
            _minilabName = minilabName;
        }

        /// <summary>
        /// Returns Printed only if every job printed. An empty jobs list returns Printed without
        /// raising any event.
        /// </summary>
        public SuccessStatus PrintJobList(string orderNumber, string dealerName, string customerName,
                                          List<MeldaNia.RalrenoJob> jobs,
                                          BackPrint2.BackprintInputs backprintInputs,
                                          bool dtfs,
                                          int? border,
                                          Guid? backprintid,
                                          decimal? maxFileSize,
                                          ImageInterfaces.ColorConvert.IImageProcessor imageProcessor)
        {
            // One temp folder serves the whole call and is passed to each job's DwOutput. The
            // errors value set here is later overwritten by PrepareOrder and Print.
            string outFolder = FileHelper.GetTempFolder(out var errors);
            if (String.IsNullOrEmpty(outFolder))
            {
                OnStatusEvent(SuccessStatus.Error, "Cannot make temp file");
                return SuccessStatus.Error;
            }

            BackPrint2.BackprintText bpt = null;
            // Backprint text is built once and reused for every job. Without an id, no image gets
            // backprint text.
            if (backprintid != null)
            {
                bpt = new BackPrint2.BackprintText((Guid)backprintid, backprintInputs);
            }

            foreach (var job in jobs)
            {
                var jobItem = GetIndex.GetSafeIndex(jobs, job);

                if (job.JobChannel.Channel == null)
                {
                    OnStatusEvent(SuccessStatus.Error, "Invalid channel", jobItem);
                    return SuccessStatus.Error;
                }
                // Channel must be surface:width in millimetres, so "Lustre:152" gives surface
                // "Lustre" and widthMM 152. "Lustre" alone or "a:b:c" fails the length check.
                var pair = job.JobChannel.Channel.Split(':');
                if (pair.Length!=2)
                {
                    OnStatusEvent(SuccessStatus.Error, "Invalid paper width", jobItem);
                    return SuccessStatus.Error;
                }

                // A non-numeric width such as "Lustre:6in" fails here with the same message as a
                // bad split.
                if (!int.TryParse(pair[1], out int widthMM))
                {
                    OnStatusEvent(SuccessStatus.Error, "Invalid paper width", jobItem);
                    return SuccessStatus.Error;
                }

                string surface = pair[0];
                if (string.IsNullOrWhiteSpace(surface))
                {
                    OnStatusEvent(SuccessStatus.Error, "Invalid surface", jobItem);
                    return SuccessStatus.Error;
                }

                var fileList = new List<DwOutput.FileList>();
                foreach (var image in job.Imagelist)
                {
                    // Images in other formats are dropped without any event. Each kept image
                    // carries its own quantity but the job's width and height in inches.
                    if (image.ImageFormat == OMInterfaces.Enums.FileFormat.Jpeg && !image.Ignore)
                    {
                        var fl = new DwOutput.FileList(image.ImageFilename, image.Quantity, job.WidthIn, job.HeightIn, image.AdjustValues, image.PhotoDate);
                        fileList.Add(fl);
                    }
                }

                var paperNumber = new AgfaData().GetAgfaPaperNumber(surface);

                // A new DwOutput is made per job, so the progress handler attached below reports
                // with this job's index only.
                var dw = new DwOutput(imageProcessor, _machineNumber, _port, dealerName, _ip, _dbPath, dtfs, outFolder, maxFileSize);
                dw.AgfaProgress += (sender, eventArgs) =>
                {
                    // A progress event with success false is reported as Error but does not stop
                    // the job. Only return values and exceptions end the call.
                    OnStatusEvent(eventArgs.success ?  SuccessStatus.Printing : SuccessStatus.Error, eventArgs.message, jobItem);
                };
                OnStatusEvent(SuccessStatus.Printing, $"Preparing {fileList.Count} images...", jobItem);
                AgfaOrder agfaOrder;
                try
                {
                    agfaOrder = dw.PrepareOrder(fileList, orderNumber, customerName, dealerName, widthMM, paperNumber, border, out errors);
                }
                catch (Exception ex)
                {
                    OnStatusEvent("Agfa PrepareOrder error " + errors, ex, jobItem);
                    return SuccessStatus.Error;
                }

                // A null order without an exception is reported using the errors text that
                // PrepareOrder returned.
                if (agfaOrder == null)
                {
                    OnStatusEvent(SuccessStatus.Error, errors, jobItem);
                    return SuccessStatus.Error;
                }

                // Backprint failures are reported as Error events, but the job still goes on to
                // print, possibly with some images lacking backprint text.
                try
                {
                    if (bpt != null)
                    {
                        foreach (var ji in agfaOrder.batch.JobOrder.JobImages)
                        {
                            string backprintText = bpt.BackPrintTextSingleLine(backprintInputs, job.Name, ji.Image.FileNameShort,
                                ji.Image.PhotoDate);
                            ji.Backprint = backprintText;
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnStatusEvent("Agfa backprint print error " + errors, ex, jobItem);
                }

                try
                {
                    OnStatusEvent(SuccessStatus.Printing, "Printing...", jobItem);
                    // A false result and an exception both end the call. The exception's details
                    // are not passed on in the event.
                    bool good = dw.Print(agfaOrder, orderNumber, out errors);
                    if (!good)
                    {
                        OnStatusEvent(SuccessStatus.Error, "Agfa print error " + errors, GetIndex.GetSafeIndex(jobs, job));
                        return SuccessStatus.Error;
                    }

                    // The count reported comes from the job's Printcount, not from the number of
                    // images sent.
                    OnStatusEvent(SuccessStatus.Printed, $"Printed {job.Printcount} prints", jobItem);
                }
                catch (Exception)
                {
                    OnStatusEvent(SuccessStatus.Error, "Agfa print error fatal error", jobItem);
                    return SuccessStatus.Error;
                }
            }

            return SuccessStatus.Printed;
        }

        /// <summary>
        /// Always reports Error status and attaches the exception so listeners can inspect it.
        /// </summary>
        private void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
        {
            PrintingSuccess ps = new PrintingSuccess()
            {
                Message = msg,
                Status = SuccessStatus.Error,
                ExceptionError = ex,
                JobItem = jobItem
            };
            PrintStatusEvent?.Invoke(this, ps);
        }

        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            PrintingSuccess ps = new PrintingSuccess()
            {
                Message = msg,
                Status = successStatus,
                JobItem = jobItem
            };
            PrintStatusEvent?.Invoke(this, ps);
        }
    }
}
