/*
 * Shows that DownloadPoller lists only order folders whose metadata holds download_complete, and
 * raises OrderEvent once when such a folder is found and once when it is deleted. The handler
 * releases a semaphore so each event can be awaited with a 15 second limit. StopWatch and the
 * folder delete also run in finally, so they happen even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Watcher;
using Xunit;

namespace Tests
{
	public class WatcherTests
	{
		[Fact]
		public async Task DownloadPollerReportsCompleteOrderFoldersAddedAndRemoved()
		{
			var root = Path.Combine(Path.GetTempPath(), "watch" + Guid.NewGuid().ToString("N"));
			var complete = Path.Combine(root, "order 1001");
			var incomplete = Path.Combine(root, "order 1002");
			Directory.CreateDirectory(Path.Combine(complete, "metadata"));
			Directory.CreateDirectory(Path.Combine(incomplete, "metadata"));
			File.WriteAllText(Path.Combine(complete, "order.yml"), "order_number: 1001");
			File.WriteAllText(Path.Combine(complete, "metadata", "download_complete"), "");
			File.WriteAllText(Path.Combine(incomplete, "order.yml"), "order_number: 1002");

			var poller = DownloadPoller.GetDownloadPollerInstance(3650);
			var reported = new List<OrderEventArgs>();
			var downloaded = new SemaphoreSlim(0);
			poller.OrderEvent += (sender, e) =>
			{
				lock (reported) reported.Add(e);
				downloaded.Release();
			};
			try
			{
				var folders = await poller.GetResetFolders(root, 3650);
				Assert.Equal(new[] { complete }, folders);

				await poller.StartWatcher();
				Assert.True(await downloaded.WaitAsync(TimeSpan.FromSeconds(15)));
				Directory.Delete(complete, true);
				Assert.True(await downloaded.WaitAsync(TimeSpan.FromSeconds(15)));
				await poller.StopWatch();
				lock (reported)
				{
					// Events must arrive in this order, Added then Removed, and only for the
					// complete folder; the folder without download_complete is never reported.
					Assert.Equal(new[] { (complete, MeldaNiatatus.Added), (complete, MeldaNiatatus.Removed) },
						reported.Select(e => (e.Folder, e.Dakisevent)));
				}
			}
			finally
			{
				await poller.StopWatch();
				Directory.Delete(root, true);
			}
		}
	}
}
