/*
 * Code-behind for a WPF user control that exposes a list of back prints as a dependency property,
 * so XAML can bind to it; the list stays null until something sets it.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using OMInterfaces.BackPrint;

namespace AgfaSetup
{
	/// <summary>
	/// Interaction logic for SetupPage.xaml
	/// </summary>
	public partial class SetupPage : UserControl
	{
		public static readonly DependencyProperty BackPrintsListProperty =
			DependencyProperty.Register("BackPrintsList", typeof(ObservableCollection<BackprintList>), typeof(SetupPage), new FrameworkPropertyMetadata(null));

		public ObservableCollection<BackprintList> BackPrintsList
		{
			get { return (ObservableCollection<BackprintList>)GetValue(BackPrintsListProperty); }
			set { SetValue(BackPrintsListProperty, value); }
		}


		public SetupPage()
		{
			InitializeComponent();
		}
	}
}
