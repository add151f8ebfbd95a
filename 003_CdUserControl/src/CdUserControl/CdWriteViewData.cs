using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using CdUserControl.Annotations;
using IMAPI2.Interop;

namespace CdUserControl
{
    /// <summary>
    /// View data of UserControl1: the image files to write, their split into CD and DVD volumes, the
    /// output names and the progress of a run.
    /// </summary>
    public class CdWriteViewData : INotifyPropertyChanged
    {
        private const long SectorSize = 2048;
        // Blank-disc sizes in sectors (CD-R 80 min, DVD±R single layer).
        private const long CdSectors = 359846;
        private const long DvdSectors = 2295104;
        // Room kept for the file systems: a fixed part (volume descriptors, path tables, UDF anchors)
        // and one sector per file (its UDF file entry and directory records).
        private const long ReservedSectors = 1024;
        private const long SectorsPerFile = 1;

        private string _imagesFolder;
        private string _outputCdFolder;
        private string _volumeName = string.Empty;
        private string _isoFileName = "Images";
        private bool _isInputEnabled = true;
        private Visibility _progressVisibility = Visibility.Hidden;
        private Visibility _loadVisibility = Visibility.Hidden;
        private string _volumeText;
        private string _progressText;
        private int _progressValue;
        private bool _isDvd;

        public ObservableCollection<FileInfo> Files { get; } = new ObservableCollection<FileInfo>();

        /// <summary>The files of each CD, in list order; filled by UpdateVolumes.</summary>
        public List<List<FileSystemInfo>> CdVolumes { get; private set; } = new List<List<FileSystemInfo>>();

        /// <summary>The files of each DVD, in list order; filled by UpdateVolumes.</summary>
        public List<List<FileSystemInfo>> DvdVolumes { get; private set; } = new List<List<FileSystemInfo>>();

        public string ImagesFolder
        {
            get => _imagesFolder;
            set { _imagesFolder = value; OnPropertyChanged(); }
        }

        public string OutputCdFolder
        {
            get => _outputCdFolder;
            set { _outputCdFolder = value; OnPropertyChanged(); }
        }

        public string VolumeName
        {
            get => _volumeName;
            set { _volumeName = value; OnPropertyChanged(); }
        }

        public string IsoFileName
        {
            get => _isoFileName;
            set { _isoFileName = value; OnPropertyChanged(); }
        }

        public bool IsInputEnabled
        {
            get => _isInputEnabled;
            set { _isInputEnabled = value; OnPropertyChanged(); }
        }

        public Visibility ProgressVisibility
        {
            get => _progressVisibility;
            set { _progressVisibility = value; OnPropertyChanged(); }
        }

        public Visibility LoadVisibility
        {
            get => _loadVisibility;
            set { _loadVisibility = value; OnPropertyChanged(); }
        }

        public string VolumeText
        {
            get => _volumeText;
            set { _volumeText = value; OnPropertyChanged(); }
        }

        public string ProgressText
        {
            get => _progressText;
            set { _progressText = value; OnPropertyChanged(); }
        }

        public int ProgressValue
        {
            get => _progressValue;
            set { _progressValue = value; OnPropertyChanged(); }
        }

        /// <summary>Write to CDs (the default) or to DVDs.</summary>
        public bool IsCd
        {
            get => !_isDvd;
            set => IsDvd = !value;
        }

        public bool IsDvd
        {
            get => _isDvd;
            set
            {
                _isDvd = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsCd));
                OnPropertyChanged(nameof(MediaPhysicalType));
            }
        }

        /// <summary>The blank media the ISO images are made for.</summary>
        public IMAPI_MEDIA_PHYSICAL_TYPE MediaPhysicalType => IsDvd
            ? IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR
            : IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR;

        /// <summary>
        /// Splits Files, in order, into CD and into DVD volumes: a volume is closed when the next file
        /// no longer fits. A file too large for one disc is left out of that medium's volumes; the
        /// returned text names such files, and is empty when every file fits.
        /// </summary>
        public string UpdateVolumes()
        {
            var warning = new StringBuilder();
            CdVolumes = Split(CdSectors, "CD", warning);
            DvdVolumes = Split(DvdSectors, "DVD", warning);
            VolumeText = $"{Files.Count} files: {CdVolumes.Count} CD, {DvdVolumes.Count} DVD";
            return warning.ToString();
        }

        private List<List<FileSystemInfo>> Split(long discSectors, string media, StringBuilder warning)
        {
            long room = discSectors - ReservedSectors;
            var volumes = new List<List<FileSystemInfo>>();
            var tooLarge = new List<string>();
            List<FileSystemInfo> volume = null;
            long used = 0;
            foreach (var file in Files)
            {
                long sectors = (file.Length + SectorSize - 1) / SectorSize + SectorsPerFile;
                if (sectors > room)
                {
                    tooLarge.Add(file.Name);
                    continue;
                }
                if (volume == null || used + sectors > room)
                {
                    volume = new List<FileSystemInfo>();
                    volumes.Add(volume);
                    used = 0;
                }
                volume.Add(file);
                used += sectors;
            }
            if (tooLarge.Any())
                warning.AppendLine($"Too large for a {media}, left out: {string.Join(", ", tooLarge)}");
            return volumes;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
