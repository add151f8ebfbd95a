/*
 * Lets the user pick a folder, describe it and add it as a channel to the Pdfs object given
 * through Datacontext, or delete selected channels from that object. Datacontext must be called
 * before Save or Delete, because it sets both the window's binding source and the _pdf field those
 * handlers use. The folder is chosen in a Windows Forms dialog that fills textBoxFolder, and Save
 * reads that box together with textBoxDescription.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace PdfSetup2
{
    /// <summary>
    /// Interaction logic for PdfFolders.xaml
    /// </summary>
    public partial class PdfFolders : Window
    {
        /// <summary>
        /// Set only by Datacontext and read by the Save and Delete handlers.
        /// </summary>
        Pdfs _pdf; 

        public PdfFolders()
        {
            InitializeComponent();
        }

        public void Datacontext( Pdfs pdf )
        {
            this.DataContext = pdf;
            _pdf = pdf;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonFolder_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            // The box changes only when the dialog returns OK, so a cancel keeps the earlier path.
            if( dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxFolder.Text = dlg.SelectedPath;
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // If either box is empty, Save returns without any message.
            if( string.IsNullOrEmpty( textBoxFolder.Text ) || string.IsNullOrEmpty( textBoxDescription.Text) )
            {
                return;
            }

            if( _pdf.AddChannel(textBoxFolder.Text, textBoxDescription.Text))
            {
                MessageBox.Show("The folder has been added", "Folder added", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("There was an error encountered while adding the folder", "Folder added", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            List<Guid> selectedItems = new List<Guid>();
            // Only selected items that are ChannelItem objects add their ID, and others are
            // skipped. DeleteChannels is called only when at least one ID was collected.
            foreach (var item in listBoxFolders.SelectedItems)
            {
                var folder = item as OMInterfaces.Channels.ChannelItem;
                if( folder != null )
                {
                    selectedItems.Add(folder.ID);
                }
            }

            if( selectedItems.Count > 0 )
            {
                this._pdf.DeleteChannels(selectedItems);
            }
        }
    }
}
