using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Notify;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace FrontLineSetup
{
    /// <summary>
    /// Settings of one Frontline hot folder output, type "L". Nothing is loaded at construction;
    /// values arrive when such an output is selected. Each setter saves first and keeps the new
    /// value only if the save succeeds.
    /// </summary>
    public sealed class FrontlineViewData : INotifyPropertyChanged
    {
        private readonly IFrontlineData _frontlineData = new FrontlineData();
        private readonly IMinilab _minilab = new MinilabData();
        private List<BackprintList> _backprints = new List<BackprintList>();
        private Guid? _selectedBackprint;
        private bool? _removeOrder;
        private string _device;
        private decimal? _maxImageSize;

        public FrontlineViewData()
        {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Other types are ignored, and the output already shown is not loaded again
            // unless it was renamed.
            if (val.MinilabType == "L" && (val.MinilabId != MinilabId || val.Name != MinilabName))
            {
                await SetMinilabSettings(val.MinilabId, val.Name);
            }
        }

        /// <summary>
        /// Without a stored row the values and the output shown stay as they were. Errors are
        /// logged here, because the caller is an async void handler.
        /// </summary>
        private async Task SetMinilabSettings(Guid minilabId, string minilabName)
        {
            try
            {
                // Straight into the fields, so loading writes nothing back.
                if (_frontlineData.FrontlineAllSettings(minilabName, out var backprintId, out var remove, out var device,
                        out var maxImageSize))
                {
                    _backprints = await BackPrints.GetBackprintListAsync();
                    MinilabId = minilabId;
                    MinilabName = minilabName;
                    _selectedBackprint = backprintId;
                    _removeOrder = remove;
                    _device = device;
                    _maxImageSize = maxImageSize;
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
                if (_frontlineData.SetBackprintId(MinilabId, value)) _selectedBackprint = value;
                // Raised even when the save fails, so a bound control shows the kept value again.
                Notify(nameof(SelectedBackprint));
            }
        }

        /// <summary>
        /// On, the order asks Frontline to remove it once processed (RemoveAfterProcess).
        /// </summary>
        public bool RemoveOrder
        {
            get => _removeOrder == true;
            set
            {
                if (_removeOrder == value) return;
                if (_frontlineData.SetRemoveOrder(MinilabName, value)) _removeOrder = value;
                Notify(nameof(RemoveOrder));
            }
        }

        /// <summary>
        /// Shown only: the data layer has no setter for it.
        /// </summary>
        public string Device => _device;

        /// <summary>
        /// In megapixels; null leaves the size unlimited by this output.
        /// </summary>
        public decimal? MaxImageSize
        {
            get => _maxImageSize;
            set
            {
                if (value == _maxImageSize) return;
                if (_minilab.SetMaxFileSize(MinilabId, (double?)value)) _maxImageSize = value;
                Notify(nameof(MaxImageSize));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
