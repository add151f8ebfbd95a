/*
 * Exercises each output's setup view data against a fresh database. A test registers a minilab
 * through MinilabData and selects it with the inherited Select helper so the view loads. It then
 * sets properties as the screen would and reads the stored settings back through the matching data
 * class, showing that each property change is persisted. Some tests first store a backprint with
 * AddBackprint so its id can be picked on the view. The name and type given to AddMinilab must
 * match those passed to Select, because Select looks the minilab id up by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AgfaSetup;
using CsvChannels;
using DP2Setup;
using FujiC8Settings;
using FujiChannels;
using FujiJobmakerSettings2;
using FujiPicProSetup;
using NoritsuHFSetup2;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.Channels;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using PdfPressSetup;
using PdfSetup2;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The setup screens of the first commit (001-039): each view data, loaded by selecting its
	/// output, saves what it shows, and 035 reads it back from a fresh OM2020a.db.
	/// </summary>
	[Collection("Setup screens database")]
	public class SetupScreensTests : TempDatabase
	{
		/// <summary>
		/// Registers each output before its view is selected; AddMinilab returns true on success,
		/// and every test asserts that before going on.
		/// </summary>
		private readonly IMinilab _minilabs = new MinilabData();

		/// <summary>
		/// Stores a backprint under a new id so a test can assign it to a view's SelectedBackprint
		/// and compare the id that comes back from storage. The other arguments are fixed values
		/// that these tests never read back.
		/// </summary>
		private static async Task<Guid> AddBackprint()
		{
			var id = Guid.NewGuid();
			await ((IBackprintsSetData)new BackPrints()).AddBackprintAsync(id, "Std", true, false, 1, 2, "a", "b", "c", "d", "yyMMdd", "");
			return id;
		}

		[Fact]
		public async Task AgfaSetupBuildsTheDataFoldersAndSavesItsSettings()
		{
			// The output folder sits under the temp folder, so Dispose removes it with the
			// database.
			var folder = Path.Combine(_dir, "agfa");
			Directory.CreateDirectory(folder);
			Assert.True(_minilabs.AddMinilab("agfa", "D", folder));
			var backprint = await AddBackprint();
			// What "Setup data folders" does: the folder tree, then the Agfa files in its version
			// folder.
			Assert.False(BuildFolders.AddAttys(folder));
			Assert.True(BuildFolders.Build(folder));
			// FoldersExist is still false after Build alone and turns true only once AddAttys has
			// also run, so it checks more than the folder tree.
			Assert.False(BuildFolders.FoldersExist(folder));
			Assert.True(BuildFolders.AddAttys(folder));
			Assert.True(BuildFolders.FoldersExist(folder));
			Assert.True(File.Exists(Path.Combine(folder, "DB", "Version", "RefuseAtty.ini")));

			var view = new AgfaViewData();
			await Select(view, "D", "agfa");
			// Loading selects surface 4, and the widths saved below belong to that surface. That
			// is why the paper lists are read with 4 at the end of the test.
			Assert.Equal(4, view.SelectedSurface);
			Assert.True(view.DataFoldersActive);
			// With the data folders already in place, FolderCommand can no longer run.
			Assert.False(view.FolderCommand.CanExecute());

			view.DTfs = true;
			// Border is kept as a byte, so 3.7 is read back as 3.
			view.Border = 3.7;
			view.MaxImageSize = 12;
			view.SelectedBackprint = backprint;
			view.IpAddress = "10.0.0.7";
			Assert.Throws<ApplicationException>(() => view.IpAddress = "minilab");
			// A tick saves the ticked widths of the surface (CheckCommand; its failure message needs WPF).
			Assert.True(view.SaveWidths(new List<int> { view.Widths[1].Width }, out _));

			// AgfaAllSettings reads by minilab id, which Id resolves from the name.
			var stored = ((IAgfa)new AgfaData()).AgfaAllSettings(Id("agfa"));
			Assert.True(stored.Dtfs);
			Assert.Equal((byte)3, stored.Border);
			Assert.Equal(12, stored.MaxFileSize);
			Assert.Equal(backprint, stored.Backprintid);
			Assert.Equal("10.0.0.7", stored.IpAddress);
			// Only the one ticked width comes back selected for surface 4.
			Assert.Equal(new[] { view.Widths[1].Width },
				((IAgfaPaperData)new AgfaPapersData()).GetAgfaPaperLists("agfa", 4).Where(p => p.IsSelected).Select(p => p.Width));
		}

		[Fact]
		public async Task Dp2SettingsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("dp2", "2", "/out/dp2"));
			var view = new Dp2ViewData();
			await Select(view, "2", "dp2");
			view.Folder = "/dp2/orders";
			view.ImageFolder = "/dp2/images";
			view.CustomerName = "Lab";
			view.UseRelativePath = true;
			view.AutoPrint = true;

			// Dp2AllSettings reads by name and returns every value through out parameters; the
			// ones discarded here are not set by this test.
			Assert.True(((IDp2)new Dp2Data()).Dp2AllSettings("dp2", out var folder, out var images, out var autoPrint,
				out _, out var relative, out var customer));
			Assert.Equal("/dp2/orders", folder);
			Assert.Equal("/dp2/images", images);
			Assert.Equal("Lab", customer);
			Assert.True(relative);
			Assert.True(autoPrint);
		}

		[Fact]
		public async Task EpsonPresetsAreImportedFromCsvAndSettingsSaved()
		{
			Assert.True(_minilabs.AddMinilab("epson", "S", "/out/epson"));
			var csv = Path.Combine(_dir, "presets.csv");
			// The lines cover a quoted field holding a comma, doubled quotes inside quotes, a
			// blank line, a repeated channel and a line with only a channel.
			File.WriteAllLines(csv, new[] { "Gloss 4x6,Glossy", "\"Matte, 5x7\",\"Matte \"\"fine\"\"\"", "", "Gloss 4x6,again", "Lustre" });
			var presets = PresetFile.Read(csv);
			// Read drops the blank line and the second "Gloss 4x6", keeping the first, which
			// leaves 3 presets.
			Assert.Equal(new[] { "Gloss 4x6", "Matte, 5x7", "Lustre" }, presets.Select(p => p.Channel));
			// Doubled quotes come back as one quote, and "Lustre", which has no description, takes
			// its channel text as its description.
			Assert.Equal(new[] { "Glossy", "Matte \"fine\"", "Lustre" }, presets.Select(p => p.Description));
			// The channels are saved by minilab id before the view is loaded, so the view counts
			// all 3 of them.
			Assert.True(await new ChannelData().SaveChannelsAsync(Id("epson"), presets));

			var view = new EpsonDpofSetup.EpsonDpof();
			await Select(view, "S", "epson");
			Assert.Equal(3, view.ChannelCount);
			view.Folder = "/epson/orders";
			view.MaxImageSize = 8;
			view.ClearOutput = true;
			view.VerifyPrinted = true;

			var stored = await ((IEpsonDpof)new EpsonDpofData()).EpsonDpofSettings(Id("epson"));
			Assert.Equal("/epson/orders", stored.Folder);
			Assert.Equal(8, stored.MaxFileSize);
			Assert.True(stored.ClearOutput);
			// VerifyPrinted is one flag inside the Options value; clearing the property below
			// removes it from the stored value.
			Assert.True(stored.Options.Value.HasFlag(OMInterfaces.Enums.MinilabOption.VerifyPrinted));
			view.VerifyPrinted = false;
			stored = await ((IEpsonDpof)new EpsonDpofData()).EpsonDpofSettings(Id("epson"));
			Assert.False(stored.Options.Value.HasFlag(OMInterfaces.Enums.MinilabOption.VerifyPrinted));
		}

		[Fact]
		public async Task FujiC8ChannelsComeFromTheDeviceFileAndSettingsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("c8", "F", "/out/c8"));
			var backprint = await AddBackprint();
			var ini = Path.Combine(_dir, "FdiaDevice.ini");
			// The device file lists two devices: Frontier A with two paper sizes and Frontier B
			// with none.
			File.WriteAllText(ini, "[DeviceList]\r\nDeviceCnt=2\r\n[1]\r\nOutDeviceName=Frontier A\r\nPSizeCnt=2\r\n1=89x127\r\n2=102x152\r\n"
				+ "[2]\r\nOutDeviceName=Frontier B\r\nPSizeCnt=0\r\n");

			// What the channels window does: pick the file and a device, then save its sizes.
			var device = new FujiC8ChannelData { MinilabName = "c8" };
			// Setting DeviceFileLoc fills Devices from the devices named in the file.
			device.DeviceFileLoc = ini;
			Assert.Equal(new[] { "Frontier A", "Frontier B" }, device.Devices);
			device.Device = "Frontier A";
			// GetChannelsFile is a non-public static method of FujiChannelData, so it is called
			// through reflection. It returns the named device's sizes keyed by size text, or null
			// for a device the file does not contain.
			var getChannels = typeof(FujiC8ChannelData).Assembly.GetType("FujiC8Settings.FujiChannelData")
				.GetMethod("GetChannelsFile", BindingFlags.NonPublic | BindingFlags.Static);
			var sizes = (Dictionary<string, string>)getChannels.Invoke(null, new object[] { ini, "Frontier A" });
			Assert.Equal(new[] { "89x127", "102x152" }, sizes.Keys);
			Assert.Null(getChannels.Invoke(null, new object[] { ini, "Frontier C" }));
			device.Server = null;
			device.AddChannels(sizes);
			// SaveAll stores the file location and the device, which is why the view loads
			// "Frontier A" and both sizes as channels.
			Assert.True(device.SaveAll());

			var view = new FujiC8ViewData();
			await Select(view, "F", "c8");
			Assert.Equal("Frontier A", view.Device);
			Assert.Equal(2, view.ChannelCount);
			view.Dsc_chk = true;
			view.FitFill = PageFill.Fill;
			view.SelectedBackprint = backprint;
			view.MaxImageSize = 5;
			// The Backprint byte is stored as the C8Backprint number, so 1 reads back as FILE.
			view.Backprint = 1;

			IFujiC8 c8 = new FujiC8Data();
			Assert.True(c8.FujiC8AllSettings("c8", out var backprintId, out _, out var fileLoc, out _, out var dsc,
				out var c8Backprint, out var fitFill, out _, out var maxSize));
			Assert.Equal(backprint, backprintId);
			Assert.Equal(ini, fileLoc);
			Assert.True(dsc);
			// FitFill is stored as the byte value of the PageFill member.
			Assert.Equal((byte)PageFill.Fill, fitFill);
			Assert.Equal(5, maxSize);
			Assert.Equal(C8Backprint.FILE, (C8Backprint)c8Backprint);
			// The byte the screen shows is the C8Backprint number, both ways.
			view.Backprint = 0;
			c8.FujiC8AllSettings("c8", out _, out _, out _, out _, out _, out c8Backprint, out _, out _, out _);
			Assert.Equal(C8Backprint.FREE, (C8Backprint)c8Backprint);
		}

		[Fact]
		public async Task FujiJobmakerChannelsAreLoadedAndSettingsSavedAndReloaded()
		{
			Assert.True(_minilabs.AddMinilab("job", "J", "/out/job"));
			var backprint = await AddBackprint();
			var products = Path.Combine(_dir, "Products");
			Directory.CreateDirectory(products);
			// "Print 5x7" appears in both product files. The sections are Print 4x6, Print 5x7 and
			// Poster, so the count is 3.
			File.WriteAllText(Path.Combine(products, "a.txt"), "[Print 4x6]\r\nSize=1\r\n[Print 5x7]\r\n");
			File.WriteAllText(Path.Combine(products, "b.txt"), "[Print 5x7]\r\n[Poster]\r\n");
			// LoadChannels is non-public and static, called through reflection; it returns how
			// many channels it saved for the named minilab.
			var load = typeof(FujiJobGetChannels).GetMethod("LoadChannels", BindingFlags.NonPublic | BindingFlags.Static);
			Assert.Equal(3, (int)load.Invoke(null, new object[] { "job", products }));
			Assert.Equal(3, ((IChannnel)new ChannelsData()).ChannelCount("job"));

			var view = new FujiJobViewData();
			await Select(view, "J", "job");
			view.Surface = "Lustre";
			view.Printer = "Frontier";
			// The text "No" is stored as autocorrect false, and the second view below turns false
			// back into "No".
			view.AutocorrectSetting = "No";
			view.SelectedBackprint = backprint;
			view.ImageFolder = "/job/images";
			view.Formatlocation = products;
			view.Cd = true;
			view.CdStagingFolder = "/job/cd";
			view.ClearFolders = true;
			view.SplitJobs = true;
			view.MaxImageSize = 6;

			var stored = await ((IFujiJobData)new FujiJobData()).FujiJobAllSettings(Id("job"));
			Assert.Equal("Lustre", stored.surface);
			Assert.Equal("Frontier", stored.printer);
			Assert.Equal(false, stored.autocorrect);
			Assert.Equal(backprint, stored.backprintid);
			Assert.Equal("/job/images", stored.imageFolder);
			Assert.Equal(products, stored.formatLocation);
			Assert.Equal("/job/cd", stored.cDStagingFolder);
			Assert.True(stored.cd);
			Assert.True(stored.clearFolders);
			Assert.True(stored.splitJobs);
			Assert.Equal(6, stored.maxImageSize);

			// A second view selected the same way loads only from storage, showing that the saved
			// values survive a fresh load.
			var again = new FujiJobViewData();
			await Select(again, "J", "job");
			Assert.True(again.Cd);
			Assert.Equal("/job/cd", again.CdStagingFolder);
			Assert.True(again.SplitJobs);
			Assert.Equal("No", again.AutocorrectSetting);
		}

		[Fact]
		public async Task FujiPicProSettingsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("picpro", "R", "/out/picpro"));
			var backprint = await AddBackprint();
			var view = new FujiPicProViewData();
			await Select(view, "R", "picpro");
			// The order folder shown on load is the folder given to AddMinilab.
			Assert.Equal("/out/picpro", view.OrderFolderMl);
			view.Version = "3.0";
			view.OrderDataFolder = "/pic/orders";
			view.ImageFolder = "/pic/digin";
			view.MergeFolder = "/pic/merge";
			view.PicProTempFolder = "/pic/temp";
			view.Formatlocation = "/pic/formats";
			view.SelectedBackprint = backprint;
			view.Release = true;

			var stored = await ((IFujiPicPro)new FujiPicProData()).FujiPicProAllSettingsAsync(Id("picpro"));
			Assert.Equal("3.0", stored.Version);
			Assert.Equal("/pic/orders", stored.Orderfolder);
			Assert.Equal("/pic/digin", stored.Imagefolder);
			Assert.Equal("/pic/merge", stored.Mergefolder);
			Assert.Equal("/pic/temp", stored.TempFolder);
			Assert.Equal("/pic/formats", stored.FormatLocation);
			Assert.Equal(backprint, stored.Backprintid);
			Assert.True(stored.Release);
		}

		[Fact]
		public async Task HotFolderSettingsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("hot", "Z", "/out/hot"));
			var view = new HotfolderSetup.HotFolder();
			await Select(view, "Z", "hot");
			// The customer option is enabled only when the order number comes from a folder; with
			// None it is disabled.
			view.SelectedOrderNumber = HotFolderOptions.FolderFile.None;
			Assert.False(view.CustomerEnabled);
			view.SelectedOrderNumber = HotFolderOptions.FolderFile.Folder;
			Assert.True(view.CustomerEnabled);
			view.AddCustomer = false;
			view.SelectedProduct = HotFolderOptions.FolderFile.FileName;
			view.AddOrderOptions = false;
			view.SelectedQuantity = HotFolderOptions.FolderFileQty.Multiple;
			// IsCompatible is stored as AlphaNumeric, checked below.
			view.IsCompatible = true;
			view.Dpi = 300;
			view.Crop = true;
			view.TriggerTxt = true;
			view.MaxImageSize = 10;

			var stored = ((IHotFolder)new HotFolderData()).HotFolderAllSettings(Id("hot"));
			Assert.Equal(HotFolderOptions.FolderFile.Folder, stored.OrderNumber);
			Assert.Equal(HotFolderOptions.FolderFile.FileName, stored.Product);
			Assert.Equal(HotFolderOptions.FolderFileQty.Multiple, stored.Quantity);
			Assert.False(stored.AddCustomer);
			Assert.False(stored.AddOrderOptions);
			Assert.True(stored.AlphaNumeric);
			Assert.Equal(300, stored.Dpi);
			Assert.True(stored.Crop);
			Assert.True(stored.Trigger);
			Assert.Equal(10, stored.MaxImageSize);
		}

		[Fact]
		public async Task NoritsuHotFolderWidthsAndSettingsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("nhf", "H", "/out/nhf"));
			var backprint = await AddBackprint();
			INoritsuHotFolder data = new NoritsuHfData();
			var view = new NoritsuHfViewData();
			await Select(view, "H", "nhf");
			// The surface is chosen before Widths is read, so the widths listed and ticked belong
			// to surface 2.
			view.SelectedSurface = 2;
			var widths = view.Widths;
			widths[0].IsSelected = true;
			widths[2].IsSelected = true;
			// CheckCommand saves the ticked widths, here the first and third, for surface 2.
			view.CheckCommand.Execute(null);
			Assert.Equal(new[] { widths[0].Width, widths[2].Width },
				data.GetNoritsuPaperLists("nhf", 2).Where(p => p.IsSelected).Select(p => p.Width));

			view.SelectedImageFitting = "Shrink";
			// Border is entered as text. "2.5" is stored as 2.5, while "12" makes the setter
			// throw, and the stored 2.5 is checked after that failure.
			view.Border = "2.5";
			Assert.Throws<ApplicationException>(() => view.Border = "12");
			view.CMSFlag = true;
			view.DeleteImage = true;
			view.TriggerTxt = true;
			view.MaxImageSize = 9;
			view.SelectedBackprint = backprint;
			var stored = data.NoritsuHFAllSettings("nhf");
			Assert.Equal(NoritsuPageFitting.Shrink, stored.noritsuPageFitting);
			Assert.Equal(2.5, stored.border);
			Assert.True(stored.cmsflag);
			Assert.True(stored.deleteimage);
			Assert.True(stored.TriggerTxt);
			Assert.Equal(9, stored.maxFileSize);
			Assert.Equal(backprint, stored.backprintid);

			// A blank border clears it.
			view.Border = "";
			Assert.Null(data.NoritsuHFAllSettings("nhf").border);
		}

		[Fact]
		public async Task PdfPressSettingsAreSavedInTheChosenUnit()
		{
			Assert.True(_minilabs.AddMinilab("press", "B", "/out/press"));
			// A hot folder output must exist so that HotFolderNames has an entry to choose.
			Assert.True(_minilabs.AddMinilab("hot", "Z", "/out/hot"));
			var backprint = await AddBackprint();
			var view = new PdfPressViewData();
			await Select(view, "B", "press");
			// Entries pair a value with the output name; the choice is stored as that output's
			// minilab id.
			view.SelectedHotFolderName = view.HotFolderNames.Single(p => p.Value == "hot");
			view.SelectedUnit = "mm";
			// A bleed over the unit's limit is not kept.
			view.Bleed = "101";
			// Over the limit, the setter leaves the bleed empty instead of keeping 101.
			Assert.Equal("", view.Bleed);
			// With 25.4 mm, switching to inches below shows 25.4 / 25.4 = 1.
			view.Bleed = "25.4";
			view.Margin = "5";
			view.ImageIncludesBleed = true;
			view.CropMarks = true;
			view.CropBox = true;
			view.Collate = true;
			view.SelectedBackPrintID = backprint;

			// Changing the unit converts the stored bleed and margin too.
			view.SelectedUnit = "in";
			Assert.Equal("1", view.Bleed);
			var stored = ((IPdfPressData)new PdfPressData()).PdfPressAllSettings("press");
			Assert.Equal("in", stored.Unit);
			Assert.Equal(1, stored.Bleed.Value, 6);
			// The 5 mm margin is stored as Slug and converted on the unit change: 5 / 25.4 =
			// 0.19685 in, compared to 5 decimal places.
			Assert.Equal(0.19685, stored.Slug.Value, 5);
			Assert.True(stored.AddBleed);
			Assert.True(stored.CropMarks);
			Assert.True(stored.CropBox);
			Assert.True(stored.Collate);
			Assert.Equal(Id("hot"), stored.HotFolderMinilabId);
			Assert.Equal(backprint, stored.SelectedBackprintId);
		}

		[Fact]
		public async Task PdfPagesAndFoldersAreSavedForThePdfOutput()
		{
			Assert.True(_minilabs.AddMinilab("pdf", "A", "/out/pdf"));
			var view = new Pdfs();
			await Select(view, "A", "pdf");
			view.UseFolders = true;
			view.IgnoreQty = true;
			// UseFolders is written as soon as it is set, read back here as Usefolders.
			Assert.True((await ((IPdfData)new PdfData()).PdfAllSettings("pdf")).Usefolders);

			// A page of 210 by 297 with 3 as its third value in mm is named "210x297:3 mm".
			Assert.True(view.SavePage(210m, 297m, 3m, "mm"));
			var page = view.Pages.Single();
			Assert.Equal("210x297:3 mm", page.Name);
			// SetPage marks the page by id, which shows as checked in AvailablePagesByName.
			view.SetPage(page.Id, true);
			Assert.True(view.AvailablePagesByName.Single().IsChecked);

			Assert.True(view.AddChannel("/pdf/large", "Large"));
			var folder = view.PdfFolders.Single();
			Assert.Equal("Large", folder.Description);
			// DeleteChannels removes folders by their ids, here the only one, leaving PdfFolders
			// empty.
			Assert.True(view.DeleteChannels(new List<Guid> { folder.ID }));
			Assert.Empty(view.PdfFolders);
		}
	}
}
