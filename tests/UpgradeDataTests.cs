/*
 * Each test gets its own temp folder and fixed guids, because xUnit creates a new class instance
 * for every test. The constructor builds the target OM2020a.db, and a test builds and fills its
 * old database, runs the matching copy class, and checks the rows through Read2020a. Dispose
 * removes the folder, ignoring an IOException.
 */
using System;
using System.IO;
using System.Linq;
using OMSqlite2016a;
using OMSqlite2017a;
using OMSqlite2020a;
using UpgradeData;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Old databases are made in a temp folder: OM2016a.db from the BuildOM2016a.sql that 015 ships,
	/// OM2017a.db from the same tables with the columns 2017a added. Each is filled through its own
	/// entities, upgraded into a fresh OM2020a.db built by BuildOm2020a, and read back through
	/// OM2020Entities. Every context is given its file, so the shared DataDirectory is not used.
	/// </summary>
	public class UpgradeDataTests : IDisposable
	{
		/// <summary>
		/// Columns added to a 2016a-built file so that it matches what the 2017a context maps; the
		/// test runs this before adding any entities.
		/// </summary>
		private const string Add2017aColumns =
			"ALTER TABLE Minilabs ADD COLUMN PrintDpi decimal; ALTER TABLE FujiJobs ADD COLUMN ImageFolder nvarchar; " +
			"ALTER TABLE FujiPicProes ADD COLUMN tempFolder nvarchar; ALTER TABLE PdfPages ADD COLUMN marginLeft decimal; " +
			"ALTER TABLE PdfPages ADD COLUMN marginRight decimal; ALTER TABLE PdfPages ADD COLUMN marginTop decimal; " +
			"ALTER TABLE PdfPages ADD COLUMN marginBottom decimal;";

		private readonly string _dir;
		private readonly string _om2020a;
		/// <summary>
		/// These ids are used both for the rows inserted and for the lookups after the upgrade.
		/// </summary>
		private readonly Guid _backprint = Guid.NewGuid();
		private readonly Guid _first = Guid.NewGuid();
		private readonly Guid _printer = Guid.NewGuid();

		public UpgradeDataTests()
		{
			_dir = Path.Combine(Path.GetTempPath(), "upgrade_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_dir);
			_om2020a = Path.Combine(_dir, "OM2020a.db");
			new BuildOm2020a(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BuildOM2020a.sql"), _om2020a).BuildDb();
		}

		public void Dispose()
		{
			try { Directory.Delete(_dir, true); } catch (IOException) { }
		}

		/// <summary>
		/// Builds a 2016a database under the temp folder with the given file name; the 2017a test
		/// reuses this and then adds its columns.
		/// </summary>
		private string Build2016a(string name)
		{
			var file = Path.Combine(_dir, name);
			new BuildOm2016a(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BuildOM2016a.sql"), file).BuildDb();
			return file;
		}

		/// <summary>
		/// The caller disposes the context. Its connection points at this test's OM2020a.db, not at
		/// a DataDirectory.
		/// </summary>
		private OM2020Entities Read2020a()
		{
			var ent = new OM2020Entities();
			ent.Database.Connection.ConnectionString = DbInfo.GetSource(_om2020a);
			return ent;
		}

		[Fact]
		public void Upgrade2016aKeepsOutputsChannelsBackprintLinksAndPageNames()
		{
			var source = Build2016a("OM2016a.db");
			using (var old = new OM2016aEntities())
			{
				// The connection string is set before any Add or query, so the rows go into the
				// file just built.
				old.Database.Connection.ConnectionString = DbInfo.GetSource(source);
				old.Backprints.Add(new OMSqlite2016a.Backprint { id = _backprint, Name = "Studio", BPLine1Value = 2 });
				var agfa = new OMSqlite2016a.Minilab { MinilabId = _first, Name = "Agfa", MinilabType = "D", MaxFileSize = 2.5m };
				agfa.Agfa = new OMSqlite2016a.Agfa { MinilabId = _first, backprint_id = _backprint, dealer_name = "Lab" };
				agfa.Channels.Add(new OMSqlite2016a.Channel { id = Guid.NewGuid(), MinilabId = _first, channel1 = "P4", description = "4x6", sequence = 1 });
				old.Minilabs.Add(agfa);
				var printer = new OMSqlite2016a.Minilab { MinilabId = _printer, Name = "Printer", MinilabType = "W" };
				printer.WinPrinter = new OMSqlite2016a.WinPrinter { MinilabId = _printer, printer_name = "HP" };
				printer.WinPrinter.WinPrinterPages.Add(new OMSqlite2016a.WinPrinterPage { id = Guid.NewGuid(), MinilabId = _printer, name = "A4 glossy", printer_name = "HP", schemaNumber = 3 });
				old.Minilabs.Add(printer);
				var job = Guid.NewGuid();
				old.Minilabs.Add(new OMSqlite2016a.Minilab { MinilabId = job, Name = "Jobs", MinilabType = "J", FujiJob = new OMSqlite2016a.FujiJob { MinilabId = job, Printer = "F1" } });
				old.PrintingOrderOptions.Add(new OMSqlite2016a.PrintingOrderOption { PrintOrdOptID = Guid.NewGuid(), id = "9", text = "Matte" });
				old.SaveChanges();
			}

			// The 2016a tables have no FujiJob image folder, so the "/jobs/images" passed here
			// becomes its ImageFolder, checked below.
			Assert.True(new Sql2016a2Sql2020aCopy().ConvertDb(source, _om2020a, false, "/jobs/images", "/picpro"));

			using (var ent = Read2020a())
			{
				Assert.Equal(new[] { "Agfa", "Jobs", "Printer" }, ent.Minilabs.OrderBy(p => p.Name).Select(p => p.Name));
				var agfa = ent.Minilabs.Single(p => p.MinilabId == _first);
				Assert.Equal(_backprint, agfa.Backprint_id);
				// The 2.5m decimal comes back as 2.5 in the 2020a model.
				Assert.Equal(2.5, agfa.MaxFileSize);
				Assert.Equal("Lab", agfa.Agfa.Dealer_name);
				Assert.Equal("Studio", ent.Backprints.Single().Name);
				Assert.Equal("P4", agfa.Channels.Single().Channel1);
				var page = ent.WinPrinterPages.Single();
				Assert.Equal(("A4 glossy", "HP", 3), (page.Name, page.Printer_name, page.SchemaNumber));
				// The printer output had no backprint, and its id stays null after the copy.
				Assert.Null(ent.Minilabs.Single(p => p.MinilabId == _printer).Backprint_id);
				Assert.Equal("/jobs/images", ent.FujiJobs.Single().ImageFolder);
				Assert.Equal("Matte", ent.PrintingOrderOptions.Single().Text);
			}
		}

		[Fact]
		public void Upgrade2017aCopiesItsOwnColumnsAndReportsOutputsOfTheWrongType()
		{
			var source = Build2016a("OM2017a.db");
			using (var old = new OM2017aEntities())
			{
				old.Database.Connection.ConnectionString = DbInfo.GetSource(source);
				old.Database.ExecuteSqlCommand(Add2017aColumns);
				old.Backprints.Add(new OMSqlite2017a.Backprint { id = _backprint, Name = "Studio" });
				var noritsu = new OMSqlite2017a.Minilab { MinilabId = _first, Name = "Noritsu", MinilabType = "N", PrintDpi = 300 };
				noritsu.NoritsuNet = new OMSqlite2017a.NoritsuNet { MinilabId = _first, backprint_id = _backprint, order_number = 7 };
				noritsu.Channels.Add(new OMSqlite2017a.Channel { id = Guid.NewGuid(), MinilabId = _first, channel1 = "P5", sequence = 1 });
				old.Minilabs.Add(noritsu);
				// Stored as a Windows printer, but its settings are those of a hot folder.
				old.Minilabs.Add(new OMSqlite2017a.Minilab { MinilabId = _printer, Name = "Folder", MinilabType = "W", HotFolder = new OMSqlite2017a.HotFolder { MinilabId = _printer } });
				var win = Guid.NewGuid();
				var winPrinter = new OMSqlite2017a.WinPrinter { MinilabId = win, printer_name = "Epson" };
				winPrinter.WinPrinterPages.Add(new OMSqlite2017a.WinPrinterPage { id = Guid.NewGuid(), MinilabId = win, name = "Letter", printer_name = "Epson" });
				old.Minilabs.Add(new OMSqlite2017a.Minilab { MinilabId = win, Name = "Windows", MinilabType = "W", WinPrinter = winPrinter });
				old.PdfPages.Add(new OMSqlite2017a.PdfPage { id = Guid.NewGuid(), channel = "A4", margin = 1m, marginLeft = 2.5m, marginTop = 4m });
				old.PrintingOrderOptions.Add(new OMSqlite2017a.PrintingOrderOption { PrintOrdOptID = Guid.NewGuid(), id = "9", text = "Matte" });
				old.SaveChanges();
			}

			// This copy returns both a result and the error text for outputs it had to change.
			var (result, errors) = new Sql2017a2Sql2020aCopy().ConvertDb(source, _om2020a, false, "/picpro");

			Assert.True(result);
			// The "W" output holding hot folder settings is the only one reported, and it is
			// stored with type "Z", checked below.
			Assert.Equal("Folder was invalid and reconfigured", errors.Trim());
			using (var ent = Read2020a())
			{
				var noritsu = ent.Minilabs.Single(p => p.MinilabId == _first);
				Assert.Equal(((int?)300, (Guid?)_backprint, (int?)7), (noritsu.PrintDpi, noritsu.Backprint_id, noritsu.NoritsuNet.Order_number));
				Assert.Equal("P5", noritsu.Channels.Single().Channel1);
				Assert.Equal("Z", ent.Minilabs.Single(p => p.MinilabId == _printer).MinilabType);
				var page = ent.WinPrinterPages.Single();
				Assert.Equal(("Letter", "Epson"), (page.Name, page.Printer_name));
				var pdfPage = ent.PdfPages.Single();
				// marginRight was never set and stays null, while marginLeft and marginTop keep
				// 2.5 and 4.
				Assert.Equal(((double?)2.5, (double?)null, (double?)4.0), (pdfPage.MarginLeft, pdfPage.MarginRight, pdfPage.MarginTop));
				Assert.Equal("Matte", ent.PrintingOrderOptions.Single().Text);
			}
		}

		[Fact]
		public void DamagedOrMissingFilesFailTheIntegrityCheck()
		{
			var source = Build2016a("damaged.db");
			// A freshly built file passes the check and is read as version 2016a.
			Assert.Equal("ok", DbInfo.IntegrityCheck(source).Trim());
			Assert.Equal("2016a", DbInfo.GetDbVersion(source));
			Assert.True(SqlHelpers.VacuumDb(source));

			// Overwrite the pages after the first, where the tables are stored.
			var bytes = File.ReadAllBytes(source);
			// Every byte from offset 4096 to the end is overwritten.
			for (var i = 4096; i < bytes.Length; i++)
				bytes[i] = 0x5A;
			File.WriteAllBytes(source, bytes);
			Assert.False(DbInfo.IntegrityCheck(source).StartsWith("ok"));
			// A row is put in the live database first, so the test can show afterwards that it is
			// still there.
			using (var ent = Read2020a())
			{
				ent.Minilabs.Add(new OMSqlite2020a.Minilab { MinilabId = _first, Name = "Noritsu", MinilabType = "N" });
				ent.SaveChanges();
			}
			// Both copy classes throw a plain Exception whose message starts with the same prefix.
			var ex = Assert.Throws<Exception>(() => new Sql2017a2Sql2020aCopy().ConvertDb(source, _om2020a, false, "/picpro"));
			Assert.StartsWith("Invalid datafile encountered:", ex.Message);
			ex = Assert.Throws<Exception>(() => new Sql2016a2Sql2020aCopy().ConvertDb(source, _om2020a, false, "/jobs/images", "/picpro"));
			Assert.StartsWith("Invalid datafile encountered:", ex.Message);
			// Both refuse the file before they empty the live database.
			using (var ent = Read2020a())
				Assert.Equal("Noritsu", ent.Minilabs.Single().Name);

			// A missing file gives "Missing database" instead of throwing.
			Assert.Equal("Missing database", DbInfo.IntegrityCheck(Path.Combine(_dir, "none.db")));
		}
	}
}
