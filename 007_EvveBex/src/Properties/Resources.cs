using System.Drawing;
using System.Globalization;
using System.Resources;

namespace EvveBex.Properties
{
	/// <summary>
	/// The program's resources: the tray texts from Resources.resx and the tray icon, embedded as
	/// print_icon.ico (a plain placeholder icon; the product's own icon is not in the repository).
	/// </summary>
	internal static class Resources
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager =>
			_resourceManager ?? (_resourceManager = new ResourceManager("EvveBex.Properties.Resources", typeof(Resources).Assembly));

		internal static CultureInfo Culture { get; set; }

		internal static string MainWindow_MainWindow_Order_Manager =>
			ResourceManager.GetString("MainWindow_MainWindow_Order_Manager", Culture);

		internal static string MainWindow_MainWindow_Click_to_open_Order_Manager =>
			ResourceManager.GetString("MainWindow_MainWindow_Click_to_open_Order_Manager", Culture);

		/// <summary>
		/// A new Icon each time, as a designer-made resource property gives.
		/// </summary>
		internal static Icon print_icon
		{
			get
			{
				using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("EvveBex.Properties.print_icon.ico"))
				{
					return new Icon(stream);
				}
			}
		}
	}
}
