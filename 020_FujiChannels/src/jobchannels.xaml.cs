/*
 * Shows the channels stored for one minilab and lets the user reload them from a folder or delete
 * selected ones. Each action creates its own ChannelsData, then calls LoadList, which queries
 * again, rebinds the list box and updates FormatCount. Folder is passed by ref to GetChannels, so
 * the folder chosen in one load becomes the dialog's starting folder for the next.
 */
using OMInterfaces;
using OMInterfaces.Channels;
using OMSqlite2020a;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace FujiChannels
{
    /// <summary>
    /// Interaction logic for jobchannels.xaml
    /// </summary>
    public partial class JobChannels : Window
    {
        private readonly string _minilabName;
        /// <summary>
        /// Starting folder for the dialog; after each load attempt it is set to the folder that was
        /// chosen.
        /// </summary>
        public string Folder;
        /// <summary>
        /// Number of channels currently shown, set on every LoadList call.
        /// </summary>
        public int FormatCount;

        public string Prompt { get => _prompt; set => _prompt = value; }
        private string _prompt = "Locate the Products folder on the Fuji IC PC that contains the product txt files";
            
        public JobChannels(string minilabname, string folder, string prompt)
        {
            InitializeComponent();
            _minilabName = minilabname;
            Folder = folder;
            // A null prompt keeps the default text above.
            Prompt = prompt ?? Prompt;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockFolder.Text = Folder;
            textBlockOutput.Text = _minilabName;
            // Each ChannelItem is displayed by its Channel property.
            listBoxChannels.DisplayMemberPath = "Channel";
            LoadList();
        }

        private void buttonLoad_Click(object sender, RoutedEventArgs e)
        {
            int count;
            string outputfolder;

            Cursor = Cursors.Wait;
            // Disabling the window stops repeated clicks while the dialog and load run; it is
            // re-enabled at the end on every path, including the caught exception.
            IsEnabled = false;
            outputfolder = Folder;

            try
            {
                count = FujiJobGetChannels.GetChannels(_minilabName, Prompt, ref outputfolder);
            }
            catch (Exception)
            {
                MessageBox.Show("Error encountered while loading Channels", "Fuji Jobmaker channels", MessageBoxButton.OK, MessageBoxImage.Warning);
                count = -1;
            }

            // -1 covers both a cancelled dialog and a caught error, and either one skips the
            // refresh and the count message.
            if (count != -1)
            {
                LoadList();
                if (count > 0)
                   MessageBox.Show(count + " Channels Loaded", "Fuji Jobmaker channels", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show("No Channels Loaded", "Fuji Jobmaker channels", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // On cancel or error outputfolder still holds the old Folder, so these lines leave the
            // path as it was.
            textBlockFolder.Text = outputfolder;
            Folder = outputfolder;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            IList items = (IList)listBoxChannels.SelectedItems;
            // The selected rows are turned into their IDs so DeleteRow removes all of them in one
            // call.
            var userchannels = items.Cast<ChannelItem>().Select(item => item.ID).ToList();
            IChannnel channel_data = new ChannelsData();
            channel_data.DeleteRow(userchannels);
            LoadList();
        }

        private void LoadList()
        {
            IChannnel channel_data = new ChannelsData();
            List<ChannelItem> list = channel_data.GetMlChannels(_minilabName);
            listBoxChannels.ItemsSource = list;
            FormatCount = list.Count;
        }
    }
}
