/*
 * Builds an ISO image from a list of files and folders on a background thread, and reports
 * progress and completion through two events. CdOutput starts a new BackgroundWorker. Its DoWork
 * fills an ImageRepository, has IMAPI2 create the result image, then writes that image with an
 * ISOFormatter. Callbacks from both stages go through NotifyProgress, on a scale that runs 0–100
 * while files are added, 100–200 while the image is written, and 200 on completion.
 * RunWorkerCompletedEvent turns the outcome into a message and deletes the output file on cancel
 * or error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using FileImage;
using IMAPI2.Interop;

namespace CdOutput
{
    class CdWorker
    {
        // Member Variables
        private BackgroundWorker _backgroundWorker;
        private ImageRepository _repository;
        private string _filename;
        private int _vol;
        /// <summary>
        /// Static, so one value is shared by every CdWorker instance; CdOutput resets it to 0 at
        /// the start of each run.
        /// </summary>
        private static int currentPerc = 0;
        /// <summary>
        /// Set on the worker thread in backgroundWorker_DoWork and read by AsyncFormattingEvent,
        /// which passes a pending cancellation on to the formatter.
        /// </summary>
        private ISOFormatter frm;

        public bool Working
        {
            get
            {
                return _backgroundWorker != null && _backgroundWorker.IsBusy;
            }
        }

        /// <summary>
        /// Requests cancellation, then checks once a second until the worker stops or 120 seconds
        /// pass, so the returned task can complete while the worker is still busy.
        /// </summary>
        public async Task Cancel()
        {
            _backgroundWorker?.CancelAsync();
            var TimeToReturn = DateTime.Now.AddSeconds(120);
            if (_backgroundWorker != null && _backgroundWorker.IsBusy)
            {
                while(_backgroundWorker.IsBusy)
                {
                    await Task.Delay(1000);
                    if (DateTime.Now > TimeToReturn)
                        break;
                }
            }
        }

        // Events
        public delegate void Progress(object sender, ProgressArgs progressArgs);
        public event Progress progress;

        public delegate void Completed(object sender, ProgressArgs progressArgs);
        public event Completed completed;

        /// <summary>
        /// Keeps the largest percent seen, so a lower value, such as the 0 passed on cancel or
        /// error, reports the previous maximum instead; after 150, a call with 120 still reports
        /// 150.
        /// </summary>
        private void NotifyProgress(int percent, string message)
        {
            if (percent > currentPerc)
                currentPerc = percent;
            if (progress!=null)
                progress(this, new ProgressArgs { Message = message, Percent = currentPerc, Volume = _vol });
        }

        // Returns all physical media types except the first and the last value of the enumeration
        public List<IMAPI_MEDIA_PHYSICAL_TYPE> MediaTypes()
        {
            var o = (IMAPI_MEDIA_PHYSICAL_TYPE[])Enum.GetValues(typeof(IMAPI_MEDIA_PHYSICAL_TYPE));
            List<IMAPI_MEDIA_PHYSICAL_TYPE> results = new List<IMAPI_MEDIA_PHYSICAL_TYPE>(o.Length);
            results.AddRange(o);
            // The last entry is removed before the first because after RemoveAt(0) the index
            // o.Length-1 would be past the end of the list.
            results.RemoveAt(o.Length-1);
            results.RemoveAt(0);
            return results;
        }

        public IMAPI_MEDIA_PHYSICAL_TYPE SelectedMediaPhysicalType { get; set; }

        /// <summary>
        /// True when the IMAPI2 file-system image (IMAPI2FS), which builds the ISO files, can be created.
        /// </summary>
        public bool CheckMapi()
        {
            // A COMException while creating the COM object gives false; any other exception
            // reaches the caller.
            try
            {
                new MsftFileSystemImage();
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        /// <summary>
        /// IsoFileName is filled only for the completed event; progress events carry Volume,
        /// Percent and Message.
        /// </summary>
        public class ProgressArgs : EventArgs
        {
            public int Volume;
            public int Percent;
            public string Message;
            public string IsoFileName;
        }

        private class Parameters
        {
            public string VolName;
            public string IsoFile;
            public List<FileSystemInfo> Filenames = new List<FileSystemInfo>();
        }

        private void AsyncFormattingEvent(object o1, object o2)
        {
            // Passes a pending cancellation to the formatter from inside its own update callback,
            // setting the flag only once.
            if(_backgroundWorker.CancellationPending && !frm.Cancel)
            {
                frm.Cancel = true;
            }
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so FormattingEvent runs
            // synchronously on that same thread.
            Dispatcher.CurrentDispatcher.Invoke(new DiscFormat2Data_EventsHandler(FormattingEvent), new[] { o1, o2 });
        }
        
        private void FormattingEvent(object o1, object o2)
        {
            IProgressItem val = o1 as IProgressItem;
            // o2 is read as a fraction: 0.42 becomes 42 and is reported as 142, in the second half
            // of the 0–200 scale.
            int perc = (int)(Convert.ToSingle(o2) * 100);
            if(val != null)
            {
                NotifyProgress(100 + perc, $"Formatting {val.Description}");
            }
        }

        // Create an image of the children of specified directory
        // This will create the contents within the root of the directory selected
        public void CdOutput(List<FileSystemInfo> files, string filename, string volName, int volume)
        {
            // Reset before starting so that the new run's progress is not held at the previous
            // run's maximum.
            currentPerc = 0;
            _filename = filename;
            _vol = volume;
            // Instantiate the background worker
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += backgroundWorker_DoWork;
            _backgroundWorker.RunWorkerCompleted += RunWorkerCompletedEvent;
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;

            // Setup the parameters
            Parameters parameters = new Parameters();
            parameters.Filenames = files;
            parameters.VolName = volName;
            parameters.IsoFile = filename;

            _backgroundWorker.RunWorkerAsync(parameters);
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            frm = null;
            try
            {
                Parameters parameters = e.Argument as Parameters;
                e.Result = null;
                _repository = new ImageRepository();
                if (parameters != null)
                {
                    frm = new ISOFormatter(parameters.IsoFile);
                    _repository.Update += AsyncRepositoryUpdate;
                    IFileSystemImage fileSystemImage = _repository;
                    // All image options are set on the repository before any items are added and
                    // before sizes are calculated.
                    fileSystemImage.RootOnly = true;
                    fileSystemImage.FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemUDF;
                    fileSystemImage.ChooseImageDefaultsForMediaType(SelectedMediaPhysicalType);
                    fileSystemImage.VolumeName = parameters.VolName;
                    // Add Path to the Added Folders & Files to the Repository Collection
                    foreach (var file in parameters.Filenames)
                    {
                        _repository.Items.Add(file);
                    }
                    // SizeBeforeFormatting, computed here, is the divisor RepositoryUpdate uses
                    // for its percentage, so it must exist before the image is built.
                    _repository.CalculateSizeBeforeFormatting();
                    var results = fileSystemImage.CreateResultImage();
                    // A null image ends the run with e.Result still null, which
                    // RunWorkerCompletedEvent handles in its non-OK branch.
                    if (results == null)
                        return;
                    // Formatter progress is wired up only when the repository has an Update
                    // handler.
                    if(_repository.Update != null)
                    {
                        ((DiscFormat2Data_Events)frm).Update += AsyncFormattingEvent;
                    }
                    // This is the last cancellation check before writing; once CreateFullImage has
                    // started, a cancel reaches it only through AsyncFormattingEvent.
                    if(_backgroundWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        frm.Cancel = true;
                        return;
                    }
                    frm.CreateFullImage(results);
                }
                e.Result = "OK";
                return;
            }
            catch (COMException cex)
            {
                // This one COM error code is rethrown as an ApplicationException with a readable
                // message; it and any other COMException reach RunWorkerCompletedEvent as e.Error.
                if (cex.ErrorCode == -1062555360) throw new ApplicationException("Media size could be too small for the amount of data", cex);
                throw;
            }
            catch (IOException ex)
            {
                // IO failures and other exceptions do not become e.Error; their text goes into
                // e.Result and ends up in the non-OK branch.
                e.Result = ex.Message;
                return;
            }
            catch (Exception)
            {
                e.Result = "Error";
                return;
            }
            finally
            {
                // Runs on every exit path, so a cancel requested at any point marks the run as
                // cancelled, whatever its result.
                e.Cancel = _backgroundWorker.CancellationPending;
            }
        }

        private void RunWorkerCompletedEvent(object sender, RunWorkerCompletedEventArgs e)
        {
            _backgroundWorker.DoWork -= backgroundWorker_DoWork;
            _backgroundWorker.RunWorkerCompleted -= RunWorkerCompletedEvent;

            string msg;
            int perc;
            // Cancelled and Error are tested before Result because reading
            // RunWorkerCompletedEventArgs.Result throws when either is set.
            if (e.Cancelled)
            {
                msg = "Cancelled";
                NotifyProgress(0, "Cancelled");
                perc = 0;
                DeletePartFile(_filename);
            }
            else if (e.Error != null)
            {
                msg = "Error " + e.Error.Message;
                NotifyProgress(0, "Error " + e.Error.Message);
                perc = 0;
                DeletePartFile(_filename);
            }
            else if ((string)e.Result != "OK")
            {
                // Here msg is the IOException text, "Error", or null when no image was produced;
                // this branch does not delete the output file.
                msg = (string)e.Result;
                NotifyProgress(0, "Error ");
                perc = 0;
            }
            else
            {
                msg = "Complete";
                // 200 is the top of the progress scale, while the completed event reports 100.
                NotifyProgress(200, "Complete");
                perc = 100;
            }
            completed?.Invoke(this, new ProgressArgs { Message = msg, Percent = perc, IsoFileName = _filename, Volume = _vol });
        }

        private static void DeletePartFile(string filename)
        {
            // Null or empty names and missing files are skipped, and delete failures are
            // swallowed, so the completed event is still raised.
            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
            {
                // Delete the file if it exists.
                if (File.Exists(filename))
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void AsyncRepositoryUpdate(object o1, object o2)
        {
            // Same thread-local dispatch as AsyncFormattingEvent: RepositoryUpdate runs
            // synchronously on the calling thread.
            Dispatcher.CurrentDispatcher.Invoke(new DiscFormat2Data_EventsHandler(RepositoryUpdate), new[] { o1, o2 });
        }
        private void RepositoryUpdate(object o1, object o2)
        {
            string fileName = o1 as string;
            Int64 fileSize = Convert.ToInt64(o2);
            // Percentage of the precomputed total added so far: an ActualSize of 250 against a
            // SizeBeforeFormatting of 1000 gives 25.
            var perc = (int)(((double)_repository.ActualSize / (double)_repository.SizeBeforeFormatting) * 100.0);
            string ts = $"Adding {fileName} size = {fileSize}";

            NotifyProgress(perc, ts);
        }
    }
}
