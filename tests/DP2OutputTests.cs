using System;
using System.IO;
using System.Text.RegularExpressions;
using DP2Output;
using OMPrintInterfaces.Order;
using Xunit;

namespace Tests
{
	public class DP2OutputTests
	{
		/// <summary>
		/// The trailing line break is trimmed so there is no empty last line; splits on CRLF or LF.
		/// </summary>
		private static string[] Lines(string file) => Regex.Split(File.ReadAllText(file).TrimEnd('\r', '\n'), "\r?\n");

		private static PrintOrder Order(string folder)
		{
			var order = new PrintOrder { OrderNumber = "1001" };
			order.PrintJobs.Add(new PrintJob { DestFilename = Path.Combine(folder, "photo one.jpg"), Channel = "4x6", Quantity = 2 });
			// The name has its spaces removed and is cut to 30 characters:
			// "averylongpicturenameofmorethan".
			order.PrintJobs.Add(new PrintJob { DestFilename = Path.Combine(folder, "a very long picture name of more than thirty.jpg"), Channel = "5x7", Quantity = 1 });
			return order;
		}

		[Fact]
		public void PrintWritesTheDp2ScriptForEachJob()
		{
			var folder = Path.Combine(Path.GetTempPath(), "dp2" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				var order = Order(folder);
				// The tildes are removed from the customer name, since ~ delimits strings in the
				// script.
				var result = new Dp2Print(folder, folder, null, true, null, false).Print(order, "Ann ~Smith~");

				Assert.True(result.Item1, result.Item2);
				var one = order.PrintJobs[0].DestFilename;
				var two = order.PrintJobs[1].DestFilename;
				// Images are numbered 001, 002 in job order.
				Assert.Equal(new[]
				{
					"Include: Cmds;",
					"OrderID = ~1001~;",
					"AddOrder( ~<OrderID>~,~Ann Smith~);",
					"AddImage(~<OrderID>~,~001~,~photoone~,~" + one + "~);",
					"CreateOrderItemAndJob(~<OrderID>~,~~,~~,~4x6~,~2~,Image,~" + one + "~);",
					"AddImage(~<OrderID>~,~002~,~averylongpicturenameofmorethan~,~" + two + "~);",
					"CreateOrderItemAndJob(~<OrderID>~,~~,~~,~5x7~,~1~,Image,~" + two + "~);",
					"MaintainOrderItems(~<OrderID>~, ~1~);",
					"RunJobsForOrder( ~<OrderID>~,~1~);"
				}, Lines(Path.Combine(folder, "1001.txt")));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void WithoutAutoPrintTheJobsAreNotRun()
		{
			var folder = Path.Combine(Path.GetTempPath(), "dp2" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				Assert.True(new Dp2Print(folder, folder, null, false, null, false).Print(Order(folder), null).Item1);

				var lines = Lines(Path.Combine(folder, "1001.txt"));
				// A null customer name is written as an empty string.
				Assert.Equal("AddOrder( ~<OrderID>~,~~);", lines[2]);
				// Without auto print, no RunJobsForOrder line follows.
				Assert.Equal("MaintainOrderItems(~<OrderID>~, ~1~);", lines[lines.Length - 1]);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
