/*
 * Exercises the NoritsuHf hot folder writer. GetFolder returns a free job folder ending in ".n"
 * and the counter used to find it. Print writes command.nhf into that folder and renames it to
 * ".r", returning the new path and a null error. Names ending ".e" or ".q" also count as taken.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NoritsuHFOutput;
using Xunit;
using static NoritsuHFOutput.NoritsuHf;

namespace Tests
{
	public class NoritsuHFOutputTests
	{
		private static string[] Lines(string file) => Regex.Split(File.ReadAllText(file).TrimEnd('\r', '\n'), "\r?\n");

		[Fact]
		public async Task PrintWritesCommandNhfAndHandsTheFolderOver()
		{
			var folder = Path.Combine(Path.GetTempPath(), "nhf" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				var nhf = new NoritsuHf(folder);
				// The first free name has no counter suffix and reports counter 0.
				var job = await nhf.GetFolder("1001");
				Assert.Equal((Path.Combine(folder, "1001.n"), 0), job);

				var order = new HfOrder("1001") { PaperFitting = SPaperFitting.BackPrintSet, BackPrint1 = "Smith" };
				// 4x6 in on 152 mm paper: the 6 in side is the width, 4 in (102 mm) the length.
				var frame = new HfFrame("a.tif", "job", "a.tif", SImageFormat.tiff8, 152, 4, 6, 1.5, 1200, SSurface.Lustre, null, "") { FrameNum = "1" };
				Assert.True(frame.SetPrintLength());
				order.Frames.Add(frame);
				// A frame without a valid paper width has no length and is left out of the command.
				var noWidth = new HfFrame("b.tif", "job", "b.tif", SImageFormat.Jpeg, 0, 10, 8, null, 1, SSurface.Glossy, null, "") { FrameNum = "2" };
				// SetPrintLength returns false because a paper width of 0 gives no length.
				Assert.False(noWidth.SetPrintLength());
				order.Frames.Add(noWidth);

				var result = nhf.Print(job.jobFolder, order);

				Assert.Equal((Path.Combine(folder, "1001.r"), (string)null), result);
				// The ".n" folder no longer exists because Print renamed it to the ".r" path it
				// returned.
				Assert.False(Directory.Exists(job.jobFolder));
				// Only frame 1 is written. Lustre is written as "Surface=3".
				Assert.Equal(new[]
				{
					"[Order]", "JobID=1001", "CmsFlag=OFF", "BackPrint1=Smith", "PaperFittingFlag=BackPrintSet", "",
					"[Frame]", "Border=1.5", "FileName=a.tif", "FrameNum=1", "ImageFormat=tiff8", "RepeatNum=999",
					"PaperLength=102", "PaperWidth=152", "Surface=3"
				}, Lines(Path.Combine(result.folder, "command.nhf")));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public async Task GetFolderSkipsEveryNameTheLabStillHolds()
		{
			var folder = Path.Combine(Path.GetTempPath(), "nhf" + Guid.NewGuid().ToString("N"));
			// "1001.e" holds counter 0 and "1001_1.q" holds counter 1, so GetFolder moves on to
			// "1001_2.n" and reports 2.
			Directory.CreateDirectory(Path.Combine(folder, "1001.e"));
			Directory.CreateDirectory(Path.Combine(folder, "1001_1.q"));
			try
			{
				var nhf = new NoritsuHf(folder);

				Assert.Equal((Path.Combine(folder, "1001_2.n"), 2), await nhf.GetFolder("1001"));
				// A hot folder that does not exist gives a null folder and counter 0.
				Assert.Equal(((string)null, 0), await new NoritsuHf(Path.Combine(folder, "missing")).GetFolder("1001"));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
