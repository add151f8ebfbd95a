/*
 * Prints a whole order or a single job through Print2Output. While a print runs, each affected
 * job's cancellation source is kept in printingJobTokens so it can be looked up and cancelled.
 * Order prints mark the order and its jobs as Printing and then wait for one of three semaphore
 * slots. Job prints don't take a slot. After printing, the token entries and Printing flags are
 * cleared and the printed status is written through XmlPrintedStatus according to the result.
 * Printed orders can also be auto-closed and are marked printed in OrderCollection on the UI
 * dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvveBex.ProcessYML;
using MeldaNia;
using Output;
using EvveBex.Properties;
using OMPrintInterfaces;

namespace EvveBex.Printing
{
    public static class PrintManage
    {
        /// <summary>
        /// Maps each job being printed to the cancellation source of the Print2Output printing it.
        /// Entries are added before PrintAsync and removed once it ends.
        /// </summary>
        public static ConcurrentDictionary<RalrenoJob, CancellationTokenSource>
            printingJobTokens = new ConcurrentDictionary<RalrenoJob, CancellationTokenSource>();
        /// <summary>
        /// Allows at most three order prints at once.
        /// </summary>
        private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(3);
        public static async Task PrintSelectedOrderAsync(RalrenoOrder ralrenoOrder, IPrinterStatusManage printerStatusManage, bool clicked)
        {
            // Flags and "Preparing..." are set before waiting for a slot, so queued orders already
            // show as printing.
            ralrenoOrder.RemoveStatusFlag(OrderChannelStatus.Printed);
            ralrenoOrder.AddStatusFlag(OrderChannelStatus.Printing);

            foreach (RalrenoJob job in ralrenoOrder.JobsinOrder)
            {
                job.AddStatusFlag(OrderChannelStatus.Printing);
                printerStatusManage.SetJobStatus(job, "Preparing...", SuccessStatus.active);
                ProcessOrder.SortImages(job);
            }

            // No token is passed, so the call waits until a slot frees.
            await SemaphoreSlim.WaitAsync();

            try
            {
                // Calls the private overload, told apart by its parameter order.
                var printResult = await PrintSelectedOrderAsync(printerStatusManage, ralrenoOrder, clicked);
                await SetOrderStatusAsync(ralrenoOrder, printResult);
            }
            catch (Exception e)
            {
                // Errors are caught here, so SetOrderStatusAsync may not run. Job tokens and the
                // Printing flags are cleared here for this order.
                foreach (var job in ralrenoOrder.JobsinOrder)
                {
                    CancellationTokenSource _;
                    printingJobTokens.TryRemove(job, out _);
                    job.RemoveStatusFlag(OrderChannelStatus.Printing);
                }

                ralrenoOrder.RemoveStatusFlag(OrderChannelStatus.Printing);
                printerStatusManage.SetJobStatuses(ralrenoOrder.JobsinOrder, "Printing error", e);
            }
            finally
            {
                SemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Prints one job, which may be a copy. A job with no images gets a "No images" warning and
        /// nothing is printed or flagged.
        /// </summary>
        public static async Task PrintSelectedJobAsync1(RalrenoJob ralrenoJob, IPrinterStatusManage printerStatusManage, bool clicked, bool jobIsCopy)
        {
            if (ralrenoJob.Imagelist.Count == 0)
            {
                printerStatusManage.SetJobStatus(ralrenoJob, "No images", SuccessStatus.Warning);
                return;
            }

            ProcessOrder.SortImages(ralrenoJob);
            // For a copy, the Printing flag and the result go to the original job, while status
            // text goes to the copy.
            var originalJob = GetOriginalJob(ralrenoJob, jobIsCopy);
            originalJob.RalrenoOrder.AddStatusFlag(OrderChannelStatus.Printing);       
            originalJob.AddStatusFlag(OrderChannelStatus.Printing);

            printerStatusManage.SetJobStatus(ralrenoJob, "Processing...", SuccessStatus.active);
            
            var printResult = await PrintJobAsync(printerStatusManage, ralrenoJob, clicked);
            await SetJobStatusAsync(ralrenoJob, originalJob, printResult);
        }

        /// <summary>
        /// Every job in the order is registered with the same token source, so cancelling through
        /// any one job's entry stops the whole order print. AddOrUpdate replaces a source left
        /// behind for a job.
        /// </summary>
        private static async Task<SuccessStatus>
            PrintSelectedOrderAsync(IPrinterStatusManage printerStatusManage,
                RalrenoOrder ralrenoOrder, bool clicked)
        {
            SuccessStatus printResult;

            using (var print2Output = new Print2Output(printerStatusManage))
            {
                foreach (RalrenoJob job in ralrenoOrder.JobsinOrder)
                {
                    printingJobTokens.AddOrUpdate(job, print2Output.cancellationTokenSource,
                        (k, v) => print2Output.cancellationTokenSource); // Use the updateValueFactory for adding or updating
                }

                printResult = await print2Output.PrintAsync(ralrenoOrder, Settings.Default.LabName, clicked)
                    .ConfigureAwait(false);
            }

            return printResult;
        }

        /// <summary>
        /// Clears tokens and flags first, then writes printed status. A Printed result writes once
        /// for the whole order; any other result writes each job separately.
        /// </summary>
        private static async Task SetOrderStatusAsync(RalrenoOrder ralrenoOrder, SuccessStatus printResult)
        {
            foreach (var job1 in ralrenoOrder.JobsinOrder)
            {
                CancellationTokenSource _;
                printingJobTokens.TryRemove(job1, out _);
                job1.RemoveStatusFlag(OrderChannelStatus.Printing);
            }

            ralrenoOrder.RemoveStatusFlag(OrderChannelStatus.Printing);

            if (printResult == SuccessStatus.Printed)
            {
                await SetOrderXmlPrintedAsync(ralrenoOrder);
            }
            else
            {
                foreach (var job in ralrenoOrder.JobsinOrder)
                {
                    await SetOrderXmlNotPrintedAsync(job);
                }
            }
        }

        /// <summary>
        /// A failed PrintAsync becomes a Warning result with an error status, so the caller always
        /// gets a value and the token entry is removed either way.
        /// </summary>
        private static async Task<SuccessStatus> PrintJobAsync(IPrinterStatusManage printerStatusManage,
            RalrenoJob ralrenoJob, bool clicked)
        {
            var labName = Settings.Default.LabName;

            using (var print2Output = new Print2Output(printerStatusManage))
            {
                printingJobTokens.AddOrUpdate(ralrenoJob, print2Output.cancellationTokenSource,
                    (k, v) => print2Output.cancellationTokenSource); // Use the updateValueFactory for adding or updating
                // Overwritten on both paths below.
                var printResult = SuccessStatus.Error;
                
                try
                {  
                    printResult = await print2Output.PrintAsync(ralrenoJob, labName, clicked).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    printerStatusManage.SetJobStatus(ralrenoJob, "Printing error, please try again", ex);
                    ralrenoJob.JobStatusProperty.PrintedSuccess = SuccessStatus.Warning;
                    printResult = SuccessStatus.Warning;
                }

                CancellationTokenSource _;
                printingJobTokens.TryRemove(ralrenoJob, out _);

                return printResult;
            }
        }

        /// <summary>
        /// For a copy, returns the order's first job with the same Name, or the copy itself when
        /// none matches.
        /// </summary>
        private static RalrenoJob GetOriginalJob(RalrenoJob ralrenoJob, bool jobIsCopy)
        {
            if (jobIsCopy)
            {
                return ralrenoJob.RalrenoOrder.JobsinOrder.FirstOrDefault(p => p.Name == ralrenoJob.Name) ?? ralrenoJob;
            }

            return ralrenoJob;
        }

        /// <summary>
        /// Records the result on the original job, recomputes the order's printed state, then
        /// writes XML for OriginalJob when set, otherwise for the job passed in.
        /// </summary>
        private static async Task SetJobStatusAsync(RalrenoJob ralrenoJob, RalrenoJob originalJob, SuccessStatus printResult)
        {
            var ralrenoOrder = originalJob.RalrenoOrder;
            originalJob.JobStatusProperty.PrintedSuccess = printResult;
            originalJob.RemoveStatusFlag(OrderChannelStatus.Printing);
            

            SetOrderPrinted(ralrenoOrder);

            var jobPrint = ralrenoJob.OriginalJob ?? ralrenoJob;

            if (printResult == SuccessStatus.Printed)
            {
                await SetOrderXmlPrintedAsync(jobPrint).ConfigureAwait(false);
            }
            else
            {
                await SetOrderXmlNotPrintedAsync(jobPrint).ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Acts only on orders still in OrderCollection. It marks every job Printed before writing
        /// the XML, closes the order when AutoCloseOrders is on, and updates the collection on the
        /// UI thread.
        /// </summary>
        private static async Task SetOrderXmlPrintedAsync(RalrenoOrder ralrenoOrder)
        {
            if (OrderCollection.Contains(ralrenoOrder))
            {
                foreach (var job in ralrenoOrder.JobsinOrder)
                {
                    job.JobStatusProperty.PrintedSuccess = SuccessStatus.Printed;
                }

                await XmlPrintedStatus.SetXmlPrintedAsync(ralrenoOrder);

                if (Settings.Default.AutoCloseOrders)
                {
                    ProcessOrder.SetClosed(ralrenoOrder.Path);
                }

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    OrderCollection.SetIsPrinted(ralrenoOrder, true);
                });
            }
        }

        private static async Task SetOrderXmlPrintedAsync(RalrenoJob job)
        {
            // With one job, the job's result is the order's result, so the order-wide path runs.
            if (job.RalrenoOrder.JobsinOrder.Count == 1)
            {
                await SetOrderXmlPrintedAsync(job.RalrenoOrder);
                return;
            }

            if (OrderCollection.GetOrdersList().Contains(job.RalrenoOrder))
            {
                await XmlPrintedStatus.SetXmlPrintedAsync(job.RalrenoOrder.Path, job);
            }
        }

        /// <summary>
        /// Writes the job's entry to its order's XML only while the order is still listed.
        /// </summary>
        private static async Task SetOrderXmlNotPrintedAsync(RalrenoJob job)
        {
            if (OrderCollection.GetOrdersList().Contains(job.RalrenoOrder))
            {
                await XmlPrintedStatus.SetXmlPrintedAsync(job.RalrenoOrder.Path, job);
            }
        }

        /// <summary>
        /// IsPrinted is true when every job that is no longer active is Printed. For example,
        /// Printed, active, Printed gives true, while Printed, Warning gives false. With all jobs
        /// still active the filtered set is empty and All returns true.
        /// </summary>
        private static void SetOrderPrinted(RalrenoOrder order)
        {
            var getJobs = order.JobsinOrder.Where(p => p.JobStatusProperty.PrintedSuccess != SuccessStatus.active);
            order.MeldaNiatatus.IsPrinted = getJobs.All(p => p.JobStatusProperty.PrintedSuccess == SuccessStatus.Printed);

            // The order keeps its Printing flag while any job is still active.
            if (order.JobsinOrder.All(p => p.JobStatusProperty.PrintedSuccess != SuccessStatus.active))
            {
                order.RemoveStatusFlag(OrderChannelStatus.Printing);
            }
        }
    }
}
