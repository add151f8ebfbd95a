using System.Windows.Controls;

namespace MainSettings
{
    /// <summary>
    /// Interaction logic for UCMessages.xaml
    /// </summary>
    public partial class UCMessages : UserControl
    {
        /// <summary>
        /// Wraps an empty grid; the constructor only loads the XAML.
        /// </summary>
        public UCMessages()
        {
            InitializeComponent();
        }
    }
}
