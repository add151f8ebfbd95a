/*
 * Describes one status entry for an order: message text, time, output, a colour brush and whether
 * it may be cancelled. Message, IsCancellable and Status raise PropertyChanged when set to a
 * different value, so a bound view refreshes them, while OrderNumber, Output and Time are plain
 * properties whose later changes are not announced.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace OMInterfaces
{
    public sealed class StatusMessage : INotifyPropertyChanged
    {
        public string OrderNumber { get; set; }

        public string Output { get; set; }
       
        private bool _isCancellable;
     
        public bool IsCancellable
        {
            get { return _isCancellable; }
            set
            {
                if (value == _isCancellable)
                    return;
                _isCancellable = value;
                OnPropertyChanged();
            }
        }

        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                if (value == _message)
                    return;
                _message = value;
                OnPropertyChanged();
            }
        }

        public string Time { get; set; }

        private Brush _status;

        public Brush Status
        {
            get { return _status; }
            set
            {
                // This is the static object.Equals, so a null new brush or null current brush is
                // compared without throwing.
                if (Equals(value, _status))
                    return;
                _status = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
