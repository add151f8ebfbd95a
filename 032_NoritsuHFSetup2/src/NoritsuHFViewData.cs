/*
 * View model that edits one minilab's hot-folder settings, loaded when the shared output-name
 * event reports a minilab of type "H". Loading copies every stored value into the backing fields
 * and raises a single blanket change notification. Each setter writes to the data layer first,
 * updates its field only if that call returns true, and still raises a change notification so the
 * bound view shows the stored value. The setters and SaveWidths assume a minilab name has already
 * arrived through the event.
 */
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;

namespace NoritsuHFSetup2
{
    public class NoritsuHfViewData : ViewModelBase
    {
        private readonly INoritsuHotFolder _noritsuHfData = new NoritsuHfData();
        private readonly IMinilab _minilabDb = new MinilabData();
        /// <summary>
        /// One collection instance is cleared and refilled rather than replaced, so the view's
        /// binding keeps pointing at the same object.
        /// </summary>
        private readonly ObservableCollection<NoritsuHfPaperList> _widths = new ObservableCollection<NoritsuHfPaperList>();
        /// <summary>
        /// Only the backprint setter keys on the id. The other stores key on MinilabName.
        /// </summary>
        private Guid MinilabId;
        private string MinilabName { get; set; }
        public bool IsChecked;
        public DelegateCommand<object> CheckCommand { get; set; }

        public NoritsuHfViewData()
        {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
            // The command ignores its argument and persists whichever paper widths are currently
            // ticked.
            CheckCommand = new DelegateCommand<object>(OnCheck);
        }

        private void OnCheck(object arg)
        {
            SaveWidths();
        }

        private void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            if (val.MinilabType != "H") return;
            // Receiving the already-loaded name again is ignored, so current field values are not
            // overwritten by a reload.
            if (MinilabName == val.Name) return;
            SetMinilabSettings(val.Name, val.MinilabId);
        }

        /// <summary>
        /// Returns false and leaves all state unchanged when no settings exist for the name. Fields
        /// are assigned directly rather than through the setters, so loading never writes back to
        /// the store.
        /// </summary>
        private bool SetMinilabSettings(string minilabName, Guid minilabId)
        {
            var noritsuHfSettings = _noritsuHfData.NoritsuHFAllSettings(minilabName);
            if (noritsuHfSettings == null) return false;
            _SelectedBackprint = noritsuHfSettings.backprintid;
            _border = noritsuHfSettings.border;
            _cmsFlag = noritsuHfSettings.cmsflag;
            _deleteImage = noritsuHfSettings.deleteimage;
            _noritsuPageFitting = noritsuHfSettings.noritsuPageFitting;
            _maxImageSize = noritsuHfSettings.maxFileSize;
            _triggerTxt = noritsuHfSettings.TriggerTxt;
            MinilabName = minilabName;
            MinilabId = minilabId;
            // The surface is reset to 1 whatever was shown before. The blanket notification then
            // makes the view re-read Widths for surface 1.
            _selectedSurface = 1;
            OnPropertyChanged(null);
            return true;
        }

        public ObservableCollection<NoritsuHfPaperList> Widths
        {
            // Every read queries the data layer and refills the shared collection. Without a name
            // or surface, it returns the previous contents unchanged.
            get
            {
                if (MinilabName != null)
                {
                    if (SelectedSurface.HasValue)
                    {
                        var noritsuPaperLists = _noritsuHfData.GetNoritsuPaperLists(MinilabName, SelectedSurface.Value);
                        if (_widths != null)
                        {
                            _widths.Clear();
                            foreach (var noritsuPaperList in noritsuPaperLists)
                            {
                                _widths.Add(noritsuPaperList);
                            }
                        }
                    }
                }
                return _widths;
            }
        }

        private bool _triggerTxt;
        public bool TriggerTxt
        {
            get { return _triggerTxt; }
            // If the option store call fails, the field keeps its old value. The notification
            // still fires, so the checkbox reverts to that old value.
            set
            {
                if (value == _triggerTxt) return;
                if (value)
                {
                    if (_minilabDb.SetOption(MinilabName, MinilabOption.TriggerTxt))
                    {
                        _triggerTxt = true;
                    }
                }
                else
                {
                    if (_minilabDb.RemoveOption(MinilabName, MinilabOption.TriggerTxt))
                    {
                        _triggerTxt = false;
                    }
                }
                OnPropertyChanged(nameof(TriggerTxt));
            }
        }

        private byte? _selectedSurface;
        public byte? SelectedSurface
        {
            get { return _selectedSurface; }
            set
            {
                if (_selectedSurface == value) return;
                _selectedSurface = value;
                OnPropertyChanged(nameof(SelectedSurface));
                // Notifying Widths makes the view re-read it, which reloads the paper list for the
                // new surface.
                OnPropertyChanged(nameof(Widths));
            }
        }

        public bool SaveWidths()
        {
            // Reads IsSelected from the collection the Widths getter last filled, so it saves
            // whatever the view currently shows. With nothing ticked, an empty list is still
            // saved.
            if (MinilabName == null || SelectedSurface == null) return false;
            var widths = new System.Collections.Generic.List<int>();
            foreach (var paper in _widths)
            {
                if (paper.IsSelected)
                {
                    widths.Add(paper.Width);
                }
            }
            return SaveWidths(widths);
        }

        private bool SaveWidths(System.Collections.Generic.List<int> widths)
        {
            if (MinilabName == null || SelectedSurface == null) return false;
            // Maps surface 1–4 to index 0–3 of Surfaces. For example, surface 3 gives Surfaces[2]
            // = 3. A value outside 1–4 throws IndexOutOfRangeException.
            return _noritsuHfData.SetNhfPaperLists(MinilabName, SelectedSurface.Value, Surfaces[SelectedSurface.Value - 1], widths);
        }

        public string[] ImageFitting { get { return new [] { "Crop", "Shrink", "Real" }; } }

        private NoritsuPageFitting? _noritsuPageFitting;
        public string SelectedImageFitting
        {
            // A null or Crop setting both display as "Crop".
            get
            {
                if (_noritsuPageFitting != null)
                {
                    if (_noritsuPageFitting == NoritsuPageFitting.Shrink)
                        return "Shrink";
                    if (_noritsuPageFitting == NoritsuPageFitting.Real)
                        return "Real";
                }
                return "Crop";
            }
            set
            {
                NoritsuPageFitting fitting;
                // Any string other than "Shrink" or "Real" is stored as Crop.
                switch (value)
                {
                    case "Shrink":
                        fitting = NoritsuPageFitting.Shrink;
                        break;
                    case "Real":
                        fitting = NoritsuPageFitting.Real;
                        break;
                    default:
                        fitting = NoritsuPageFitting.Crop;
                        break;
                }
                // A null field never equals a concrete fitting, so the first set after an empty
                // load always writes.
                if (_noritsuPageFitting == fitting) return;
                if (_noritsuHfData.SetFitting(MinilabName, fitting))
                {
                    _noritsuPageFitting = fitting;
                }
                OnPropertyChanged("SelectedImageFitting");
            }
        }

        private Guid? _SelectedBackprint;
        public Guid? SelectedBackprint
        {
            get { return _SelectedBackprint; }
            set
            {
                // Guid.Empty is treated as "no backprint" and stored as null.
                if (value == Guid.Empty) value = null;
                if (_SelectedBackprint != value)
                {
                    if (_noritsuHfData.SetBackprint(MinilabId, value))
                    {
                        _SelectedBackprint = value;
                    }
                    OnPropertyChanged(nameof(SelectedBackprint));
                }
            }
        }

        private double? _border;
        public string Border
        {
            // A null border renders as an empty string, because Nullable.ToString returns "" for
            // no value.
            get { return _border.ToString(); }
            set
            {
                // Blank input clears the border. If that store call fails, execution falls through
                // to TryParse, which fails on blank text and throws "Border is invalid."
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (_noritsuHfData.SetBorder(MinilabName, (double?)null))
                    {
                        _border = null;
                        OnPropertyChanged("Border");
                        return;
                    }
                }
                double border;
                if (double.TryParse(value, out border) == true)
                {
                    if (_border != border)
                    {
                        // Only values above 9.9 are rejected here. For example, 10 throws while
                        // 9.9 is saved. Nothing is written to the store before the exception.
                        if (border > 9.9)
                            throw new ApplicationException("Border must be between 0 and 9.9");
                        if (_noritsuHfData.SetBorder(MinilabName, border))
                        {
                            _border = border;
                            OnPropertyChanged("Border");
                        }
                    }
                }
                else
                {
                    throw new ApplicationException("Border is invalid.");
                }
            }
        }

        private bool? _cmsFlag;
        public bool CMSFlag
        {
            // A null flag reads as false. Because the setter compares against the nullable field,
            // the first set after an empty load always writes, even when the value is false.
            get { return _cmsFlag != null && _cmsFlag.Value; }
            set
            {
                if (value != _cmsFlag)
                {
                    // The first argument is the field key passed to the data layer; DeleteImage
                    // below uses "DeleteImage" the same way.
                    if (_noritsuHfData.SetBool("CMSFlag", MinilabName, value))
                    {
                        _cmsFlag = value;
                    }
                    OnPropertyChanged("CMSFlag");
                }
            }
        }

        private bool? _deleteImage;
        public bool DeleteImage
        {
            get { return _deleteImage != null && _deleteImage.Value; }
            set
            {
                if (value != _deleteImage)
                {
                    if (_noritsuHfData.SetBool("DeleteImage", MinilabName, value))
                    {
                        _deleteImage = value;
                    }
                    OnPropertyChanged("DeleteImage");
                }
            }
        }

        /// <summary>
        /// Fixed list of surfaces 1–4. SaveWidths indexes into it by surface number minus one.
        /// </summary>
        public byte[] Surfaces { get { return new byte[] { 1, 2, 3, 4 }; } }
        private double? _maxImageSize;
        public double? MaxImageSize
        {
            get { return _maxImageSize; }
            set
            {
                if (value == _maxImageSize) return;
                // Null is passed through to the store unchanged, and on success the field holds
                // null.
                if (_minilabDb.SetMaxFileSize(MinilabName, value))
                {
                    _maxImageSize = value;
                }
                OnPropertyChanged(nameof(MaxImageSize));
            }
        }
    }
}
