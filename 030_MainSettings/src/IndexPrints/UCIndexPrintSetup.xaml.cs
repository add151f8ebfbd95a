using System;
using System.Windows;
using System.Windows.Controls;
using OutputData.OutputSelect;

namespace MainSettings.IndexPrints
{
    /// <summary>
    /// The index print page: one tab per stored layout, adding a layout for an output and channel,
    /// and the logo list.
    /// </summary>
    public partial class UCIndexPrintSetup : UserControl
    {
        public UCIndexPrintSetup()
        {
            InitializeComponent();
        }

        private async void UCIndexPrintSetup_Loaded(object sender, RoutedEventArgs e)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            try
            {
                await IndexPrintTabViewData.RefreshIndexPrints();
                await ((OutputSelectViewData)Resources["OutputSelectViewData"]).Reset();
            }
            catch (Exception)
            {
                MessageBox.Show("The index prints could not be read.", "Index prints", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
