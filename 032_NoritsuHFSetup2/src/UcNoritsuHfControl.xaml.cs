using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using OMInterfaces.BackPrint;

namespace NoritsuHFSetup2
{
	/// <summary>
	/// Setup of a Noritsu hot folder output; its NoritsuHfViewData (a resource, its panel's
	/// DataContext) loads the output that OutputNameShare announces.
	/// </summary>
	public partial class UcNoritsuHfControl : UserControl
	{
		/// <summary>
		/// The host supplies the backprint list through this property. The combo box binds to it
		/// through the UserControl, not the DataContext.
		/// </summary>
		public static readonly DependencyProperty BackPrintsListProperty =
			DependencyProperty.Register("BackPrintsList", typeof(ObservableCollection<BackprintList>), typeof(UcNoritsuHfControl), new FrameworkPropertyMetadata(null));

		public ObservableCollection<BackprintList> BackPrintsList
		{
			get { return (ObservableCollection<BackprintList>)GetValue(BackPrintsListProperty); }
			set { SetValue(BackPrintsListProperty, value); }
		}

		public UcNoritsuHfControl()
		{
			InitializeComponent();
		}
	}
}
