using System;
using System.Windows;
using System.Windows.Controls;
using OMInterfaces;
using OMInterfaces.Channels;
using OMSqlite2020a;

namespace FujiChannels
{
    /// <summary>
    /// This class uses a form to get the channels from a Minilab. It can also be called to display the status of the
    /// excisting channels.
    /// </summary>
    public partial class UcFujiChannels : UserControl
    {
        #region Fields

        public static readonly DependencyProperty FormatLocationProperty = DependencyProperty.Register("FormatLocation", typeof(string),
            typeof(UcFujiChannels),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnFormatLocationPropertyChanged));

        private ChannelViewData channelViewData;
        private Guid _minilabId;
        private string _minilabname;

        #endregion Fields

        #region Constructor

        public UcFujiChannels()
        {
            InitializeComponent();
            // The resource exists once InitializeComponent has run, so a host may set
            // FormatLocation, MinilabName or MinilabId before the control is loaded.
            channelViewData = (this.Resources["ChannelViewData"]) as ChannelViewData;
        }

        #endregion Constructor

        #region Events

        public event ChannelUpdate channelUpdate;

        #endregion Events

        #region Properties

        /// <summary>
        /// Bindings and styles write the dependency property through SetValue and skip the CLR
        /// setter, so this callback forwards the new value to the view data. Setting the same value
        /// again raises no further callback.
        /// </summary>
        private static void OnFormatLocationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UcFujiChannels c)
                c.FormatLocation = (string)e.NewValue;
        }

        public string FormatLocation
        {
            get { return (string)GetValue(FormatLocationProperty); }
            set
            {
                SetValue(FormatLocationProperty, value);
                channelViewData.Formatlocation = value;
            }
        }

        public string MinilabName
        {
            get
            {
                return _minilabname;
            }

            set
            {
                if (_minilabname == value)
                    return;
                _minilabname = value;
                // Null, empty or whitespace names reset the count to zero without creating a
                // ChannelsData.
                if (!string.IsNullOrWhiteSpace(_minilabname))
                {
                    IChannnel cs = new ChannelsData();
                    channelViewData.ChannelCount = cs.ChannelCount(_minilabname);
                }
                else
                    channelViewData.ChannelCount = 0;
            }
        }

        /// <summary>
        /// Set the MinilabId, to enable us to read the channels it has and display the count.
        /// </summary>
        public Guid MinilabId
        {
            get
            {
                return _minilabId;
            }

            set
            {
                if (_minilabId == value)
                    return;
                // Guid.Empty is ignored, so the count from the previous minilab stays shown.
                if (value == Guid.Empty)
                    return;
                _minilabId = value;
                IChannnel cs = new ChannelsData();
                channelViewData.ChannelCount = cs.ChannelCount(_minilabId);
            }
        }

        /// <summary>
        /// The prompt for the JobChannels form. This will let us leave it at its default or change it.
        /// </summary>
        public string Prompt { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Read formats from the minilab and localise them so we can scan negatives using them.
        /// </summary>
        private void buttonLoadChannels_Click(object sender, RoutedEventArgs e)
        {
            // Without a name there is no minilab to read from, so no dialog opens.
            if (string.IsNullOrEmpty(_minilabname))
            {
                return;
            }
            JobChannels chl = new JobChannels(_minilabname, channelViewData.Formatlocation, Prompt);
            chl.ShowDialog();
            // Folder and count are copied back even when the dialog returns no folder.
            channelViewData.Formatlocation = chl.Folder;
            channelViewData.ChannelCount = chl.FormatCount;
            // Listeners are only told when a folder came back with the formats.
            if (chl.Folder == null)                     // so we'll just get a count
                return;
            channelUpdate?.Invoke(this, new ChannelEventArgs() { Count = chl.FormatCount, FormatLocation = chl.Folder });
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This is the instance created by the XAML resource, which the StackPanel binds to.
            channelViewData = (this.Resources["ChannelViewData"]) as ChannelViewData;
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// This class contains the info of a channel Event
        /// </summary>
        public class ChannelEventArgs : EventArgs
        {
            #region Fields

            public int Count;
            public string FormatLocation;

            #endregion Fields
        }

        #endregion Classes

        #region Delegates

        public delegate void ChannelUpdate(object sender, ChannelEventArgs channelEventArgs);

        #endregion Delegates
    }
}
