using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Windows.Threading;

using MeldaNia;
using Notify;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.Interfaces;
using OMSqlite2020a;
using Watcher;
using YamlParse;

namespace EvveBex.ProcessYML
{
    /// <summary>
    /// Event data for order changes. It carries the affected order and whether a message should be
    /// shown.
    /// </summary>
    public class OrderEventArgs : EventArgs
    {
        public ProcessOrder.OrderEventEnum isAdded;
        public RalrenoOrder ralrenoOrder;

        public bool showMessage = false;
    }

    /// <summary>
    /// Loading progress: the current value, the item being loaded, and whether loading was
    /// cancelled.
    /// </summary>
    public class LoadProgressEventArgs : EventArgs
    {
        public int Progress { get; set; }
        public string Item { get; set; }
        public bool IsCancelled { get; set; }
    }

    /// <summary>
    /// Turns the order folders of the watch folder into orders: each folder is parsed (order.yml,
    /// metadata/metadata.yml, metadata/print_complete), each job is given the output channel its
    /// options match in the database, and the order's status is worked out from its jobs. The
    /// poller's events for single folders come in through ProcessNewOrderAsync and go out again as
    /// OrderAddedEvent; loading many folders, re-checking and assigning channels are static.
    /// </summary>
    public class ProcessOrder
    {
        public enum OrderEventEnum
        {
            Added,
            Removed,
            UnRendered,
            Rendered
        }

        /// <summary>
        /// Raised for every processed poller event: Added carries the newly read order (not yet in
        /// OrderCollection: the receiver adds it through AddOrderAsync), Removed the order still in
        /// the collection, Rendered and UnRendered the re-read order that has already replaced the
        /// old one.
        /// </summary>
        public event EventHandler<OrderEventArgs> OrderAddedEvent;

        /// <summary>
        /// The marker SetClosed writes in an order's metadata folder.
        /// </summary>
        private const string ClosedMarker = "closed";

        /// <summary>
        /// Order flags that belong to printing and closing, not to the order's content; working
        /// out the status again keeps them.
        /// </summary>
        private const OrderChannelStatus KeptOrderFlags = OrderChannelStatus.Printing | OrderChannelStatus.GrayedOut |
            OrderChannelStatus.AwaitingPrinting | OrderChannelStatus.Hold | OrderChannelStatus.Closed |
            OrderChannelStatus.AutoClose;

        /// <summary>
        /// Business name to use for each business code of metadata.yml, as set in the business names
        /// list (its short name, or nothing while the business is not enabled). Emptied by
        /// ResetBusinessCodes when that list changes.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> BusinessCodes =
            new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The format look-up keeps its groups in shared lists (StaticLists), so channel look-ups
        /// and assignments run one at a time.
        /// </summary>
        private static readonly SemaphoreSlim ChannelLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// One poller event for one folder. An added folder is read and handed on; a removed one is
        /// handed on as the order in the list; a folder whose rendering changed is read again and
        /// replaces its order (unless that order is printing).
        /// </summary>
        public async Task ProcessNewOrderAsync(MeldaNiatatus orderEvent, string folder)
        {
            switch (orderEvent)
            {
                case MeldaNiatatus.Added:
                {
                    // An order already in the list (its download marker came back) is not
                    // announced as received again.
                    var isNew = OrderCollection.GetOrderFromPath(folder) == null;
                    var order = await ProcessOneOrderAsync(folder).ConfigureAwait(false);
                    if (order != null)
                        OnOrderEvent(OrderEventEnum.Added, order, isNew);
                    break;
                }
                case MeldaNiatatus.Removed:
                {
                    var order = OrderCollection.GetOrderFromPath(folder);
                    if (order != null)
                        OnOrderEvent(OrderEventEnum.Removed, order, false);
                    break;
                }
                case MeldaNiatatus.Rendered:
                case MeldaNiatatus.UnRendered:
                {
                    var order = await ReloadOrderAsync(folder).ConfigureAwait(false);
                    if (order != null)
                        OnOrderEvent(orderEvent == MeldaNiatatus.Rendered ? OrderEventEnum.Rendered : OrderEventEnum.UnRendered,
                            order, false);
                    break;
                }
            }
        }

        /// <summary>
        /// The events stored while watching was off, one folder after another.
        /// </summary>
        public async Task ProcessWatchedOrders(Dictionary<string, MeldaNiatatus> watchedOrders)
        {
            foreach (var watchedOrder in watchedOrders)
            {
                await ProcessNewOrderAsync(watchedOrder.Value, watchedOrder.Key).ConfigureAwait(false);
            }
        }

        private void OnOrderEvent(OrderEventEnum orderEvent, RalrenoOrder ralrenoOrder, bool showMessage)
        {
            OrderAddedEvent?.Invoke(this, new OrderEventArgs
            {
                isAdded = orderEvent,
                ralrenoOrder = ralrenoOrder,
                showMessage = showMessage
            });
        }

        /// <summary>
        /// Reads the folder again for a rendering change and puts the new order in place of the old
        /// one. Nothing is read for a folder not in the list (its Added event brings it) or for an
        /// order being printed, which the print still works on.
        /// </summary>
        private static async Task<RalrenoOrder> ReloadOrderAsync(string folder)
        {
            var old = OrderCollection.GetOrderFromPath(folder);
            if (old == null)
                return null;
            if (old.OrderStatus.HasFlag(OrderChannelStatus.Printing) || old.OrderStatus.HasFlag(OrderChannelStatus.GrayedOut))
                return old;

            var order = await ProcessOneOrderAsync(folder).ConfigureAwait(false);
            if (order == null)
                return old;
            try
            {
                await CheckOrderAsync(order).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                MessageLog.MessageLogInstance.AddMessage(order.OrderNumber, "Output check failed", e);
            }
            OrderCollection.AddOrder(order);
            return order;
        }

        /// <summary>
        /// Loads the folders the poller listed at start: every folder is first made known to the
        /// poller, so its first poll reports none of them as added (which would announce and
        /// autoprint them again, or, after a cancel, bring back those not loaded); then each is read,
        /// added to OrderCollection and checked. Progress is reported in percent with the folder's
        /// name. A cancel stops before the next folder with OperationCanceledException.
        /// </summary>
        public static async Task ProcessAllOrdersAsync(IList<string> folders, DownloadPoller downloadPoller,
            CancellationToken cancellationToken, IProgress<LoadProgressEventArgs> progress)
        {
            if (folders == null)
                return;
            SetLoadedFolders(downloadPoller, folders);

            for (var i = 0; i < folders.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    progress?.Report(new LoadProgressEventArgs { Progress = i * 100 / folders.Count, IsCancelled = true });
                    cancellationToken.ThrowIfCancellationRequested();
                }

                var folder = folders[i];
                progress?.Report(new LoadProgressEventArgs { Progress = i * 100 / folders.Count, Item = Path.GetFileName(folder) });

                var order = await ProcessOneOrderAsync(folder).ConfigureAwait(false);
                if (order == null)
                    continue;
                OrderCollection.AddOrder(order);
                try
                {
                    await CheckOrderAsync(order).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    MessageLog.MessageLogInstance.AddMessage(order.OrderNumber, "Output check failed", e);
                }
            }

            progress?.Report(new LoadProgressEventArgs { Progress = 100 });
        }

        /// <summary>
        /// Enters each folder in the poller's list as new, so the poller takes in its present state
        /// on the next poll without raising Added or Rendered for it.
        /// </summary>
        internal static void SetLoadedFolders(DownloadPoller downloadPoller, IEnumerable<string> folders)
        {
            if (downloadPoller == null)
                return;
            foreach (var folder in folders)
            {
                downloadPoller.RalrenoFileInfos.AddOrUpdate(folder, key => new RalrenoFileInfo(true),
                    (key, oldValue) => new RalrenoFileInfo(true));
            }
        }

        /// <summary>
        /// Reads one order folder into an order, not yet in OrderCollection and with no channels:
        /// the business name, the jobs (outsourced ones become NotFulfilled, kiosk-printed ones
        /// Instant), the closed marker and the printed status. A folder that cannot be read gives
        /// a placeholder order flagged OrderError whose customer line is the reason, so it shows in
        /// the list and can be reloaded.
        /// </summary>
        public static async Task<RalrenoOrder> ProcessOneOrderAsync(string folder)
        {
            RalrenoOrder order;
            try
            {
                var businessName = await GetBusinessNameAsync(folder).ConfigureAwait(false);
                order = await Parse.GetRalrenoOrder(folder, businessName).ConfigureAwait(false);
                if (order == null)
                    return GetErrorOrder(folder, "The order file cannot be read");

                var isInstant = string.Equals(order.Channel, "instant", StringComparison.OrdinalIgnoreCase);
                foreach (var job in order.JobsinOrder)
                {
                    if (job.Status.HasFlag(OrderChannelStatus.OutsourcedToOtherStore))
                        job.AddStatusFlag(OrderChannelStatus.NotFulfilled);
                    else if (isInstant || job.Status.HasFlag(OrderChannelStatus.InstantPrint))
                        job.AddStatusFlag(OrderChannelStatus.Instant);
                }

                if (File.Exists(Path.Combine(folder, "metadata", ClosedMarker)))
                    order.AddStatusFlag(OrderChannelStatus.Closed);

                await XmlPrintedStatus.GetPrintedAsync1(order).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return GetErrorOrder(folder, e.Message);
            }

            return order;
        }

        private static RalrenoOrder GetErrorOrder(string folder, string error)
        {
            var order = Parse.GetBlankOrder(folder, error);
            order.AddStatusFlag(OrderChannelStatus.OrderError);
            return order;
        }

        /// <summary>
        /// The business name for the order folder's metadata.yml: the business is entered in the
        /// business names list the first time its code is seen; the name used is its short name
        /// there, or none while it is not enabled. No metadata.yml, no name.
        /// </summary>
        internal static async Task<string> GetBusinessNameAsync(string folder)
        {
            var businessOptions = await Parse.GetBusinessOptions(folder).ConfigureAwait(false);
            if (!businessOptions.result || string.IsNullOrWhiteSpace(businessOptions.businessName))
                return string.Empty;

            var code = string.IsNullOrWhiteSpace(businessOptions.autoconfigurationCode)
                ? businessOptions.businessName
                : businessOptions.autoconfigurationCode;
            if (BusinessCodes.TryGetValue(code, out var name))
                return name;

            try
            {
                IBusinessName businessNameData = new BusinessNameData();
                businessNameData.AddName(businessOptions.businessName, code, out _);
                var business = businessNameData.GetBusinessnames()?.FirstOrDefault(p => p.Code == code);
                // Without the list (a database error, already logged) the name is used as read
                // and not kept, so the list is asked again for the next order.
                if (business == null)
                    return businessOptions.businessName;
                name = !business.IsSelected ? string.Empty
                    : string.IsNullOrWhiteSpace(business.ShortName) ? business.Name : business.ShortName;
            }
            catch (Exception e)
            {
                MessageLog.MessageLogInstance.AddMessage(e, "Business name error");
                return businessOptions.businessName;
            }

            return BusinessCodes.GetOrAdd(code, name);
        }

        /// <summary>
        /// Forgets the business names looked up so far; the next order of each business reads the
        /// business names list again.
        /// </summary>
        public static void ResetBusinessCodes()
        {
            BusinessCodes.Clear();
        }

        /// <summary>
        /// Adds the order to OrderCollection (in place of an order with the same folder) and checks
        /// its channels and status.
        /// </summary>
        public static async Task AddOrderAsync(RalrenoOrder ralrenoOrder)
        {
            OrderCollection.AddOrder(ralrenoOrder);
            await CheckOrderAsync(ralrenoOrder).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks every order in the list again, as after a change of outputs, formats or a
        /// restore. resetFormats first drops the cached format groups, so they are read from the
        /// database again.
        /// </summary>
        public static async Task CheckOrdersAsync(bool resetFormats)
        {
            if (resetFormats)
            {
                await ChannelLock.WaitAsync().ConfigureAwait(false);
                StaticLists.FormatValueGroups.Clear();
                ChannelLock.Release();
            }

            foreach (var order in OrderCollection.GetOrdersList())
            {
                await CheckOrderAsync(order).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gives each job the output channel its options match and checks its images, then works
        /// out the order's status. A placeholder order (Error) and jobs being printed are left as
        /// they are.
        /// </summary>
        public static async Task CheckOrderAsync(RalrenoOrder ralrenoOrder)
        {
            if (ralrenoOrder == null)
                return;
            if (ralrenoOrder.OrderStatus.HasFlag(OrderChannelStatus.Error) ||
                ralrenoOrder.OrderStatus.HasFlag(OrderChannelStatus.OrderError))
                return;

            foreach (var job in ralrenoOrder.JobsinOrder.ToList())
            {
                if (job.Status.HasFlag(OrderChannelStatus.Printing))
                    continue;
                await CheckJobAsync(job).ConfigureAwait(false);
            }

            SetOrderStatus(ralrenoOrder);
        }

        /// <summary>
        /// Jobs not fulfilled here and jobs printed on the kiosk get no channel. The others get
        /// the channel of the format group their options match, or NoChannel when none matches (a
        /// channel that no longer exists counts as none).
        /// </summary>
        private static async Task CheckJobAsync(RalrenoJob job)
        {
            if (job.Status.HasFlag(OrderChannelStatus.NotFulfilled) || job.Status.HasFlag(OrderChannelStatus.Instant))
                return;

            await ChannelLock.WaitAsync().ConfigureAwait(false);
            try
            {
                IFormat format = new FormatData();
                IMinilabChannel minilabChannel = new MinilabChannelData();
                var formatId = await format.FormatIdAsync(job.JobOptions).ConfigureAwait(false);
                OutputType output = null;
                var indexEnum = OrderIndexEnum.None;
                if (formatId != Guid.Empty)
                {
                    output = await minilabChannel.FindOutputAsync(formatId).ConfigureAwait(false);
                    if (output == null)
                        formatId = Guid.Empty;
                    else if (((CheckOption)(output.option ?? 0)).HasFlag(CheckOption.Index))
                        indexEnum = (await minilabChannel.GetFormatAsync(formatId).ConfigureAwait(false))?.IndexEnum ??
                                    OrderIndexEnum.None;
                }

                SetJobChannel(job, output?.minilabName, output?.mlType, output?.channel,
                    (CheckOption)(output?.option ?? 0), output?.indexPrintName, indexEnum);
                job.FormatId = formatId;
            }
            finally
            {
                ChannelLock.Release();
            }

            job.CheckImages(true);
        }

        private static void SetJobChannel(RalrenoJob job, string minilabName, string minilabType, string channel,
            CheckOption option, string indexPrintName, OrderIndexEnum indexEnum)
        {
            job.JobChannel.MinilabName = minilabName;
            job.JobChannel.MinilabType = minilabType;
            job.JobChannel.Channel = channel;
            job.JobChannel.Option = option;
            job.JobChannel.IndexPrintName = indexPrintName;
            job.JobChannel.IndexEnum = indexEnum;
        }

        /// <summary>
        /// The order's status from its jobs: NoJob without jobs; NotFulfilled when no job is made
        /// here; Instant when every job made here was printed on the kiosk. Otherwise Ready for a
        /// printed order and New for one still to print (the status autoprint and Print all look
        /// for), plus a flag for each problem of a job still to print here: NoChannel, NotRendered,
        /// MissingImages (a missing image or page), IgnoredImages, and RenderingError from the
        /// folder's marker. Printing and closing flags are kept.
        /// </summary>
        private static void SetOrderStatus(RalrenoOrder ralrenoOrder)
        {
            var status = ralrenoOrder.OrderStatus & KeptOrderFlags;
            var jobs = ralrenoOrder.JobsinOrder.Where(p => !p.Status.HasFlag(OrderChannelStatus.NotFulfilled)).ToList();
            if (!ralrenoOrder.JobsinOrder.Any())
                status |= OrderChannelStatus.NoJob;
            else if (!jobs.Any())
                status |= OrderChannelStatus.NotFulfilled;
            else if (jobs.All(p => p.Status.HasFlag(OrderChannelStatus.Instant)))
                status |= OrderChannelStatus.Instant;
            else
            {
                status |= ralrenoOrder.MeldaNiatatus.IsPrinted ? OrderChannelStatus.Ready : OrderChannelStatus.New;
                foreach (var job in jobs.Where(p => !p.Status.HasFlag(OrderChannelStatus.Instant)))
                {
                    if (job.Status.HasFlag(OrderChannelStatus.NoChannel))
                        status |= OrderChannelStatus.NoChannel;
                    if (job.Status.HasFlag(OrderChannelStatus.NotRendered))
                        status |= OrderChannelStatus.NotRendered;
                    if (job.Status.HasFlag(OrderChannelStatus.MissingImages) || job.Status.HasFlag(OrderChannelStatus.PageMissing))
                        status |= OrderChannelStatus.MissingImages;
                    if (job.Imagelist.Any(p => p.Ignore && !p.IsPresent))
                        status |= OrderChannelStatus.IgnoredImages;
                }

                if (Parse.IsRenderingError(ralrenoOrder.Path))
                    status |= OrderChannelStatus.RenderingError;
            }

            ralrenoOrder.OrderStatus = status;
        }

        /// <summary>
        /// Assigns an output channel to the job's kind: the job's selected options (or, with none
        /// selected, those a job starts with: its format, business name and instant channel) are
        /// stored as a format group of that channel, and every order is checked again, so all jobs
        /// with these options now go there. A group the job already had is deleted first, as it
        /// would otherwise keep taking the job.
        /// </summary>
        public static async Task AddJobPrintChannelAsync(RalrenoJob ralrenoJob, string mlName, string mlType,
            string channel, CheckOption option, Guid? indexprintId, string indexPrintName, double? width,
            double? height)
        {
            var jobOptions = ralrenoJob.JobOptions.Where(p => p.IsSelected).ToList();
            if (!jobOptions.Any())
                jobOptions = ralrenoJob.JobOptions.Where(p => p.Option.Key == "Format" && p.Source == "F" ||
                                                              p.Source == "B" || p.Source == "I").ToList();

            await ChannelLock.WaitAsync().ConfigureAwait(false);
            try
            {
                IMinilabChannel minilabChannel = new MinilabChannelData();
                if (ralrenoJob.FormatId != Guid.Empty)
                {
                    await minilabChannel.DeleteFormatAsync(ralrenoJob.FormatId).ConfigureAwait(false);
                    StaticLists.FormatIDs.Remove(ralrenoJob.FormatId);
                }

                var (formatId, error) = await minilabChannel.AddRowSourceMinilabChannelAsync(jobOptions, mlName, channel,
                    option, indexprintId, height, width).ConfigureAwait(false);
                if (formatId == Guid.Empty)
                    throw new Exception("The output could not be assigned: " + error);

                SetJobChannel(ralrenoJob, mlName, mlType, channel, option, indexPrintName, OrderIndexEnum.None);
                ralrenoJob.FormatId = formatId;
                StaticLists.FormatValueGroups.Clear();
            }
            finally
            {
                ChannelLock.Release();
            }

            await CheckOrdersAsync(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the format group that gives the job its channel and checks every order again:
        /// the jobs it served take another group they match, or have no channel.
        /// </summary>
        public static async Task RemovePrintChannelAsync(RalrenoJob ralrenoJob)
        {
            var formatId = ralrenoJob.FormatId;
            if (formatId == Guid.Empty)
                return;

            await ChannelLock.WaitAsync().ConfigureAwait(false);
            try
            {
                IMinilabChannel minilabChannel = new MinilabChannelData();
                if (!await minilabChannel.DeleteFormatAsync(formatId).ConfigureAwait(false))
                    throw new Exception("The output assignment could not be removed");
                StaticLists.FormatIDs.Remove(formatId);
                StaticLists.FormatValueGroups.Clear();
            }
            finally
            {
                ChannelLock.Release();
            }

            await CheckOrdersAsync(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Closes the order: writes the closed marker in its metadata folder and flags the order in
        /// the list Closed, so it is not printed again as a whole.
        /// </summary>
        public static void SetClosed(string path)
        {
            try
            {
                var metadata = Path.Combine(path, "metadata");
                Directory.CreateDirectory(metadata);
                File.WriteAllText(Path.Combine(metadata, ClosedMarker), string.Empty);
            }
            catch (Exception e)
            {
                MessageLog.MessageLogInstance.AddMessage(Path.GetFileName(path), "The order cannot be closed", e);
                return;
            }

            OrderCollection.GetOrderFromPath(path)?.AddStatusFlag(OrderChannelStatus.Closed);
        }

        /// <summary>
        /// Puts the job's images in the order the image sorting setting names: by file name, by
        /// date taken (oldest or newest first), each optionally reversed; with none named they keep
        /// the order file's order.
        /// </summary>
        public static void SortImages(RalrenoJob ralrenoJob)
        {
            var option = (MinilabOption)Properties.Settings.Default.SortImages;
            var byDate = option.HasFlag(MinilabOption.SortDate) || option.HasFlag(MinilabOption.SortNewest);
            if (!byDate && !option.HasFlag(MinilabOption.SortFile))
                return;
            var reverse = option.HasFlag(MinilabOption.SortNewest) ^ option.HasFlag(MinilabOption.SortReverse);
            OrderCollection.SortImages(ralrenoJob, reverse, byDate);
        }
    }
}
