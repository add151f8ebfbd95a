using System.ComponentModel;

namespace FujiChannels
{
    /// <summary>
    /// This class contains the data for formats for display in the xaml in FujiChannels.
    /// </summary>
    public sealed class ChannelViewData : INotifyPropertyChanged
    {
        #region Fields

        private int _channelCount;
        string _formatlocation;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Plain auto-property; changing it raises no PropertyChanged, so bindings to it do not
        /// refresh.
        /// </summary>
        public string MinilabName { get; set; }

        /// <summary>
        /// The folder containing the format.
        /// </summary>
        public string Formatlocation
        {
            get
            {
                return _formatlocation;
            }

            set
            {
                // Equal values return early so bindings are not told of a change that did not
                // happen.
                if (_formatlocation == value)
                    return;
                _formatlocation = value;
                // The string must match the property name exactly, or bound controls will not
                // refresh.
                OnPropertyChanged("Formatlocation");
            }
        }

        /// <summary>
        /// The number of channels read off the minilab.
        /// </summary>
        public int ChannelCount
        {
            get
            {
                return _channelCount;
            }

            set
            {
                if (_channelCount == value)
                    return;
                _channelCount = value;
                OnPropertyChanged("ChannelCount");
            }
        }

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Methods

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}
