using System.Windows.Controls;

namespace EpsonDpofSetup
{
	/// <summary>
	/// Setup of an Epson DPOF output; its EpsonDpof view data (a resource, its panel's DataContext)
	/// loads the output that OutputNameShare announces.
	/// </summary>
	public partial class UcEpsonDpof : UserControl
	{
		public UcEpsonDpof()
		{
			InitializeComponent();
		}
	}
}
