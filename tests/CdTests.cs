using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BurnMediaWpf;
using DiscUtils.Iso9660;
using FileImage;
using IMAPI2.Interop;
using IMAPI2.MediaItem;
using Xunit;

namespace Tests
{
	public class CdTests
	{
		/// <summary>
		/// Files of 3000, 5000 and 100 bytes fill 2, 3 and 1 sectors of 2048 bytes.
		/// </summary>
		private static readonly string[] ImageNames = { "IMG_0001.jpg", "photo two.jpeg", "scan.png" };
		private static readonly int[] ImageSizes = { 3000, 5000, 100 };

		private static string ImageFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "cd" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// Fixed seed, so every folder gets the same file contents.
			var random = new Random(7);
			for (int i = 0; i < ImageNames.Length; i++)
			{
				var data = new byte[ImageSizes[i]];
				random.NextBytes(data);
				File.WriteAllBytes(Path.Combine(folder, ImageNames[i]), data);
			}
			return folder;
		}

		// The steps of CdWorker's background job: repository set up for a CD, then the ISO file written.
		private static string BuildIso(IEnumerable<FileSystemInfo> items, bool rootOnly, string isoFile,
			List<string> added = null, List<string> formatted = null, bool cancel = false)
		{
			var repository = new ImageRepository();
			// Records each file name the repository reports as added.
			repository.Update += (name, size) => added?.Add((string)name);
			IFileSystemImage fileSystemImage = repository;
			fileSystemImage.RootOnly = rootOnly;
			fileSystemImage.FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemUDF;
			// CD-R defaults are chosen before the volume name and the items are set.
			fileSystemImage.ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR);
			fileSystemImage.VolumeName = "Order 1234";
			repository.Items.AddRange(items);
			// The size worked out before formatting must equal the size after the image is built.
			repository.CalculateSizeBeforeFormatting();
			var result = fileSystemImage.CreateResultImage();
			Assert.Equal(repository.SizeBeforeFormatting, repository.ActualSize);
			var formatter = new ISOFormatter(isoFile) { Cancel = cancel };
			formatter.Update += (item, fraction) => formatted?.Add(((IProgressItem)item).Description);
			formatter.CreateFullImage(result);
			return isoFile;
		}

		// Paths in the image without the leading \ and the ISO 9660 version suffix ";1".
		private static string[] FilesIn(string iso)
		{
			// The second argument reads Joliet names, so lower case and the space in "photo
			// two.jpeg" come back unchanged.
			using (var stream = File.OpenRead(iso))
				return new CDReader(stream, true).GetFiles("", "*.*", SearchOption.AllDirectories)
					.Select(f => f.TrimStart('\\').Replace(";1", "")).OrderBy(f => f).ToArray();
		}

		[Fact]
		public void IsoOfAnImageFolderReadsBackWithTheSameFiles()
		{
			var folder = ImageFolder();
			var added = new List<string>();
			var formatted = new List<string>();
			var iso = BuildIso(new DirectoryInfo(folder).GetFiles(), true, Path.Combine(folder, "Images_cd1_1.iso"), added, formatted);

			Assert.Equal(ImageNames.OrderBy(n => n), added.OrderBy(n => n));
			// One formatter update for each file.
			Assert.Equal(3, formatted.Count);
			Assert.Equal(ImageNames.OrderBy(n => n), FilesIn(iso));
			using (var stream = File.OpenRead(iso))
			{
				var reader = new CDReader(stream, true);
				// The volume name comes back in upper case, with the space replaced.
				Assert.Equal("ORDER_1234", reader.VolumeLabel);
				foreach (var name in ImageNames)
				{
					// Files in the image are opened with their ";1" version suffix.
					using (var data = reader.OpenFile(name + ";1", FileMode.Open))
					using (var copy = new MemoryStream())
					{
						data.CopyTo(copy);
						Assert.Equal(File.ReadAllBytes(Path.Combine(folder, name)), copy.ToArray());
					}
				}
			}
		}

		[Fact]
		public void FolderKeepsItsNameUnlessRootOnly()
		{
			var folder = ImageFolder();
			var items = new[] { new DirectoryInfo(folder) };
			var name = Path.GetFileName(folder);
			// Without RootOnly the folder itself goes into the image.
			var whole = BuildIso(items, false, Path.Combine(Path.GetTempPath(), name + "a.iso"));
			// With RootOnly only the folder's contents go into the image.
			var contents = BuildIso(items, true, Path.Combine(Path.GetTempPath(), name + "b.iso"));

			Assert.Contains(name + "\\scan.png", FilesIn(whole));
			Assert.Contains("scan.png", FilesIn(contents));
		}

		[Fact]
		public void CancelledFormatterWritesNoImage()
		{
			var folder = ImageFolder();
			var iso = BuildIso(new DirectoryInfo(folder).GetFiles(), true, Path.Combine(folder, "cancel.iso"), cancel: true);
			// The ISO file is still created, but nothing is written to it.
			Assert.Equal(0, new FileInfo(iso).Length);
		}

		[Fact]
		public void BurnListCountsTheCheckedFilesAgainstTheFreeSpace()
		{
			var folder = ImageFolder();
			// Room for 5 sectors.
			var viewData = new ViewData { MaxMediaSize = 5 * 2048 };
			foreach (var name in ImageNames)
				viewData.Files.Add(new FileItem(Path.Combine(folder, name)) { IsSelected = true });

			viewData.UpdateCapacity();
			// 2 + 3 + 1 = 6 sectors, one more than fits.
			Assert.Equal((2 + 3 + 1) * 2048, viewData.SelectedSize);
			Assert.Contains("more than", viewData.CapacityText);

			viewData.Files.Single(f => f.Path.EndsWith("photo two.jpeg")).IsSelected = false;
			viewData.UpdateCapacity();
			// Without the 5000-byte file, 3 sectors fit.
			Assert.Equal((2 + 1) * 2048, viewData.SelectedSize);
			Assert.DoesNotContain("more than", viewData.CapacityText);
		}
	}
}
