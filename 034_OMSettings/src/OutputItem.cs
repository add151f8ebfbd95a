/*
 * Holds one output entry for data binding: a minilab id, name and type, plus the parent Output it
 * belongs to. Each setter raises PropertyChanged only when the value actually changes. Changing
 * the selection flag also records this item as the shared current selection, and selecting it
 * broadcasts its name, type and id through OutputNameShare.
 */
using System;
using System.ComponentModel;
using OMInterfaces;
using OMSqlite2020a;

namespace OMSettings
{
    public sealed class OutputItem : INotifyPropertyChanged
    {
        private bool _isSelected = false;
        private string _name;
        private string _type;
        private Guid _minilabId;

        public Guid MinilabId
        {
            get => _minilabId;
            set
            {
                if (value.Equals(_minilabId)) return;
                _minilabId = value;
                OnPropertyChanged("MinilabId");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Type
        {
            get => _type;
            set
            {
                if (value == _type) return;
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Built fresh from Name and Type on each read; it raises no change notice of its own.
        /// </summary>
        public (string name, string type) NameType => (Name, Type);

        public Output Parent { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                // This runs on deselect too, so clearing the flag still makes this item the shared
                // selection.
                GetSelected.Selected = this;
                // Only selecting broadcasts, and it does so before the IsSelected change notice
                // goes out.
                if (_isSelected) OutputNameShare.OnNameSetting(new OutputEventArgs()
                { MinilabType = Type, Name = Name, MinilabId = MinilabId } );
                OnPropertyChanged("IsSelected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
