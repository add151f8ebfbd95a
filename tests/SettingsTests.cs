/*
 * Exercises the setup screens' view data over the database set up by TempDatabase. Each test
 * writes through one view-data object, then builds a fresh one and shows the value came back from
 * AppSettings or the database. Outputs added through MinilabData feed the colour profile, index
 * print and output picker tests. OutputSelectViewData lists stored outputs and builds channel
 * arguments from the choice. OutputItem selection raises static events that a test must
 * unsubscribe from afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ImageInterfaces.IccProfiles;
using MainSettings.BusinessNames;
using MainSettings.DataContextData;
using MainSettings.IccProfiles;
using MainSettings.IndexPrints;
using MainSettings.ViewData;
using OMInterfaces;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using OMInterfaces.Interfaces;
using OMInterfaces.MinilabInterfaces;
using OMSettings;
using OMSqlite2020a;
using OutputData;
using OutputData.OutputSelect;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The settings screens' view data that runs without WPF (049 OutputData, 030 MainSettings,
	/// 034 OMSettings), over a fresh OM2020a.db. AppSettings and DataDirectory are process-wide,
	/// so these run with the other setup screen tests, one at a time.
	/// </summary>
	[Collection("Setup screens database")]
	public class SettingsTests : TempDatabase
	{
		/// <summary>
		/// Outputs added here are the rows the view data below looks up by name.
		/// </summary>
		private readonly IMinilab _minilabs = new MinilabData();

		[Fact]
		public void MainSettingsAreKeptInAppSettingsAndReadBack()
		{
			var first = new MainSettingsViewData();
			var changed = new List<string>();
			// Names of the properties raised while setting values are collected so the
			// AutoPrintSelected notification can be checked.
			first.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			first.RalrenoFolder = "/orders";
			first.LabName = "Corner Lab";
			first.AutoPrint = true;
			first.AutoPrintAll = true;
			// Read back below, AutoPrintAll is false after AutoPrintSelected was set following it.
			first.AutoPrintSelected = true;
			first.ShowDays = 5;
			// Set directly so the asserts can show the sort choices add their bits on top of
			// SplitJobs.
			AppSettings.MinilabOption = MinilabOption.SplitJobs;
			first.SortingDate = ImageSortingDate.SortNewest;
			first.SortingDirection = ImageSortingDirection.SortReverse;

			var second = new MainSettingsViewData();
			Assert.Equal("/orders", second.RalrenoFolder);
			Assert.Equal("Corner Lab", AppSettings.LabName);
			Assert.True(second.AutoPrint);
			Assert.False(second.AutoPrintAll);
			Assert.Equal(5, second.ShowDays);
			Assert.Contains(nameof(MainSettingsViewData.AutoPrintSelected), changed);
			// The sort choices change only their own bits of the option.
			Assert.Equal(MinilabOption.SplitJobs | MinilabOption.SortNewest | MinilabOption.SortReverse, AppSettings.MinilabOption);
			// SortFile replaces the SortNewest bit and SortAscending clears SortReverse, leaving
			// SplitJobs with SortFile.
			second.SortingDate = ImageSortingDate.SortFile;
			second.SortingDirection = ImageSortingDirection.SortAscending;
			Assert.Equal(MinilabOption.SplitJobs | MinilabOption.SortFile, AppSettings.MinilabOption);

			// The output types chosen are kept with the settings and tick the type window.
			OutDataMvm.MinilabTypes = null;
			// A null type string is stored as an empty string.
			Assert.Equal("", OutDataMvm.MinilabTypes);
			// The type string is kept as AppSettings.MinilabBrand, and a fresh
			// MinilabSetupViewData ticks the three boxes asserted next.
			OutDataMvm.MinilabTypes = "NZI";
			Assert.Equal("NZI", AppSettings.MinilabBrand);
			var types = new MinilabSetupViewData();
			Assert.True(types.NoritsuChecked && types.HotFolderChecked && types.IgnoreChecked);
			Assert.False(types.PdfChecked);
			types.PdfChecked = true;
			// Ticking Pdf here leaves MiniLabType at "NZI".
			Assert.Equal("NZI", types.MiniLabType);
		}

		[Fact]
		public void BusinessNamesAndCategoriesAreSavedAndReadBack()
		{
			// Rows are added through the IBusinessName interface, and BusinessNamesView then loads
			// them.
			IBusinessName names = new BusinessNameData();
			names.AddName("Corner Shop Limited", "C1", out _);
			names.AddName("Mall Kiosk", "M2", out _);
			var view = new BusinessNamesView();
			var relayed = 0;
			// Counts the PropertyChanged events the view relays from its rows.
			view.PropertyChanged += (s, e) => relayed++;
			var shop = view.Businessnames.Single(p => p.Code == "C1");
			shop.ShortName = "Corner";
			// Each of the two edits is stored and relayed once, which gives the count of 2
			// asserted below.
			shop.IsSelected = false;

			var again = new BusinessNamesView().Businessnames.Single(p => p.Code == "C1");
			Assert.Equal("Corner", again.ShortName);
			Assert.False(again.IsSelected);
			// The row that was not edited reads back as selected.
			Assert.True(new BusinessNamesView().Businessnames.Single(p => p.Code == "M2").IsSelected);
			Assert.Equal(2, relayed);

			// Once the rows are gone a write is refused and the shown value stays.
			Assert.True(view.DeleteAll());
			// The row is gone after DeleteAll, so the write is refused and ShortName keeps
			// "Corner".
			again.ShortName = "Gone";
			Assert.Equal("Corner", again.ShortName);
			Assert.Empty(view.Businessnames);

			// The flag is cleared first so the assert at the end shows AddCategoriesText set it.
			AppSettings.CategoriesChanged = false;
			var categories = new CategoriesView { SelectedCategory = "Border" };
			Assert.Contains("Surface", categories.Categories);
			Assert.True(categories.AddCategoriesText("Frame"));
			// A new CategoriesView reads the added category back.
			Assert.Contains("Frame", new CategoriesView { SelectedCategory = "Border" }.CategoriesText);
			Assert.True(AppSettings.CategoriesChanged);
		}

		[Fact]
		public async Task ColourProfileAndIndexPrintChoiceOfAnOutputAreSavedAndReadBack()
		{
			// AddMinilab takes a name, a type letter and a folder, and returns true when the row
			// is added.
			Assert.True(_minilabs.AddMinilab("noritsu", "N", "/out"));
			var icc = new IccProfilesViewData { MinilabName = "noritsu" };
			icc.UseProfile = ProfileOption.File;
			icc.ProfileUri = "/profiles/lab.icc";
			icc.AddProfile = true;
			// A new object for the same output reads all four settings back.
			var iccAgain = new IccProfilesViewData { MinilabName = "noritsu" };
			Assert.Equal(ProfileOption.File, iccAgain.UseProfile);
			Assert.True(iccAgain.IsFile);
			Assert.Equal("/profiles/lab.icc", iccAgain.ProfileUri);
			Assert.True(iccAgain.AddProfile);
			// An output that is not stored keeps nothing.
			var unknown = new IccProfilesViewData { MinilabName = "nobody" };
			unknown.UseProfile = ProfileOption.sRgb;
			// An output name with no stored row keeps nothing, so the profile option reads back as
			// None.
			Assert.Equal(ProfileOption.None, unknown.UseProfile);

			var index = await LoadIndexChoice("noritsu");
			// Setting the choice stores it, and a fresh load returns it.
			index.SelectedIndexEnum = OrderIndexEnum.FirstAndLast;
			Assert.Equal(OrderIndexEnum.FirstAndLast, (await LoadIndexChoice("noritsu")).SelectedIndexEnum);

			// The logo page stores each new logo under the name "logo"; the index print uses its file.
			IIndexPrint logos = new IndexPrintData();
			await logos.AddLogo("logo", "/logos/old.png", new byte[] { 1 });
			// A second logo stored under the same name replaces the first, so one logo remains and
			// it has the new file.
			await logos.AddLogo("logo", "/logos/new.png", new byte[] { 2 });
			Assert.Equal("/logos/new.png", (await logos.GetLogos()).Single().FileName);
		}

		private static async Task<IndexPrintOutputViewData> LoadIndexChoice(string minilabName)
		{
			var viewData = new IndexPrintOutputViewData();
			var loaded = new TaskCompletionSource<bool>();
			// Setting MinilabName starts a load that finishes by raising
			// SelectedIndexPrintSetting. Subscribing first means that event cannot be missed.
			viewData.PropertyChanged += (s, e) => { if (e.PropertyName == "SelectedIndexPrintSetting") loaded.TrySetResult(true); };
			viewData.MinilabName = minilabName;
			// Assert.Same proves the load finished before the 20 second limit.
			Assert.Same(loaded.Task, await Task.WhenAny(loaded.Task, Task.Delay(20000)));
			return viewData;
		}

		[Fact]
		public async Task OutputPickerOffersStoredChannelsOrATypedChannel()
		{
			Assert.True(_minilabs.AddMinilab("noritsu", "N", "/n"));
			Assert.True(_minilabs.AddMinilab("empty", "N", "/e"));
			Assert.True(_minilabs.AddMinilab("pdf", "A", "/p"));
			// The IGNORE output has type "I" and is left out of the picker list.
			Assert.True(_minilabs.AddMinilab("IGNORE", "I", ""));
			// Only "noritsu" gets stored channels, so "empty" shows the typed-channel path.
			Assert.True(await ((ChannelInterfaces.IChannelData)new ChannelData()).SaveChannelsAsync(Id("noritsu"), new List<ChData>
			{
				new ChData("P4", "4x6", CheckOption.Duplex, 4, 6),
				new ChData("P5", "5x7", null, 5, 7)
			}));
			// IsPro is a process-wide setting and is set before the picker loads its outputs.
			AppSettings.IsPro = true;
			var picker = new OutputSelectViewData();
			// Reset loads the stored outputs, listed by name.
			await picker.Reset();
			Assert.Equal(new[] { "empty", "noritsu", "pdf" }, picker.Outputs.Select(p => p.Name));
			// The same OutputSetting object serves every later load, so this reference reflects
			// each load in turn.
			var setting = picker.OutputSetting;

			await picker.LoadOutputAsync(picker.Outputs.Single(p => p.Name == "noritsu"));
			Assert.Equal(2, setting.ChannelList.Count);
			// With stored channels nothing is typed, and assigning stays off until a channel is
			// chosen and ticked.
			Assert.False(setting.EditChannelVisible);
			Assert.False(setting.AssignEnabled);
			setting.SelectedChData = setting.ChannelList.Single(p => p.Channel == "P4");
			// P4 carries the Duplex option, so its check box shows.
			Assert.True(setting.CheckBoxVisible);
			setting.IsChecked = true;
			Assert.True(setting.AssignEnabled);
			var args = setting.GetChannelEventArgs();
			// The arguments carry the output's name and type with the chosen channel, its option
			// and its width of 4.
			Assert.Equal(("noritsu", "N", "P4", CheckOption.Duplex, 4.0), (args.MlName, args.MlType, args.Channel, args.Option, args.Width));
			setting.SelectedChData = setting.ChannelList.Single(p => p.Channel == "P5");
			// P5 has no option, so there is no check box and the arguments give None.
			Assert.False(setting.CheckBoxVisible);
			Assert.Equal(CheckOption.None, setting.GetChannelEventArgs().Option);

			// Without stored channels the channel is typed in; a pdf output takes none.
			await picker.LoadOutputAsync(picker.Outputs.Single(p => p.Name == "empty"));
			// With no stored channels, a typed channel is required before assigning is allowed.
			Assert.True(setting.EditChannelVisible);
			Assert.False(setting.AssignEnabled);
			setting.SelectedChannelText = "P9";
			Assert.True(setting.AssignEnabled);
			await picker.LoadOutputAsync(picker.Outputs.Single(p => p.Name == "pdf"));
			Assert.False(setting.EditChannelVisible);
			// A pdf output needs no channel, so assigning is allowed at once and the channel is
			// empty.
			Assert.True(setting.AssignEnabled);
			Assert.Equal(("pdf", ""), (setting.GetChannelEventArgs().MlName, setting.GetChannelEventArgs().Channel));
		}

		[Fact]
		public void SelectingAnOutputInTheTreeAnnouncesIt()
		{
			var group = new OMSettings.Output { Type = "I", OutputName = "Ignore" };
			var item = new OutputItem { Name = "IGNORE", Type = "I", MinilabId = Guid.NewGuid(), Parent = group };
			var touched = new List<object>();
			var announced = new List<OutputEventArgs>();
			// The handlers are kept in locals so the same delegates can be removed in finally,
			// because the events are static and would otherwise outlive this test.
			GetSelected.SelectedEvent onSelected = e => touched.Add(e.Object);
			OutputNameDelegate onName = (s, e) => announced.Add(e);
			GetSelected.selectedEvent += onSelected;
			OutputNameShare.nameSetting += onName;
			try
			{
				// Every IsSelected change, true or false, passes its object to selectedEvent,
				// which gives the list asserted below.
				item.IsSelected = true;
				item.IsSelected = false;
				group.IsSelected = true;
			}
			finally
			{
				GetSelected.selectedEvent -= onSelected;
				OutputNameShare.nameSetting -= onName;
			}

			Assert.Equal(new object[] { item, item, group }, touched);
			// Only an item becoming selected is announced to the setup screens.
			var only = Assert.Single(announced);
			Assert.Equal(("IGNORE", "I", item.MinilabId), (only.Name, only.MinilabType, only.MinilabId));
		}
	}
}
