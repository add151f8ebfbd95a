/*
 * Holds the outcome of one print job as a bindable object: printer, job name, time, success
 * status, message and a URL string. Every setter except JobName's compares the new value with its
 * backing field and returns early when they are equal. Otherwise it stores the value and raises
 * PropertyChanged under the property's own name, so listeners such as data bindings are told only
 * of real changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using OMPrintInterfaces;

namespace EvveBex.ProcessYML
{
    public sealed class JobPrintedStatus : INotifyPropertyChanged
    {
        string _printerName;
        public string PrinterName
        {
            get { return _printerName; }
            set
            {
                if (value == _printerName)
                    return;

                _printerName = value;
                OnPropertyChanged(); ;
            }
        }

        /// <summary>
        /// JobName is an auto-property, so setting it never raises a change notification.
        /// </summary>
        public string JobName { get; set; }

        DateTime? _datetime;

        public DateTime? Datetime
        {
            get { return _datetime; }
            set
            {
                // Equals on the nullable values treats two nulls as equal, so clearing an already
                // empty time raises nothing.
                if (Equals(value, _datetime))
                    return;

                _datetime = value;
                OnPropertyChanged();
            }
        }
        SuccessStatus _success1;

        public SuccessStatus Success
        {
            get { return _success1; }
            set
            {
                if (value == _success1)
                    return;

                _success1 = value;
                OnPropertyChanged();
            }
        }
        string _message;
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
        string _urlString;
        public string UrlString
        {
            get { return _urlString; }
            set
            {
                if (value == _urlString)
                    return;

                _urlString = value;
                OnPropertyChanged();
            }
        }




        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "Message" when called
        /// from that property's setter.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
