using System.Windows;
using System.Windows.Controls;

namespace WalletsSetup
{
    /// <summary>
    /// Setup of a wallet output; the view data loads itself when such an output is selected.
    /// </summary>
    public partial class UcWalletSetup : UserControl
    {
        private readonly WalletSetupViewData _viewData;

        public UcWalletSetup()
        {
            InitializeComponent();
            _viewData = (WalletSetupViewData)Resources["WalletSetupViewData"];
        }

        private async void ComboBoxOutput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A reload that selects the attached output again saves nothing.
            if (ComboBoxOutput.SelectedValue is string name && name != _viewData.AttachedName)
                await _viewData.AttachAsync(name);
        }

        private void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            _viewData.NewPage();
        }

        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (!await _viewData.SavePageAsync())
                MessageBox.Show("The page was not saved: give it a name that no other page of this wallet has.",
                    "Wallet pages", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            await _viewData.DeletePageAsync();
        }
    }
}
