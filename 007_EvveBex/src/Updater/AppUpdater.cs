using System.Threading.Tasks;
using System.Windows;

namespace EvveBex.Updater
{
	/// <summary>
	/// Update check. The program holds no update server address, so there is nothing to ask and no
	/// update is ever found.
	/// </summary>
	public static class AppUpdater
	{
		/// <summary>
		/// Silent checks (at load and on the 2-day timer) show nothing; a check the user asked for
		/// tells the user that no update is available.
		/// </summary>
		public static Task CheckUpdatesAsync(bool silent)
		{
			if (!silent)
			{
				MessageBox.Show("No update is available.", "Check for updates", MessageBoxButton.OK,
					MessageBoxImage.Information);
			}
			return Task.CompletedTask;
		}
	}
}
