using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Notify;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace NoritsuNOSetup
{
    /// <summary>
    /// Settings of one Noritsu network output, type "N". Nothing is loaded at construction; values
    /// arrive when such an output is selected. Each setter saves first and keeps the new value only
    /// if the save succeeds.
    /// </summary>
    public sealed class NoritsuNetViewData : INotifyPropertyChanged
    {
        private readonly INoritsuNet _noritsuNet = new NoritsuNetData();
        private readonly IMinilab _minilab = new MinilabData();
        private List<BackprintList> _backprints = new List<BackprintList>();
        private Guid? _selectedBackprint;
        private bool _extendedOrder;
        private bool? _autoCorrect;
        private bool _isDuplex;
        private bool _verifyPrinted;
        private bool _triggerTxt;
        private bool _clearOutput;
        private double? _maxImageSize;

        public NoritsuNetViewData()
        {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Other types are ignored, and the output already shown is not loaded again
            // unless it was renamed.
            if (val.MinilabType == "N" && (val.MinilabId != MinilabId || val.Name != MinilabName))
            {
                await SetMinilabSettings(val.MinilabId);
            }
        }

        /// <summary>
        /// Without a stored row the values and the output shown stay as they were. Errors are
        /// logged here, because the caller is an async void handler.
        /// </summary>
        private async Task SetMinilabSettings(Guid minilabId)
        {
            try
            {
                var settings = await _noritsuNet.NoritsuNetAllSettings(minilabId);
                if (settings != null)
                {
                    _backprints = await BackPrints.GetBackprintListAsync();
                    MinilabId = minilabId;
                    MinilabName = settings.Name;
                    // Straight into the fields, so loading writes nothing back.
                    _selectedBackprint = settings.Backprintid;
                    _extendedOrder = settings.ExtendedOrder;
                    _autoCorrect = settings.Customerinfo;
                    _isDuplex = settings.IsDuplex;
                    _verifyPrinted = settings.VerifyPrinted;
                    _triggerTxt = settings.TriggerTxt;
                    _clearOutput = settings.ClearOutput == true;
                    _maxImageSize = settings.MaxFileSize;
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

        public List<BackprintList> Backprints => _backprints;

        public Guid? SelectedBackprint
        {
            get => _selectedBackprint;
            set
            {
                if (value == _selectedBackprint) return;
                if (_noritsuNet.SetBackprint(MinilabId, value)) _selectedBackprint = value;
                // Raised even when the save fails, so a bound control shows the kept value again.
                Notify(nameof(SelectedBackprint));
            }
        }

        public bool ExtendedOrder
        {
            get => _extendedOrder;
            set
            {
                if (value == _extendedOrder) return;
                if (_noritsuNet.SetExtendedOrder(MinilabName, value)) _extendedOrder = value;
                Notify(nameof(ExtendedOrder));
            }
        }

        /// <summary>
        /// Null leaves the AUTO CORRECT line out of the order; stored as 0, 1 (off) or 2 (on).
        /// </summary>
        public bool? AutoCorrect
        {
            get => _autoCorrect;
            set
            {
                if (value == _autoCorrect) return;
                byte customerinfo = value == null ? (byte)0 : value == true ? (byte)2 : (byte)1;
                if (_noritsuNet.SetAutoCorrect(MinilabName, customerinfo)) _autoCorrect = value;
                Notify(nameof(AutoCorrect));
            }
        }

        public bool IsDuplex
        {
            get => _isDuplex;
            set
            {
                if (value == _isDuplex) return;
                if (SaveOption(MinilabOption.DuplexPrinter, value)) _isDuplex = value;
                Notify(nameof(IsDuplex));
            }
        }

        public bool VerifyPrinted
        {
            get => _verifyPrinted;
            set
            {
                if (value == _verifyPrinted) return;
                if (SaveOption(MinilabOption.VerifyPrinted, value)) _verifyPrinted = value;
                Notify(nameof(VerifyPrinted));
            }
        }

        public bool TriggerTxt
        {
            get => _triggerTxt;
            set
            {
                if (value == _triggerTxt) return;
                if (SaveOption(MinilabOption.TriggerTxt, value)) _triggerTxt = value;
                Notify(nameof(TriggerTxt));
            }
        }

        public bool ClearOutput
        {
            get => _clearOutput;
            set
            {
                if (value == _clearOutput) return;
                if (_minilab.SetClearOutput(MinilabName, value)) _clearOutput = value;
                Notify(nameof(ClearOutput));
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

        private bool SaveOption(MinilabOption option, bool value)
        {
            return value ? _minilab.SetOption(MinilabName, option) : _minilab.RemoveOption(MinilabName, option);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
