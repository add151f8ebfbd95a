/*
 * Exercises the Fuji job writer in a fresh temp folder that is removed afterwards. GetFolderFile
 * reserves an image folder and a job .txt name in the output folder. WriteJob then writes an order
 * block followed by one image block per print job. A second test checks the result tuple when the
 * output folder does not exist.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using FujiJobmakerOutput;
using OMPrintInterfaces.Order;
using Xunit;

namespace Tests
{
	public class FujiJobmakerOutputTests
	{
		/// <summary>
		/// Trailing CR/LF is trimmed so a final newline adds no empty last entry, and splitting on
		/// an optional CR lets the comparison hold for either line ending.
		/// </summary>
		private static string[] Lines(string file) => Regex.Split(File.ReadAllText(file).TrimEnd('\r', '\n'), "\r?\n");

		[Fact]
		public void WriteJobWritesTheJobFileBesideItsImageFolder()
		{
			// The GUID in "N" form (32 hex digits, no dashes) keeps each run's folder apart from
			// others in the shared temp directory.
			var folder = Path.Combine(Path.GetTempPath(), "fujijob" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				// GetFolderFile creates the image folder itself, which is why the next line can
				// assert it exists.
				var names = PrintFujiJob.GetFolderFile(folder, "A100");
				Assert.True(Directory.Exists(names.imagePath));
				Assert.Equal(Path.Combine(folder, "A100.txt"), names.txtFile);

				var order = new PrintOrder { OrderNumber = "A100", CustomerName = "Smith", Phone = "555" };
				// An empty BackprintLine2 still writes a "BackPrint=" line, while the second job,
				// which leaves it unset, gets no BackPrint line at all in the expected output.
				order.PrintJobs.Add(new PrintJob { DestFilename = Path.Combine(names.imagePath, "a.jpg"), Channel = "P4x6", Quantity = 2, BackprintLine2 = "" });
				order.PrintJobs.Add(new PrintJob { DestFilename = Path.Combine(names.imagePath, "b.jpg"), Channel = "P5x7", Quantity = 1 });
				// The true argument appears in the file as "AutoCorrect=1".
				var result = new PrintFujiJob(folder, folder, "Printer1", "Glossy", true, null).WriteJob(order, "A100", names.imagePath, names.txtFile);

				Assert.True(result.IsSuccess, result.ErrorString);
				// Each image is written as an [ImageInfo] block followed by a [Print] block, and a
				// blank line closes each block except the last.
				Assert.Equal(new[]
				{
					"[OrderInfo]", "Order_ID=A100", "ImagePath=" + names.imagePath, "Printer=Printer1", "Surface=Glossy",
					"AutoCorrect=1", "CustomerName=Smith", "Phone=555", "",
					"[ImageInfo]", "ImageFile=a.jpg", "BackPrint=", "[Print]", "PrintCode=P4x6", "PrintQty=2", "",
					"[ImageInfo]", "ImageFile=b.jpg", "[Print]", "PrintCode=P5x7", "PrintQty=1"
				}, Lines(names.txtFile));

				// Folder and file must both be free: the next names carry a counter.
				Assert.Equal(Path.Combine(folder, "A1001.txt"), PrintFujiJob.GetFolderFile(folder, "A100").txtFile);
				// Trace: A100 and A100.txt are taken, and the previous call created folder A1001.
				// Writing A1002.txt blocks counter 2 by its file alone, so the next free pair is
				// A1003.
				File.WriteAllText(Path.Combine(folder, "A1002.txt"), "");
				Assert.Equal(Path.Combine(folder, "A1003"), PrintFujiJob.GetFolderFile(folder, "A100").imagePath);
			}
			finally
			{
				// A recursive delete is needed because the test leaves image folders and job files
				// inside.
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void WriteJobFailsWhenTheOutputFolderIsMissing()
		{
			var folder = Path.Combine(Path.GetTempPath(), "fujijob" + Guid.NewGuid().ToString("N"));
			// The folder is never created, so WriteJob fails before it writes anything.
			var result = new PrintFujiJob(folder, folder, null, null, null, null).WriteJob(new PrintOrder(), "A100", folder, Path.Combine(folder, "A100.txt"));

			// The failure text carries its error code in parentheses, as ErrorMessages.GetMessage
			// builds it.
			Assert.Equal((false, "Folder is missing (J-10054)"), result);
		}
	}
}
