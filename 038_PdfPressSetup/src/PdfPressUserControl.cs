/*
 * Hosts the XAML-defined PdfPress setup view and adds a bindable BackPrintsList dependency
 * property, so a parent can pass a collection of backprint lists into the control; the property
 * defaults to null until something binds or assigns it.
 */
using System.Windows;
using System.Windows.Controls;
using OMInterfaces.BackPrint;
using System.Collections.ObjectModel;

namespace PdfPressSetup
{
	/// <summary>
	/// Interaction logic for ucPdfPress.xaml
	/// </summary>
	public partial class PdfPressUserControl : UserControl
	{
		public static readonly DependencyProperty BackPrintsListProperty = DependencyProperty.Register("BackPrintsList",
			typeof(ObservableCollection<BackprintList>), typeof(PdfPressUserControl),
			new FrameworkPropertyMetadata
				((ObservableCollection<BackprintList>) null));

		public ObservableCollection<BackprintList> BackPrintsList
		{
			get { return (ObservableCollection<BackprintList>) GetValue(BackPrintsListProperty); }
			set { SetValue(BackPrintsListProperty, value); }
		}

		public PdfPressUserControl()
		{
			InitializeComponent();
		}
	}
}
