/*
 * A plain window whose close and send buttons both just close it; neither sets DialogResult, so
 * ShowDialog on it returns false.
 */
using System.Windows;

namespace MainSettings
{
    /// <summary>
    /// Interaction logic for WindowComment.xaml
    /// </summary>
    public partial class WindowComment : Window
    {
        public WindowComment()
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
