/*
 * Exercises the DPOF writer. CreateFolder reserves the next free p-numbered order folder in the
 * output folder. WriteJob writes MISC/AUTPRINT.MRK into it. VerifyQssReceivedAsync waits for that
 * file to disappear, which shows the order controller took the order. Each test uses a fresh temp
 * folder that is removed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OMPrintInterfaces.Order;
using Output.Dpof;
using Xunit;

namespace Tests
{
	public class OutputTests
	{
		[Fact]
		public async Task DpofPrintWritesTheOrderForTheOrderController()
		{
			var outFolder = Path.Combine(Path.GetTempPath(), "dpof" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(outFolder);
			try
			{
				var printOrder = new PrintOrder { OrderNumber = "1001", CustomerName = "Smith", Channel = "12", Printsize = "6x4" };
				printOrder.PrintJobs.Add(new PrintJob { ImageFilename = "/in/a.jpg", DestFilename = "a.jpg", Quantity = 2, BackprintLine1 = "1001 Smith" });
				printOrder.PrintJobs.Add(new PrintJob { ImageFilename = "/in/b.jpg", DestFilename = "b.jpg", Quantity = 1 });
				var dpofPrint = new DpofPrint(outFolder, null, false, false, Manufacturer.Noritsu);

				// The first free order folder is p0000001.
				Assert.True((await dpofPrint.CreateFolder(printOrder, "")).OK);
				Assert.Equal(Path.Combine(outFolder, "p0000001"), dpofPrint.OrderFolderPath.OrderFolder);
				// WriteJob writes into the folder CreateFolder chose, so CreateFolder must run
				// first.
				Assert.True(dpofPrint.WriteJob(printOrder, true).OK);

				var lines = File.ReadAllLines(Path.Combine(outFolder, "p0000001", "MISC", "AUTPRINT.MRK"));
				Assert.Contains("USR NAM = \"Smith\"", lines);
				Assert.Contains("AUTO CORRECT = 1", lines);
				Assert.Contains("PRT PCH = 12", lines);
				Assert.Equal(new[] { "PRT QTY = 2", "PRT QTY = 1" }, lines.Where(l => l.StartsWith("PRT QTY")));
				// Image paths are written relative to MISC, hence the "../" prefix.
				Assert.Equal(new[] { "<IMG SRC = \"../a.jpg\">", "<IMG SRC = \"../b.jpg\">" }, lines.Where(l => l.StartsWith("<IMG")));
				// BackprintLine1 becomes the CVP1 string, and the image without one gets no such
				// line.
				Assert.Contains("PRT CVP1 = 1 -STR \"1001 Smith\"", lines);

				// p0000001 now exists, so the next call reserves p0000002.
				Assert.True((await dpofPrint.CreateFolder(printOrder, "")).OK);
				Assert.Equal(Path.Combine(outFolder, "p0000002"), dpofPrint.OrderFolderPath.OrderFolder);
			}
			finally
			{
				Directory.Delete(outFolder, true);
			}
		}

		[Fact]
		public async Task DpofPrintWaitsForTheOrderControllerToTakeTheOrder()
		{
			var outFolder = Path.Combine(Path.GetTempPath(), "qss" + Guid.NewGuid().ToString("N"));
			var misc = Path.Combine(outFolder, "p0000001", "MISC");
			Directory.CreateDirectory(misc);
			var mrk = Path.Combine(misc, "AUTPRINT.MRK");
			// While AUTPRINT.MRK exists, the order counts as not yet taken.
			File.WriteAllText(mrk, "[HDR]");
			try
			{
				var dpofPrint = new DpofPrint(outFolder, null, false, false, Manufacturer.Noritsu);
				// The file stays in place for the whole 600 wait, so the result is NoResponse.
				var (status, _) = await dpofPrint.VerifyQssReceivedAsync(outFolder, "p0000001", 600, CancellationToken.None);
				Assert.Equal(DpofPrint.QssStatus.NoResponse, status);
				// An order folder that does not exist gives Invalid.
				Assert.Equal(DpofPrint.QssStatus.Invalid, (await dpofPrint.VerifyQssReceivedAsync(outFolder, "p0000009", 600, CancellationToken.None)).Item1);
				// A cancelled wait reaches the printer's TaskCanceledException handler (Cancelled).
				await Assert.ThrowsAsync<TaskCanceledException>(() => dpofPrint.VerifyQssReceivedAsync(outFolder, "p0000001", 600, new CancellationToken(true)));

				// The MRK file is deleted after 300 ms, as the order controller does when it takes
				// an order.
				var taken = Task.Run(async () => { await Task.Delay(300); File.Delete(mrk); });
				// The longer wait sees the deletion and returns Ok with the order folder's path.
				var (received, folder) = await dpofPrint.VerifyQssReceivedAsync(outFolder, "p0000001", 10000, CancellationToken.None);
				// Awaiting the delete task surfaces any error it raised.
				await taken;
				Assert.Equal(DpofPrint.QssStatus.Ok, received);
				Assert.Equal(Path.Combine(outFolder, "p0000001"), folder);
			}
			finally
			{
				Directory.Delete(outFolder, true);
			}
		}
	}
}
