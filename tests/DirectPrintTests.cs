using System;
using System.IO;
using System.Threading;
using DirectPrint;
using Xunit;

namespace Tests
{
	public class DirectPrintTests
	{
		[Fact]
		public void FileWatcherReportsPrinterStatusOnceItsDoneFileArrives()
		{
			var folder = Path.Combine(Path.GetTempPath(), "d700" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			var watcher = FileWatcher.GetFileWatcher(folder);
			PrinterEventArgs reported = null;
			var fired = new ManualResetEventSlim();
			watcher.fileEvent += (sender, e) => { reported = e; fired.Set(); };
			try
			{
				watcher.StartWatch();
				var statusFile = Path.Combine(folder, "printer_list.x.42.xml");
				var list = new PrinterStatusList();
				list.Printers.Add(new Printer { PrinterName = "D700", ID = "1", Status = "Ready" });
				XmlFile.Save(list, statusFile);
				// The XML file alone raises no event.
				Assert.False(fired.Wait(TimeSpan.FromSeconds(2)));

				File.WriteAllText(Path.Combine(folder, "printer_list.x.42.done"), "");
				// The .done file with the same base name raises the event for the XML file.
				Assert.True(fired.Wait(TimeSpan.FromSeconds(15)));
				Assert.Equal(PrinterEvent.PrinterStatus, reported.Event);
				Assert.Equal(statusFile, reported.Filename);

				var (status, error) = XmlFile.ReadPrintStatus(reported.Filename);
				// An empty error means the file was read.
				Assert.Equal(string.Empty, error);
				Assert.Equal("D700", Assert.Single(status.Printers).PrinterName);
			}
			finally
			{
				// The watcher is disposed before its folder is deleted.
				watcher.Dispose();
				Directory.Delete(folder, true);
			}
		}
	}
}
