/*
 * Fills the main view with one UcThumbnail per image of a job, loading image data in parallel with
 * at most eight loads at once. Each call to LoadImagesAsync cancels the load started before it,
 * clears the thumbnails and then checks the job. It then has GetThumbnailImages start one task per
 * image. Each task creates its thumbnail on the UI dispatcher, labels instant, broken and PDF
 * images without a slot, and loads the rest under the shared semaphore, recording whether the file
 * proved to be a valid image. Menu clicks on a thumbnail change the matching JobImage of the last
 * loaded job and raise UpdateImages.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using EvveBex.Properties;
using EvveBex.UserControls;
using EvveBex.ProcessYML;
using MeldaNia;
using ImageInterfaces.ColorConvert;
using OMInterfaces.Enums;
using OMPrintInterfaces;

namespace EvveBex.Main
{
    public class AddImages
    {
        /// <summary>
        /// Set only once a job passes every check in LoadImagesAsync. The thumbnail menu handler
        /// looks up images in this job.
        /// </summary>
        private RalrenoJob _currentRalrenoJob;

        /// <summary>
        /// A single viewer instance, passed to every thumbnail this class creates.
        /// </summary>
        private IViewImage _viewImage;

        public event System.EventHandler UpdateImages;

        // Semaphore controlling concurrent access - limiting to 8 simultaneous image loads
        private static readonly SemaphoreSlim ImageLock = new SemaphoreSlim(8);

        // Static instance and token source for cancellation
        private static AddImages _addImagesInstance;
        /// <summary>
        /// Source for the load in progress. LoadImagesAsync replaces it on each call, and
        /// CancelAddImages cancels it and sets it to null.
        /// </summary>
        public static CancellationTokenSource TokenSources = null;

        // Singleton instance property
        public static AddImages AddImagesInstance
        {
            // Created on first access and reused afterwards.
            get { return _addImagesInstance ?? (_addImagesInstance = new AddImages()); }
        }
        
        /// <summary>
        /// Private, so instances come only through AddImagesInstance.
        /// </summary>
        private AddImages()

        {
            _viewImage = new ColorConvert.ViewImage();
        }

        /// <summary>
        /// Does nothing when no load has been started or the last one was already cancelled here.
        /// </summary>
        public static void CancelAddImages()
        {
            if (TokenSources == null)
            {
                return;
            }

            TokenSources.Cancel();
            TokenSources = null;
        }

        public async Task LoadImagesAsync(RalrenoJob ralrenoJob)
        {
            var tokenSource = new CancellationTokenSource();
            // Exchange installs the new source and returns the old one in one step, and the old
            // one is cancelled. An earlier call still running then sees its own token as
            // cancelled.
            Interlocked.Exchange(ref TokenSources, tokenSource)?.Cancel();

            // Clear thumbnails in separate task
            await Task.Run(() => MainViewData.ClearThumbNails()).ConfigureAwait(false);

            // Thumbnails are cleared before this check, so a null job just empties the panel.
            if (ralrenoJob == null)
            {
                return;
            }

            if (!await FileHelper.DirectoryExistsAsync(ralrenoJob.RalrenoOrder.Path))
            {
                return;
            }

            if (ralrenoJob.JobStatusProperty.Status.HasFlag(OrderChannelStatus.Shortcut))
            {
                return;
            }

            // A newer call may have cancelled this source during the awaits above. That call then
            // owns the panel.
            if (tokenSource.IsCancellationRequested)
            {
                return;
            }

            // Assigned only after the checks, so menu clicks refer to the job whose thumbnails are
            // shown.
            _currentRalrenoJob = ralrenoJob;

            try
            {
                // Process images in parallel with proper task management
                await GetThumbnailImages(ralrenoJob, tokenSource.Token).ConfigureAwait(false);
            }
            catch (AggregateException)
            {
                // On any exception the method returns without calling CheckImages.
                return;
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                return;
            }

            // Reached only when no exception left GetThumbnailImages.
            ralrenoJob.CheckImages(false);
        }

        private async Task GetThumbnailImages(RalrenoJob ralrenoJob, CancellationToken tkn)
        {
            // Sorting first makes each image's array index, used as its sort value, follow the
            // sorted order.
            ProcessOrder.SortImages(ralrenoJob);

            var isInstant = ralrenoJob.JobStatusProperty.Status.HasFlag(OrderChannelStatus.Instant);

            // Convert to array to look up each image's position
            var jobImages = ralrenoJob.Imagelist.ToArray();

            // Each task catches its own exceptions. Only a task cancelled through the token passed
            // to Task.Run, before it starts, can make WhenAll throw.
            var tasks = jobImages.Select(jobImage =>
                Task.Run(async () =>
                {
                    try
                    {
                        // Position of the first equal element. For example, the third image gets
                        // sort 2.
                        var sort = Array.IndexOf(jobImages, jobImage);
                        
                        await GetImageAsync(jobImage, sort, isInstant, ralrenoJob.PageSize, tkn)
                            .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                    }
                }, tkn)
            ).ToList();

            // Awaiting WhenAll throws TaskCanceledException when tasks were cancelled before
            // running. It is caught here, so the load ends quietly.
            try
            {
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // Explicitly clear tasks when canceled
                tasks.Clear();
            }
        }

        /// <summary>
        /// Adds one thumbnail, then either labels it or loads its image. Only ordinary images take
        /// a semaphore slot.
        /// </summary>
        private async Task GetImageAsync(JobImage jobImage, int sort, bool instant, Size jobSizeIn, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            var thumbnail = await AddThumbnail2Panel(jobImage, sort, jobSizeIn, token).ConfigureAwait(false);
            // Null when the dispatcher call was cancelled or threw.
            if (thumbnail == null)
            {
                return;
            }

            // Instant images are never loaded. The thumbnail shows the photo file name instead.
            if (instant)
            {
                thumbnail.ImageType = ImageEnum.Instant;
                thumbnail.MessageText = thumbnail.JobImage.PhotoFilename;
                thumbnail.Tooltip = "Instant print";
                return;
            }

            // An image marked Broken, for example by an earlier load below, is shown as invalid
            // without loading it again.
            if (jobImage.ImageFormat == FileFormat.Broken)
            {
                thumbnail.ImageType = ImageEnum.Invalid;
                thumbnail.MessageText = jobImage.Filenameshort;
                thumbnail.Tooltip = "Invalid image";
                return;
            }

            // PDF files load without waiting for a semaphore slot.
            if (jobImage.ImageFormat == FileFormat.Pdf)
            {
                thumbnail.MessageText = jobImage.Filenameshort;
                thumbnail.ImageType = ImageEnum.NoImageSize;
                thumbnail.Tooltip = "Pdf file";
                thumbnail.LoadImage(token);
                return;
            }

            // Shown while the task waits for a slot and loads.
            thumbnail.ImageType = ImageEnum.Busy;

            // Release runs only when WaitAsync succeeded. Releasing a slot never taken would let
            // more than eight loads run at once.
            var lockTaken = false;

            try
            {
                await ImageLock.WaitAsync(token);
                lockTaken = true;
                // A nullable result. False marks the image Broken, true marks it Image, and null
                // leaves ImageFormat unchanged.
                var loadResult = thumbnail.LoadImage(token);
                
                if (loadResult.HasValue)
                {
                    if (!loadResult.Value)
                    {
                        jobImage.ImageFormat = FileFormat.Broken;
                        return;
                    }

                    jobImage.ImageFormat = FileFormat.Image;
                }
            }
            catch (TaskCanceledException ex)
            {
                // Handle task cancellation
                return;
            }
            catch (OperationCanceledException ex)
            {
                // Handle operation cancellation
                return;
            }
            catch (Exception ex)
            {
                // Handle other exceptions
                return;
            }
            finally
            {
                if (lockTaken)
                {
                    ImageLock.Release();
                }
            }
        }

        /// <summary>
        /// The control is created and added to MainViewData on the dispatcher thread. Returns null
        /// when the token cancels the call before it runs, or when it throws.
        /// </summary>
        private async Task<UcThumbnail> AddThumbnail2Panel(JobImage jobImage, int sort, Size jobSizeIn, CancellationToken token)
        {
            try
            {
                return await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var thumbnail = new UcThumbnail(_viewImage, sort, Settings.Default.LowResWarning, jobSizeIn);
                    thumbnail.menuClicked += Imagestruct_menuClicked;
                    thumbnail.Margin = new Thickness(2);
                    thumbnail.JobImage = jobImage;
                    MainViewData.AddThumbNail(thumbnail);
                    return thumbnail;
                }, DispatcherPriority.Normal, token);
            }
            catch (TaskCanceledException ex)
            {
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private void Imagestruct_menuClicked(object sender, UcThumbnail.ClickEventArgs clickEventArgs)
        {
            // Nothing happens when the last loaded job has no image list or the click carries no
            // new file name.
            if (_currentRalrenoJob.Imagelist == null)
            {
                return;
            }

            if (clickEventArgs.NewFileName == null)
            {
                return;
            }

            // First image whose PhotoFilename equals the old name. Images with a null
            // PhotoFilename never match.
            var jobImage = _currentRalrenoJob.Imagelist
                .Where(p => p.PhotoFilename != null && p.PhotoFilename == clickEventArgs.OldFileName).FirstOrDefault();


            if (jobImage == null)
            {
                return;
            }

            // Find points the print at the new file, sets PhotoFilename to the short name and
            // un-ignores the image. Every other option sets Ignore to the click's Option value.
            if (clickEventArgs.ClickOptions == UcThumbnail.ClickOptionsEnum.Find)
            {
                ((OMPrintInterfaces.Order.Print)jobImage).ImageFilename = clickEventArgs.NewFileName;
                jobImage.PhotoFilename = jobImage.Filenameshort;
                jobImage.Ignore = false;
                
            }
            else
            {
                jobImage.Ignore = clickEventArgs.Option;
            }

            // The clicked thumbnail is passed on as sender.
            UpdateImages?.Invoke(sender, System.EventArgs.Empty);
        }
    }
}
