using System.Windows;
using System.Windows.Controls;

namespace D700ConnectorSetup
{
    /// <summary>
    /// Setup of an SLD printer connector (D700) output; the view data loads itself when such an
    /// output is selected.
    /// </summary>
    public partial class UCD700Connector : UserControl
    {
        private readonly D700ConnectorViewData _viewData;

        public UCD700Connector()
        {
            InitializeComponent();
            _viewData = (D700ConnectorViewData)Resources["D700ConnectorViewData"];
        }

        private void ButtonFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "Locate the SLD printer connector folder";
                dialog.SelectedPath = _viewData.Folder;
                // Cancelling leaves the stored folder unchanged.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    _viewData.Folder = dialog.SelectedPath;
            }
        }
    }
}
