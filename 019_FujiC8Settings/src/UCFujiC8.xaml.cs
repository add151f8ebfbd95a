/*
 * Provides a WPF user control for Fuji C8 minilab settings and a view-model that loads, edits and
 * saves that minilab's device settings. The control's Minilabname dependency property feeds a CLR
 * property, which also fetches the "fujic8" resource as FujiC8ViewData for the channels button to
 * refresh later. FujiC8ChannelData loads its settings from an IFujiC8 implementation when
 * MinilabName is set. Each setter after that raises PropertyChanged and toggles SaveEnabled, and
 * SaveAll writes the current values back. MinilabName must be set first, because every later call
 * passes _minilabName to the data object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using OMInterfaces;
using OMSqlite2020a;

namespace FujiC8Settings
{
    /// <summary>
    /// Interaction logic for FujiC8.xaml
    /// </summary>
    public partial class UCFujiC8 : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so bound sources get user changes. The change callback copies
        /// the new value into the CLR Minilabname property. That setter writes only the private
        /// field and never calls SetValue.
        /// </summary>
        public static readonly DependencyProperty MinilabnameProperty =
            DependencyProperty.Register("Minilabname", typeof(string), typeof(UCFujiC8),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnNamePropertyChanged));

        public static readonly DependencyProperty BackPrintsListProperty =
            DependencyProperty.Register("BackPrintsList", typeof(ObservableCollection<OMInterfaces.BackPrint.BackprintList>), typeof(UCFujiC8),
                new FrameworkPropertyMetadata(null)
                );

        /// <summary>
        /// Assigned only in the Minilabname setter and used in buttonChannels_Click, so a name must
        /// be set before the channels button is clicked.
        /// </summary>
        private FujiC8ViewData dta;

        private string _minilabname;

        public UCFujiC8()
        {
            InitializeComponent();
        }

        private static void OnNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UCFujiC8 s)
                s.Minilabname = (string)e.NewValue;
        }

        public ObservableCollection<OMInterfaces.BackPrint.BackprintList> BackPrintsList
        {
            get => (ObservableCollection<OMInterfaces.BackPrint.BackprintList>)GetValue(BackPrintsListProperty);
            set => SetValue(BackPrintsListProperty, value);
        }

        /**
         * Provided to allow MB_Client to set the minilabname
         */
        public string Minilabname
        {
            get => _minilabname;
            set
            {
                _minilabname = value;
                // The `as` cast yields null if the resource is not a FujiC8ViewData.
                dta = Resources["fujic8"] as FujiC8ViewData;
            }
        }

        /**
		 * Get the device location
		 */
        public string GetDevice(string name)
        {
            /**
             * Ask the user to choose the device location. FdiaDevice.ini
             */
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Title = "FdiaDevice.ini";
            dlg.Filter = "FdiaDevice.ini file|FdiaDevice.ini";
            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, so both cancel (false) and null fall through to
            // returning null.
            if (result == true)
            {
                /* Select file */
                return dlg.FileName;
            }
            return null;
        }

        private void buttonChannels_Click(object sender, RoutedEventArgs e)
        {
            /**
             * Open the channels dialog
             */
            var dlg = new FujiC8Channels(Minilabname);
            bool? result;
            result = dlg.ShowDialog();
            if (result == true)
            {
                // Runs only when the channels dialog closes with true, so the view data re-reads
                // the channel changes.
                dta.TriggerUpdate();
            }
        }
    }


    /**
	 * The main data class for Fuji C8
	 */
    public class FujiC8ChannelData : System.ComponentModel.INotifyPropertyChanged
    {
        private OMInterfaces.MinilabInterfaces.IFujiC8 _fujiC8Data;
        private string _minilabName;

        public string DeviceOriginal;

        public string DeviceFileLocOriginal;

        public string ServerOriginal;
        public bool Changed;



        public string[] _Devices;
        public bool _isServer = false;
        private string _Device;
        private string _DeviceFileLoc;
        private string _server = "FRONTEND";

        public static List<FujiC8Channels.C8Device> getMachinesSC(string filename)
        {
            // An empty DeviceCnt value means the file has no device list, and the method returns
            // null. A non-numeric count makes int.Parse throw, because it sits outside the try.
            string count = iniMgr.INI.INIAccess.INIRead(filename, "DeviceList", "DeviceCnt");
            if (count == "")
            {                
                return null;
            }
            int cnt = int.Parse(count);
            List<FujiC8Channels.C8Device> machines = new List<FujiC8Channels.C8Device>();
            // Sections are numbered from 1. For example, DeviceCnt=3 reads sections "1", "2" and
            // "3", giving devices numbered "1" to "3".
            for (int i = 1; i < cnt + 1; i++)
            {
                try
                {
                    string device = iniMgr.INI.INIAccess.INIRead(filename, i.ToString(), "OutDeviceName");
                    FujiC8Channels.C8Device cDevice = new FujiC8Channels.C8Device();
                    cDevice.Device = device;
                    cDevice.Number = i.ToString();
                    machines.Add(cDevice);
                }
                catch (System.Exception)
                {
                    // Any failure drops the devices already collected and returns null instead of
                    // a partial list.
                    return null;
                }
            }
            return machines;
        }


        private bool _saveEnabled;

        public bool SaveEnabled
        {
            get => _saveEnabled;
            set
            {
                // Skips equal values so bindings are not notified needlessly.
                if (_saveEnabled == value) return;
                _saveEnabled = value;
                Notify("SaveEnabled");
            }
        }



        /**
			 * Constructor. Allocates the data object for Fuji C8
			 */
        public FujiC8ChannelData()
        {
            _fujiC8Data = new FujiC8Data();
        }

        /**
			 * Minilab name.
			 */
        public string MinilabName
        {
            get => _minilabName;
            set
            {
                _minilabName = value;
                // The out parameters write straight into the backing fields and bypass the
                // setters. Loading therefore never sets Changed or SaveEnabled.
                _fujiC8Data.FujiC8DeviceSettings(_minilabName, out _Device, out _DeviceFileLoc, out _Devices, out var server);
                // A non-blank server means server mode, and only ServerOriginal is recorded.
                // Otherwise the device originals are recorded, and _server keeps its earlier
                // value, which starts as "FRONTEND".
                if (!string.IsNullOrWhiteSpace(server))
                {
                    IsServer = true;
                    _server = server;
                    ServerOriginal = _server;
                }
                else
                {
                    IsServer = false;
                    DeviceFileLocOriginal = _DeviceFileLoc;
                    DeviceOriginal = _Device;
                }

                // An empty property name tells WPF that every property changed, so all bindings,
                // including IsServer and IsNotServer, refresh. SaveEnabled is then cleared so a
                // fresh load starts unsaved.
                Notify("");
                SaveEnabled = false;
                
            }
        }

        /**
			 * Get list of devices.
			 * See Device\\IDFile.ini for example
			 */
        public string[] Devices
        {
            get => _Devices;
            set
            {
                // Any assignment, even the same array, marks the data as changed and enables
                // saving.
                _Devices = value;
                Changed = true;
                SaveEnabled = true;
                Notify("Devices");
                Notify("IsSave");
            }
        }

        public string Server
        {
            get => _server;
            set
            {
                if (_server == value) return;
                // The value is kept only if the data layer accepts it. Saving is enabled and the
                // notification fires either way, so a rejected value makes the binding re-read the
                // old server.
                if (_fujiC8Data.SetServer(_minilabName, value))
                {
                    _server = value;
                }
                SaveEnabled = true;
                Notify("Server");
            }
        }

        public bool IsServer
        {
            get => _isServer;
            // IsServer and IsNotServer share _isServer and raise no notifications. Bindings pick
            // up changes only through the full refresh in MinilabName.
            set => _isServer = value;
        }

        public bool IsNotServer
        {
            get => !_isServer;
            set => _isServer = !value;
        }

        public string Device
        {
            get => _Device;
            set
            {
                if (_Device == value) return;
                _Device = value;
              
                // An empty or null device disables saving, and any other value enables it.
                if (string.IsNullOrEmpty(_Device))
                {
                    SaveEnabled = false;
                }else
                {
                    SaveEnabled = true;
                }
                Notify("IsSave");
                Notify("Device");
            }
        }

        /**
			 * Get device file location
			 */
        public string DeviceFileLoc
        {
            get => _DeviceFileLoc;
            set
            {
                if (_DeviceFileLoc != value)
                {
                    // Nothing changes locally unless the data layer accepts the new location.
                    // Saving is still enabled after a rejected change.
                    if (_fujiC8Data.SetDeviceFileLoc(_minilabName, value))
                    {
                        if (!_isServer)
                        {
                            // Outside server mode, the device list is reloaded from the new file.
                            // This assignment goes through the Devices setter, so it also sets
                            // Changed. It runs before _DeviceFileLoc is updated.
                            Devices = FujiChannelData.GetDevicesFile(value);
                        }

                        _DeviceFileLoc = value;
                    }
                    SaveEnabled = true;
                    Notify("DeviceFileLoc");
                }

                Notify("IsSave");
            }
        }

        /**
			 * Save off device settings
			 */
        public bool SaveAll()
        {
            // Passes the current values of all five settings and returns the data layer's success
            // flag.
            return _fujiC8Data.FujiC8SaveDeviceSettings(MinilabName, Device, DeviceFileLoc, Devices, Server);
        }

        /**
			 * Add list of channels for the minilab.
			 */
        public void AddChannels(Dictionary<string, string> channels)
        {
            // Creates a new ChannelsData for each call and adds the name/value pairs as rows under
            // the current minilab name.
            OMInterfaces.Channels.IChannnel channelData = new ChannelsData();
            channelData.AddRows(channels, MinilabName);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void Notify(string property)
        {
            // Listeners may be absent, so the event is raised only when a handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }
}
