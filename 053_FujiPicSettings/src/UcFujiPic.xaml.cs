using System.Windows;
using System.Windows.Controls;

namespace FujiPicSettings
{
    /// <summary>
    /// Setup of a Fuji PIC output; the view data loads itself when such an output is selected.
    /// </summary>
    public partial class UcFujiPic : UserControl
    {
        private readonly FujiPicViewData _viewData;

        public UcFujiPic()
        {
            InitializeComponent();
            _viewData = (FujiPicViewData)Resources["FujiPicViewData"];
        }

        private void ButtonFormatLocation_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "Locate the folder of the Fuji format files";
                dialog.SelectedPath = _viewData.FormatLocation;
                // Cancelling leaves the stored folder unchanged.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    _viewData.FormatLocation = dialog.SelectedPath;
            }
        }
    }
}
