/*
 * Code-behind for the About window, which handles closing, registration, update checks and the
 * user guide link.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using EvveBex.Updater;
using OMInterfaces.ProcessStart;

namespace EvveBex.Views
{
    /// <summary>
    /// Interaction logic for WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout
    {
        public WindowAbout()
        {
            InitializeComponent();
        }

        public event ActivationChanged activationchanged;
        public delegate void ActivationChanged(object sender, EventArgs e);

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void buttonRegister_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // The event fires after Close, with null event arguments, so handlers must not rely on
            // e.
            activationchanged?.Invoke(sender, null);
            // If the MainSettings resource is absent or of another type, as yields null and
            // TriggerUpdate is skipped.
            var mainSettings = this.Resources["MainSettings"] as OutputData.MainSettingsViewData;
            mainSettings?.TriggerUpdate();
        }

        private async void buttonCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            await AppUpdater.CheckUpdatesAsync(false);
        }


        private void HyperlinkHelp_OnClick(object sender, RequestNavigateEventArgs e)
        {
            GetWebSite.StartProcess(UrlAddress.UserGuide);
            // Marking the event handled stops the hyperlink's own navigation, so only StartProcess
            // opens the guide.
            e.Handled = true;
        }
    }
}
