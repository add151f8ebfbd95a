/*
 * Sends one print's jobs out, one output at a time. PrintJobsAsync splits the jobs by their
 * channel's output name. It builds a PrintItem for each group and passes it through PrintItemAsync
 * to SendAsync, which picks a printing class by the output's type letter. Status events from that
 * class go through OnPrintStatusEvent to the status manager. PrintItemAsync then sets a status on
 * each job the output left open. The one cancellation source is shared by every group and by the
 * outputs that take its token, and the wallet type can re-enter SendAsync once for its attached
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BackPrint2;
using ColorConvert;
using ImageInterfaces.IccProfiles;
using MeldaNia;
using NoritsuHFOutput;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMSqlite2020a;
using Output.Dp2;
using Output.Epson;
using Output.Frontline;
using Output.FujiC8;
using Output.FujiJob;
using Output.FujiPIC;
using Output.FujiPicPro;
using Output.HotFolder;
using Output.Imageflow;
using Output.Noritsu;
using Output.NoritsuHF;
using Output.Pdf;
using Output.PdfPress;
using Output.Roes;
using Output.Wallets;
using Output.ZBE;

namespace Output
{
    /// <summary>
    /// Sends an order's jobs to the outputs their channels name. The jobs are grouped by output;
    /// each group goes to the printing class of the output's type letter, whose status events are
    /// passed on to the job statuses. One token source cancels the whole print.
    /// </summary>
    public partial class Print2Output : IDisposable
    {
        /// <summary>
        /// Made once per instance and never replaced, so after a cancel every later print on this
        /// instance also stops at its first group. Dispose releases it.
        /// </summary>
        public CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Receives every job status, both those this class sets and those the outputs report
        /// through their events.
        /// </summary>
        private readonly IPrinterStatusManage _printerStatusManage;

        public Print2Output(IPrinterStatusManage printerStatusManage)
        {
            _printerStatusManage = printerStatusManage;
        }

        /// <summary>
        /// Prints every job of the order; Printed only when every output printed its jobs.
        /// clicked tells a print the user asked for from an automatic one (an output may hold
        /// automatic prints).
        /// </summary>
        public Task<SuccessStatus> PrintAsync(RalrenoOrder ralrenoOrder, string labName, bool clicked)
        {
            // ToList takes a snapshot of the order's jobs, so later changes to the order's
            // collection do not affect this print.
            return PrintJobsAsync(ralrenoOrder.JobsinOrder.ToList(), labName, clicked);
        }

        public Task<SuccessStatus> PrintAsync(RalrenoJob ralrenoJob, string labName, bool clicked)
        {
            return PrintJobsAsync(new List<RalrenoJob> { ralrenoJob }, labName, clicked);
        }

        /// <summary>
        /// Sets the backprint lines of each print from the stored backprint.
        /// </summary>
        public static void SetBackprints(List<OMPrintInterfaces.Order.PrintJob> printJobs, Guid backprintId, string name, BackprintInputs backprintInputs)
        {
            var backprintText = new BackprintText(backprintId, backprintInputs);
            foreach (var pj in printJobs)
            {
                var lines = backprintText.BackPrintText(name, pj.Filenameshort, pj.PhotoDate, pj.IsIndex);
                pj.BackprintLine1 = lines[0];
                pj.BackprintLine2 = lines[1];
            }
        }

        private async Task<SuccessStatus> PrintJobsAsync(List<RalrenoJob> jobs, string labName, bool clicked)
        {
            var result = SuccessStatus.Printed;
            // A job counts as unassigned when its channel is null or names no output. For example,
            // with three jobs and one of them unassigned, that one gets NotPrinted and the other
            // two are still sent, but the overall result can no longer be Printed.
            var unassigned = jobs.Where(j => string.IsNullOrWhiteSpace(j.JobChannel?.MinilabName)).ToList();
            if (unassigned.Any())
            {
                _printerStatusManage.SetJobStatuses(unassigned, "No output assigned", SuccessStatus.NotPrinted);
                result = SuccessStatus.NotPrinted;
            }

            IMinilab minilab = new MinilabData();
            // Except returns each job only once, so a job listed twice is printed once. GroupBy
            // keeps the order in which output names first appear, and that is the order in which
            // the outputs are sent.
            foreach (var group in jobs.Except(unassigned).GroupBy(j => j.JobChannel.MinilabName))
            {
                var groupJobs = group.ToList();
                // Cancellation is only checked between groups. This group gets Cancelled, the
                // method returns at once, and groups not yet reached get no status here.
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    _printerStatusManage.SetJobStatuses(groupJobs, "Cancelled", SuccessStatus.Cancelled, group.Key);
                    return SuccessStatus.Cancelled;
                }

                // A null result means the output name no longer matches a stored output. Only this
                // group fails, and the loop moves on to the next one.
                var printData = await minilab.GetMinilabPrintData(group.Key);
                if (printData == null)
                {
                    _printerStatusManage.SetJobStatuses(groupJobs, "The output no longer exists", SuccessStatus.Failed, group.Key);
                    // This replaces any earlier result, including the NotPrinted from unassigned
                    // jobs.
                    result = SuccessStatus.Failed;
                    continue;
                }

                // The first job and the output's data make up the PrintItem, and the remaining
                // jobs are appended, so JobList holds the whole group in order. The backprint
                // values come from the first job's order; both entry points pass jobs of a single
                // order.
                var printItem = new PrintItem(printData, groupJobs[0]);
                printItem.JobList.AddRange(groupJobs.Skip(1));
                var status = await PrintItemAsync(printItem, GetBackprintInputs(groupJobs[0].RalrenoOrder, labName), clicked, 0);
                // Only the first non-Printed status is kept. For example, if the groups return
                // Printed, NoResponce and Error in turn, the result is NoResponce.
                if (result == SuccessStatus.Printed && status != SuccessStatus.Printed)
                    result = status;
            }

            return result;
        }

        private static BackprintInputs GetBackprintInputs(RalrenoOrder order, string labName)
        {
            return new BackprintInputs
            {
                Ordernumber = order.OrderNumber,
                Customername = order.Customer?.CustomerName,
                Labname = labName,
                Address = order.Customer?.Address,
                Phone = order.Customer?.Phone,
                Email = order.Customer?.Email
            };
        }

        /// <summary>
        /// Statuses an output reports on a single job that failed; such a job stays failed.
        /// </summary>
        private static readonly SuccessStatus[] FailedStatuses =
        {
            SuccessStatus.NotPrinted, SuccessStatus.Error, SuccessStatus.Cancelled, SuccessStatus.Failed, SuccessStatus.PrintError,
            SuccessStatus.NoResponce, SuccessStatus.MinilabError, SuccessStatus.FailedToPrint, SuccessStatus.FailedToProcess
        };

        /// <summary>
        /// Prints one output's jobs and sets their result: Printed on each job when the output
        /// printed them (the outputs report that as Printed, Success, NoError or Processed),
        /// except on a job the output reported as failed; else the output's status on the jobs it
        /// did not report on.
        /// </summary>
        private async Task<SuccessStatus> PrintItemAsync(PrintItem printItem, BackprintInputs backprintInputs, bool clicked, int depth)
        {
            SuccessStatus status;
            try
            {
                status = await SendAsync(printItem, backprintInputs, clicked, depth);
            }
            catch (Exception ex)
            {
                // An exception from an output marks every job of the item with the exception. This
                // replaces any status its events set earlier.
                _printerStatusManage.SetJobStatuses(printItem.JobList, "Printing error", ex, printItem.MinilabName);
                return SuccessStatus.Error;
            }

            switch (status)
            {
                case SuccessStatus.Printed:
                case SuccessStatus.Success:
                case SuccessStatus.NoError:
                case SuccessStatus.Processed:
                    // A job that the output already reported as failed through an event keeps that
                    // status. For example, if the output returns Success after reporting one of
                    // four jobs as FailedToProcess, the other three become Printed and the method
                    // returns FailedToProcess.
                    var failed = printItem.JobList.Where(j => FailedStatuses.Contains(j.JobStatusProperty.PrintedSuccess)).ToList();
                    _printerStatusManage.SetJobStatuses(printItem.JobList.Except(failed).ToList(), "Printed", SuccessStatus.Printed, printItem.MinilabName);
                    return failed.Any() ? failed[0].JobStatusProperty.PrintedSuccess : SuccessStatus.Printed;
                default:
                    // Only jobs still active, meaning the output never reported on them, take the
                    // output's status. Jobs that the output's events already set keep their own
                    // status.
                    var notReported = printItem.JobList.Where(j => j.JobStatusProperty.PrintedSuccess == SuccessStatus.active).ToList();
                    _printerStatusManage.SetJobStatuses(notReported, "Not printed", status, printItem.MinilabName);
                    return status == SuccessStatus.Printed ? SuccessStatus.Error : status;
            }
        }

        private void OnPrintStatusEvent(PrintItem printItem, PrintingSuccess e)
        {
            // When the event names a job that this item holds, only that job changes. Otherwise
            // the event applies to every job of the item.
            var job = e.JobItem.HasValue ? printItem.GetRalrenoJob(e.JobItem.Value) : null;
            var jobs = job != null ? new List<RalrenoJob> { job } : printItem.JobList;
            if (e.ExceptionError != null)
                _printerStatusManage.SetJobStatuses(jobs, e.Message, e.ExceptionError, printItem.MinilabName);
            else
                _printerStatusManage.SetJobStatuses(jobs, e.Message, e.Status, printItem.MinilabName);
        }

        /// <summary>
        /// Chooses the printing class by the output's type letter and hands it the jobs.
        /// </summary>
        private async Task<SuccessStatus> SendAsync(PrintItem printItem, BackprintInputs backprintInputs, bool clicked, int depth)
        {
            // Only the cases that are handed this token can stop partway through sending. The
            // others stop only between groups, in PrintJobsAsync.
            var token = cancellationTokenSource.Token;
            var name = printItem.MinilabName;
            var jobs = printItem.JobList;
            var outFolder = printItem.OutFolder;
            var profile = printItem.Profilesettings;
            // The handler is bound to this call's printItem, so a status event changes only this
            // item's jobs. Outputs that are handed the status manager instead report through it
            // directly.
            EventHandler<PrintingSuccess> onStatus = (s, e) => OnPrintStatusEvent(printItem, e);

            switch (printItem.MinilabType)
            {
                case "N":
                    var noritsu = new PrinterOutNoritsu();
                    noritsu.PrintStatusEvent += onStatus;
                    return await noritsu.PrintJobList(backprintInputs, printItem, token);
                case "S":
                    var epson = new PrintEpsonDpof(printItem.MinilabId, name);
                    epson.PrintStatusEvent += onStatus;
                    return await epson.PrintJobList(printItem.GetPrintOrders(), outFolder, backprintInputs, token);
                case "H":
                    var noritsuHf = new NoritsuHotFolder(name, NoritsuHf.SSurface.Glossy, profile);
                    noritsuHf.PrintStatusEvent += onStatus;
                    // Each case that returns Error after a failed settings lookup sets no job
                    // status itself. PrintItemAsync then sets "Not printed" with Error on the jobs
                    // that are still active.
                    var hfSettings = await noritsuHf.GetSettingsAsync();
                    if (hfSettings == null)
                        return SuccessStatus.Error;
                    // The border is applied to the whole list as soon as any one job's channel has
                    // the Border option.
                    var printBorder = jobs.Any(j => j.JobChannel.Option.HasFlag(CheckOption.Border));
                    return await noritsuHf.PrintJobList(jobs, outFolder, backprintInputs, hfSettings, printBorder);
                case "J":
                    var fujiJob = new PrinterOutFujiJob(printItem.MinilabId, profile);
                    fujiJob.PrintStatusEvent += onStatus;
                    return await fujiJob.PrintJobList(jobs, outFolder, backprintInputs, token);
                case "P":
                    var fujiPic = new PrinterOutFujiPic1(printItem.MinilabId, profile);
                    fujiPic.PrintStatusEvent += onStatus;
                    return await fujiPic.PrintJobList(jobs, outFolder, backprintInputs);
                case "R":
                    var picPro = await ((IFujiPicPro)new FujiPicProData()).FujiPicProAllSettingsAsync(printItem.MinilabId);
                    if (picPro == null)
                        return SuccessStatus.Error;
                    var fujiPicPro = new PrinterOutFujiPicPro(picPro.Version, picPro.Backprintid, profile, picPro.Orderfolder,
                        picPro.Mergefolder, picPro.Imagefolder, picPro.TempFolder, picPro.Release, name);
                    fujiPicPro.PrintStatusEvent += onStatus;
                    // These outputs run their PrintJobList on the thread pool, so the caller's
                    // thread is not held while they work.
                    return await Task.Run(() => fujiPicPro.PrintJobList(jobs, outFolder, backprintInputs, token));
                case "F":
                    var fujiC8 = new PrinterOutFujiC8(name, profile);
                    fujiC8.PrintStatusEvent += onStatus;
                    return await Task.Run(() => fujiC8.PrintJobList(jobs, outFolder, backprintInputs));
                case "L":
                    // The Frontline settings come back through out parameters. A false return
                    // means no usable settings, and the output is not started.
                    if (!((IFrontlineData)new FrontlineData()).FrontlineAllSettings(name, out var backprintId, out var remove, out var device, out var maxImageSize))
                        return SuccessStatus.Error;
                    return await Task.Run(() => new PrinterOutFrontline(profile, _printerStatusManage, backprintId, remove, name, device, maxImageSize)
                        .PrintJobList(jobs, outFolder, backprintInputs));
                case "2":
                    return await new Dp2.Dp2(name, profile).PrintJobListAsync(jobs, outFolder, _printerStatusManage, backprintInputs);
                case "A":
                    var pdf = new PdfCopy(name, new ImageProcessor(profile));
                    pdf.PrintStatusEvent += onStatus;
                    return await pdf.PrintJobList(jobs, outFolder, backprintInputs);
                case "B":
                    var pdfPress = new PdfPressCopy(name, new ImageProcessor(profile));
                    pdfPress.PrintStatusEvent += onStatus;
                    var pdfSettings = await pdfPress.GetPdfPressStoredData(name);
                    // The press prints through the folder of another output, and this stored id
                    // names that output. Without the id there is no folder to write to.
                    if (pdfSettings?.HotFolderMinilabId == null)
                        return SuccessStatus.Error;
                    var hotFolder = pdfPress.GetHotFolder(pdfSettings.HotFolderMinilabId.Value);
                    var pressOptions = await pdfPress.GetHotFolderOptions(pdfSettings.HotFolderMinilabId.Value);
                    if (hotFolder == null || pressOptions == null)
                        return SuccessStatus.Error;
                    return await Task.Run(() => pdfPress.PrintJobList(jobs, backprintInputs, hotFolder, pdfSettings, pressOptions));
                case "Z":
                    var hotFolderOptions = await ((IHotFolder)new HotFolderData()).HotFolderAllSettingsAsync(printItem.MinilabId);
                    if (hotFolderOptions == null)
                        return SuccessStatus.Error;
                    var hotFolderCopy = new HotFolderCopy(name, profile, hotFolderOptions);
                    hotFolderCopy.PrintStatusEvent += onStatus;
                    return await hotFolderCopy.PrintJobList(jobs, outFolder, backprintInputs, hotFolderOptions.Trigger);
                case "C":
                    var writeTiff = ((IWorkStreamData)new WorkStreamData()).WorkstreamAllSettings(name).WriteTiff;
                    var zbe = new ZbeHotfolder(profile);
                    zbe.PrintStatusEvent += onStatus;
                    return await Task.Run(() => zbe.PrintJobList(jobs, writeTiff, backprintInputs));
                case "M":
                    var imageflow = new PrintImageflow();
                    imageflow.PrintStatusEvent += onStatus;
                    return await Task.Run(() => imageflow.Print(printItem, backprintInputs, new ImageProcessor(profile)));
                case "W":
                    var winPrinterSettings = await ((IWinPrinter)new WinPrinterPagesData()).WinPrinterPagesAllSettingsAsync(printItem.MinilabId);
                    if (winPrinterSettings == null)
                        return SuccessStatus.Error;
                    // The printer name and the index setting come from the stored settings, while
                    // the lab name comes from the backprint values.
                    var winPrinter = new WinPrinter.WinPrinter(backprintInputs.Labname, profile, winPrinterSettings.PrinterName, winPrinterSettings.IndexPrintEnum);
                    winPrinter.PrintStatusEvent += onStatus;
                    return await winPrinter.PrintJobList(jobs, name, printItem.MinilabId);
                case "D":
                    var agfa = ((IAgfa)new AgfaData()).AgfaAllSettings(printItem.MinilabId);
                    if (agfa == null)
                        return SuccessStatus.Error;
                    // A missing maximum file size becomes 0, and that same value goes to both the
                    // Agfa printer and its image processor. A missing machine number also becomes
                    // 0.
                    var maxFileSize = agfa.MaxFileSize ?? 0;
                    var printerOutAgfa = new Agfa.PrinterOutAgfa(agfa.IpAddress, agfa.MachineNumber ?? 0, agfa.Port, agfa.Folder, name);
                    printerOutAgfa.PrintStatusEvent += onStatus;
                    return await Task.Run(() => printerOutAgfa.PrintJobList(backprintInputs.Ordernumber, agfa.Dealername, backprintInputs.Customername,
                        jobs, backprintInputs, agfa.Dtfs ?? false, agfa.Border, agfa.Backprintid, (decimal)maxFileSize,
                        new ImageProcessor(profile, maxFileSize)));
                case "O":
                    // ROES takes the order's own path from the first job, plus a temporary folder
                    // for its work files.
                    return await new PrintRoes(name, _printerStatusManage, profile, jobs[0].RalrenoOrder.Path)
                        .PrintJobListAsync(jobs, outFolder, FileHelper.GetTempPath());
                case "7":
                    // The clicked flag is used only here and, through the wallet case, by
                    // whichever output a wallet is attached to.
                    return await PrintD700Async(printItem, token, clicked);
                case "T":
                    return await PrintWalletsAsync(printItem, backprintInputs, clicked, depth);
                case "I":
                    // An ignored group returns NoPrint, which is not Printed, so the print's
                    // overall result becomes NoPrint.
                    _printerStatusManage.SetJobStatuses(jobs, "Ignored", SuccessStatus.NoPrint, name);
                    return SuccessStatus.NoPrint;
                default:
                    // Any type letter not handled above leaves the group's jobs NotPrinted and
                    // names the letter in the message.
                    _printerStatusManage.SetJobStatuses(jobs, $"Unknown output type {printItem.MinilabType}", SuccessStatus.NotPrinted, name);
                    return SuccessStatus.NotPrinted;
            }
        }

        /// <summary>
        /// Makes the wallet pages of the jobs in the wallet output's folder, then sends the rebuilt
        /// jobs to the output the wallet is attached to.
        /// </summary>
        private async Task<SuccessStatus> PrintWalletsAsync(PrintItem printItem, BackprintInputs backprintInputs, bool clicked, int depth)
        {
            var walletOutput = new WalletOutputPrint(printItem.MinilabName, _printerStatusManage);
            var attached = await walletOutput.GetMinilabData();
            // Refusing both an attached wallet output and any depth above 0 limits the nesting to
            // one level. For example, a wallet attached to a Noritsu output passes here at depth 0
            // and is then sent as type "N" at depth 1.
            if (attached == null || !attached.isAttached || attached.minilabType == "T" || depth > 0)
            {
                _printerStatusManage.SetJobStatuses(printItem.JobList, "No output attached to the wallet", SuccessStatus.NotPrinted, printItem.MinilabName);
                return SuccessStatus.NotPrinted;
            }

            // The wallet pages are made in the wallet output's own folder before the item is
            // redirected. A false result sets no status here, so PrintItemAsync marks the
            // still-active jobs "Not printed".
            if (!await Task.Run(() => walletOutput.ProcessImages(printItem, printItem.OutFolder)))
                return SuccessStatus.NotPrinted;

            // The item is changed in place, so the statuses that PrintItemAsync sets after this
            // returns carry the attached output's name.
            printItem.MinilabName = attached.minilabName;
            printItem.MinilabType = attached.minilabType;
            printItem.MinilabId = attached.minilabId;
            printItem.OutFolder = attached.outputFolder;
            // The attached output's stored profile number is cast to ProfileOption, and a missing
            // AddProfile value becomes false.
            printItem.Profilesettings = new ProfileSettings
            {
                UseIccProfile = (ProfileOption)attached.useIccProfile,
                IccProfileUri = attached.iccProfile,
                AddProfile = attached.addProfile ?? false
            };
            // The recursive call makes a new status handler that is bound to the same, now
            // redirected, item.
            return await SendAsync(printItem, backprintInputs, clicked, depth + 1);
        }

        public void Dispose()
        {
            // Once the source is disposed, it can no longer be used to cancel this instance.
            cancellationTokenSource.Dispose();
        }
    }
}
