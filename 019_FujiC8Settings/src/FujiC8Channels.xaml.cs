/*
 * Lets the user pick an output device, either from a database server or from an FdiaDevice.ini
 * file, then loads that device's channel names and saves them for the minilab given to the
 * constructor. Window_Loaded takes the shared FujiC8ChannelData from the window resources, so
 * every handler relies on it having run first. The server button starts a background query through
 * FujiChannelData, whose serverResult event delivers the device list later, while the ini button
 * reads devices at once. Load channels fetches channels from the source chosen by the radio
 * button, saves them, records the device in FujiC8Data and closes the window with DialogResult
 * true.
 */
using Microsoft.Win32;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FujiC8Settings
{
    /// <summary>
    /// Interaction logic for FujiC8Channels.xaml
    /// </summary>
    public partial class FujiC8Channels : Window
    {
        public bool IsServer;
        private string _minilabname;
        /// <summary>
        /// Shared by all the handlers below; it stays null until Window_Loaded runs, and it stays
        /// null if the resource is missing or is of another type.
        /// </summary>
        private FujiC8ChannelData fujiC8ChannelData;
        public FujiC8Channels(string minilabname)
        {
            InitializeComponent();
            _minilabname = minilabname;
        }

        private void buttonServer_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor stays until fujiChannelData_serverResult resets it; a cancelled
            // query raises no event, so it is not reset then.
            Cursor = Cursors.Wait;
            string serverName = fujiC8ChannelData.Server;
            if (string.IsNullOrWhiteSpace(serverName))
            {
                // Used when no server name has been stored yet.
                serverName = "FRONTEND";
            }
            // A new worker wrapper is made on each click and kept in the field so that
            // Window_Closing can cancel its query.
            fujiChannelData = new FujiChannelData();
            fujiChannelData.serverResult += fujiChannelData_serverResult;
            fujiChannelData.GetDevicesServer(serverName);
        }

        /// <summary>
        /// Raised from RunWorkerCompleted, which BackgroundWorker runs on the UI thread that
        /// started it, so it can touch the window directly.
        /// </summary>
        void fujiChannelData_serverResult(object sender, FujiChannelData.ServerSettingsArgs serverSettingsArgs)
        {
            Cursor = Cursors.Arrow;
            if (serverSettingsArgs.IsOk)
            {
                var c8devices = serverSettingsArgs.devices;
                fujiC8ChannelData.Devices = c8devices;
                // The device list has been replaced, so any earlier selection is cleared.
                fujiC8ChannelData.Device = null;
                // Keeps the server that answered, so that Load channels later queries the same
                // server for sizes.
                fujiC8ChannelData.Server = serverSettingsArgs.ServerName;
                DevicesLoaded(c8devices.Length);
            }
            else
            {
                MessageBox.Show("No devices loaded " + Environment.NewLine + serverSettingsArgs.msg, "Fuji devices", MessageBoxButton.OK, MessageBoxImage.Warning);

            }

        }
        private void buttonFdiaIni_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog yields null, which leads to the warning below.
            string filename = GetDevice(fujiC8ChannelData.DeviceFileLoc);
            if (!string.IsNullOrEmpty(filename))
            {
                Cursor = Cursors.Wait;
                fujiC8ChannelData.DeviceFileLoc = filename;
                // GetDevicesFile returns null when DeviceCnt is missing, which leaves Devices null
                // without a message.
                fujiC8ChannelData.Devices = FujiChannelData.GetDevicesFile(filename);
                Cursor = Cursors.Arrow;
            }
            else
            {
                MessageBox.Show("No devices loaded ", "Fuji devices", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }
        private void DevicesLoaded(int c8DevicesCount)
        {
            MessageBox.Show(string.Format("{0} devices loaded. Select one and click Save channels.", c8DevicesCount), "Fuji devices", MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }

        /// <summary>
        /// Returns the full path of the chosen file, or null if the dialog is cancelled; the filter
        /// accepts only files named exactly FdiaDevice.ini.
        /// </summary>
        public string GetDevice(string name)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;

            openFileDialog.Title = "FdiaDevice.ini";
            openFileDialog.Filter = "FdiaDevice.ini file|FdiaDevice.ini";
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }

        public class C8Device
        {
            public string Device;
            public string Number;
        }
        /// <summary>
        /// Finds the section number of machine through getMachinesSC on the path in textBoxFdia. It
        /// then reads PSizeCnt and the keys 1..count of that section, skipping blank values. For
        /// example, PSizeCnt=3 reads keys "1", "2" and "3". It returns null if the file is missing
        /// or if PSizeCnt is empty.
        /// </summary>
        Dictionary<string, string> GetProducts(String machine)
        {
            var c8number = FujiC8ChannelData.getMachinesSC(textBoxFdia.Text).Where(p => p.Device == machine).Select(p => p.Number).FirstOrDefault();
            var fileinfo = new FileInfo(textBoxFdia.Text);
            if (!fileinfo.Exists)
            {
                return null;
            }
            string section = c8number;
            string read = iniMgr.INI.INIAccess.INIRead(fileinfo.FullName, section, "PSizeCnt");
            if (read == "")
            {
                return null;
            }
            int count = int.Parse(read);
            Dictionary<string, string> products = new Dictionary<string, string>();
            for (int i = 1; i < count + 1; i++)
            {
                string p = iniMgr.INI.INIAccess.INIRead(fileinfo.FullName, section, i.ToString());
                if (p != "")
                {
                    // A duplicate product name makes Add throw, and a non-numeric PSizeCnt makes
                    // int.Parse throw.
                    products.Add(p, p);
                }
            }
            return products;

        }


        private void buttonLoadChannels_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var channelsDict = new Dictionary<string, string>();
                // An indeterminate radio state (null) leaves the dictionary empty, which ends in
                // "No channels loaded".
                if (radioButtonFdia.IsChecked.HasValue)
                {
                    if (radioButtonFdia.IsChecked.Value)
                    {
                        channelsDict = FujiChannelData.GetChannelsFile(fujiC8ChannelData.DeviceFileLoc, fujiC8ChannelData.Device);
                        fujiC8ChannelData.Server = null; // jak wybiera ini to nie ma serwera!!!
                    }
                    else
                        channelsDict = FujiChannelData.GetChannelsServer(fujiC8ChannelData.Server, fujiC8ChannelData.Device);
                }
                // Channels are added before the count check, so an empty result is still passed to
                // AddChannels.
                fujiC8ChannelData.AddChannels(channelsDict);
                if (channelsDict.Count == 0)
                {
                    MessageBox.Show("No channels loaded", "Fuji C8 channels", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // If SaveAll returns false, the window stays open and no message is shown
                    // here.
                    if (fujiC8ChannelData.SaveAll())
                    {
                        IFujiC8 fujiSql = new FujiC8Data();
                        // Records the chosen device for this minilab in the FujiC8Data store.
                        fujiSql.SetDevice(_minilabname, fujiC8ChannelData.Device);
                        SavedAndClose(channelsDict.Count);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a parse error or a duplicate channel name, is reported
                // with this single generic warning.
                MessageBox.Show("No channels loaded", "Fuji C8 channels", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void SavedAndClose(int channelsCount)
            {
                MessageBox.Show(
                    string.Format("{0} channels loaded" + Environment.NewLine + "This form will be closed.", channelsCount),
                    "Fuji C8 channels", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Setting DialogResult tells a ShowDialog caller that the save succeeded.
                this.DialogResult = true;
                this.Close();
            }
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBoxResult.No;
            // SaveEnabled serves as the unsaved-changes marker; the default button is No, so only
            // an explicit Yes discards the changes.
            if (fujiC8ChannelData.SaveEnabled)
            {
                result = MessageBox.Show("Settings have not been saved, are you sure you want to exit?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result != MessageBoxResult.Yes)
                    return;
            }
            this.Close();

        }

        private FujiChannelData fujiChannelData;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            fujiC8ChannelData = this.Resources["FujiC8ChannelData"] as FujiC8ChannelData;
            if (fujiC8ChannelData != null)
            {
                fujiC8ChannelData.MinilabName = _minilabname;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops only the background device query; the check covers the case where the server
            // button was never clicked.
            if (fujiChannelData != null)
                fujiChannelData.CancelBw();
        }

    }
}
