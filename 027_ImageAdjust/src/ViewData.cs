/*
 * Holds the state behind an image-adjust view and reports each change through
 * INotifyPropertyChanged, so bound controls refresh when a property is set. Most setters skip
 * unchanged values and then raise the event for their property name. Warning and PasteTooltip have
 * no setters; Warning is recomputed from the message text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ImageAdjust
{
    public sealed class ViewData: INotifyPropertyChanged
    {
        public byte Increment
        {
            get { return _increment; }
            set
            {
                if (_increment == value)
                {
                    return;
                }
                _increment = value;
                OnPropertyChanged("Increment");
            }
        }

        public BitmapSource Image
        {
            get { return _image; }
            // No equality check here, unlike the other setters, so assigning the same bitmap again
            // still raises Image.
            set
            {
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value)
                {
                    return;
                }
                _message = value;
                OnPropertyChanged("Message");
                // Warning has no backing field and is derived from _message, so it must be
                // announced whenever Message changes.
                OnPropertyChanged("Warning");
            }
        }

        public Visibility Warning
        {
            get
            {
                // An empty string and null both collapse the warning; any non-empty text such as
                // "x" makes it Visible.
                if (string.IsNullOrEmpty(_message))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public bool BackEnabled
        {
            get { return _backEnabled; }
            set
            {
                if (_backEnabled == value)
                {
                    return;
                }
                _backEnabled = value;
                OnPropertyChanged("BackEnabled");
            }
        }

        public bool ForwardEnabled
        {
            get { return _forwardEnabled; }
            set
            {
                if (_forwardEnabled == value)
                {
                    return;
                }
                _forwardEnabled = value;
                OnPropertyChanged("ForwardEnabled");
            }
        }

        public ViewData()
        { }

        /// <summary>
        /// The value lives in a static field, so it is shared by every ViewData, but only the
        /// instance whose setter runs raises IsPastData.
        /// </summary>
        public Visibility IsPastData
        {
            get { return _isPastData; }
            set
            {
                if (_isPastData == value)
                {
                    return;
                }
                _isPastData = value;
                OnPropertyChanged("IsPastData");
            }
        }

        /// <summary>
        /// Returns fixed text and never raises a change.
        /// </summary>
        public string PasteTooltip
        {
            get
            {
                return "This indicates that you have clipboard correction data to paste.";
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private BitmapSource _image;
        private string _message;
        private byte _increment;
        /// <summary>
        /// Both navigation flags start true, so their controls begin enabled.
        /// </summary>
        private bool _backEnabled = true;
        private bool _forwardEnabled = true;
        private static Visibility _isPastData = Visibility.Hidden;
    }
}
