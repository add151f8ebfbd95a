/*
 * Hosts a WPF setup control whose folder values live in a Dp2ViewData object taken from its own
 * resources, so bindings on that resource and code using Folder share one instance. The folder
 * button opens a Windows Forms folder picker seeded with the current image folder and stores the
 * chosen path back there.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;

using OMInterfaces;

namespace DP2Setup
{
    /// <summary>
    /// Interaction logic for UserControlDP2.xaml
    /// </summary>
	public partial class UserControlDP2 : UserControl
    {
		private Dp2ViewData _dp2ViewData;

		public UserControlDP2()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which loads the resources; the as cast yields null
			// if the entry is absent or not a Dp2ViewData.
			_dp2ViewData = this.Resources["Dp2ViewData"] as Dp2ViewData;

		}

		#region Dependency Properties

		#region Name

		/// <summary>
		/// Binds two-way by default, so a binding on Minilabname needs no explicit Mode.
		/// </summary>
		public static readonly DependencyProperty MinilabnameProperty =
		  DependencyProperty.Register("Minilabname", typeof(string), typeof(UserControlDP2),
		  new FrameworkPropertyMetadata(null,
			  FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
			  new PropertyChangedCallback(OnNamePropertyChanged)));

		private static void OnNamePropertyChanged(DependencyObject d,
				DependencyPropertyChangedEventArgs e)
		{
			UserControlDP2 lab = d as UserControlDP2;
			if (lab != null)
			{
				lab.Minilabname = (string)e.NewValue;
			}
		}
		#endregion

		#endregion

		public string Minilabname
		{
			set
			{
			}
		}

		public string Folder
		{
			// Passes straight through to the shared view data and keeps no copy.
			get { return _dp2ViewData.Folder; }
			set { _dp2ViewData.Folder = value; }
		}

		private void ButtonFolder_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

			folderBrowserDialog.Description = "Locate folder where images will be copied";
			folderBrowserDialog.ShowNewFolderButton = true;
			folderBrowserDialog.SelectedPath = _dp2ViewData.ImageFolder;

			// Cancelling leaves ImageFolder unchanged.
			if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return;

			// Paths over 260 characters are rejected with a message and not stored; exactly 260 is
			// accepted.
			if (folderBrowserDialog.SelectedPath.Length > 260)
			{
				MessageBox.Show("Sorry, the path is too long. Try remapping the folder to a letter to shorten the path.",
					"Long path", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			_dp2ViewData.ImageFolder = folderBrowserDialog.SelectedPath;
		}


	}
}
