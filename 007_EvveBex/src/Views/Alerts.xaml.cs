/*
 * Code-behind for the alerts window, whose two buttons both close it; Clear first empties the
 * shared Notifications.AlertsList, so the alerts are gone afterwards.
 */
using System.Windows;
using Notify;

namespace EvveBex.Views
{
    /// <summary>
    /// Interaction logic for Alerts.xaml
    /// </summary>
    public partial class Alerts
    {
        public Alerts()
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            Notifications.AlertsList.Clear();
            Close();
        }
    }
}
