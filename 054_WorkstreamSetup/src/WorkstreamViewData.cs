using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Notify;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace WorkstreamSetup
{
    /// <summary>
    /// Settings of one ZBE Workstream output, type "C": its folder, the TIFF option and the list
    /// of named folders. Nothing is loaded at construction; values arrive when such an output is
    /// selected. Each setter saves first and keeps the new value only if the save succeeds.
    /// </summary>
    public sealed class WorkstreamViewData : INotifyPropertyChanged
    {
        private readonly IWorkStreamData _workStreamData = new WorkStreamData();
        private readonly IMinilab _minilab = new MinilabData();
        private string _folder;
        private bool _writeTiff;
        private string _newShortName;
        private string _newPath;

        public WorkstreamViewData()
        {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Other types are ignored, and the output already shown is not loaded again
            // unless it was renamed.
            if (val.MinilabType == "C" && (val.MinilabId != MinilabId || val.Name != MinilabName))
            {
                SetMinilabSettings(val.MinilabId, val.Name);
            }
        }

        /// <summary>
        /// An unknown output throws in the data layer; that is logged and the values shown stay as
        /// they were.
        /// </summary>
        private void SetMinilabSettings(Guid minilabId, string minilabName)
        {
            try
            {
                var settings = _workStreamData.WorkstreamAllSettings(minilabName);
                MinilabId = minilabId;
                MinilabName = minilabName;
                // Straight into the fields, so loading writes nothing back.
                _folder = settings.Folder;
                _writeTiff = settings.WriteTiff;
                Folders.Clear();
                foreach (var folderData in settings.folderDatas) Folders.Add(folderData);
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
            }

            // A null property name refreshes every binding.
            Notify(null);
        }

        private Guid MinilabId { get; set; }

        private string MinilabName { get; set; }

        public string Folder
        {
            get => _folder;
            set
            {
                if (value == _folder) return;
                if (_minilab.SetFolder(MinilabName, value)) _folder = value;
                // Raised even when the save fails, so a bound control shows the kept value again.
                Notify(nameof(Folder));
            }
        }

        public bool WriteTiff
        {
            get => _writeTiff;
            set
            {
                if (value == _writeTiff) return;
                if (_workStreamData.SetTiff(MinilabName, value)) _writeTiff = value;
                Notify(nameof(WriteTiff));
            }
        }

        /// <summary>
        /// The named folders of this output, as stored.
        /// </summary>
        public ObservableCollection<WsFolderData> Folders { get; } = new ObservableCollection<WsFolderData>();

        public WsFolderData SelectedFolder { get; set; }

        public string NewShortName
        {
            get => _newShortName;
            set
            {
                _newShortName = value;
                Notify(nameof(NewShortName));
            }
        }

        public string NewPath
        {
            get => _newPath;
            set
            {
                _newPath = value;
                Notify(nameof(NewPath));
            }
        }

        /// <summary>
        /// Adds NewPath under NewShortName. Both must be given, and a short name already in the
        /// list is refused, because folders are deleted by short name.
        /// </summary>
        public bool AddFolder()
        {
            if (string.IsNullOrWhiteSpace(NewShortName) || string.IsNullOrWhiteSpace(NewPath)) return false;
            if (Folders.Any(p => p.ShortName == NewShortName)) return false;
            if (!_workStreamData.AddFolder(MinilabName, NewPath, NewShortName)) return false;
            Folders.Add(new WsFolderData { MinilabName = MinilabName, Path = NewPath, ShortName = NewShortName });
            NewShortName = null;
            NewPath = null;
            return true;
        }

        public bool DeleteSelectedFolder()
        {
            var folder = SelectedFolder;
            if (folder == null || !_workStreamData.DeleteFolder(MinilabName, folder.ShortName)) return false;
            Folders.Remove(folder);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
