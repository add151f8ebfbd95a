using System.Windows;
using System.Windows.Controls;

namespace RoesBridgeSetup
{
    /// <summary>
    /// Setup of a ROES/ORB output; the view data loads itself when such an output is selected.
    /// </summary>
    public partial class RoesSetup : UserControl
    {
        private readonly RoesViewData _viewData;

        public RoesSetup()
        {
            InitializeComponent();
            _viewData = (RoesViewData)Resources["RoesViewData"];
        }

        /// <summary>
        /// Returns the chosen folder, or null when the dialog is cancelled.
        /// </summary>
        private static string PickFolder(string description, string selectedPath)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = description;
                dialog.SelectedPath = selectedPath;
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        private void ButtonImageLocal_Click(object sender, RoutedEventArgs e)
        {
            var folder = PickFolder("Locate the folder the images are copied to", _viewData.ImageLocal);
            if (folder != null) _viewData.ImageLocal = folder;
        }

        private void ButtonTempFolder_Click(object sender, RoutedEventArgs e)
        {
            var folder = PickFolder("Locate the folder for order files", _viewData.TempFolder);
            if (folder != null) _viewData.TempFolder = folder;
        }
    }
}
