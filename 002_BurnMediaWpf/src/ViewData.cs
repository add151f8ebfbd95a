/*
 * Holds the state the burn window binds to, and the few computations on it. Each ViewData setter
 * stores its field and raises PropertyChanged through OnPropertyChanged, so bound controls follow
 * changes made in code. The writer list is a CreatorThreadCollection, which sends each insert,
 * removal, replacement and clear to the synchronization context it was built on, so it can be
 * filled from another thread. Nothing here calls UpdateCapacity when Files, a file's check mark or
 * MaxMediaSize changes, so whoever changes them must call it again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using IMAPI2.Interop;
using IMAPI2.MediaItem;

namespace BurnMediaWpf
{
    /// <summary>
    /// A verification level offered in the window, shown by its name.
    /// </summary>
    public class VerificationLevel
    {
        /// <summary>
        /// Pairs the text shown to the user with the IMAPI2 level handed to the burn; both
        /// properties are get-only, so the pair never changes after construction.
        /// </summary>
        public VerificationLevel(string name, IMAPI_BURN_VERIFICATION_LEVEL level)
        {
            Name = name;
            ImapiBurnVerificationLevel = level;
        }

        public string Name { get; }

        public IMAPI_BURN_VERIFICATION_LEVEL ImapiBurnVerificationLevel { get; }

        /// <summary>
        /// Lets a control that shows the object through ToString, such as a ComboBox without an
        /// item template, display Name.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// A collection whose changes are made on the thread that created it (the window's): the writers
    /// are listed from a worker thread while a ComboBox shows the collection.
    /// </summary>
    public class CreatorThreadCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// The field initializer runs on the thread that constructs the collection, so this
        /// captures that thread's context; on a thread without one it is null, and every change
        /// then runs on the caller's thread.
        /// </summary>
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        private void OnCreatorThread(SendOrPostCallback change)
        {
            // Runs the change inline when there is no captured context or the caller is already on
            // it; otherwise Send blocks until the creator thread has applied it, so changes keep
            // their order and are done when the call returns.
            if (_context == null || SynchronizationContext.Current == _context)
                change(null);
            else
                _context.Send(change, null);
        }

        /// <summary>
        /// Add, Insert, Remove, RemoveAt, Clear and the indexer setter of the base collection end
        /// in these four overrides, so each such change and its CollectionChanged event happen on
        /// the creator thread.
        /// </summary>
        protected override void InsertItem(int index, T item) => OnCreatorThread(_ => base.InsertItem(index, item));

        protected override void RemoveItem(int index) => OnCreatorThread(_ => base.RemoveItem(index));

        protected override void SetItem(int index, T item) => OnCreatorThread(_ => base.SetItem(index, item));

        protected override void ClearItems() => OnCreatorThread(_ => base.ClearItems());
    }

    /// <summary>
    /// View data of MainBurnWindow: the writers, the media in the selected one, the files to burn with
    /// the room they take, the burn options and progress.
    /// </summary>
    public class ViewData : INotifyPropertyChanged
    {
        private object _selectedDevice;
        private string _selectedProductId;
        private string _mediaTypeText;
        private long _maxMediaSize;
        private string _capacityText;
        private long _selectedSize;
        private string _volumeLabel;
        private VerificationLevel _selectedVerificationLevel;
        /// <summary>
        /// Ejecting after the burn starts switched on; closing the disc starts switched off.
        /// </summary>
        private bool _ejectMedia = true;
        private bool _closeMedia;
        private int _progress;
        private string _progressMessage;
        private bool _detectEnabled = true;
        private bool _isBurning;
        private bool _cancelPending;

        public CreatorThreadCollection<MsftDiscRecorder2> Devices { get; } = new CreatorThreadCollection<MsftDiscRecorder2>();

        /// <summary>The files in the list; the checked ones are burned.</summary>
        public ObservableCollection<IMediaItem> Files { get; } = new ObservableCollection<IMediaItem>();

        /// <summary>Index 0 is the default: quick verification, IMAPI2's own default.</summary>
        public List<VerificationLevel> VerificationLevels { get; } = new List<VerificationLevel>
        {
            new VerificationLevel("Quick verification", IMAPI_BURN_VERIFICATION_LEVEL.IMAPI_BURN_VERIFICATION_QUICK),
            new VerificationLevel("Full verification", IMAPI_BURN_VERIFICATION_LEVEL.IMAPI_BURN_VERIFICATION_FULL),
            new VerificationLevel("No verification", IMAPI_BURN_VERIFICATION_LEVEL.IMAPI_BURN_VERIFICATION_NONE)
        };

        /// <summary>The selected writer (an IDiscRecorder2).</summary>
        public object SelectedDevice
        {
            get => _selectedDevice;
            set { _selectedDevice = value; OnPropertyChanged(); }
        }

        /// <summary>Product ID of the writer used last time.</summary>
        public string SelectedProductId
        {
            get => _selectedProductId;
            set { _selectedProductId = value; OnPropertyChanged(); }
        }

        public string MediaTypeText
        {
            get => _mediaTypeText;
            set { _mediaTypeText = value; OnPropertyChanged(); }
        }

        /// <summary>Free bytes on the media; 0 when there is no writable media.</summary>
        public long MaxMediaSize
        {
            get => _maxMediaSize;
            set { _maxMediaSize = value; OnPropertyChanged(); }
        }

        /// <summary>Bytes the checked files take on the disc, set by UpdateCapacity.</summary>
        public long SelectedSize
        {
            get => _selectedSize;
            // Only UpdateCapacity sets this and CapacityText, so both always describe the same
            // computation.
            private set { _selectedSize = value; OnPropertyChanged(); }
        }

        public string CapacityText
        {
            get => _capacityText;
            private set { _capacityText = value; OnPropertyChanged(); }
        }

        public string VolumeLabel
        {
            get => _volumeLabel;
            set { _volumeLabel = value; OnPropertyChanged(); }
        }

        public VerificationLevel SelectedVerificationLevel
        {
            get => _selectedVerificationLevel;
            set { _selectedVerificationLevel = value; OnPropertyChanged(); }
        }

        public bool EjectMedia
        {
            get => _ejectMedia;
            set { _ejectMedia = value; OnPropertyChanged(); }
        }

        /// <summary>Close the disc after the burn, so no further session can be added.</summary>
        public bool CloseMedia
        {
            get => _closeMedia;
            set { _closeMedia = value; OnPropertyChanged(); }
        }

        public int Progress
        {
            get => _progress;
            set { _progress = value; OnPropertyChanged(); }
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            set { _progressMessage = value; OnPropertyChanged(); }
        }

        public bool DetectEnabled
        {
            get => _detectEnabled;
            set { _detectEnabled = value; OnPropertyChanged(); }
        }

        public bool IsBurning
        {
            get => _isBurning;
            set { _isBurning = value; OnPropertyChanged(); }
        }

        public bool CancelPending
        {
            get => _cancelPending;
            set { _cancelPending = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Sums the room the checked files take on the disc and tells it against the free space of the
        /// media, saying so when it does not fit.
        /// </summary>
        public void UpdateCapacity()
        {
            // Only checked files count, and with none checked the sum is 0. Example: checked files
            // of 3000 and 2048 bytes take 4096 and 2048 bytes on the disc, so SelectedSize becomes
            // 6144.
            SelectedSize = Files.Where(f => f.IsSelected).Sum(f => f.SizeOnDisc);
            // A MaxMediaSize of 0 or less shows only the selected size; otherwise the two are
            // compared, e.g. 750,000,000 selected against 700,000,000 free gives "750 MB to burn:
            // more than the 700 MB free on the disc".
            if (MaxMediaSize <= 0)
                CapacityText = $"{FormatSize(SelectedSize)} to burn";
            else if (SelectedSize > MaxMediaSize)
                CapacityText = $"{FormatSize(SelectedSize)} to burn: more than the {FormatSize(MaxMediaSize)} free on the disc";
            else
                CapacityText = $"{FormatSize(SelectedSize)} of {FormatSize(MaxMediaSize)} free";
        }

        /// <summary>
        /// Decimal units, not powers of 1024. Below 1,000,000,000 bytes integer division truncates:
        /// 999,999,999 gives "999 MB" and anything under 1,000,000 gives "0 MB"; above that, two
        /// decimals in the current culture's format, e.g. 4,700,000,000 gives "4.70 GB".
        /// </summary>
        private static string FormatSize(long bytes) =>
            bytes < 1000000000 ? $"{bytes / 1000000} MB" : $"{bytes / 1000000000.0:F2} GB";

        /// <summary>
        /// Turns a physical media type into the text shown in the window; any value not listed
        /// gives "Unknown media".
        /// </summary>
        public static string GetMediaTypeString(IMAPI_MEDIA_PHYSICAL_TYPE mediaType)
        {
            switch (mediaType)
            {
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDROM: return "CD-ROM";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR: return "CD-R";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW: return "CD-RW";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDROM: return "DVD-ROM";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDRAM: return "DVD-RAM";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR: return "DVD+R";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW: return "DVD+RW";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR_DUALLAYER: return "DVD+R dual layer";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR: return "DVD-R";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW: return "DVD-RW";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR_DUALLAYER: return "DVD-R dual layer";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DISK: return "Random-access disk";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW_DUALLAYER: return "DVD+RW dual layer";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDROM: return "HD DVD-ROM";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDR: return "HD DVD-R";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDRAM: return "HD DVD-RAM";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDROM: return "BD-ROM";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDR: return "BD-R";
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDRE: return "BD-RE";
                default: return "Unknown media";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter calls this, so the
        /// setters pass nothing; a call from anywhere else must pass the name itself.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
