/*
 * Lists the IMAPI2 disc recorders, detects the free space on the inserted media, lets the user
 * collect files and burns the selected ones through a Burn object, showing state through the
 * ViewData window resource. On load, device enumeration runs on a worker task that picks the
 * recorder whose ProductId matches the one passed in, or else the first. It then checks the media
 * and fills defaults such as label, verification level and eject, adds any preset files on the UI
 * thread, and only then creates Burn and subscribes to its events. After a successful burn, the
 * written items leave the list and MediaWriteEvent is raised with isClosing false. Closing
 * releases the recorder COM objects and raises it again with isClosing true and the last selected
 * ProductId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BurnMedia.WpfBurning;
using Forms = System.Windows.Forms;
using IMAPI2.Interop;
using IMAPI2.MediaItem;

namespace BurnMediaWpf
{
    /// <summary>
    /// Payload of MediaWriteEvent; CdWriter carries the recorder's ProductId and IsEject the eject
    /// setting at the time of raising.
    /// </summary>
    public class WriteMediaEventArgs : EventArgs
    {
        public bool IsClosing;
        public bool IsEject;
        public string CdWriter;
    }

    /// <summary>
    /// Interaction logic for MainBurnWindow.xaml
    /// </summary>
    public partial class MainBurnWindow
    {
        public delegate void MediaEventDel(object sender, WriteMediaEventArgs writeMediaEventArgs);

        public event MediaEventDel MediaWriteEvent;

        /// <summary>
        /// Raised after a successful burn (isClosing false) and when the window closes (isClosing
        /// true); with no subscribers nothing is invoked.
        /// </summary>
        protected virtual void OnMediaWriteEvent(bool isClosing, string cdWriter, bool isEject)
        {
            var args = new WriteMediaEventArgs()
                {
                    IsClosing = isClosing,
                    CdWriter = cdWriter,
                    IsEject = isEject
                };
            if (MediaWriteEvent != null)
                MediaWriteEvent(this, args);
        }


        /// <summary>
        /// Passed to StartBurn as the client name for the recorder.
        /// </summary>
        private const string ClientName = "BurnMedia";

        /// <summary>
        /// Stays null until OnLoaded finishes enumerating, and ButtonBurn_OnClick returns early
        /// while it is null.
        /// </summary>
        private Burn burn;
        private string _volLabel;
        /// <summary>
        /// Files handed in by the caller; they are added only after devices and media have been
        /// checked.
        /// </summary>
        private string[] _files;
        private bool _eject = true;
        /// <summary>
        /// On input, the ProductId of the recorder to preselect; on closing, it is overwritten with
        /// the selected device's ProductId so subscribers receive the final choice.
        /// </summary>
        private string _cdWriter;
        private ViewData _viewData;

        public MainBurnWindow()
        {
            InitializeComponent();
            IsDisposed = false;
        }

        public MainBurnWindow(string volLabel,bool eject)
        {
            InitializeComponent();
            _volLabel = volLabel;
            _eject = eject;
            IsDisposed = false;
        }

        /// <summary>
        /// cdWiter is matched against each recorder's ProductId in OnLoaded to choose the initial
        /// device.
        /// </summary>
        public MainBurnWindow(string[] files, string cdWiter, string volLabel, bool eject = true)
        {
            InitializeComponent();
            IsDisposed = false;
            _volLabel = volLabel;
            _files = files;
            _eject = eject;
            _cdWriter = cdWiter;
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// _viewData must be read from the resources here, before the worker task starts, because
        /// OnLoaded and DetectMedia use it from that thread.
        /// </summary>
        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Title = "Write to DVD/CD checking devices...";
            _viewData = Resources["ViewData"] as ViewData;
            _viewData.SelectedProductId = _cdWriter;
            await Task.Run(() => OnLoaded());
            Title = "Write to DVD/CD";
        }

        /// <summary>
        /// Runs on a thread-pool thread via Task.Run. A COMException or an unsupported environment
        /// returns early, so defaults are not applied and Burn is never created; any other
        /// exception is shown and the defaults are still set.
        /// </summary>
        private async void OnLoaded()
        {
            MsftDiscMaster2 discMaster = null;
            try
            {
                discMaster = new MsftDiscMaster2();
                if (!discMaster.IsSupportedEnvironment)
                {
                    MessageBox.Show("There are no supported writers", "No CD/DVD writer", MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                    return;
                }
                // Enumerate
                foreach (string uniqueRecorderId in discMaster)
                {
                    // Get information about a device recorder
                    var discRecorder2Ex = new MsftDiscRecorder2();
                     discRecorder2Ex.InitializeDiscRecorder(uniqueRecorderId);
                    _viewData.Devices.Add(discRecorder2Ex);
                }
                if (_viewData.Devices.Count > 0)
                {
                   // Reselects the recorder remembered by the caller, falling back to the first
                   // enumerated device when none matches.
                   var prev = _viewData.Devices.Where(p => p.ProductId == _cdWriter).FirstOrDefault();
                    if (prev != null)
                    {
                        _viewData.SelectedDevice = prev;
                    }else
                        _viewData.SelectedDevice = _viewData.Devices[0];
                    await DetectMedia();
                }
            }
            catch (COMException e)
            {
                MessageBox.Show(e.Message, $"Error:{e.ErrorCode} - Please install IMAPI2", MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                return;
            }
            catch (Exception)
            {
                MessageBox.Show("There was an error detecting devices", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // Only the enumerator is released here; the recorders stay in Devices and are
                // released in MainWindow_OnClosing.
                if (discMaster != null && Marshal.IsComObject(discMaster))
                    Marshal.ReleaseComObject(discMaster);
            }
            _viewData.ProgressMessage = string.Empty;
            // The first verification level in the list is the default.
            _viewData.SelectedVerificationLevel = _viewData.VerificationLevels[0];
            _viewData.UpdateCapacity();

            if (_volLabel != null)
                _viewData.VolumeLabel = _volLabel;
            else
            {
                var now = DateTime.Now;
                // Month and day are not zero-padded, so a March 7 date gives the year followed by
                // _3_7.
                _viewData.VolumeLabel = $"{now.Year}_{now.Month}_{now.Day}";
            }
            if (_files != null && _files.Any())
            {
                // AddFiles changes the Files collection, so it is marshalled to the UI thread;
                // awaiting the operation lets Burn be created only after the files are in.
                await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        AddFiles(_files);
                    }));
            }
            _viewData.EjectMedia = _eject;

            // The Burn object is only created after enumeration, so the Burn button does nothing
            // until loading has finished.
            burn = new Burn();
            burn.BurnProgress += Burn_BurnProgress;
            burn.BurnFinished += Burn_BurnFinished;
        }

        /// <summary>
        /// Clears CancelPending whether the burn succeeded or was stopped. On success, the items
        /// written are matched back to list entries by Path and removed in a second pass so Files
        /// is not modified while it is being scanned. The window is disabled while media is
        /// re-detected, so the free space reflects what was just written; detection errors are
        /// ignored here.
        /// </summary>
        private async void Burn_BurnFinished(object sender, BurnFinishedEventArgs burnFinishedEventArgs)
        {
            _viewData.CancelPending = false;
            if (burnFinishedEventArgs.FinishedOk)
            {
                // Remove 'burned' media items from the list.
                List<IMediaItem> itemsToRemove = new List<IMediaItem>();
                foreach (IMediaItem mediaItem in burnFinishedEventArgs.MediaItems)
                {
                    IMediaItem mediaItem1 = mediaItem;
                    var item = _viewData.Files.Where(p => p.Path == mediaItem1.Path).FirstOrDefault();
                    itemsToRemove.Add(item);
                }
                foreach (IMediaItem mediaItem in itemsToRemove)
                {
                    _viewData.Files.Remove(mediaItem);
                }
                OnMediaWriteEvent(false, _cdWriter,_viewData.EjectMedia);
            }

            _viewData.IsBurning = false;
            IsEnabled = false;
            try
            {
                await DetectMedia();
            }
            catch (Exception)
            {

            }
            IsEnabled = true;
        }

        /// <summary>
        /// Each progress report sets IsBurning again, keeping the UI in burning mode until
        /// BurnFinished clears it.
        /// </summary>
        private void Burn_BurnProgress(object sender, BurnEventArgs burnEventArgs)
        {
            _viewData.IsBurning = true;
            _viewData.Progress = burnEventArgs.Percent;
            _viewData.ProgressMessage = burnEventArgs.Message;
        }
        public bool IsDisposed { get; set; }
        /// <summary>
        /// The selected ProductId is read before the recorders are released, because it comes from
        /// one of those COM objects.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            var discRecordedEx = _viewData.SelectedDevice as MsftDiscRecorder2;
            if (discRecordedEx != null)
            {
                _cdWriter = discRecordedEx.ProductId;
            }
            foreach (MsftDiscRecorder2 drecorder in _viewData.Devices)
            {
                if(drecorder != null && Marshal.IsComObject(drecorder))
                    Marshal.ReleaseComObject(drecorder);
            }
            OnMediaWriteEvent(true, _cdWriter, _viewData.EjectMedia);
            IsDisposed = true;
        }

        private async void buttonDetectMedia_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            try
            {
                await DetectMedia();
            }
            catch (Exception)
            {
                MessageBox.Show("There was an error detecting media", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            IsEnabled = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread and returns without work when no device is selected. Errors
        /// other than COMException propagate through the returned Task, which callers catch.
        /// </summary>
        private Task DetectMedia()
        {
            return Task.Run(() =>
            {
                if (_viewData.SelectedDevice == null)
                    return;
                // Detection is disabled during the check and re-enabled on every path that
                // finishes, including after a COMException.
                _viewData.DetectEnabled = false;
                _viewData.MediaTypeText = "Checking media...";
                object o = _viewData.SelectedDevice;
                MsftFileSystemImage fsi = null;
                MsftDiscFormat2Data discFormatData = null;
                try
                {
                    discFormatData = new MsftDiscFormat2Data();

                    // Check the current recorder supports writing
                    if (!discFormatData.IsCurrentMediaSupported(o as IDiscRecorder2))
                    {
                        _viewData.MediaTypeText = "Media not supported!";
                        // Zero capacity means nothing can be added to unsupported media.
                        _viewData.MaxMediaSize = 0;
                        _viewData.UpdateCapacity();
                        _viewData.DetectEnabled = true;
                        return;
                    }
                    // re-assign the recorder from the return object
                    discFormatData.Recorder = o as IDiscRecorder2;

                    var mediaType = discFormatData.CurrentPhysicalMediaType;
                    _viewData.MediaTypeText = ViewData.GetMediaTypeString(mediaType);
                    fsi = new MsftFileSystemImage();
                    // Lets IMAPI choose file system settings that suit the detected media type
                    // before any import.
                    fsi.ChooseImageDefaultsForMediaType(mediaType);
                    // import the media if it is not blank
                    if (!discFormatData.MediaHeuristicallyBlank)
                    {
                        // Importing the existing sessions from non-blank media makes
                        // FreeMediaBlocks count only the space left after earlier writes.
                        fsi.MultisessionInterfaces = discFormatData.MultisessionInterfaces;
                        fsi.ImportFileSystem();
                    }
                    // grab information from the disc such as media type
                    // and space remaining using the file system image
                    long freeSectorsOnMedia = fsi.FreeMediaBlocks;
                    // Blocks are 2048-byte sectors, so 100,000 free blocks give 204,800,000 bytes.
                    _viewData.MaxMediaSize = freeSectorsOnMedia*2048;
                }
                catch (COMException e)
                {
                    MessageBox.Show(e.Message, "Detect Media Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    if (discFormatData != null && Marshal.IsComObject(discFormatData))
                        Marshal.ReleaseComObject(discFormatData);

                    if (fsi != null && Marshal.IsComObject(fsi))
                        Marshal.ReleaseComObject(fsi);
                }
                _viewData.UpdateCapacity();
                _viewData.DetectEnabled = true;
            });
        }

        private void ButtonAddFiles_Click(object sender, EventArgs e)
        {
            Forms.OpenFileDialog openFileDialog = new Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            if(openFileDialog.ShowDialog() == Forms.DialogResult.OK)
                AddFiles(openFileDialog.FileNames);
        }

        /// <summary>
        /// Paths already in the list are skipped, so adding the same file twice has no effect. A
        /// file whose FileItem cannot be built shows its error and the rest still get added;
        /// capacity is recomputed once after the loop.
        /// </summary>
        private void AddFiles(string[] files)
        {
            foreach (string fileName in files)
            {
                if (_viewData.Files.Where(p => p.Path == fileName).Any())
                    continue; 
                try
                {
                    var fileItem = new FileItem(fileName);
                    fileItem.IsSelected = true;
                    _viewData.Files.Add(fileItem);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                
            }
            _viewData.UpdateCapacity();
        }

 

        /// <summary>
        /// One button serves two roles: while Burn reports a burn in progress it offers to cancel,
        /// otherwise it starts a new burn.
        /// </summary>
        private void ButtonBurn_OnClick(object sender, RoutedEventArgs e)
        {
            if (_viewData.SelectedDevice == null || burn == null)
                return;

            if (burn.IsBurning())
            {
                if (MessageBox.Show(
                    "Canceling now may cause the disc to be unreadable. Writing may still continue to finish current item. Cancel?",
                    "Cancel", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.Yes)
                {
                    // CancelPending stays set until Burn_BurnFinished clears it.
                    burn.StopBurn();
                    _viewData.CancelPending = true;
                }
            }
            else
            {
                // Only items marked IsSelected are written; newly added files start selected.
                var imediaItems = new List<IMediaItem>();
                foreach (IMediaItem mediaItem in _viewData.Files)
                {
                    if(mediaItem.IsSelected)
                        imediaItems.Add(mediaItem);
                }
                if (imediaItems.Count == 0)
                {
                    MessageBox.Show("No selected files to burn");
                    return;
                }
                _viewData.IsBurning = true;

                // SelectedDevice holds the MsftDiscRecorder2 added during enumeration, which is
                // cast to the IDiscRecorder2 interface that StartBurn takes.
                var recordDevice = (IDiscRecorder2)_viewData.SelectedDevice;
                burn.StartBurn(recordDevice, imediaItems, _viewData.VolumeLabel, ClientName, _viewData.SelectedVerificationLevel.ImapiBurnVerificationLevel, _viewData.EjectMedia,_viewData.CloseMedia);
                _viewData.IsBurning = true;
            }
        }

        /// <summary>
        /// Both check and uncheck recompute the capacity from ViewData's current state.
        /// </summary>
        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            _viewData.UpdateCapacity();
        }

        private void ToggleButton_OnUnChecked(object sender, RoutedEventArgs e)
        {
            _viewData.UpdateCapacity();
        }
    }
}
