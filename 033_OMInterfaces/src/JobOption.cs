/*
 * Pairs one key/value option with a selection flag that a bound view can watch; only IsSelected
 * raises PropertyChanged, and only when its value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace OMInterfaces
{
    public sealed class JobOption : INotifyPropertyChanged
    {
        private bool _isSelected;

        public KeyValuePair<string, string> Option { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Plain public field: assigning it raises no change notification.
        /// </summary>
        public string Source;
    }

    
}
