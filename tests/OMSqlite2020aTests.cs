/*
 * Drives the OMSqlite2020a data classes against a freshly built database and checks the rows left
 * behind through OM2020Entities. The covered areas are the build and maintenance checks; adding,
 * renaming and deleting outputs of every type code with their channels and settings rows; option
 * bits; backprints and business names; categories and format matching; wallet attachment and
 * pages; and index-print layouts. Backup and restore through Sql2SqlCopy are covered too,
 * including a damaged backup. Outputs are created by name and later addressed by id through Id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using OMInterfaces.Interfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test gets its own DataDirectory with an OM2020a.db built by BuildOm2020a from the
	/// shipped BuildOM2020a.sql. The tests share the process-wide DataDirectory, so they stay in
	/// this one class and run one after another.
	/// </summary>
	public class OMSqlite2020aTests : TempDatabase
	{
		/// <summary>
		/// One MinilabData serves every test for adding, renaming, deleting and flagging outputs.
		/// </summary>
		private readonly IMinilab _minilabs = new MinilabData();

		/// <summary>
		/// Sums the per-type settings tables, so one number shows whether adding outputs created
		/// their settings rows and whether deleting removed them.
		/// </summary>
		private static int DetailRows(OM2020Entities e)
		{
			return e.Agfas.Count() + e.DP2.Count() + e.EpsonDpofs.Count() + e.Frontlines.Count() + e.FujiC8.Count()
				+ e.FujiFcims.Count() + e.FujiJobs.Count() + e.FujiPics.Count() + e.FujiPicProes.Count() + e.HotFolders.Count()
				+ e.NoritsuHFs.Count() + e.NoritsuNets.Count() + e.Pdfs.Count() + e.PdfPresses.Count() + e.RoesOrbs.Count()
				+ e.Wallets.Count() + e.WinPrinters.Count();
		}

		[Fact]
		public void BuiltDatabaseHasVersionTablesAndPassesChecks()
		{
			Assert.Equal("2020a", BuildOm2020a.GetDbVersion(_db));
			Assert.StartsWith("ok", BuildOm2020a.IntegrityCheck(_db));
			// The build script yields 41 tables.
			Assert.Equal(41, BuildOm2020a.ListTables(_db).Count);
			Assert.True(BuildOm2020a.VacuumDb(_db));

			// A text file with a .db name must not pass the integrity check.
			var notADb = Path.Combine(_dir, "junk.db");
			File.WriteAllText(notADb, "this is not a database file, just some text long enough");
			Assert.DoesNotContain("ok", BuildOm2020a.IntegrityCheck(notADb));
			// A missing script file makes BuildDb throw a plain Exception with this exact message.
			var ex = Assert.Throws<Exception>(() => new BuildOm2020a(Path.Combine(_dir, "none.sql"), notADb).BuildDb());
			Assert.Equal("Missing sql data file", ex.Message);
		}

		[Fact]
		public void OutputOfEachKindIsAddedRenamedAndDeletedWithItsChannels()
		{
			IChannnel channels = new ChannelsData();
			INoritsuHotFolder hotFolder = new NoritsuHfData();
			// One character per output type code, 17 in all; each becomes an output "out X" with
			// two channels and is then renamed.
			const string kinds = "NHABJFPRDWZLTS2OC";
			foreach (var kind in kinds.Select(k => k.ToString()))
			{
				Assert.True(_minilabs.AddMinilab("out " + kind, kind, "/out/" + kind));
				// AddRows returns how many channel rows it stored, here 2.
				Assert.Equal(2, channels.AddRows(new Dictionary<string, string> { { "P4", "4x6" }, { "P5", "5x7" } }, "out " + kind));
				Assert.True(_minilabs.RenameMinilab("out " + kind, "renamed " + kind));
			}
			// Q is not an accepted type code, so the add is refused.
			Assert.False(_minilabs.AddMinilab("bad", "Q", "/out"));
			// Renaming onto a name already in use is refused.
			Assert.False(_minilabs.RenameMinilab("renamed N", "renamed H"));
			// Two width values are stored for the hot-folder output, checked as two
			// NoritsuHFWidths rows below.
			Assert.True(hotFolder.SetNhfPaperLists("renamed H", 1, 1, new List<int> { 89, 102 }));
			// Channels follow the rename, so they are found under the new output name.
			Assert.Equal(new[] { "P4", "P5" }, channels.GetMlChannels("renamed D").Select(c => c.Channel));
			using (var ent = new OM2020Entities())
			{
				Assert.Equal(kinds.Length, ent.Minilabs.Count());
				// One fewer than the 17 outputs, so one of these types adds no row to the summed
				// tables.
				Assert.Equal(kinds.Length - 1, DetailRows(ent));
				Assert.Equal(2, ent.NoritsuHFWidths.Count());
			}

			// Deleting every output must also clear its channels, settings rows, surfaces and
			// widths, leaving a total of zero.
			foreach (var kind in kinds)
				Assert.True(_minilabs.DeleteMinilab("renamed " + kind));
			using (var ent = new OM2020Entities())
			{
				Assert.Equal(0, ent.Minilabs.Count() + ent.Channels.Count() + DetailRows(ent)
					+ ent.NoritsuHFSurfaces.Count() + ent.NoritsuHFWidths.Count());
			}
		}

		[Fact]
		public async Task OptionsAreSetAndReadPerOutput()
		{
			Assert.True(_minilabs.AddMinilab("pdf", "A", "/out"));
			Assert.True(_minilabs.SetOption("pdf", MinilabOption.VerifyPrinted));
			Assert.True(_minilabs.SetOption("pdf", MinilabOption.SortEnable));
			Assert.True(_minilabs.RemoveOption("pdf", MinilabOption.SortEnable));
			Assert.True(_minilabs.HasOption("pdf", MinilabOption.VerifyPrinted));
			// The async form reports false for an option that was set and then removed.
			Assert.False(await _minilabs.HasOptionAsync("pdf", MinilabOption.SortEnable));
			// An empty name gives null rather than false, so the nullable result tells an unknown
			// output from an unset option.
			Assert.Null(await _minilabs.HasOptionAsync("", MinilabOption.SortEnable));
			Assert.False(_minilabs.SetOption("nobody", MinilabOption.VerifyPrinted));

			// The PDF options share the output's option bits and replace only their own.
			IPdfData pdf = new PdfData();
			// Each PDF SetOption replaces all PDF bits: after three calls only PDFbarText remains,
			// while VerifyPrinted, set through MinilabData, survives.
			Assert.True(pdf.SetOption("pdf", PdfOption.PDFbarcode | PdfOption.PDFaddRef));
			Assert.Equal(PdfOption.PDFbarcode | PdfOption.PDFaddRef, (await pdf.PdfAllSettings("pdf")).Options);
			Assert.True(pdf.SetOption("pdf", PdfOption.PDFbarText | PdfOption.forceqty | PdfOption.collate));
			Assert.Equal(PdfOption.PDFbarText | PdfOption.forceqty | PdfOption.collate, (await pdf.PdfAllSettings("pdf")).Options);
			Assert.True(pdf.SetOption("pdf", PdfOption.PDFbarText));
			Assert.Equal(PdfOption.PDFbarText, (await pdf.PdfAllSettings("pdf")).Options);
			Assert.True(_minilabs.HasOption("pdf", MinilabOption.VerifyPrinted));

			Assert.True(_minilabs.SetFolder(Id("pdf"), "/new"));
			Assert.Equal("/new", _minilabs.GetFolder(Id("pdf")));

			// A hot-folder flag on an output without its settings row adds the row.
			Assert.True(_minilabs.AddMinilab("plain", "C", "/out"));
			INoritsuHotFolder hotFolder = new NoritsuHfData();
			// The call returns false here, yet the flag reads back as true on the new settings
			// row.
			Assert.False(hotFolder.SetBool("CMSFlag", "plain", true));
			Assert.Equal(true, hotFolder.NoritsuHFAllSettings("plain").cmsflag);
		}

		[Fact]
		public async Task BackprintsAndBusinessNamesAreKept()
		{
			IBackprintsSetData backprints = new BackPrints();
			var id = Guid.NewGuid();
			// The record returned carries the id passed in.
			Assert.Equal(id, (await backprints.AddBackprintAsync(id, "Std", true, true, 1, 2, "a", "b", "c", "d", "yyMMdd", "")).Id);
			// Adding again with the same id replaces the row, so a single backprint remains with
			// the second name and flags.
			await backprints.AddBackprintAsync(id, "Date only", true, false, 1, 2, "a", "b", "c", "d", "yyMMdd", "");
			var stored = Assert.Single(await backprints.GetBackprints());
			Assert.Equal("Date only", stored.Name);
			Assert.True(stored.Line1Enabled);
			Assert.False(stored.Line2Enabled);

			Assert.True(_minilabs.AddMinilab("net", "N", "/out"));
			INoritsuNet net = new NoritsuNetData();
			// The network output's settings hold the backprint's id.
			Assert.True(net.SetBackprint(Id("net"), id));
			Assert.Equal(id, (await net.NoritsuNetAllSettings(Id("net"))).Backprintid);
			Assert.True(backprints.DeleteBackprint(id));
			// A second delete of the same id reports false.
			Assert.False(backprints.DeleteBackprint(id));

			IBusinessName names = new BusinessNameData();
			// A 250-character name is stored cut to 200, and the short name comes back 40
			// characters long.
			Assert.True(names.AddName(new string('x', 250), "B1", out var enabled));
			Assert.True(enabled);
			var name = Assert.Single(names.GetBusinessnames());
			Assert.Equal(200, name.Name.Length);
			Assert.Equal(40, name.ShortName.Length);
			Assert.True(names.SetIsEnabled(name.ID, false));
			// A second add with the same B1 keeps a single row and reports it not enabled, as it
			// was just disabled.
			names.AddName("Other", "B1", out enabled);
			Assert.False(enabled);
			Assert.Single(names.GetBusinessnames());
			// Delete removes every business name; with none left, a second call reports false.
			Assert.True(names.Delete());
			Assert.False(names.Delete());
		}

		[Fact]
		public async Task CategoriesAndFormatsAreStoredAndMatched()
		{
			ICategories categories = new CategoriesData();
			// A new database comes with the Border and Surface categories.
			Assert.Equal(new[] { "Border", "Surface" }, categories.Categories().OrderBy(c => c));
			Assert.True(categories.AddCategory("Size", "Print size"));
			// Adding an existing category is refused.
			Assert.False(categories.AddCategory("Size", "Print size"));
			Assert.Equal(new[] { "Print size" }, categories.CategoriesText("Size"));
			Assert.True(categories.DeleteCategory("Border"));
			Assert.DoesNotContain("Border", categories.Categories());

			Assert.True(_minilabs.AddMinilab("net", "N", "/out"));
			IMinilabChannel minilabChannels = new MinilabChannelData();
			IFormat formats = new FormatData();
			// Source defaults to "I"; the Border option below passes "T".
			JobOption Option(string spec, string value, string source = "I") =>
				new JobOption { Option = new KeyValuePair<string, string>(spec, value), Source = source };
			// A format of Format 4x6 and Surface Glossy on channel P4 of "net"; success is
			// reported with an empty error string.
			var (channelId, error) = await minilabChannels.AddRowSourceMinilabChannelAsync(
				new List<JobOption> { Option("Format", "4x6"), Option("Surface", "Glossy") }, "net", "P4", null, null, null, null);
			Assert.Equal("", error);
			Assert.True(minilabChannels.IsFormatAssigned("4x6"));

			var job = new List<JobOption> { Option("Format", "4x6"), Option("Surface", "Glossy"), Option("Border", "None", "T") };
			// The job matches the stored format: its two stored options are marked selected, and
			// the extra Border option is not.
			Assert.Equal(channelId, await formats.FormatIdAsync(job));
			Assert.True(job[0].IsSelected && job[1].IsSelected);
			Assert.False(job[2].IsSelected);
			// A job with only some of the format's options gets Guid.Empty.
			Assert.Equal(Guid.Empty, await formats.FormatIdAsync(new List<JobOption> { Option("Format", "4x6") }));

			// Deleting the format leaves 4x6 unassigned and no Formats rows.
			Assert.True(await minilabChannels.DeleteFormatAsync(channelId));
			Assert.False(minilabChannels.IsFormatAssigned("4x6"));
			using (var ent = new OM2020Entities())
				Assert.Equal(0, ent.Formats.Count());
		}

		[Fact]
		public async Task WalletIsAttachedToAnOutputAndDetached()
		{
			Assert.True(_minilabs.AddMinilab("wallet", "T", "/out"));
			Assert.True(_minilabs.AddMinilab("net", "N", "/out"));
			Assert.True(_minilabs.AddMinilab("epson", "S", "/out"));
			IWalletData wallets = new WalletData();
			// The result pairs the newly attached output's id with the previously attached one:
			// null the first time, then net's id.
			Assert.Equal((Id("net"), (Guid?)null), await wallets.SetAttachedMinilabAsync("wallet", "net"));
			Assert.Equal((Id("epson"), Id("net")), await wallets.SetAttachedMinilabAsync("wallet", "epson"));
			var settings = await wallets.GetWalletDataAsync("wallet");
			Assert.True(settings.isAttached);
			Assert.Equal("epson", settings.minilabName);

			var page = new WalletViewData { Id = Guid.NewGuid(), PageName = "4 up", Rows = 2, Columns = 2 };
			// A new page reports (success, no rename), and its name becomes the wallet's only
			// channel.
			Assert.Equal((true, false), await wallets.SetWalletPageAsync(Id("wallet"), page));
			Assert.Equal(new[] { "4 up" }, await wallets.WalletChannelsAsync("wallet"));

			// Deleting the wallets of an output detaches the wallets attached to it and drops their pages.
			Assert.False(_minilabs.DeleteWallets("wallet"));
			Assert.True(_minilabs.DeleteWallets("epson"));
			Assert.Null(wallets.GetAttachedMinilab("wallet"));
			Assert.Empty(await wallets.WalletChannelsAsync("wallet"));

			// Deleting the attached output leaves the wallet, detached.
			await wallets.SetAttachedMinilabAsync("wallet", "net");
			// Deleting the attached output keeps the wallet but leaves it detached.
			Assert.True(_minilabs.DeleteMinilab("net"));
			Assert.False((await wallets.GetWalletDataAsync("wallet")).isAttached);
		}

		[Fact]
		public async Task IndexPrintLayoutsFollowTheirOutputAndARestoredLogoKeepsItsFile()
		{
			IIndexPrint indexPrints = new IndexPrintData();
			Assert.True(_minilabs.AddMinilab("net", "N", "/out"));
			Assert.True(_minilabs.AddMinilab("epson", "S", "/out"));
			// One index layout per output, each recorded with the output's id and type code.
			await indexPrints.AddIndexPrint(Guid.NewGuid(), Id("net"), "N", "index", "P4", 6, 4, false, null);
			await indexPrints.AddIndexPrint(Guid.NewGuid(), Id("epson"), "S", "index", "P4", 6, 4, false, null);
			Assert.Equal(2, (await indexPrints.GetIndexPrintSettingsAsync()).Count);
			// A deleted output's layout leaves the list, and a renamed output shows its new name.
			Assert.True(_minilabs.DeleteMinilab("epson"));
			Assert.True(_minilabs.RenameMinilab("net", "noritsu"));
			Assert.Equal(new[] { "noritsu" }, (await indexPrints.GetIndexPrintSettingsAsync()).Select(p => p.MinilabName));

			await indexPrints.AddLogo("logo", "shop.png", new byte[] { 1 });
			var backup = Path.Combine(_dir, "logo.om7backup");
			Assert.Equal((true, ""), new Sql2SqlCopy().ConvertDb(_db, backup, true));
			await indexPrints.AddLogo("logo", "new.png", new byte[] { 2 });
			Assert.Equal((true, ""), new Sql2SqlCopy().ConvertDb(backup, _db, false));
			using (var ent = new OM2020Entities())
				Assert.Equal(("shop.png", (byte)1), (ent.Logos.Single().FileName, ent.Logos.Single().Image[0]));
		}

		[Fact]
		public async Task SettingsAreBackedUpAndRestoredThroughSql2SqlCopy()
		{
			Assert.True(_minilabs.AddMinilab("pdf", "A", "/out"));
			Assert.True(_minilabs.AddMinilab("job", "J", "/out"));
			IChannnel channels = new ChannelsData();
			Assert.Equal(1, channels.AddRows(new Dictionary<string, string> { { "P4", "4x6" } }, "job"));
			IPdfPagesData pages = new PdfPagesData();
			// A 4 by 6 page in inches is saved and then linked to the pdf output.
			Assert.True(pages.SavePage(4.0, 6.0, null, "in"));
			var pageId = pages.GetPages().Single().Id;
			Assert.True(pages.SetPage("pdf", pageId, true));
			var optionId = Guid.NewGuid();
			using (var ent = new OM2020Entities())
			{
				// No data class adds print options: they come with Fuji job set-ups.
				ent.PrintingOrderOptions.Add(new PrintingOrderOption { PrintOrdOptID = optionId, Id = "7", Text = "Glossy" });
				ent.FujiJobSurfaces.Add(new FujiJobSurface { Id = Guid.NewGuid(), MinilabId = Id("job"), Printorderoptid = optionId, Surface = "G" });
				// A minilab channel with no formats is copied all the same.
				ent.MinilabChannels.Add(new MinilabChannel { Id = Guid.NewGuid(), MinilabId = Id("job"), Channel = "P5" });
				ent.SaveChanges();
			}
			ISettingsDataBackup settings = new SettingsDataBackup();
			// UserName and Theme are stored before the backup; Theme is changed to light
			// afterwards.
			Assert.True(await settings.SetAllSettingsAsync(new Dictionary<string, string> { { "UserName", "lab" }, { "Theme", "dark" } }));

			var backup = Path.Combine(_dir, "settings.om7backup");
			Assert.Equal((true, ""), new Sql2SqlCopy().ConvertDb(_db, backup, true));

			_minilabs.DeleteMinilab("pdf");
			_minilabs.DeleteMinilab("job");
			Assert.True(pages.DeletePage(new List<Guid> { pageId }));
			await settings.SetAllSettingsAsync(new Dictionary<string, string> { { "Theme", "light" } });

			Assert.Equal((true, ""), new Sql2SqlCopy().ConvertDb(backup, _db, false));
			// GetAllSettings(false) returns Theme only, restored to dark; UserName is read through
			// GetUserName.
			Assert.Equal(new Dictionary<string, string> { { "Theme", "dark" } }, settings.GetAllSettings(false));
			Assert.Equal("lab", settings.GetUserName());
			using (var ent = new OM2020Entities())
			{
				Assert.Equal(2, ent.Minilabs.Count());
				Assert.Equal("P4", ent.Channels.Single().Channel1);
				// The restored page link is found through the restored pdf output.
				Assert.Equal(pageId, ent.PdfPageLookups.Single(l => l.Pdf.Minilab.Name == "pdf").Page_id);
				Assert.Equal("Glossy", ent.FujiJobSurfaces.Single().PrintingOrderOption.Text);
				Assert.Equal("P5", ent.MinilabChannels.Single().Channel);
			}

			// A damaged backup is refused before the live tables are emptied.
			var bytes = File.ReadAllBytes(backup);
			// Every byte from offset 4096 on is overwritten, leaving the start of the file as it
			// was.
			for (var i = 4096; i < bytes.Length; i++)
				bytes[i] = 0x5A;
			File.WriteAllBytes(backup, bytes);
			// Restoring from the damaged file throws, and both restored outputs are still there
			// afterwards.
			Assert.ThrowsAny<Exception>(() => new Sql2SqlCopy().ConvertDb(backup, _db, false));
			using (var ent = new OM2020Entities())
				Assert.Equal(2, ent.Minilabs.Count());
		}
	}
}
