/*
 * WPF user control for the hot folder settings; its only code-behind action opens the hot folder
 * help web page when the help button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using OMInterfaces;

namespace HotfolderSetup
{
    public partial class UCHotfolder : UserControl
    {
        public UCHotfolder()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        
        }

        private void ButtonHelp_OnClick(object sender, RoutedEventArgs e)
        {
            OMInterfaces.ProcessStart.GetWebSite.StartProcess(OMInterfaces.ProcessStart.UrlAddress.WebHotfolder);
        }

        
    }
}
