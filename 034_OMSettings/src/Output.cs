/*
 * A group node in the outputs tree holds its child items in an observable list and raises a change
 * notification for each property when its value actually changes. Selection is the one property
 * with a side effect. Before it notifies, it publishes the group to GetSelected.Selected, and that
 * is how selection reaches the code outside the tree.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace OMSettings
{
    public sealed class Output : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _outputName;
        private string _type;
        private bool _isExpanded;

        /// <summary>
        /// Observable, so items added or removed after binding appear in bound views without
        /// reassigning the list.
        /// </summary>
        public ObservableCollection<OutputItem> OutputItems { get; set; } =
            new ObservableCollection<OutputItem>();

        public string OutputName
        {
            get => _outputName;
            set
            {
                // Skipping equal values keeps a re-set from raising PropertyChanged, and so avoids
                // extra refreshes of the binding.
                if (value == _outputName) return;
                _outputName = value;
                OnPropertyChanged("OutputName");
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

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                // This runs on any change, so a group that becomes unselected is also published
                // here.
                GetSelected.Selected = this;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event with no subscribers a no-op.
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }
    }
}
