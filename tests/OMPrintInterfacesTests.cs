/*
 * Exercises the shared printing helpers. RegexFileConverter cleans names and finds free folder and
 * file names. PrintJobHelper orders print copies. PrintLength fits prints to the paper width.
 * FileHelper creates, names and clears files, and ErrorMessages formats error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Converter;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using Xunit;

namespace Tests
{
	public class OMPrintInterfacesTests
	{
		[Fact]
		public void RegexFileConverterMakesNamesSafe()
		{
			// ValidFilename drops '/' and ':'.
			Assert.Equal("abc", RegexFileConverter.ValidFilename("a/b:c"));
			// ValidNoritsuFilename turns the space into an underscore.
			Assert.Equal("6x4_Gloss", RegexFileConverter.ValidNoritsuFilename("6x4 Gloss"));
			// AsciiString drops the non-ASCII letter.
			Assert.Equal("Zo.jpg", RegexFileConverter.AsciiString("Zoë.jpg"));
			// EndString keeps the last 10 characters, so the 12-character input loses "OR", and a
			// shorter input is returned whole.
			Assert.Equal("D123456789", RegexFileConverter.EndString("ORD123456789", 10));
			Assert.Equal("1001", RegexFileConverter.EndString("1001", 10));
		}

		[Fact]
		public void RegexFileConverterFindsFreeFolderAndFileNames()
		{
			var folder = Path.Combine(Path.GetTempPath(), "conv" + Guid.NewGuid().ToString("N"));
			var order = Path.Combine(folder, "1001");
			Directory.CreateDirectory(order);
			try
			{
				// A path that is still free comes back unchanged.
				Assert.Equal(Path.Combine(folder, "1002"), Path.Combine(folder, "1002").DuplicateFolder());
				// A taken folder gets the separator and 1, and each further taken name raises the
				// counter.
				Assert.Equal(order + "_1", RegexFileConverter.DuplicateFolder(order, order, "_"));
				Directory.CreateDirectory(order + "_1");
				Assert.Equal(order + "_2", RegexFileConverter.DuplicateFolder(order, order, "_"));

				File.WriteAllText(Path.Combine(order, "abcdef.jpg"), "");
				// The 12-character name is cut to 10, giving "abcdef.jpg". That file exists, so a
				// counter replaces the last kept letter and the result "abcde1.jpg" stays 10
				// characters long.
				Assert.Equal(Path.Combine(order, "abcde1.jpg"), RegexFileConverter.MakeUnique(Path.Combine(order, "abcdefgh.jpg"), 10));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void PrintJobHelperOrdersTheCopies()
		{
			var jobs = new List<PrintJob>
			{
				new PrintJob { ImageFilename = "a", Quantity = 2 },
				new PrintJob { ImageFilename = "b", Quantity = 1 },
				new PrintJob { ImageFilename = "c", Quantity = 2 }
			};

			// Collated copies go round by round: one of each image, then the images that still
			// have copies left. Invert alternates across the result, and every entry has quantity
			// 1.
			var collated = jobs.CollatePrintJobList(true, true);
			Assert.Equal(new[] { "a", "b", "c", "a", "c" }, collated.Select(p => p.ImageFilename));
			Assert.Equal(new[] { false, true, false, true, false }, collated.Select(p => p.Invert));
			Assert.All(collated, p => Assert.Equal(1, p.Quantity));
			// The source list is not changed.
			Assert.Equal(2, jobs[0].Quantity);
			Assert.False(jobs[1].Invert);

			// Without collating, copies of one image sit together, and the last flag reverses the
			// order.
			var reversed = PrintJobHelper.CollatePrintJobList(jobs, false, false, true);
			Assert.Equal(new[] { "c", "c", "b", "a", "a" }, reversed.Select(p => p.ImageFilename));

			// The one-argument form groups jobs by quantity, keyed by the quantity.
			var byQuantity = PrintJobHelper.CollatePrintJobList(jobs);
			Assert.Equal(new[] { "a", "c" }, byQuantity[2].Select(p => p.ImageFilename));
			Assert.Equal("b", Assert.Single(byQuantity[1]).ImageFilename);
		}

		[Fact]
		public void PrintLengthFitsPrintsToThePaper()
		{
			// The print width equals the paper width, so the length stays 203 and nothing shrinks.
			var exact = PrintLength.GetPrintLength(152, 203, 152);
			Assert.True(exact.IsValid);
			Assert.False(exact.IsShrink);
			Assert.Equal(203, exact.Length);

			// Scaling 127 up to 152 stretches the length to 178 × 152 / 127 = 213.04, reported as
			// 213.
			var shrink = PrintLength.GetPrintLength(127, 178, 152);
			Assert.True(shrink.IsShrink);
			Assert.Equal(213, shrink.Length);

			// A zero print width is invalid.
			Assert.False(PrintLength.GetPrintLength(0, 178, 152).IsValid);
			// 50.8 mm is 2 in, compared to 3 decimal places.
			Assert.Equal(2, PrintLength.Inches("50.8", PrintLength.GetMeasure("50.8mm")), 3);
		}

		[Fact]
		public async Task FileHelperCreatesAndClearsFolders()
		{
			var folder = Path.Combine(Path.GetTempPath(), "files" + Guid.NewGuid().ToString("N"));
			try
			{
				// Both the temp folder and "order" inside it are created, and the created path is
				// returned.
				var created = await FileHelper.DirectoryCreateAsync(Path.Combine(folder, "order"));
				Assert.True(Directory.Exists(created));
				File.WriteAllText(Path.Combine(folder, "job.txt"), "");
				File.WriteAllText(Path.Combine(folder, "image.jpg"), "");

				// A taken file name gets "(1)" before its extension.
				Assert.Equal(Path.Combine(folder, "image(1).jpg"), FileHelper.GetUniqueFile(Path.Combine(folder, "image.jpg")));
				FileHelper.ClearFiles(folder, OMInterfaces.OrderStatusEnum.Removed, "*.txt");
				FileHelper.ClearFolders(folder);
				// ClearFiles removed only the *.txt file and ClearFolders removed "order", so only
				// the image remains.
				Assert.Equal(new[] { Path.Combine(folder, "image.jpg") }, Directory.GetFileSystemEntries(folder));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ErrorMessagesCarryTheirCode()
		{
			Assert.Equal("Folder is missing (J-10054)", ErrorMessages.GetMessage("Folder is missing", "J-10054"));
		}
	}
}
