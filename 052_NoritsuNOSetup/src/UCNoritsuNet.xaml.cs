using System.Windows.Controls;

namespace NoritsuNOSetup
{
    /// <summary>
    /// Setup of a Noritsu network output; the view data loads itself when such an output is
    /// selected.
    /// </summary>
    public partial class UCNoritsuNet : UserControl
    {
        public UCNoritsuNet()
        {
            InitializeComponent();
        }
    }
}
