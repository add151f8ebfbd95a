using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Notify;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace FujiPicSettings
{
    /// <summary>
    /// Settings of one Fuji PIC output, type "P". Nothing is loaded at construction; values arrive
    /// when such an output is selected. Each setter saves first and keeps the new value only if the
    /// save succeeds.
    /// </summary>
    public sealed class FujiPicViewData : INotifyPropertyChanged
    {
        private readonly IFujiPic _fujiPic = new FujiPicData();
        private readonly IMinilab _minilab = new MinilabData();
        private string _formatLocation;
        private string _imageFolder;
        private bool? _sparseOutput;
        private bool? _autoCorrect;
        private double? _maxImageSize;
        private OrderIndexEnum _indexEnum;

        public FujiPicViewData()
        {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Other types are ignored, and the output already shown is not loaded again
            // unless it was renamed.
            if (val.MinilabType == "P" && (val.MinilabId != MinilabId || val.Name != MinilabName))
            {
                await SetMinilabSettings(val.MinilabId);
            }
        }

        /// <summary>
        /// Without a stored row the values and the output shown stay as they were.
        /// </summary>
        private async Task SetMinilabSettings(Guid minilabId)
        {
            try
            {
                var settings = await _fujiPic.FujiPicAllSettings(minilabId);
                if (settings != null)
                {
                    MinilabId = minilabId;
                    MinilabName = settings.Name;
                    // Straight into the fields, so loading writes nothing back.
                    _formatLocation = settings.formatLocation;
                    _imageFolder = settings.imagefolder;
                    _sparseOutput = settings.sparseoutput;
                    _autoCorrect = settings.autocorrect;
                    _maxImageSize = settings.maxImageSize;
                    _indexEnum = settings.IndexEnum;
                }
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

        /// <summary>
        /// The folder of the Fuji format (channel) files.
        /// </summary>
        public string FormatLocation
        {
            get => _formatLocation;
            set
            {
                if (value == _formatLocation) return;
                if (_fujiPic.SetFormatLocation(MinilabId, value)) _formatLocation = value;
                // Raised even when the save fails, so a bound control shows the kept value again.
                Notify(nameof(FormatLocation));
            }
        }

        /// <summary>
        /// Shown only: the data layer has no setter for it.
        /// </summary>
        public string ImageFolder => _imageFolder;

        /// <summary>
        /// On, the order file carries the customer's name, address, phone and e-mail.
        /// </summary>
        public bool SparseOutput
        {
            get => _sparseOutput == true;
            set
            {
                if (_sparseOutput == value) return;
                if (_fujiPic.SetSparseOutput(MinilabId, value)) _sparseOutput = value;
                Notify(nameof(SparseOutput));
            }
        }

        /// <summary>
        /// Written as Optimize=y or n for each image; null leaves the line out.
        /// </summary>
        public bool? AutoCorrect
        {
            get => _autoCorrect;
            set
            {
                if (value == _autoCorrect) return;
                if (_fujiPic.SetAutocorrect(MinilabId, value)) _autoCorrect = value;
                Notify(nameof(AutoCorrect));
            }
        }

        /// <summary>
        /// In megapixels; null leaves the size unlimited by this output.
        /// </summary>
        public double? MaxImageSize
        {
            get => _maxImageSize;
            set
            {
                if (value == _maxImageSize) return;
                if (_minilab.SetMaxFileSize(MinilabId, value)) _maxImageSize = value;
                Notify(nameof(MaxImageSize));
            }
        }

        public Array IndexEnums => Enum.GetValues(typeof(OrderIndexEnum));

        public OrderIndexEnum IndexEnum
        {
            get => _indexEnum;
            set
            {
                if (value == _indexEnum) return;
                if (_minilab.SetIdPrintOption(MinilabName, value)) _indexEnum = value;
                Notify(nameof(IndexEnum));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
