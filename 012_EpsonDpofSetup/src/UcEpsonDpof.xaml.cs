using System.Windows.Controls;

namespace EpsonDpofSetup
{
	/// <summary>
	/// Setup of an Epson DPOF output; its EpsonDpof view data (the DataContext) loads the output
	/// that OutputNameShare announces.
	/// </summary>
	public partial class UcEpsonDpof : UserControl
	{
		public UcEpsonDpof()
		{
			InitializeComponent();
		}
	}
}
