using System;
using System.ComponentModel;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace D700ConnectorSetup
{
    /// <summary>
    /// Settings of one SLD printer connector (D700) output, type "7". Nothing is loaded at
    /// construction; values arrive when such an output is selected. Each setter saves first and
    /// keeps the new value only if the save succeeds.
    /// </summary>
    public sealed class D700ConnectorViewData : INotifyPropertyChanged
    {
        private readonly ID700ConnectorData _d700Data = new D700ConnectorData();
        private readonly IMinilab _minilab = new MinilabData();
        private string _folder;
        private bool _useSurface;
        private bool _holdAutoprint;
        private OrderIndexEnum? _indexEnum;

        public D700ConnectorViewData()
        {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Other types are ignored, and the output already shown is not loaded again
            // unless it was renamed.
            if (val.MinilabType == "7" && (val.MinilabId != MinilabId || val.Name != MinilabName))
            {
                SetMinilabSettings(val.MinilabId, val.Name);
            }
        }

        /// <summary>
        /// When the output cannot be read (the data layer logs why), the values and the output
        /// shown stay as they were.
        /// </summary>
        private void SetMinilabSettings(Guid minilabId, string minilabName)
        {
            // Straight into the fields, so loading writes nothing back.
            if (_d700Data.D700ConnectorAllSettings(minilabName, out var folder, out var useSurface, out var indexEnum,
                    out var holdAutoprint))
            {
                MinilabId = minilabId;
                MinilabName = minilabName;
                _folder = folder;
                _useSurface = useSurface;
                _indexEnum = indexEnum;
                _holdAutoprint = holdAutoprint;
            }

            // A null property name refreshes every binding.
            Notify(null);
        }

        private Guid MinilabId { get; set; }

        private string MinilabName { get; set; }

        /// <summary>
        /// The folder the connector's order files are written to.
        /// </summary>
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

        /// <summary>
        /// Stored as the UseSurface option; on, the D700 media surfaces are offered.
        /// </summary>
        public bool UseSurface
        {
            get => _useSurface;
            set
            {
                if (value == _useSurface) return;
                if (SaveOption(MinilabOption.UseSurface, value)) _useSurface = value;
                Notify(nameof(UseSurface));
            }
        }

        /// <summary>
        /// Stored as the UseOrder option.
        /// </summary>
        public bool HoldAutoprint
        {
            get => _holdAutoprint;
            set
            {
                if (value == _holdAutoprint) return;
                if (SaveOption(MinilabOption.UseOrder, value)) _holdAutoprint = value;
                Notify(nameof(HoldAutoprint));
            }
        }

        public Array IndexEnums => Enum.GetValues(typeof(OrderIndexEnum));

        /// <summary>
        /// Null until one is chosen; a choice cannot be cleared again.
        /// </summary>
        public OrderIndexEnum? IndexEnum
        {
            get => _indexEnum;
            set
            {
                if (value == _indexEnum || value == null) return;
                if (_minilab.SetIdPrintOption(MinilabName, value.Value)) _indexEnum = value;
                Notify(nameof(IndexEnum));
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
