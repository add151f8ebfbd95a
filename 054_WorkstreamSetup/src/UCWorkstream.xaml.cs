/*
 * Lets the user set up a Workstream output by choosing its output folder and adding or deleting
 * named folders. Each button hands its work to the shared view data, and the dialog-backed buttons
 * go through PickFolder.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkstreamSetup
{
    /// <summary>
    /// Setup of a ZBE Workstream output; the view data loads itself when such an output is
    /// selected.
    /// </summary>
    public partial class UCWorkstream : UserControl
    {
        private readonly WorkstreamViewData _viewData;

        public UCWorkstream()
        {
            InitializeComponent();
            // The view data is created in the XAML resources, so it can only be read after
            // InitializeComponent. The bindings and these handlers use this one instance.
            _viewData = (WorkstreamViewData)Resources["WorkstreamViewData"];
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

        private void ButtonFolder_Click(object sender, RoutedEventArgs e)
        {
            var folder = PickFolder("Locate the Workstream output folder", _viewData.Folder);
            // Assigning Folder saves it at once. A cancelled dialog returns null and leaves the
            // stored folder unchanged.
            if (folder != null) _viewData.Folder = folder;
        }

        private void ButtonNewPath_Click(object sender, RoutedEventArgs e)
        {
            var folder = PickFolder("Locate the folder to add", _viewData.NewPath);
            if (folder != null) _viewData.NewPath = folder;
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            // False means the short name or path is missing, the short name is already listed, or
            // the save failed.
            if (!_viewData.AddFolder())
                MessageBox.Show("Give a new short name and a path.", "Workstream folders", MessageBoxButton.OK,
                    MessageBoxImage.Information);
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            _viewData.DeleteSelectedFolder();
        }
    }
}
