/*
 * Hosts the PDF setup panel, and each handler takes the shared Pdfs view model from this control's
 * "pdfdata" resource and passes the work to it. Page check boxes carry a page Guid in their Tag
 * and switch that page on or off for the current machine. The page setup button opens a PdfPages
 * dialog over the same Pdfs instance, and the folders button opens a PdfFolders dialog.
 */
using Microsoft.Win32;
using OMInterfaces.Channels;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace PdfSetup2
{
    /// <summary>
    /// Interaction logic for ucpdf2.xaml
    /// </summary>
    public partial class PdfSetup2 : UserControl
    {
        public PdfSetup2()
        {

            InitializeComponent();
        }

        private void buttonPrintSizes_Click(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Checked and Unchecked differ only in the flag passed to SetPage, and the Tag must hold a
        /// boxed Guid for the cast to succeed.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

            CheckBox chk = e.Source as CheckBox;
            if (chk != null)
            {
                var pdfdata = this.Resources["pdfdata"] as Pdfs;
                var data = new PdfPagesData();
                pdfdata.SetPage((Guid)chk.Tag, true);
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = e.Source as CheckBox;
            if (chk != null)
            {
                var pdfdata = this.Resources["pdfdata"] as Pdfs;
                var data = new PdfPagesData();
                pdfdata.SetPage((Guid)chk.Tag, false);
            }
        }

        private void buttonPageSetup_Click(object sender, RoutedEventArgs e)
        {
            PdfPages pdfWindow = new PdfPages();
            var pdfs = this.Resources["pdfdata"] as Pdfs;
            // PdfPages saves and deletes through the "pdfdata" resource of its page grid, and its
            // page list binds to the same view data.
            pdfWindow.gridPdfPages.Resources["pdfdata"] = pdfs;
            pdfWindow.DataContext = pdfs;
            // ShowDialog blocks until the dialog closes, so TriggerUpdate runs after any page
            // edits and makes every bound property re-read.
            pdfWindow.ShowDialog();
            if (pdfs != null)
                pdfs.TriggerUpdate();
        }

        private void buttonFolders_Click(object sender, RoutedEventArgs e)
        {
            Pdfs pdf = this.Resources["pdfdata"] as Pdfs;
            PdfFolders folders = new PdfFolders();
            try
            {
                // Exceptions from binding or showing the dialog are shown as a message box instead
                // of propagating.
                folders.Datacontext(pdf);
                folders.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
