/*
 * Polls a watch folder every two seconds for subfolders named "order ..." and raises events as
 * each order's download and render marker files appear, change or drop out of the list. A
 * System.Timers.Timer calls WatchTimerElapsed, which takes the shared semaphore, stops the timer,
 * lists and filters folders, compares their marker files with the last state kept in
 * RalrenoFileInfos, then restarts the timer. StartWatcher must run first, because StartWatch and
 * StopWatch return early when no timer exists. GetResetFolders, StartWatch, StopWatch and every
 * poll take the same one-slot semaphore, so they never overlap. WatchEvent reports the poll's
 * overall status and OrderEvent reports per-folder changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Watcher
{
    public sealed class DownloadPoller : IDisposable
    {
        public delegate void OrderLoadevent(object sender, OrderLoadArgs e);

        /// <summary>
        /// Handler signature for OrderEvent, which carries one folder path and its kind of change.
        /// </summary>
        public delegate void Orderevent(object sender, OrderEventArgs e);

        /// <summary>
        /// Handler signature for WatchEvent, which carries the poll status plus the watched path
        /// and day window.
        /// </summary>
        public delegate void Watchevent(object sender, WatchEventArgs e);

        /// <summary>
        /// Last seen state per order folder, keyed by full path; a poll adds entries for folders it
        /// lists and removes entries for folders it no longer lists.
        /// </summary>
        public readonly ConcurrentDictionary<string, RalrenoFileInfo> RalrenoFileInfos = new ConcurrentDictionary<string, RalrenoFileInfo>();
        /// <summary>
        /// Milliseconds between polls; a poll's own run time adds to the gap because the timer is
        /// stopped while it works.
        /// </summary>
        private const double TimerInterval = 2000;
        /// <summary>
        /// Static, so one slot is shared by every instance; it serializes polls with StartWatch,
        /// StopWatch and GetResetFolders.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim _semaphoreSlim = new System.Threading.SemaphoreSlim(1,1);
        Timer _watchTimer;
        private static DownloadPoller _downloadPollerInstance;
        private string _watchPath;

        /// <summary>
        /// Starts at Error, the enum's zero value, so an Error reported before any other status
        /// raises no WatchEvent.
        /// </summary>
        private WatchEventStatus _watchStatus;
        /// <summary>
        /// Static flag set by Dispose and never cleared; once set, a running poll finishes but does
        /// not restart the timer.
        /// </summary>
        static bool TimerIsDisposed;

        private DownloadPoller(int showDays)
        {
            ShowDays = showDays;
        }

        public event Watchevent WatchEvent;
        public event Orderevent OrderEvent;
 
        /// <summary>
        /// The first call creates the instance with its showDays; later calls return that instance
        /// and ignore their argument.
        /// </summary>
        public static DownloadPoller GetDownloadPollerInstance(int showDays)
        {
            if (_downloadPollerInstance == null)
            {
                _downloadPollerInstance = new DownloadPoller(showDays);
            }

            return _downloadPollerInstance;
        }

        /// <summary>
        /// Returns the folders that pass GetDatedFolders right now without raising order events: an
        /// empty list when the path is missing or unreadable, and null when an exception escapes. A
        /// null path keeps the current WatchPath.
        /// </summary>
        public async Task<IList<string>> GetResetFolders(string path, int showDays)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                // Clearing means the next poll finds no stored state, so it raises Added, and
                // Rendered where finished, for every listed folder again.
                RalrenoFileInfos.Clear();

                if (path != null)
                {
                    WatchPath = path;
                }

                ShowDays = showDays;

                var folders = await GetFoldersAsync(WatchPath);

                if (folders == null)
                    return new List<string>();

                return GetDatedFolders(folders);
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// The timer is created and Elapsed is wired only on the first call, so repeat calls add no
        /// duplicate handlers.
        /// </summary>
        public async Task StartWatcher()
        {
            if (_watchTimer == null)
            {
                _watchTimer = new Timer();
                _watchTimer.Elapsed += WatchTimerElapsed; 
            }
            _watchTimer.Interval = TimerInterval;
            _watchTimer.AutoReset = true;
            await StartWatch();
        }

        public async Task StopWatch()
        {
            // Cleared before the null check and the lock, so it reads false even when no timer
            // exists yet.
            IsWatching = false;
            if (_watchTimer == null)
                return;
            await _semaphoreSlim.WaitAsync();
            try
            {
                if(_watchTimer.Enabled==false) 
                    return;
                _watchTimer.Stop();
                return;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
            finally
            {
                _semaphoreSlim.Release(1);
            }
           
        }

        public bool IsWatching { get; set; }

        public async Task StartWatch()
        {
            // Without a timer from StartWatcher this returns without starting anything or setting
            // IsWatching.
            if (_watchTimer == null)
                return;
            await _semaphoreSlim.WaitAsync();
            try
            {
                if(_watchTimer.Enabled==true)
                    return;
                _watchTimer.Start();
                IsWatching = true;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
            finally
            {
                _semaphoreSlim.Release(1);
            }
        }

        public string WatchPath
        {
            get {return _watchPath;}
            set
            {
                // Only a change beyond letter case is stored, so setting c:\orders over C:\Orders
                // keeps the old spelling.
                if (string.Compare(_watchPath, value, StringComparison.OrdinalIgnoreCase)!=0) 
                    _watchPath = value;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread because no SynchronizingObject is set on the timer; ticks
        /// arriving during a poll wait on the semaphore.
        /// </summary>
        private async void WatchTimerElapsed(object sender, ElapsedEventArgs e)
        {
            await PollFoldersAsync();
        }

        private async Task PollFoldersAsync()
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                // Stopping while the poll runs keeps ticks from queuing behind it, since AutoReset
                // alone would keep firing every two seconds.
                _watchTimer.Stop();
                await PollFoldersAsync(WatchPath);
                // Dispose may have run during the poll, and starting a disposed timer would throw.
                if(TimerIsDisposed)
                    return;
                _watchTimer?.Start();
            }
            catch (ObjectDisposedException)
            {
                
            }
            catch (OperationCanceledException )
            {
                // Other exceptions are reported as Error, and a failed poll leaves the timer
                // stopped until watching is started again.
                OnWatchEvent(WatchEventStatus.Cancelled);
            }
            catch (Exception)
            {
                IsWatching = false;
                OnWatchEvent(WatchEventStatus.Error);
            }
            finally
            {
                _semaphoreSlim?.Release();
            }
        }

        /// <summary>
        /// Age limit in days for listed orders, measured against order.yml's creation time; set by
        /// the constructor and GetResetFolders.
        /// </summary>
        public int ShowDays { get; private set; }

        /// <summary>
        /// Returns full paths of direct subfolders matching "order *", or null when the folder is
        /// missing or listing fails; only a TaskCanceledException from the existence check
        /// propagates.
        /// </summary>
        private async Task<IList<string>> GetFoldersAsync(string folder)
        {
            try
            {
                if (await Task.Run(() =>
                {
                    return Directory.Exists(folder);
                }) == false) 
                    return null;
            }
            catch (TaskCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return null;
            }

            try
            {
                var directoryInfo = new DirectoryInfo(folder);
                // The pattern keeps names that begin with "order " followed by anything, such as
                // "order 42".
                var childFolders0 = directoryInfo.GetDirectories("order *", SearchOption.TopDirectoryOnly).Select(p => p.FullName);

                var childFolders = childFolders0 as List<string> ?? childFolders0.ToList();

                return childFolders;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores a fresh state record for the path, replacing any existing one, and returns it.
        /// </summary>
        private RalrenoFileInfo AddRalrenoFileInfo(string folder1, bool isNew)
        {
            var ralrenoFileInfo = new RalrenoFileInfo(isNew);
            RalrenoFileInfos.AddOrUpdate(folder1, ralrenoFileInfo, (key, oldValue) => ralrenoFileInfo);
            return ralrenoFileInfo;
        }

        /// <summary>
        /// Keeps folders holding both order.yml and metadata/download_complete whose order.yml was
        /// created at or after now minus ShowDays. With ShowDays 7, a file created 6 days 23 hours
        /// ago stays and one created 7 days 1 hour ago is dropped; with ShowDays 0 only creation
        /// times at or after the current moment pass.
        /// </summary>
        private IList<string> GetDatedFolders(IList<string> folders)
        {
            IList<string> sl = new  List<string>();

            // Both the cutoff and FileInfo.CreationTime are local time, so they compare directly.
            var now = DateTime.Now;
            var showDayFrom = now.AddDays(-ShowDays);
            foreach (var f1 in folders)
            {
                var order = Path.Combine(f1, "order.yml");
                if (File.Exists(order) && File.Exists(Path.Combine(f1, "metadata", "download_complete")))
                {
                    var fileInfo = new FileInfo(order);
                    if (fileInfo.CreationTime >= showDayFrom)
                        sl.Add(f1);
                }
            }

            return sl;
        }
        
        /// <summary>
        /// Lists and filters folders, reports Started or NotStarted, compares each folder's markers
        /// with its stored state to raise order events, then drops entries whose folders are no
        /// longer listed.
        /// </summary>
        private async Task PollFoldersAsync(string folder)
        {
            var folders = await GetFoldersAsync(folder);
            if (folders == null)
            {
                // A missing or unreadable folder reports NotStarted. WatchStatus raises the event
                // only when the status changes, so it is not raised again on every tick.
                OnWatchEvent(WatchEventStatus.NotStarted);
                return;
            }
            folders = GetDatedFolders(folders);
            OnWatchEvent(WatchEventStatus.Started);

            foreach (var folder1 in folders)
            {
                // Scans every entry with a culture-aware, case-insensitive match instead of the
                // dictionary's exact key lookup.
                var ralrenoFileInfo = RalrenoFileInfos.FirstOrDefault((p) => string.Equals(p.Key, folder1, StringComparison.CurrentCultureIgnoreCase)).Value;
                if (ralrenoFileInfo == null)
                    ralrenoFileInfo = AddRalrenoFileInfo(folder1,false);

                var (isDownload, isRendered) = GetIsDownloadedRendered(folder1);

                // An Added event fires only when the state changes to true. Because listed
                // folders already have download_complete, a folder seen for the first time raises
                // Added.
                if (isDownload != ralrenoFileInfo.IsDownloaded)
                {
                    if (isDownload)
                    {
                        if(!ralrenoFileInfo.IsNew)
                            OnOrderEvent(folder1, isDownload ? MeldaNiatatus.Added : MeldaNiatatus.Removed);
                    }
                    ralrenoFileInfo.IsDownloaded = isDownload;
                }

                // With photo_products present, rendering_complete appearing moves the state from
                // false to true and raises Rendered; deleting it moves it back to false and raises
                // UnRendered. A change to null raises nothing and only updates the stored value.
                if (isRendered != ralrenoFileInfo.IsRendered)
                {
                    if (isRendered != null)
                    {
                        if (isRendered.Value)
                        {
                            if(!ralrenoFileInfo.IsNew)
                                OnOrderEvent(folder1, MeldaNiatatus.Rendered);
                        }
                        else
                        {
                            // UnRendered fires only when the state changes from true to false, not
                            // from null to false.
                            if (ralrenoFileInfo.IsRendered != null && ralrenoFileInfo.IsRendered.Value)
                            {
                                if(!ralrenoFileInfo.IsNew)
                                    OnOrderEvent(folder1, MeldaNiatatus.UnRendered);
                            }
                        }
                    }
                    ralrenoFileInfo.IsRendered = isRendered;
                }

                if(ralrenoFileInfo.IsNew)
                    ralrenoFileInfo.IsNew = false; 
            }

            // Any tracked key missing from this poll's filtered list counts as deleted, including
            // folders that aged past ShowDays or lost a marker, not only folders gone from disk.
            // This match is exact and case-sensitive.
            var deleted = RalrenoFileInfos.Select(ralrenoFileInfo => new
            {
                isFolder = folders.Any((p)=>p== ralrenoFileInfo.Key),
                ralrenoFileInfo
            }).Where(e=>e.isFolder==false).Select(e => e.ralrenoFileInfo.Key).ToList();

            // Keys are collected into a list first, then each is removed and raises Removed.
            if (deleted.Any())
            {
                foreach (var del in deleted)
                {
                    RalrenoFileInfos.TryRemove(del, out var ralrenoFileInfo);
                    OnOrderEvent(del, MeldaNiatatus.Removed);
                }
                deleted.Clear();
            }
        }

        /// <summary>
        /// isRendered is null when photo_products is absent, otherwise whether
        /// metadata/rendering_complete exists.
        /// </summary>
        private static (bool isDownload, bool? isRendered) GetIsDownloadedRendered(string folder1)
        {
              var isDownLoaded= File.Exists(Path.Combine(folder1, "metadata", "download_complete"));
              var isRendered=  Directory.Exists(Path.Combine(folder1, "photo_products")) ? File.Exists(Path.Combine(folder1, "metadata", "rendering_complete")): (bool?) null; 
                  
              return (isDownLoaded,isRendered);    
        }

        /// <summary>
        /// Gives the same answer as the download half of GetIsDownloadedRendered.
        /// </summary>
        private static bool GetDownload(string folder1)
        {
                return File.Exists(Path.Combine(folder1, "metadata", "download_complete"));
        }

        private static bool? GetRendered(string folder1)
        {

                if (Directory.Exists(Path.Combine(folder1, "photo_products")))
                {
                    var rendered = File.Exists(Path.Combine(folder1, "metadata", "rendering_complete"));
                    return rendered;
                }
                else
                {
                    return null;
                }
        }

        /// <summary>
        /// True when metadata/closed exists.
        /// </summary>
        private static bool GetClosed(string folder1)
        {
                return File.Exists(Path.Combine(folder1, "metadata", "closed"));
        }
        /// <summary>
        /// True when metadata/print_complete exists.
        /// </summary>
        private static bool GetPrinted(string folder1)
        {
                return File.Exists(Path.Combine(folder1, "metadata", "print_complete"));
        }

        /// <summary>
        /// Raises WatchEvent only on a change, so a steady NotStarted or Started is reported once;
        /// the args carry the current ShowDays and WatchPath.
        /// </summary>
        private void WatchStatus(WatchEventStatus watchStatus)
        {
            if(_watchStatus==watchStatus)
                return;
            _watchStatus = watchStatus;
            WatchEvent?.Invoke(this, new WatchEventArgs
            {
                Days = ShowDays,
                Folder= WatchPath,
                WatchEvent = watchStatus
            });
        }

        private void OnWatchEvent(WatchEventStatus watchEventStatus)
        {
            WatchStatus(watchEventStatus);
        }

        /// <summary>
        /// Order and watch events are raised while the poll holds the semaphore, so a handler that
        /// blocks until StartWatch, StopWatch or GetResetFolders completes never returns.
        /// </summary>
        private void OnOrderEvent(string folder, MeldaNiatatus ralrenoEvent)
        {
            var ralrenoEventArgs = new OrderEventArgs {Folder = folder, Dakisevent = ralrenoEvent};
            OrderEvent?.Invoke(this, ralrenoEventArgs);
        }

        /// <summary>
        /// Stops the timer, sets TimerIsDisposed before disposing so an in-progress poll skips its
        /// restart, and swallows any exception.
        /// </summary>
        public void Dispose()
        {
            if (_watchTimer != null)
            {
                try
                {
                    _watchTimer.Stop();
                    TimerIsDisposed = true;
                    _watchTimer?.Dispose();
                }
                catch (Exception)
                {
                    
                }
                
                
            }
        }
    }

    /// <summary>
    /// Last observed state of one order folder, keyed by its full path in RalrenoFileInfos.
    /// </summary>
    public class RalrenoFileInfo
    {
        public RalrenoFileInfo(bool isNew)
        {
            IsNew = isNew;
        }

        /// <summary>
        /// When true, PollFoldersAsync updates the stored state without raising order events, then
        /// clears the flag after that folder's first pass.
        /// </summary>
        public bool IsNew;
        public bool IsDownloaded;
        /// <summary>
        /// Null when the folder had no photo_products subfolder, otherwise whether
        /// rendering_complete existed.
        /// </summary>
        public bool? IsRendered;
    }
    public class OrderEventArgs : EventArgs
    {
        /// <summary>
        /// Kind of change reported for Folder, a full folder path.
        /// </summary>
        public MeldaNiatatus Dakisevent;
        public string Folder;
    }

    /// <summary>
    /// Folder is WatchPath and Days is ShowDays at the moment the status changed.
    /// </summary>
    public class WatchEventArgs : EventArgs
    {
        public WatchEventStatus WatchEvent;
        public string Folder;
        public int Days;
    }

    public class OrderLoadArgs : EventArgs
    {
        public List<string> Folders;
    }

    /// <summary>
    /// PollFoldersAsync raises Added, Rendered, UnRendered and Removed from this set.
    /// </summary>
    public enum MeldaNiatatus
    {
        Added,
        Rendered,
        UnRendered,
        Removed,
        Error,
        Closed
    }
    public enum WatchEventStatus { Error, Started, NotStarted, Stopped, Cancelled }
}
