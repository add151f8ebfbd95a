/*
 * Holds the settings of one DP2 minilab for data binding and keeps them in step with a backing
 * store. A static name event picks the minilab: its settings are read into the fields, and then
 * every property is announced as changed. Each setter writes through the store first and keeps the
 * new value only if that write succeeds.
 */
using System.ComponentModel;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace DP2Setup
{
    public sealed class Dp2ViewData : INotifyPropertyChanged
    {
        private string _imageFolder;
        private string _folder;
        private bool _autoPrint;
        private double? maxSize;
        private bool _useRelativePath;
        private string _customerName;

        /// <summary>
        /// The store every setter writes through, keyed by MinilabName.
        /// </summary>
        private readonly IDp2 _dp2Data = new Dp2Data();

        public Dp2ViewData() {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private void OutputNameShare_nameSetting(object sender, OutputEventArgs val) {
            // Only events of minilab type "2" that name a different minilab cause a reload, so a
            // repeat of the current name does nothing.
            if (val.MinilabType == "2" && val.Name != MinilabName) {
                SetMinilabSettings(val.Name);
            }
        }

        private void SetMinilabSettings(string minilabName) {
            if (!string.IsNullOrEmpty(minilabName)) {                
                // Filling the fields directly, not through the setters, means the loaded values
                // are not written back to the store.
                _dp2Data.Dp2AllSettings(minilabName, out _folder, out _imageFolder, out _autoPrint, out maxSize,out _useRelativePath, out _customerName);
                MinilabName = minilabName;
            } else {                
                // For an empty name only the image folder is cleared; MinilabName and the other
                // fields keep their earlier values.
                _imageFolder = null;
            }
            
            // A null property name tells bindings that all properties changed.
            OnPropertyChanged(null);
        }

        private string MinilabName { get; set; }
        public string Folder {
            get => _folder;
            set {
                if (value == _folder) return;
                // If the store rejects the value, the old one stays, but the event still fires so
                // a bound control rereads and shows it.
                if (_dp2Data.SetFolder(MinilabName, value)) {
                    _folder = value;
                }
                OnPropertyChanged("Folder");
            }
        }

        public string CustomerName {
            get => _customerName;
            set {
                if (value == _customerName) return;
                if (_dp2Data.SetCustomerName(MinilabName, value)) _customerName = value;
                OnPropertyChanged("CustomerName");
            }
        }

        public string ImageFolder {
            get => _imageFolder;
            set {
                if (value == _imageFolder) return;
                if (_dp2Data.SetImageFolder(MinilabName, value)) {
                    _imageFolder = value;
                }
                OnPropertyChanged("ImageFolder");
            }
        }

        public bool UseRelativePath {
            get => _useRelativePath;
            set {
                if (_useRelativePath == value) return;
                if (_dp2Data.SetRelativePath(MinilabName, value)) _useRelativePath = value;
                OnPropertyChanged("UseRelativePath");
            }
        }

        public bool AutoPrint {
            get => _autoPrint;
            set {
                if (value == _autoPrint) return;
                if (_dp2Data.SetAutoprint(MinilabName, value)) {
                    _autoPrint = value;
                }
                OnPropertyChanged("AutoPrint");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) {
            // Copying the handler first stops a handler removed between the check and the call
            // from causing a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
