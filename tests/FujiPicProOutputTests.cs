/*
 * Exercises OutputPicPro, which writes an order as a text file of [Order], [Neg] and [Unit]
 * sections and then releases it once a .con file has come and gone in the merge folder tree. It
 * also copies job images into a per-order folder of the datastore and derives neg numbers from
 * image file names. The version string passed at construction decides which order and backprint
 * keys are written. The shared Order helper gives every test the same three jobs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using FujiPicProOutput;
using OMPrintInterfaces.Order;
using Xunit;

namespace Tests
{
	public class FujiPicProOutputTests
	{
		/// <summary>
		/// Trailing newlines are dropped before splitting on LF or CRLF, so the expected arrays
		/// match whichever line ending the writer uses.
		/// </summary>
		private static string[] Lines(string file) => Regex.Split(File.ReadAllText(file).TrimEnd('\r', '\n'), "\r?\n");

		/// <summary>
		/// Two jobs share a.jpg on channels P4 and P5, so they are expected under one [Neg] with
		/// two [Unit] blocks; b.jpg has no backprint line, so its [Neg] has none.
		/// </summary>
		private static PrintOrder Order()
		{
			var order = new PrintOrder { OrderNumber = "1001", CustomerName = "Smith", Comment = "call", BackprintLine1 = "Lab" };
			order.PrintJobs.Add(new PrintJob { Filenameshort = "a.jpg", Channel = "P4", Quantity = 2, BackprintLine1 = "x" });
			order.PrintJobs.Add(new PrintJob { Filenameshort = "a.jpg", Channel = "P5", Quantity = 1, BackprintLine1 = "x" });
			order.PrintJobs.Add(new PrintJob { Filenameshort = "b.jpg", Channel = "P4", Quantity = 3 });
			return order;
		}

		[Fact]
		public void OrderIsWrittenThenReleasedAfterTheConHandshake()
		{
			var folder = Path.Combine(Path.GetTempPath(), "picpro" + Guid.NewGuid().ToString("N"));
			var orderData = Path.Combine(folder, "orders");
			var merge = Path.Combine(folder, "merge", "sub");
			Directory.CreateDirectory(orderData);
			Directory.CreateDirectory(merge);
			try
			{
				// Arguments as these tests use them: order folder, merge folder, datastore folder,
				// temp folder and version string.
				var picPro = new OutputPicPro(orderData, null, Path.Combine(folder, "merge"), folder, folder, "2.6.24");
				// With 1001.txt already there, the order is written as 10011.txt with
				// OrderId=10011, the order number with a 1 appended.
				File.WriteAllText(Path.Combine(orderData, "1001.txt"), "");

				var written = picPro.WriteOutput(Order());

				Assert.True(written.Item1, written.Item2);
				Assert.Equal(Path.Combine(orderData, "10011.txt"), written.Item2);
				Assert.Equal(new[]
				{
					"[Order]", "OrderId=10011", "CustomerName=Smith", "Custinfo=call", "JBackprint1=Lab",
					"[Neg]", "Negnumber=a", "Backprint1=x", "[Unit]", "Code=P4", "Qty=2", "Color=C", "[Unit]", "Code=P5", "Qty=1", "Color=C",
					"[Neg]", "Negnumber=b", "[Unit]", "Code=P4", "Qty=3", "Color=C"
				}, Lines(written.Item2));

				// The server answers with a .con file of the order, and takes it away when done.
				var con = Path.Combine(merge, "10011.con");
				// The .con is placed in a subfolder of the merge folder, so WaitForCon has to look
				// below the folder it was given.
				File.WriteAllText(con, "");
				Assert.True(picPro.WaitForCon(CancellationToken.None));
				// ReleaseOrder succeeds only after this deletion here, then writes 10011rel.txt
				// holding a single "[release]10011" line.
				File.Delete(con);
				Assert.True(picPro.ReleaseOrder(CancellationToken.None));
				Assert.Equal(new[] { "[release]10011" }, Lines(Path.Combine(orderData, "10011rel.txt")));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void BeforeVersion2556BackprintsAreWrittenOnlyForTheOrder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "picpro" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				// With version "2,5,1" the order backprint is written as Backprint1 rather than
				// JBackprint1, Custinfo is left out, and job backprints are not written; no older
				// file exists, so OrderId stays 1001.
				var written = new OutputPicPro(folder, null, folder, folder, folder, "2,5,1").WriteOutput(Order());

				var lines = Lines(written.Item2);
				Assert.Equal(new[] { "[Order]", "OrderId=1001", "CustomerName=Smith", "Backprint1=Lab", "[Neg]", "Negnumber=a", "[Unit]" }, lines.Take(7));
				Assert.DoesNotContain(lines, l => l.StartsWith("Custinfo") || l == "Backprint1=x");
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ImagesConvertedByAnEarlierAttemptStillReachTheDatastore()
		{
			var folder = Path.Combine(Path.GetTempPath(), "picpro" + Guid.NewGuid().ToString("N"));
			var temp = Path.Combine(folder, "temp");
			var digin = Path.Combine(folder, "digin");
			Directory.CreateDirectory(Path.Combine(temp, "1001"));
			try
			{
				var order = Order();
				foreach (var job in order.PrintJobs)
				{
					// Each job points at a real file whose content is its own short name.
					job.ImageFilename = Path.Combine(folder, job.Filenameshort);
					File.WriteAllText(job.ImageFilename, job.Filenameshort);
					// An attempt that failed after converting left the image in its temp order folder.
					File.WriteAllText(Path.Combine(temp, "1001", job.Filenameshort), job.Filenameshort);
				}
				// Temp already holds a 1001 folder with every image, as an earlier run would leave
				// it, and CopyFiles must still deliver them to digin.
				var picPro = new OutputPicPro(folder, null, folder, digin, temp, "2.6.24");

				Assert.True(picPro.WriteOutput(order).Item1);
				Assert.True(picPro.CopyFiles(order.PrintJobs));
				// a.jpg is used by two jobs but lands once, so the datastore order folder holds
				// exactly two files.
				Assert.Equal(new[] { "a.jpg", "b.jpg" }, Directory.GetFiles(Path.Combine(digin, "1001")).Select(Path.GetFileName).OrderBy(n => n));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void NegNumbersAreCutTo15CharactersAndKeptApart()
		{
			var order = new PrintOrder();
			// The extension is dropped first. A name longer than 15 is cut to 15; on a clash it is
			// cut to 14 and a counter digit is added. So ABCDEFGHIJKLMNOPQ gives ABCDEFGHIJKLMNO,
			// the next two give ABCDEFGHIJKLMN0 and ABCDEFGHIJKLMN1, and the exact 15-character
			// ABCDEFGHIJKLMNO clashes and becomes ABCDEFGHIJKLMN2. short.tif clashes with short
			// and, being short, just gets short0.
			foreach (var name in new[] { "ABCDEFGHIJKLMNOPQ.jpg", "ABCDEFGHIJKLMNOPZ.jpg", "ABCDEFGHIJKLMNOPY.jpg", "short.jpg", "ABCDEFGHIJKLMNO.jpg", "short.tif" })
				order.PrintJobs.Add(new PrintJob { Filenameshort = name });

			var negs = OutputPicPro.NegNumbers(order);

			// The values come back in the order the jobs were added.
			Assert.Equal(new[] { "ABCDEFGHIJKLMNO", "ABCDEFGHIJKLMN0", "ABCDEFGHIJKLMN1", "short", "ABCDEFGHIJKLMN2", "short0" }, negs.Values);
		}
	}
}
