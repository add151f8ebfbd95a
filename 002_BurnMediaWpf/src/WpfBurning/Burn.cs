/*
 * Runs a disc burn on a BackgroundWorker and reports it through two events. StartBurn packs its
 * arguments into a BurnJob and starts the worker; DoWork, on the worker thread, takes exclusive
 * access to the recorder, builds the file-system image with CreateImage, then writes it while
 * ReportWrite turns IMAPI2's write updates into progress reports. _writer is the state shared
 * across threads: it holds the writer only while Write runs, so StopBurn can cancel that write.
 * RunWorkerCompleted turns the worker's outcome into the final messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IMAPI2.Interop;
using IMAPI2.MediaItem;

namespace BurnMedia.WpfBurning
{
    public class BurnEventArgs : EventArgs
    {
        /// <summary>
        /// 0 to 100, as passed to ReportProgress; Message is null when the reported state is not a
        /// string.
        /// </summary>
        public int Percent;
        public string Message;
    }

    public class BurnFinishedEventArgs : EventArgs
    {
        public bool FinishedOk;
        public string Message;
        /// <summary>
        /// The same list object that was passed to StartBurn.
        /// </summary>
        public List<IMediaItem> MediaItems;
    }

    /// <summary>
    /// Burns media items to the disc in a recorder on a background worker. Progress and the end of the
    /// burn are raised on the thread that called StartBurn (the window's), the end after a last progress
    /// report whose message tells how the burn ended.
    /// </summary>
    public class Burn
    {
        /// <summary>
        /// HRESULT that DoWork's catch treats as a cancelled burn rather than a failure; unchecked
        /// because the value exceeds int.MaxValue.
        /// </summary>
        private const int E_IMAPI_REQUEST_CANCELLED = unchecked((int)0xC0AA0002);

        public event EventHandler<BurnEventArgs> BurnProgress;
        public event EventHandler<BurnFinishedEventArgs> BurnFinished;

        private BackgroundWorker _worker;
        private BurnJob _job;
        /// <summary>
        /// Written on the worker thread and read by StopBurn on another, hence volatile; it is null
        /// while the image is built and after the write ends.
        /// </summary>
        private volatile MsftDiscFormat2Data _writer;

        private class BurnJob
        {
            public IDiscRecorder2 Recorder;
            public List<IMediaItem> MediaItems;
            public string VolumeLabel;
            public string ClientName;
            public IMAPI_BURN_VERIFICATION_LEVEL VerificationLevel;
            public bool Eject;
            public bool CloseMedia;
        }

        /// <summary>
        /// False before the first StartBurn, since _worker is then null.
        /// </summary>
        public bool IsBurning() => _worker != null && _worker.IsBusy;

        /// <summary>Asks a running burn to stop; a write already under way is cancelled by IMAPI2.</summary>
        public void StopBurn()
        {
            if (!IsBurning())
                return;
            // CancelAsync only sets CancellationPending, which DoWork checks while the image is
            // built and before writing; CancelWrite stops a write already running. The
            // null-conditional reads _writer once, so the worker clearing it in between cannot
            // lead to a call on null.
            _worker.CancelAsync();
            _writer?.CancelWrite();
        }

        public void StartBurn(IDiscRecorder2 recorder, List<IMediaItem> mediaItems, string volumeLabel, string clientName,
            IMAPI_BURN_VERIFICATION_LEVEL verificationLevel, bool eject, bool closeMedia)
        {
            // A second StartBurn during a burn is ignored, and no event is raised for it.
            if (IsBurning())
                return;
            // A new worker for each burn, so handlers attached for an earlier run are not on this
            // one.
            _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _worker.DoWork += DoWork;
            _worker.ProgressChanged += (sender, e) =>
                BurnProgress?.Invoke(this, new BurnEventArgs { Percent = e.ProgressPercentage, Message = e.UserState as string });
            _worker.RunWorkerCompleted += RunWorkerCompleted;
            // Kept in a field as well as passed to the worker, because RunWorkerCompleted returns
            // its MediaItems in BurnFinished.
            _job = new BurnJob
            {
                Recorder = recorder,
                MediaItems = mediaItems,
                VolumeLabel = volumeLabel,
                ClientName = clientName,
                VerificationLevel = verificationLevel,
                Eject = eject,
                CloseMedia = closeMedia
            };
            _worker.RunWorkerAsync(_job);
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            var job = (BurnJob)e.Argument;
            // Records whether access was acquired, so the finally block releases only what was
            // taken; if AcquireExclusiveAccess throws, nothing is released.
            bool exclusive = false;
            try
            {
                job.Recorder.AcquireExclusiveAccess(true, job.ClientName);
                exclusive = true;
                // The recorder must be set before CreateImage, which reads MediaHeuristicallyBlank
                // and MultisessionInterfaces from this writer.
                var writer = new MsftDiscFormat2Data
                {
                    Recorder = job.Recorder,
                    ClientName = job.ClientName,
                    ForceMediaToBeClosed = job.CloseMedia
                };
                ((IBurnVerification)writer).BurnVerificationLevel = job.VerificationLevel;

                worker.ReportProgress(0, "Creating the disc image...");
                IStream image = CreateImage(worker, job, writer);
                // CreateImage returns null when cancelled between items; this check keeps that
                // null, or an image built before a late cancel, from reaching Write.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // The update is cast with as, so one of another type arrives as null and
                // ReportWrite ignores it.
                writer.Update += (o, progress) => ReportWrite(worker, progress as IDiscFormat2DataEventArgs);
                _writer = writer;
                writer.Write(image);
                _writer = null;

                // Reached only when Write returned normally; a cancelled or failed write skips the
                // eject.
                if (job.Eject)
                    job.Recorder.EjectMedia();
            }
            catch (COMException ex) when (ex.ErrorCode == E_IMAPI_REQUEST_CANCELLED)
            {
                // Marks the run cancelled for RunWorkerCompleted; any other exception leaves
                // DoWork and arrives there as e.Error.
                e.Cancel = true;
            }
            finally
            {
                // Cleared on every exit, including errors, so StopBurn does not reach a finished
                // writer; access is released even when the write throws.
                _writer = null;
                if (exclusive)
                    job.Recorder.ReleaseExclusiveAccess();
            }
        }

        /// <summary>
        /// The file-system image of the items; a disc that already holds data is imported, so the
        /// items go into a further session.
        /// </summary>
        private static IStream CreateImage(BackgroundWorker worker, BurnJob job, MsftDiscFormat2Data writer)
        {
            var fileSystemImage = new MsftFileSystemImage();
            // Sets up the image for the media now in the recorder, before the volume name and
            // files are set.
            fileSystemImage.ChooseImageDefaults(job.Recorder);
            fileSystemImage.VolumeName = job.VolumeLabel;
            if (!writer.MediaHeuristicallyBlank)
            {
                // MultisessionInterfaces must be set before ImportFileSystem, which reads the
                // earlier session through them.
                fileSystemImage.MultisessionInterfaces = writer.MultisessionInterfaces;
                fileSystemImage.ImportFileSystem();
            }
            var root = fileSystemImage.Root;
            foreach (var mediaItem in job.MediaItems)
            {
                // Cancellation is checked before each item; returning null makes DoWork cancel
                // without writing.
                if (worker.CancellationPending)
                    return null;
                mediaItem.AddToFileSystem(root);
            }
            // The stream covers every item added above and is what Write reads.
            return fileSystemImage.CreateResultImage().ImageStream;
        }

        private static void ReportWrite(BackgroundWorker worker, IDiscFormat2DataEventArgs progress)
        {
            if (progress == null)
                return;
            // Actions not listed here produce no report.
            switch (progress.CurrentAction)
            {
                case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_VALIDATING_MEDIA:
                    worker.ReportProgress(0, "Validating the media...");
                    break;
                case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FORMATTING_MEDIA:
                    worker.ReportProgress(0, "Formatting the media...");
                    break;
                case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE:
                    worker.ReportProgress(0, "Initializing the writer...");
                    break;
                case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_CALIBRATING_POWER:
                    worker.ReportProgress(0, "Calibrating the laser power...");
                    break;
                case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA:
                    // Sectors written so far. Example: StartLba 1000, LastWrittenLba 6000 and
                    // SectorCount 20000 give 5000 sectors, so 25 percent; a SectorCount of 0
                    // reports 0 instead of dividing.
                    long written = progress.LastWrittenLba - progress.StartLba;
                    int percent = progress.SectorCount > 0 ? (int)(written * 100 / progress.SectorCount) : 0;
                    worker.ReportProgress(percent, $"Writing: {percent}%, {progress.RemainingTime} s left");
                    break;
                case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION:
                    worker.ReportProgress(100, "Finalizing the disc...");
                    break;
                case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED:
                    worker.ReportProgress(100, "Written");
                    break;
                case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_VERIFYING:
                    worker.ReportProgress(100, "Verifying the disc...");
                    break;
            }
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            worker.DoWork -= DoWork;
            worker.RunWorkerCompleted -= RunWorkerCompleted;

            // A run is ok only when it was neither cancelled nor ended by an exception; e.g. an
            // exception with message "X" gives "Burn failed: X" with Percent 0.
            bool ok = !e.Cancelled && e.Error == null;
            string message = e.Cancelled ? "Burn cancelled" : e.Error != null ? "Burn failed: " + e.Error.Message : "Burn complete";
            BurnProgress?.Invoke(this, new BurnEventArgs { Percent = ok ? 100 : 0, Message = message });
            BurnFinished?.Invoke(this, new BurnFinishedEventArgs
            {
                FinishedOk = ok,
                Message = message,
                MediaItems = _job.MediaItems
            });
        }
    }
}
