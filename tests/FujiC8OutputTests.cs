using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FujiC8Output;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces.Order;
using Xunit;

namespace Tests
{
	public class FujiC8OutputTests
	{
		private static string[] Lines(string file) => Regex.Split(File.ReadAllText(file).TrimEnd('\r', '\n'), "\r?\n");

		private static PrintOrder Order()
		{
			var order = new PrintOrder { OrderNumber = "1001", FitFill = PageFill.Fit };
			order.PrintJobs.Add(new PrintJob { ImageFilename = "a.jpg", Channel = "L", Quantity = 2, BackprintLine1 = "Smith", BackprintLine2 = "1001" });
			order.PrintJobs.Add(new PrintJob { ImageFilename = "b.jpg", Channel = "2L", Quantity = 1 });
			return order;
		}

		[Fact]
		public void OutputOrderWritesConditionTxtThenEndTxt()
		{
			// This switch is process-wide and is not turned back on.
			ErrorReporter.Errors.ReportErrors = false;
			var folder = Path.Combine(Path.GetTempPath(), "c8" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				var c8 = new OutputC8(folder, "C8-1", null, C8Backprint.FREE, false);
				var orderFolder = c8.GetOrderFolder("1001");
				Assert.True(c8.CreateOutputFolder(orderFolder, true));

				// Images are renamed 1.jpg, 2.jpg in job order.
				var result = c8.OutputOrder(Order(), "1001", false, false, orderFolder);

				Assert.Equal((true, Path.Combine(folder, "1001")), result);
				Assert.Equal(new[]
				{
					"[OutDevice]", "DeviceName=C8-1", "",
					"[ImageList]", "ImageCnt=2", "1=1.jpg", "2=2.jpg", "",
					"[1.jpg]", "SizeName=L", "PrintCnt=2", "BackPrint=FREE", "BackPrintLine1=Smith", "BackPrintLine2=1001",
					"Resize=FITIN", "DSC_Chk=FALSE", "AutoEnhanced=FALSE", "RedEyeFixed=FALSE", "Index=FALSE", "Exif=FALSE", "",
					"[2.jpg]", "SizeName=2L", "PrintCnt=1", "BackPrint=FREE", "BackPrintLine1=", "BackPrintLine2=",
					"Resize=FITIN", "DSC_Chk=FALSE", "AutoEnhanced=FALSE", "RedEyeFixed=FALSE", "Index=FALSE", "Exif=FALSE"
				}, Lines(Path.Combine(orderFolder, "condition.txt")));
				// end.txt is written empty.
				Assert.Equal(0, new FileInfo(Path.Combine(orderFolder, "end.txt")).Length);

				// The next order of the same number gets its own folder; an existing one is not reused.
				Assert.Equal(orderFolder + "_1", c8.GetOrderFolder("1001"));
				// An existing folder fails when reuse is not allowed.
				Assert.False(c8.CreateOutputFolder(orderFolder, false));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Theory]
		[InlineData(C8Backprint.FILE, "BackPrint=FILE")]
		[InlineData(C8Backprint.NONE, "BackPrint=NONE")]
		public void StoredBackprintChoiceIsWritten(C8Backprint backprint, string line)
		{
			var folder = Path.Combine(Path.GetTempPath(), "c8" + Guid.NewGuid().ToString("N"));
			// The folder is not created here; OutputOrder with a null order folder makes one.
			try
			{
				var order = Order();
				order.FitFill = PageFill.Fill;
				order.AutoCorrect = true;
				var result = new OutputC8(folder, "C8-1", null, backprint, false).OutputOrder(order, "1001", false, false, null);

				var lines = Lines(Path.Combine(result.Item2, "condition.txt"));
				Assert.Equal(line, lines[11]);
				// Fill writes FILLIN, and AutoCorrect writes DSC_Chk=TRUE.
				Assert.Equal(new[] { "Resize=FILLIN", "DSC_Chk=TRUE" }, lines.Skip(12).Take(2));
				Assert.DoesNotContain(lines, l => l.StartsWith("BackPrintLine"));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ParseConditionAddsTheChecksumToOutDevice()
		{
			var folder = Path.Combine(Path.GetTempPath(), "c8" + Guid.NewGuid().ToString("N"));
			try
			{
				var result = new OutputC8(folder, "C8-1", null, C8Backprint.NONE, false).OutputOrder(Order(), "1001", false, false, null);
				File.WriteAllBytes(Path.Combine(result.Item2, "1.jpg"), new byte[100]);
				File.WriteAllBytes(Path.Combine(result.Item2, "2.jpg"), new byte[200]);

				Assert.True(AddCS.ParseCondition(result.Item2), AddCS.lastError);

				// (100 + 200) bytes x 2 files / 10 name characters.
				var lines = Lines(Path.Combine(result.Item2, "condition.txt"));
				// 1.jpg and 2.jpg are 10 characters; (100 + 200) x 2 / 10 = 60, placed after
				// DeviceName.
				Assert.Equal(new[] { "[OutDevice]", "DeviceName=C8-1", "CheckSum=60", "", "[ImageList]" }, lines.Take(5));
				// The parent folder has no condition.txt.
				Assert.False(AddCS.ParseCondition(folder));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
