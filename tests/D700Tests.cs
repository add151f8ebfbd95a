using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DirectPrint;
using Output.SLDConnector;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The SLD connector's folder protocol, with the test as the printer: it reads D700-1.xml and
	/// answers with order_status.x.&lt;id&gt;.xml + .done and a report file.
	/// </summary>
	public class D700Tests
	{
		[Fact]
		public async Task ConnectorWritesTheOrderAndReportsThePrintersAnswer()
		{
			// A fresh folder, so no other test's printer files are seen.
			var folder = Path.Combine(Path.GetTempPath(), "d700" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				using (var connector = new D700Connector(folder))
				{
					var events = new ConcurrentQueue<SLDEvent>();
					// Events may arrive off the test thread.
					connector.SldEvent += (sender, e) => events.Enqueue(e);
					var order = new PrintingOrderD700 { TaskID = "T1" };
					order.Prints.Add(new Print { File = "a.jpg", Width = 6, Height = 4, Qty = 2, Surface = 701 });
					// Not awaited: the connector waits for the printer files the test writes next.
					var printing = connector.WriteOrderAsync(order, "T1", "D700", new[] { CancellationToken.None });

					var (sent, _) = XmlFile.ReadOrderD700(await WaitForFileAsync(Path.Combine(folder, "D700-1.xml")));
					Assert.Equal("T1", sent.TaskID);
					Assert.Equal(701, Assert.Single(sent.Prints).Surface);
					// The task folder exists while the order runs and is removed when it ends.
					Assert.True(Directory.Exists(Path.Combine(folder, "T1")));

					await AnswerStatusAsync(folder, "T1", "M1");
					XmlFile.Save(new LogMessages { TaskID = "T1", LogMessage = { Type = "Notice", Text = "Order printed" } }, Path.Combine(folder, "report.x.xml"));

					Assert.Equal(SuccessStatus.Printed, await printing);
					// printedNum 1 of orderNum 2 on machine M1 gives this message.
					Assert.Contains(events, e => e.Progress == SuccessStatus.Printing && e.Message == "Printed 1/2 on M1");
					// The report's text is the last event raised.
					Assert.Equal("Order printed", events.Last().Message);
					Assert.False(Directory.Exists(Path.Combine(folder, "T1")));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public async Task CancellingSendsPrintCancelAndEndsWithThePrintersCancelReport()
		{
			var folder = Path.Combine(Path.GetTempPath(), "d700" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				using (var connector = new D700Connector(folder))
				using (var cancel = new CancellationTokenSource())
				{
					var started = new TaskCompletionSource<bool>();
					// Several Printing events can arrive, and only the first sets the result.
					connector.SldEvent += (sender, e) => { if (e.Progress == SuccessStatus.Printing) started.TrySetResult(true); };
					var order = new PrintingOrderD700 { TaskID = "T2" };
					order.Prints.Add(new Print { File = "a.jpg", Width = 6, Height = 4, Qty = 1 });
					var printing = connector.WriteOrderAsync(order, "T2", "D700", new[] { cancel.Token });

					await WaitForFileAsync(Path.Combine(folder, "D700-1.xml"));
					await AnswerStatusAsync(folder, "T2", "M1");
					// Cancels only after printing is reported, so the running order is the one
					// cancelled.
					Assert.Same(started.Task, await Task.WhenAny(started.Task, Task.Delay(15000)));
					cancel.Cancel();

					var command = await WaitForFileAsync(Path.Combine(folder, "command.xml"));
					// Gives the connector time to finish writing the command file before it is
					// read.
					await Task.Delay(500);
					Assert.Equal(XmlFileResult.PrintCancel, XmlFile.ReadCommand(command).xmlObject.Instruction);
					// The printer's cancel report is the FujiErrorCode "Cancelled", which ends the
					// order as Cancelled.
					XmlFile.Save(new LogMessages { TaskID = "T2", LogMessage = { Type = "Notice", FujiErrorCode = "Cancelled" } }, Path.Combine(folder, "report.x.xml"));

					Assert.Equal(SuccessStatus.Cancelled, await printing);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		private static async Task<string> WaitForFileAsync(string file)
		{
			// At most 150 x 100 ms = 15 seconds.
			for (var i = 0; i < 150 && !File.Exists(file); i++)
			{
				await Task.Delay(100);
			}
			Assert.True(File.Exists(file), file);
			return file;
		}

		/// <summary>
		/// The printer's order status, written once the connector watches the folder (it starts
		/// right after writing the order file); the .done file completes it.
		/// </summary>
		private static async Task AnswerStatusAsync(string folder, string orderNo, string machine)
		{
			await Task.Delay(1000);
			XmlFile.Save(new OrderStatus { OrderNo = orderNo, Status = "printing", machineID = machine, orderNum = 2, printedNum = 1 }, Path.Combine(folder, "order_status.x.7.xml"));
			await Task.Delay(1000);
			File.WriteAllText(Path.Combine(folder, "order_status.x.7.done"), "");
		}
	}
}
