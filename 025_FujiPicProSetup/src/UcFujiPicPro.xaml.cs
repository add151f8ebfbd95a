using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using OMInterfaces.BackPrint;

namespace FujiPicProSetup
{
	/// <summary>
	/// Setup of a Fuji PIC Pro output; its FujiPicProViewData (a resource, its panel's DataContext)
	/// loads the output that OutputNameShare announces.
	/// </summary>
	public partial class UcFujiPicPro : UserControl
	{
		/// <summary>
		/// The host supplies the backprint list through this property. The combo box binds to it
		/// through the UserControl, not the DataContext.
		/// </summary>
		public static readonly DependencyProperty BackPrintsListProperty =
			DependencyProperty.Register("BackPrintsList", typeof(ObservableCollection<BackprintList>), typeof(UcFujiPicPro), new FrameworkPropertyMetadata(null));

		public ObservableCollection<BackprintList> BackPrintsList
		{
			get { return (ObservableCollection<BackprintList>)GetValue(BackPrintsListProperty); }
			set { SetValue(BackPrintsListProperty, value); }
		}

		public UcFujiPicPro()
		{
			InitializeComponent();
		}
	}
}
