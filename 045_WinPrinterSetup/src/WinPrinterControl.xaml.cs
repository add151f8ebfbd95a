using System.Windows;
using System.Windows.Controls;

namespace WinPrinterSetup
{
    /// <summary>
    /// Setup of a Windows printer output; its WinPrinterViewData (a resource, its panel's
    /// DataContext) loads the output that OutputNameShare announces.
    /// </summary>
    public partial class WinPrinterControl : UserControl
    {
        public WinPrinterControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The printer driver dialogs of Add and Edit open over the window holding this control.
            if (Resources["winPrinter"] is WinPrinterViewData viewData)
                viewData.ParentWindow = Window.GetWindow(this);
        }
    }
}
