using System.Windows.Controls;

namespace FrontLineSetup
{
    /// <summary>
    /// Setup of a Frontline hot folder output; the view data loads itself when such an output is
    /// selected.
    /// </summary>
    public partial class UcFrontline : UserControl
    {
        public UcFrontline()
        {
            InitializeComponent();
        }
    }
}
