/*
 * Drives each setup screen's view data the way the window would: the test adds an output of the
 * screen's type, loads the view by selecting that output, sets properties on the view, and reads
 * the rows back through the matching data class. No save call is ever made, so each property
 * setter must write to the database on its own. Outputs are added per test because a view loads
 * nothing until an output of its own type is selected. The Collection attribute puts this class in
 * one xUnit collection, so its tests never run in parallel against the shared data directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using D700ConnectorSetup;
using FrontLineSetup;
using FujiPicSettings;
using NoritsuNOSetup;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using RoesBridgeSetup;
using WalletsSetup;
using WorkstreamSetup;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The setup screens 052 to 058: each view data, loaded by selecting its output, saves what it
	/// shows, and 035 reads it back from a fresh OM2020a.db named by the process-wide DataDirectory.
	/// </summary>
	[Collection("Setup screens database")]
	public class NewSetupScreensTests : TempDatabase
	{
		/// <summary>
		/// Outputs are added, renamed and queried for their option bits through this store. xUnit
		/// builds a new class instance for every test, so each test gets a fresh one.
		/// </summary>
		private readonly IMinilab _minilabs = new MinilabData();

		private static async Task<Guid> AddBackprint(string name)
		{
			var id = Guid.NewGuid();
			await ((IBackprintsSetData)new BackPrints()).AddBackprintAsync(id, name, true, false, 1, 2, "a", "b", "c", "d", "yyMMdd", "");
			return id;
		}

		[Fact]
		public async Task NoritsuNetSettingsAreSavedOnlyForTheSelectedNetOutput()
		{
			// The type letter given here must match the one passed to Select later, or the screen
			// ignores the output.
			Assert.True(_minilabs.AddMinilab("net", "N", "/out"));
			var backprint = await AddBackprint("Std");
			var view = new NoritsuNetViewData();

			// A selection of another type (here "I", which no screen loads) is not this screen's.
			OutputNameShare.OnNameSetting(new OutputEventArgs { MinilabType = "I", Name = "net", MinilabId = Id("net") });
			// With no selection of its own type the view loads nothing, so the list is still
			// empty.
			Assert.Empty(view.Backprints);

			await Select(view, "N", "net");
			// The list puts a None entry ahead of the stored backprints, and ClearOutput reads as
			// true right after loading.
			Assert.Equal(new[] { "None", "Std" }, view.Backprints.Select(p => p.Name));
			Assert.True(view.ClearOutput);
			view.SelectedBackprint = backprint;
			view.ExtendedOrder = true;
			view.AutoCorrect = false;
			view.IsDuplex = true;
			view.TriggerTxt = true;
			view.ClearOutput = false;
			view.MaxImageSize = 24;

			// A new data object reads the row by the output's id. The view's AutoCorrect is stored
			// as Customerinfo and MaxImageSize as MaxFileSize. VerifyPrinted stays false because
			// the view never set it.
			var stored = await ((INoritsuNet)new NoritsuNetData()).NoritsuNetAllSettings(Id("net"));
			Assert.Equal(backprint, stored.Backprintid);
			Assert.True(stored.ExtendedOrder);
			Assert.Equal(false, stored.Customerinfo);
			Assert.True(stored.IsDuplex);
			Assert.False(stored.VerifyPrinted);
			Assert.True(stored.TriggerTxt);
			Assert.Equal(false, stored.ClearOutput);
			Assert.Equal(24, stored.MaxFileSize);

			// Unset auto correct is stored as null, so the order file leaves the line out.
			view.AutoCorrect = null;
			Assert.Null((await ((INoritsuNet)new NoritsuNetData()).NoritsuNetAllSettings(Id("net"))).Customerinfo);
		}

		[Fact]
		public async Task FujiPicSettingsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("pic", "P", "/out"));
			var view = new FujiPicViewData();
			// Selecting with type P loads this view for the pic output, and the settings are later
			// read back by that output's id.
			await Select(view, "P", "pic");
			view.FormatLocation = "/formats";
			view.SparseOutput = true;
			view.AutoCorrect = true;
			view.MaxImageSize = 30;
			view.IndexEnum = OrderIndexEnum.FirstAndLast;

			// The stored fields keep lower-case names, and IndexEnum holds the same enum value
			// chosen in the view.
			var stored = await ((IFujiPic)new FujiPicData()).FujiPicAllSettings(Id("pic"));
			Assert.Equal("/formats", stored.formatLocation);
			Assert.Equal(true, stored.sparseoutput);
			Assert.Equal(true, stored.autocorrect);
			Assert.Equal(30, stored.maxImageSize);
			Assert.Equal(OrderIndexEnum.FirstAndLast, stored.IndexEnum);
		}

		[Fact]
		public async Task WorkstreamFolderTiffAndNamedFoldersAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("ws", "C", "/out"));
			// This bit is set before the screen loads, so the end of the test can show that the
			// TIFF switch leaves it alone.
			Assert.True(_minilabs.SetOption("ws", MinilabOption.VerifyPrinted));
			var view = new WorkstreamViewData();
			await Select(view, "C", "ws");
			// The view's folder starts as the folder given to AddMinilab.
			Assert.Equal("/out", view.Folder);
			view.Folder = "/zbe";
			view.WriteTiff = true;
			view.NewShortName = "a";
			view.NewPath = "/zbe/a";
			// AddFolder takes the pending NewShortName and NewPath and returns true when the pair
			// is added.
			Assert.True(view.AddFolder());
			view.NewShortName = "b";
			view.NewPath = "/zbe/b";
			Assert.True(view.AddFolder());
			// Folders are deleted by short name, so a second "a" is refused.
			view.NewShortName = "a";
			view.NewPath = "/zbe/c";
			Assert.False(view.AddFolder());
			// First is the "a" folder, so deleting it leaves only "b", which is what the stored
			// list shows.
			view.SelectedFolder = view.Folders.First();
			Assert.True(view.DeleteSelectedFolder());

			// These settings are read by output name, not by id.
			var stored = ((IWorkStreamData)new WorkStreamData()).WorkstreamAllSettings("ws");
			Assert.Equal("/zbe", stored.Folder);
			Assert.True(stored.WriteTiff);
			Assert.Equal(new[] { "b:/zbe/b" }, stored.folderDatas.Select(p => p.ShortName + ":" + p.Path));
			// Turning TIFF on and off keeps the output's other option bits.
			view.WriteTiff = false;
			Assert.False(((IWorkStreamData)new WorkStreamData()).WorkstreamAllSettings("ws").WriteTiff);
			Assert.True(_minilabs.HasOption("ws", MinilabOption.VerifyPrinted));
		}

		[Fact]
		public async Task WalletIsAttachedAndItsPagesAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("wallet", "T", "/out"));
			// This second output, given one channel, is the one the wallet gets attached to; its
			// channel P4 becomes what the wallet's pages can use.
			Assert.True(_minilabs.AddMinilab("net", "N", "/out"));
			((IChannnel)new ChannelsData()).AddRows(new Dictionary<string, string> { { "P4", "4x6" } }, "net");
			IWalletData wallets = new WalletData();
			var view = new WalletSetupViewData();
			await Select(view, "T", "wallet");
			// A fresh wallet is attached to nothing, and the outputs offered for attaching include
			// net.
			Assert.Null(view.AttachedName);
			Assert.Contains(view.Outputs, p => p.Name == "net");

			// AttachAsync stores the link, and Channels then holds the attached output's channels.
			Assert.True(await view.AttachAsync("net"));
			Assert.Equal("net", wallets.GetAttachedMinilab("wallet").Name);
			Assert.Equal(new[] { "P4" }, view.Channels);

			// NewPage adds an unsaved page to Pages and selects it. The edits below go to that
			// selected page until SavePageAsync stores it.
			view.NewPage();
			var page = view.SelectedPage;
			page.PageName = "4 up";
			page.Channel = "P4";
			page.ProdWidth = 2.5;
			page.ProdHeight = 3.5;
			page.Columns = 2;
			page.Rows = 2;
			page.IsPortrait = true;
			Assert.True(await view.SavePageAsync());
			var stored = await wallets.GetWalletPageAsync(page.Id);
			// Only some fields are compared; the casts make the tuple's types match the nullable
			// fields of the stored row.
			Assert.Equal(("4 up", "P4", (double?)2.5, 2, (bool?)true), (stored.PageName, stored.Channel, stored.ProdWidth, stored.Rows, stored.IsPortrait));

			// Page names are the wallet's channels: a second page with the same name is refused,
			// and a page never saved only leaves the list. (Deleting a stored page asks about its
			// formats in a WPF MessageBox, which Mono cannot load.)
			view.NewPage();
			view.SelectedPage.PageName = "4 up";
			Assert.False(await view.SavePageAsync());
			Assert.True(await view.DeletePageAsync());
			Assert.Equal(new[] { page }, view.Pages);
			// The store still holds just the first page's name as the wallet's channel.
			Assert.Equal(new[] { "4 up" }, await wallets.WalletChannelsAsync("wallet"));
		}

		[Fact]
		public async Task RenamedWalletPageKeepsItsFormats()
		{
			// The wallet's formats are stored under its page names (its channels).
			Assert.True(_minilabs.AddMinilab("wallet", "T", "/out"));
			var view = new WalletSetupViewData();
			await Select(view, "T", "wallet");
			view.NewPage();
			view.SelectedPage.PageName = "Wallet 8";
			Assert.True(await view.SavePageAsync());
			// A format is stored against the channel Wallet 8 directly through the channel data
			// class.
			var format = new List<JobOption> { new JobOption { Option = new KeyValuePair<string, string>("Format", "Wallet"), Source = "I" } };
			await ((IMinilabChannel)new MinilabChannelData()).AddRowSourceMinilabChannelAsync(format, "wallet", "Wallet 8", null, null, null, null);
			// Renaming the saved page and saving again must move that format's channel to the new
			// name. The query below checks this on the wallet's single channel row.
			view.SelectedPage.PageName = "Wallet 9";
			Assert.True(await view.SavePageAsync());
			using (var ent = new OM2020Entities())
				Assert.Equal("Wallet 9", ent.MinilabChannels.Single(c => c.Minilab.Name == "wallet").Channel);
		}

		[Fact]
		public async Task FrontlineSettingsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("front", "L", "/out"));
			var backprint = await AddBackprint("Std");
			var view = new FrontlineViewData();
			await Select(view, "L", "front");
			view.SelectedBackprint = backprint;
			view.RemoveOrder = true;
			// This screen takes the size as a decimal.
			view.MaxImageSize = 12.5m;

			// The read returns true when the output has a settings row and hands each value back
			// through an out parameter; the third value is not checked.
			Assert.True(((IFrontlineData)new FrontlineData()).FrontlineAllSettings("front", out var backprintId, out var remove,
				out _, out var maxImageSize));
			Assert.Equal(backprint, backprintId);
			Assert.Equal(true, remove);
			Assert.Equal(12.5m, maxImageSize);

			// After a rename on the outputs page the screen takes the new name and saves under it.
			Assert.True(_minilabs.RenameMinilab("front", "Front 2"));
			// The same view is reused, and selecting the new name moves it to that output.
			await Select(view, "L", "Front 2");
			view.RemoveOrder = false;
			Assert.True(((IFrontlineData)new FrontlineData()).FrontlineAllSettings("Front 2", out _, out remove, out _, out _));
			Assert.Equal(false, remove);
		}

		[Fact]
		public async Task RoesAddressesAndOptionsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("roes", "O", "/out"));
			var view = new RoesViewData();
			await Select(view, "O", "roes");
			// The temp folder starts as the output's folder.
			Assert.Equal("/out", view.TempFolder);
			view.ServerUrl = "http://roes.example/bridge";
			view.LabId = "lab7";
			view.UserName = "user";
			view.ServerPassword = "secret";
			view.IsTest = true;
			view.ImageLocal = "/images";
			view.ImageUrl = "http://images.example/";
			view.ImageUser = "iuser";
			view.ImagePassword = "ipass";
			view.IsRalrenoImage = true;
			view.TempFolder = "/tmp/roes";
			view.MaxImageSize = 20;

			var stored = await ((IRoesOrbData)new RoesOrbData()).RoesOrbAllSettingsAsync("roes");
			// The nine text fields are compared as one array, in the order they were set above.
			Assert.Equal(
				new[] { "http://roes.example/bridge", "lab7", "user", "secret", "/images", "http://images.example/", "iuser", "ipass", "/tmp/roes" },
				new[] { stored.ServerUrl, stored.LabId, stored.UserName, stored.ServerPassword, stored.ImageLocal, stored.ImageUrl, stored.ImageUser, stored.ImagePassword, stored.TempFolder });
			Assert.Equal(true, stored.IsTest);
			Assert.Equal(true, stored.IsRalrenoImage);
			Assert.Equal(20, stored.MaxImageSize);
		}

		[Fact]
		public async Task D700ConnectorSettingsAreSaved()
		{
			Assert.True(_minilabs.AddMinilab("sld", "7", "/out"));
			var view = new D700ConnectorViewData();
			await Select(view, "7", "sld");
			// The index setting is null until one is chosen.
			Assert.Null(view.IndexEnum);
			view.Folder = "/sld";
			view.UseSurface = true;
			view.HoldAutoprint = true;
			view.IndexEnum = OrderIndexEnum.LastOnly;

			// The four out values are checked together as one tuple.
			Assert.True(((ID700ConnectorData)new D700ConnectorData()).D700ConnectorAllSettings("sld", out var folder,
				out var useSurface, out var indexEnum, out var holdAutoprint));
			Assert.Equal(("/sld", true, (OrderIndexEnum?)OrderIndexEnum.LastOnly, true), (folder, useSurface, indexEnum, holdAutoprint));

			// These flags are kept as option bits on the output. After HoldAutoprint is turned off
			// the UseOrder bit is clear, while the UseSurface bit set earlier stays.
			view.HoldAutoprint = false;
			Assert.False(_minilabs.HasOption("sld", MinilabOption.UseOrder));
			Assert.True(_minilabs.HasOption("sld", MinilabOption.UseSurface));
		}
	}
}
