/*
 * Edits PDF page settings for one named minilab. It saves either a custom width and height or a
 * standard page label, each with an optional margin and unit, through the Pdfs object stored in
 * gridPdfPages' resources under "pdfdata". Setting Minilabname prepares the window: it disables
 * Save, reattaches the margin handlers and enables or disables the whole window. After that, the
 * text, radio and list handlers re-evaluate Save through IsButtonEnabled, while buttonSave_Click
 * parses and validates the input before calling SavePage. Delete removes the selected saved page
 * records by their Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PdfSetup2
{
    /// <summary>
    /// Interaction logic for PdfPages.xaml
    /// </summary>
    public partial class PdfPages : Window
    {
        string _minilabname;
        public PdfPages()
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public string Minilabname
        {
            get => _minilabname;
            set
            {
                _minilabname = value;
                // Save stays disabled until a later input change runs IsButtonEnabled.
                buttonSave.IsEnabled = false;
                // Handlers are removed before any re-adding, so setting the name several times
                // leaves each one attached at most once. Removing a handler that is not attached
                // has no effect.
                this.textBoxMargin.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.textBoxMargin_TextChanged);
                this.radioButtonMarginMm.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonMargin_Checked);
                this.radioButtonMarginInch.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonMargin_Checked);
                this.radioButtonMarginPt.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonMargin_Checked);
                // A non-empty name enables the window and reattaches the margin handlers. An empty
                // name disables the whole window and leaves them detached.
                if ( _minilabname != "")
                {
                    this.GroupBoxHeader.Header = "PDf pages settings for " + _minilabname;
                    AddPageSizes();
                    this.textBoxMargin.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.textBoxMargin_TextChanged);
                    this.radioButtonMarginMm.Checked += new System.Windows.RoutedEventHandler(this.radioButtonMargin_Checked);
                    this.radioButtonMarginInch.Checked += new System.Windows.RoutedEventHandler(this.radioButtonMargin_Checked);
                    this.radioButtonMarginPt.Checked += new System.Windows.RoutedEventHandler(this.radioButtonMargin_Checked);
                    this.IsEnabled = true;
                }
                else
                {
                    this.IsEnabled = false;
                }
            }
        }

        void ParseMargin(string marginstring)
        {
            var margin = marginstring.Split(' ');
            // GetUpperBound(0) == 1 means exactly two space-separated parts. "12.5 mm" checks the
            // mm button and puts "12.5" in the box, and "1 inch" checks inch. Any other unit, such
            // as "5 pt", checks pt, while "10" or "1 2 3" clears the box.
            if (margin.GetUpperBound(0) == 1)
            {
                switch (margin[1])
                {
                    case "inch":
                        this.radioButtonMarginInch.IsChecked = true;
                        break;
                    case "mm":
                        this.radioButtonMarginMm.IsChecked = true;
                        break;
                    default:
                        this.radioButtonMarginPt.IsChecked= true;
                        break;

                }
                this.textBoxMargin.Text = margin[0];
            }
            else
            {
                this.textBoxMargin.Text = "";
            }
        }

        /// <summary>
        /// Checks only that input is present, not that it parses, and buttonSave_Click does the
        /// parsing. Custom mode needs both width and height filled in, and otherwise at least one
        /// standard page must be selected.
        /// </summary>
        bool IsButtonEnabled()
        {
            if (this.radioButtonCustomPage.IsChecked == true)
            {
                if (string.IsNullOrEmpty(this.textBoxHeight.Text))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(this.textBoxWidth.Text))
                {
                    return false;
                }


            }
            else
            {
                if( listBoxStandardPages.SelectedItems.Count < 1)
                {
                    return false;
                }

            }

            return true;
        }

        private void textBoxMargin_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void AddPageSizes()
        {
        }


        bool SetPage( string sel, string margin )
        {
            return false;
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // label stays null in custom mode, and that null later selects the width-and-height
            // overload of SavePage.
            string label = null;
            decimal height = 0;
            decimal width = 0;
            if (radioButtonCustomPage.IsChecked == true)
            {
                string err = null;
                // Both values are parsed before anything is reported, so one message can name both
                // problems. If only the height fails, appending to null gives " Invalid height".
                if (!int.TryParse(textBoxWidth.Text, out int hundthsOfInch))
                {
                    err = "Invalid width";
                }
                if (!int.TryParse(textBoxHeight.Text, out int hundredthsofInch))
                {
                    err += " Invalid height";
                }

                if (err != null)
                {
                    MessageBox.Show(err, "Page", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The parsed integers are stored unchanged as decimals, so width text "850"
                // becomes 850.
                height = hundredthsofInch;
                width = hundthsOfInch;
            }
            else
            {
                // In standard mode the selected item must be a non-empty string, and it becomes
                // the page label.
                if (!(listBoxStandardPages.SelectedItem is string selItem) || string.IsNullOrEmpty(selItem))
                {
                    MessageBox.Show("No page selected", "Page", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                label = selItem;

            }

            // An empty margin box and a margin that parses to zero are both saved as null, so ""
            // and "0" mean the same. Text that does not parse as a decimal stops the save.
            decimal? margin = null;
            if (string.IsNullOrEmpty(textBoxMargin.Text) == false)
            {
                if (decimal.TryParse(textBoxMargin.Text, out decimal marg))
                {
                    margin = marg;
                    if (margin == 0)
                    {
                        margin = null;
                    }
                }
                else
                {
                    MessageBox.Show("Invalid margin setting", "Margin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // Pt is used whenever neither the inch nor the mm button is checked.
            string units;
            if (this.radioButtonMarginInch.IsChecked == true)
            {
                units = "in";
            }
            else if (this.radioButtonMarginMm.IsChecked == true)
            {
                units = "mm";
            }
            else
            {
                units = "pt";
            }

            // If the resource is missing or is not a Pdfs, nothing is saved and the failure
            // message at the end is shown. The same message follows any SavePage call that returns
            // false.
            if (this.gridPdfPages.Resources["pdfdata"] is Pdfs sizedat)
            {
                if( string.IsNullOrEmpty(label))
                {
                    if (sizedat.SavePage(width, height, margin, units))
                    {
                        // After a successful save the boxes are cleared so another page can be
                        // entered. The standard page selection is left as it is.
                        this.textBoxWidth.Text = "";
                        this.textBoxHeight.Text = "";
                        this.textBoxMargin.Text = "";
                        MessageBox.Show("The settings were saved." + Environment.NewLine + "Click Close to exit or enter another page setting", "Page settings", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                else
                {
                    if (sizedat.SavePage(label, margin, units))
                    {
                        this.textBoxWidth.Text = "";
                        this.textBoxHeight.Text = "";
                        this.textBoxMargin.Text = "";
                        MessageBox.Show("The settings were saved." + Environment.NewLine + "Click Close to exit or enter another page setting", "Page settings", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

            }

            MessageBox.Show("The settings were NOT saved. This could be a duplicate page definition." + Environment.NewLine + "Click Close to exit or enter another page setting", "Page settings", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// The margin unit, the custom-page radio, the size boxes and the standard list all
        /// re-evaluate Save the same way.
        /// </summary>
        private void radioButtonMargin_Checked(object sender, RoutedEventArgs e)
        {
            this.buttonSave.IsEnabled = IsButtonEnabled();
        }

        private void textBoxHeight_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.buttonSave.IsEnabled = IsButtonEnabled();

        }

        private void textBoxWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.buttonSave.IsEnabled = IsButtonEnabled();
        }

        private void listBoxPageFormats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void radioButtonCustomPage_Checked(object sender, RoutedEventArgs e)
        {
            this.buttonSave.IsEnabled = IsButtonEnabled();
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = new List<Guid>();
            foreach (var item in this.listBoxPageFormats.SelectedItems)
            {
                // Each selected item is cast directly to PdfRecord, so any other item type throws
                // InvalidCastException instead of being skipped.
                var id = ((OMInterfaces.MinilabInterfaces.PdfRecord)item).Id;
                selectedItems.Add(id);
            }

            // DeletePage is called whenever the resource is a Pdfs, even when the list of Ids is
            // empty.
            var pdfdata = this.gridPdfPages.Resources["pdfdata"] as Pdfs;
            if (pdfdata != null)
            {
                pdfdata.DeletePage(selectedItems);
            }
        }

        private void listBoxStandardPages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.buttonSave.IsEnabled = IsButtonEnabled();
        }
    }
}
