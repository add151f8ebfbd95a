/*
 * Provides a WPF user control whose sort date, sort direction and default name are dependency
 * properties that bind two-way by default, so a parent binding picks up changes made inside the
 * control without setting Mode=TwoWay. The constructor loads the XAML and then creates a help
 * command that opens a help page with the system's default handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using OMInterfaces;
using OMInterfaces.Enums;
using Prism.Commands;

namespace MainSettings
{
	/// <summary>
	/// UCImageSorting.xaml 的交互逻辑
	/// </summary>
	public partial class UCImageSorting : UserControl
	{
		/// <summary>
		/// CreationDate is the value until a binding or setter supplies another.
		/// </summary>
		public static readonly DependencyProperty SortingDateProperty = DependencyProperty.Register("SortingDate", typeof(ImageSortingDate), typeof(UCImageSorting), new FrameworkPropertyMetadata((ImageSortingDate)ImageSortingDate.CreationDate, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty SortingDirectionProperty = DependencyProperty.Register("SortingDirection", typeof(ImageSortingDirection), typeof(UCImageSorting), new FrameworkPropertyMetadata((ImageSortingDirection)ImageSortingDirection.Ascending, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty DefaultNameProperty = DependencyProperty.Register("DefaultName", typeof(string), typeof(UCImageSorting), new FrameworkPropertyMetadata((object)"None", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public ICommand HelpCommand { get; set; }

		public UCImageSorting()
		{
			InitializeComponent();
			// The command is created after InitializeComponent, so XAML bindings evaluated during
			// loading see a null HelpCommand.
			HelpCommand = new DelegateCommand(OnHelp);
		}

		private void OnHelp()
		{
			try
			{
				System.Diagnostics.Process.Start(@"https://vendor.example/help/imagesorting");
			}
			catch (System.ComponentModel.Win32Exception noBrowser)
			{
				// Only a Win32Exception with this exact error code shows its message, and any
				// other Win32Exception is ignored without feedback.
				if (noBrowser.ErrorCode == -2147467259)
					MessageBox.Show(noBrowser.Message);
			}
			catch (System.Exception other)
			{
				// Any other failure from Process.Start is shown in a message box rather than
				// thrown out of the command.
				MessageBox.Show(other.Message);
			}
		}

		public string DefaultName
		{
			// WPF bindings call GetValue and SetValue directly, so logic added to these wrappers
			// would not run on binding updates.
			get { return (string)GetValue(DefaultNameProperty); }
			set { SetValue(DefaultNameProperty, value); }
		}

		public ImageSortingDate SortingDate
		{
			get { return (ImageSortingDate)GetValue(SortingDateProperty); }
			set { SetValue(SortingDateProperty, value); }
		}

		public ImageSortingDirection SortingDirection
		{
			get { return (ImageSortingDirection)GetValue(SortingDirectionProperty); }
			set { SetValue(SortingDirectionProperty, value); }
		}
	}
}
