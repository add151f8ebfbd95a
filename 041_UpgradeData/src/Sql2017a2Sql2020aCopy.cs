/*
 * Copies a 2017a-schema database into a 2020a-schema database one table group at a time, mapping
 * each old row onto a new entity and reporting progress through the Progress event. ConvertDb is
 * the only public entry point: it stores the two file paths in fields, optionally builds the
 * output schema, checks both files, then runs the Save* steps in a fixed order. Each step opens
 * its own short-lived input and output contexts from the two path fields. Later steps depend on
 * ids collected by earlier ones: saved backprint ids filter minilab backprint links, and saved
 * minilab ids filter channels. Per-minilab problems are gathered in sbErrors and returned with the
 * result.
 */
using OM2017aEntities = OMSqlite2017a.OM2017aEntities;
using OMSqlite2020a;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UpgradeData
{
    public class Sql2017a2Sql2020aCopy
    {
        /// <summary>
        /// Handler signature for the Progress event; receivers get the percent, a message and an
        /// error flag.
        /// </summary>
        public delegate void UpdateProgress(object sender, OMInterfaces.Progress.ProgressEventArgs progressEventArgs);

        /// <summary>
        /// Ids of the PDF pages copied by SavePdfPages; null when the source has no PDF pages or
        /// that step failed before assignment.
        /// </summary>
        private List<Guid> _pdfPagesList;
        /// <summary>
        /// Collects one line per minilab whose stored type disagreed with the child record that was
        /// found; ConvertDb returns its text as errorList.
        /// </summary>
        private readonly StringBuilder sbErrors = new StringBuilder();
        /// <summary>
        /// Source database path; null selects the input context's default connection string instead
        /// of DbInfo.GetSource.
        /// </summary>
        private string _sqlInFile;
        /// <summary>
        /// Destination database path, set by ConvertDb before any output context is created.
        /// </summary>
        private string _sqlOutFile;

        /// <summary>
        /// Raised for each progress step and for recoverable errors; nothing is raised when no
        /// handler is attached.
        /// </summary>
        public event UpdateProgress Progress;

        /// <summary>
        /// Reports a normal step with IsError false.
        /// </summary>
        private void OnProgress(int percent, string message)
        {
            Progress?.Invoke(this, new OMInterfaces.Progress.ProgressEventArgs {Message = message, Percent = percent, IsError = false});
        }

        /// <summary>
        /// Reports a step with an explicit error flag, used by the catch blocks in ConvertDb and
        /// SaveMinilabs.
        /// </summary>
        private void OnProgress(int percent, string message, bool isError)
        {
            Progress?.Invoke(this, new OMInterfaces.Progress.ProgressEventArgs {Message = message, Percent = percent, IsError = isError});
        }
        /// <summary>
        /// Connection string for the input database, recomputed from _sqlInFile on each read.
        /// </summary>
        private string SqlInConnection => DbInfo.GetSource(_sqlInFile);

        /// <summary>
        /// Connection string for the output database, recomputed from _sqlOutFile on each read.
        /// </summary>
        private string SqlOutConnection => DbInfo.GetSource(_sqlOutFile);

        /// <summary>
        /// Returns a new output context on every access, so each caller owns it and disposes it in
        /// a using block; two accesses never share tracked entities or a transaction.
        /// </summary>
        private OM2020Entities GetOm2020OutEntities
        {
            get
            {
                var om2015OutEntities = new OM2020Entities();
                om2015OutEntities.Database.Connection.ConnectionString = SqlOutConnection;
                return om2015OutEntities;
            }
        }
        /// <summary>
        /// Returns a new input context on every access; when _sqlInFile is null the connection
        /// string is left as the context's default.
        /// </summary>
        private OM2017aEntities GetSqlInEntities
        {
            get
            {
                var om2015InEntities = new OM2017aEntities();
                if (_sqlInFile != null)
                {
                    om2015InEntities.Database.Connection.ConnectionString = SqlInConnection;
                }

                return om2015InEntities;
            }
        }

        /// <summary>
        /// Overload without a source path: it passes null, so the input context falls back to its
        /// default connection string.
        /// </summary>
        public (bool result, string errorList) ConvertDb(string destination, bool buildNew, string fujiPicProTempFolder)
        {
            string source = null;
            return ConvertDb(source, destination, buildNew, fujiPicProTempFolder);
        }
        /// <summary>
        /// Runs the whole copy and returns true with the collected minilab messages when it reaches
        /// the end; build, verification, minilab, hot-folder update and channel failures throw
        /// instead of returning. Options, backprints, PDF pages, PDF press, wallets and the final
        /// settings group only report an error and carry on. The step order matters: PDF pages must
        /// exist before minilabs (AddPdf filters page lookups against saved pages), minilabs before
        /// PDF press and wallets (they look up saved minilabs), and all minilab steps before
        /// channels.
        /// </summary>
        public (bool result, string errorList) ConvertDb(string source, string destination, bool buildNew, string fujiPicProTempFolder)
        {
            // Both fields must be set before any Get* property is read, because the connection
            // strings are derived from them.
            _sqlOutFile = destination;
            _sqlInFile = source;
  
            // When buildNew is set the destination schema is created first; a build failure is
            // rethrown wrapped, with the original as inner exception.
            if (buildNew)
            {
                OnProgress(0, "Building tables");
                var builder = new BuildOm2020a(destination);
                try
                {
                    builder.BuildDb();
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot save the backup file", e);
                }
            }

            // Both files are checked even when the destination was just built; the result text of
            // each check must begin with "ok" or the run stops with both results in the message.
            OnProgress(2, "Verifying tables");
            var sqlIn = DbInfo.IntegrityCheck(source);
            var sqlOut = DbInfo.IntegrityCheck(destination);
            if (!sqlIn.StartsWith("ok") || !sqlOut.StartsWith("ok"))
            {
                OnProgress(4, "Verifying tables: FAIL", true);
                var errorMessage = new StringBuilder();
                errorMessage.AppendLine("Invalid datafile encountered:");
                errorMessage.AppendLine(source);
                errorMessage.AppendLine(sqlIn);
                errorMessage.AppendLine(destination);
                errorMessage.AppendLine(sqlOut);
                throw new Exception(errorMessage.ToString());
            }
            // Each step below first deletes the target table and then refills it, so rerunning the
            // copy replaces rather than appends rows.
            OnProgress(0, "Clearing tables");
            OnProgress(5, "Options");
            // Options are written to the 5..10 percent band; a failure here leaves the table
            // possibly empty and only raises an error progress event.
            try
            {
                EmptyTables("PrintingOrderOptions");
                SavePrintingOrderOptions(5, 5);
            }
            catch (Exception e)
            {
                OnProgress(4, "Error while saving printing order options", true);
            }

            // Starts empty so that, if the backprint step throws, minilabs are still copied but
            // none of them get a Backprint_id.
            List<Guid> backprintIDs = new List<Guid>();
            try
            {
                EmptyTables("Backprints");
                backprintIDs = SaveBackprints(15, 5);
            }
            catch (Exception e)
            {
                OnProgress(5, "Error while saving backprints", true);
            }

            // PDF pages must be copied before minilabs, because AddPdf reads the saved page ids
            // from the output to decide which page lookups to keep.
            try
            {
                EmptyTables("PdfPages");
                // Gets null when the source has no PDF pages.
                _pdfPagesList = SavePdfPages(); 
            }
            catch (Exception e)
            {
                OnProgress(5, "Error while clearing pdfpages", true);
            }

            // Gathers the ids of every minilab actually written by the three minilab steps;
            // SaveMinilabChannels and SaveChannels copy only rows whose MinilabId is in this list.
            var minilabIDs = new List<Guid>();
            try
            {
                EmptyTables("Minilabs");
                var minilabIDSPdf = SaveMinilabs(backprintIDs, 20, 50, fujiPicProTempFolder);
                // SaveMinilabs returns null for an empty source table, so the null check keeps
                // AddRange from throwing.
                if (minilabIDSPdf != null)
                {
                    minilabIDs.AddRange(minilabIDSPdf);
                }
            }
            catch (Exception e)
            {
                // Minilab failures end the run, since channels and formats depend on the ids
                // gathered here.
                throw new Exception("Cannot save minilabs", e);
            }

            // PDF press minilabs are written after the general minilab step so their hot-folder
            // name lookup can find minilabs saved earlier.
            try
            {
                minilabIDs.AddRange(SavePdfPress(backprintIDs));
            }
            catch (Exception e)
            {
                OnProgress(50, "Error encountered while saving PdfPress settings", true);
            }

            // Wallets are written after the general minilab step because a wallet is only saved
            // when its attached minilab already exists in the output.
            try
            {
                minilabIDs.AddRange(SaveWallets());
            }
            catch (Exception e)
            {
                OnProgress(50, "Error encountered while saving Wallet settings", true);
            }

            // Re-resolves every PDF press hot-folder id now that all minilabs, including wallet
            // and PDF press rows, are saved; the boolean result is not used and exceptions are
            // written to the console and rethrown.
            try
            {
                UpdatePdfPressHotFolderId(GetOm2020OutEntities);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            // Channels, formats and minilab channels are cleared together before either copy;
            // SaveMinilabChannels covers the 70..75 band and SaveChannels 75..80.
            try
            {
                EmptyTables("Channels");
                EmptyTables("Formats");
                EmptyTables("Minilabchannels");
                SaveMinilabChannels(minilabIDs, 70, 5);
                SaveChannels(minilabIDs, 75, 5); 
            }
            catch (Exception e)
            {
                throw new Exception("Cannot save minilab channels", e);
            }

            // These four tables share one try block, so a failure in one step skips the ones after
            // it.
            try
            {
                EmptyTables("Businessnames");
                SaveBusinessNames(80, 5);
                EmptyTables("Categories");
                SaveCategories(85, 5);
                EmptyTables("Triggers");
                SaveTriggers(90, 5);
                EmptyTables("Settings");
                SaveSettings(95, 5);
            }
            catch (Exception e)
            {
                OnProgress(95, "Error encountered while saving settings", true);
            }

            // Reached only when no step threw; the boolean is always true here and errorList holds
            // the reconfigured-minilab messages.
            OnProgress(100, "Complete");
            return (true, sbErrors.ToString());
        }

        /// <summary>
        /// Deletes every row of the named table in the output using a fresh context; the name is
        /// concatenated into the SQL text, and ConvertDb passes only fixed table names.
        /// </summary>
        private void EmptyTables(string table)
        {
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from "+ table);
                }
                catch (Exception e)
                {
                    // Wraps the failure with the table name so the caller's message shows which
                    // delete failed.
                    throw new Exception("Cannot delete "+ table, e);
                }
            }
        }
        /// <summary>
        /// Clears a fixed set of output tables in one context; each delete is separate, so a
        /// failure throws at once and the tables after it keep their rows.
        /// </summary>
        private void EmptyTables()
        {
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from Backprints");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Backprints", e);
                }
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from PrintingOrderOptions");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete PrintingOrderOptions", e);
                }
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from Channels");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Channels", e);
                }
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from BusinessNames");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete BusinessNames", e);
                }
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from Categories");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Categories", e);
                }
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from Triggers");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Triggers", e);
                }
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from Settings");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Settings", e);
                }
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from Formats");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Formats", e);
                }
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from Minilabs");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete minilabs", e);
                }
            }
        }

        /// <summary>
        /// Saves the pending changes and returns the number of rows written; any failure is
        /// rethrown wrapped as "Cannot save database" with the original as inner exception.
        /// </summary>
        private int SaveChange(OM2020Entities om2015OutEntities)
        {
            try
            {
                return om2015OutEntities.SaveChanges();
            }
            catch (Exception e)
            {
                throw new Exception("Cannot save database", e);
            }
        }
        /// <summary>
        /// Deletes all backprints from the output in its own context, wrapping any failure with the
        /// table name.
        /// </summary>
        private void ClearBackPrints()
        {
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                try
                {
                    sqlOutEntities.Database.ExecuteSqlCommand("delete from Backprints");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Backprints", e);
                }
            }
        }
        /// <summary>
        /// Copies every backprint that has a non-empty id and returns the ids written; rows with
        /// Guid.Empty are skipped and not returned. All adds are saved together at the end, so a
        /// save failure throws before the list is returned and the caller keeps its empty list.
        /// </summary>
        private List<Guid> SaveBackprints(int startPercent, int percent)
        {
            var backprints = new List<Guid>();
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                using (var sqlInEntities = GetSqlInEntities)
                {
                    // The count is taken up front so the loop can report i/count and compute the
                    // percent.
                    var count = sqlInEntities.Backprints.Select(p => p).Count();
                    if (count == 0)
                    {
                        return backprints;
                    }

                    var i = 0;
                    foreach (var backprint in sqlInEntities.Backprints)
                    {
                        i++;
                        // Spreads progress across the band: with startPercent 15, percent 5 and
                        // count 4, row 1 gives 16.25 and row 2 gives 17.5, which Math.Round's
                        // default to-even rounding turns into 16 and 18.
                        double thisPercent = startPercent + (percent * ((double) i / count));
                        OnProgress((int) Math.Round(thisPercent), $"Backprints {i}/{count}");
                        Guid id = backprint.id;
                        // An empty Guid would not identify the row, so such backprints are left
                        // out of both the output and the returned id list.
                        if (id != Guid.Empty)
                        {
                            var om2015Backprint = new Backprint();
                            om2015Backprint.Id = id;
                            om2015Backprint.Name = backprint.Name;
                            sqlOutEntities.Backprints.Add(om2015Backprint);
                            om2015Backprint.BPDateFormat = backprint.BPDateFormat;
                            om2015Backprint.BPLine1Value = backprint.BPLine1Value;
                            om2015Backprint.BPLine1aText = backprint.BPLine1aText;
                            om2015Backprint.BPLine1bText = backprint.BPLine1bText;
                            om2015Backprint.BPLine2Value = backprint.BPLine2Value;
                            om2015Backprint.BPLine2aText = backprint.BPLine2aText;
                            om2015Backprint.BPLine2bText = backprint.BPLine2bText;
                            om2015Backprint.CustomText = backprint.CustomText;
                            om2015Backprint.Type = backprint.Type;
                            backprints.Add(om2015Backprint.Id);
                        }
                    }

                    // A single save for all rows: either every backprint is written or the method
                    // throws.
                    SaveChange(sqlOutEntities);
                }

                return backprints;
            }
        }

        /// <summary>
        /// Appends underscores until no backprint in the given context has the name; for example,
        /// if "Std" and "Std_" both exist the result is "Std__". Each step queries the context
        /// once, so the recursion depth equals the number of taken names in the chain.
        /// </summary>
        private string UniqueBackprintName(OM2017aEntities om2015OutEntities, string name)
        {
            if (om2015OutEntities.Backprints.Where(i => i.Name == name).Any())
            {
                var newName = name + "_";
                return UniqueBackprintName(om2015OutEntities, newName);
            }
            return name;
        }
        /// <summary>
        /// Copies every printing order option field for field, keeping the source ids, and saves
        /// them in one call.
        /// </summary>
        private void SavePrintingOrderOptions(int startPercent, int percent)
        {
            using (var sqlInEntities = GetSqlInEntities)
            {
                var count = sqlInEntities.PrintingOrderOptions.Select(p=>p).Count();
                if (count == 0)
                {
                    // An empty source reports a fixed 10 percent, the end of the 5..10 band
                    // ConvertDb passes in.
                    OnProgress(10, "Print Options, complete");
                    return;
                }

                var i = 0;
                using (var sqlOutEntities = GetOm2020OutEntities)
                {
                    foreach (var id in sqlInEntities.PrintingOrderOptions)
                    {
                        i++;
                        double thisPercent = startPercent + (percent * ((double)i / count));
                        OnProgress((int)Math.Round(thisPercent), $"Print Options {i}/{count}");
                        var om2015PrintingOrderOption = new PrintingOrderOption();
                        om2015PrintingOrderOption.PrintOrdOptID = id.PrintOrdOptID;
                        om2015PrintingOrderOption.Businessname = id.businessname;
                        om2015PrintingOrderOption.Group_id = id.group_id;
                        om2015PrintingOrderOption.Group_text = id.group_text;
                        om2015PrintingOrderOption.Id = id.id;
                        om2015PrintingOrderOption.Text = id.text;
                        sqlOutEntities.PrintingOrderOptions.Add(om2015PrintingOrderOption);
                    }
                    SaveChange(sqlOutEntities);
                }
            }

        }
        /// <summary>
        /// Copies each source minilab together with the one printer-specific child record it has,
        /// each row in its own output context and transaction so one bad row is rolled back without
        /// losing the others. Returns the ids of minilabs whose save wrote at least one row, or
        /// null when the source table is empty.
        /// </summary>
        private List<Guid> SaveMinilabs(List<Guid> backprintsIds, int startPercent, int percent, string fujiPicProTempFolder)
        {
            var minilabs = new List<Guid>();

            using (var sqlInEntities = GetSqlInEntities)
            {
                var count = sqlInEntities.Minilabs.Select(p => p).Count();
                if (count == 0)
                {
                    return null;
                }

                var i = 0;
                foreach (var minilab in sqlInEntities.Minilabs)
                {
                    // A new context per minilab keeps a failed row's tracked entities from being
                    // retried by the next row's SaveChanges.
                    using (var sqlOutEntities = GetOm2020OutEntities)
                    {
                        using (var omOutDbContextTransaction = sqlOutEntities.Database.BeginTransaction())
                        {
                            // The counter advances before any skip, so skipped rows still use up a
                            // slot in the i/count progress.
                            i++;
                            double thisPercent = startPercent + (percent * ((double) i / count));
                            try
                            {
                                // The child relations are tested in this fixed order and the first
                                // non-null one decides the stored type code; a minilab with
                                // several children is written only under the first. Each branch
                                // adds the minilab row and its converted child to the same
                                // context, so they are saved together.
                                var agfa = minilab.Agfa;
                                if (agfa != null)
                                {
                                    var minilabOld = AddMinilab(minilab, "D", agfa.backprint_id, backprintsIds);
                                    sqlOutEntities.Minilabs.Add(minilabOld);
                                    sqlOutEntities.Agfas.Add(AddAllAgfa(agfa));
                                }
                                else
                                {
                                    var epsonDpof = minilab.EpsonDpof;
                                    if (epsonDpof != null)
                                    {
                                        sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "S", epsonDpof.backprint_id, backprintsIds));
                                        sqlOutEntities.EpsonDpofs.Add(AddEpson(epsonDpof));
                                    }
                                    else
                                    {
                                        var frontline = minilab.Frontline;
                                        if (frontline != null)
                                        {
                                            sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "L",frontline.backprint_id, backprintsIds));
                                            sqlOutEntities.Frontlines.Add(AddFrontline(frontline));
                                        }
                                        else
                                        {
                                            var fujiC8 = minilab.FujiC8;
                                            if (fujiC8 != null)
                                            {
                                                sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "F",fujiC8.backprint_id, backprintsIds));
                                                sqlOutEntities.FujiC8.Add(AddFujiC8(fujiC8));
                                            }
                                            else
                                            {
                                                var fujiJob = minilab.FujiJob;           
                                                if (fujiJob != null)
                                                {
                                                    sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "J",fujiJob.Backprint_id, backprintsIds));
                                                    sqlOutEntities.FujiJobs.Add(AddFujiJob(fujiJob));
                                                }
                                                else
                                                {
                                                    var fujiPic = minilab.FujiPic;
                                                    if (fujiPic != null)
                                                    {
                                                        sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "P"));
                                                        sqlOutEntities.FujiPics.Add(addFujiPic(fujiPic));
                                                    }
                                                    else
                                                    {
                                                        var fujiPicPro = minilab.FujiPicPro;
                                                        if (fujiPicPro != null)
                                                        {
                                                            sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "R",
                                                                fujiPicPro.backprint_id, backprintsIds));
                                                            sqlOutEntities.FujiPicProes.Add(
                                                                addFujiPicPro(fujiPicPro));
                                                        }
                                                        else
                                                        {
                                                            var hotFolder = minilab.HotFolder;
                                                            if (hotFolder != null)
                                                            {
                                                                sqlOutEntities.Minilabs.Add(AddMinilab(minilab,"Z"));
                                                                sqlOutEntities.HotFolders.Add(AddHotfolder(hotFolder));
                                                            }
                                                            else
                                                            {
                                                                var noritsuNet = minilab.NoritsuNet;
                                                                if (noritsuNet != null)
                                                                {
                                                                    sqlOutEntities.Minilabs.Add(AddMinilab(minilab,
                                                                        "N", noritsuNet.backprint_id, backprintsIds));
                                                                    sqlOutEntities.NoritsuNets.Add(
                                                                        AddNoritsu(noritsuNet));
                                                                }
                                                                else
                                                                {
                                                                    var noritsuHF = minilab.NoritsuHF;
                                                                    if (noritsuHF != null)
                                                                    {
                                                                        sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "H",noritsuHF.Backprint_id, backprintsIds));
                                                                        sqlOutEntities.NoritsuHFs.Add(AddAllNoritsuHf(noritsuHF));
                                                                    }else
                                                                    {
                                                                        var pdf = minilab.Pdf;
                                                                        
                                                                        if (pdf != null)
                                                                        {
                                                                            sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "A"));
                                                                            sqlOutEntities.Pdfs.Add(AddPdf(pdf, sqlOutEntities));
                                                                        }
                                                                        else
                                                                        {
                                                                            // PDF press and wallet minilabs are left for
                                                                            // SavePdfPress and SaveWallets; continue leaves the
                                                                            // using blocks, disposing the transaction
                                                                            // uncommitted and writing nothing for this row.
                                                                            if (minilab.PdfPress != null)
                                                                            {
                                                                                continue;
                                                                            }
                                                                            if (minilab.Wallet != null)
                                                                            {
                                                                                continue;
                                                                            }
                                                                            var winPrinter = minilab.WinPrinter;
                                                                            if (winPrinter != null)
                                                                            {
                                                                                sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "W"));
                                                                                sqlOutEntities.WinPrinters.Add(AddWinprinter(winPrinter));
                                                                            }
                                                                            else
                                                                            {
                                                                                var winPrinterWorkstreams = minilab.Workstreams;
                                                                                // An empty workstream collection is treated like no
                                                                                // workstreams, so the next relation is checked.
                                                                                if (winPrinterWorkstreams != null && winPrinterWorkstreams.Count > 0)
                                                                                {
                                                                                    sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "C"));
                                                                                    sqlOutEntities.Workstreams.AddRange(AddWorkstream(winPrinterWorkstreams));
                                                                                }
                                                                                else
                                                                                {
                                                                                    var winPrinterWorkstream = minilab.DP2;
                                                                                    if (winPrinterWorkstream != null)
                                                                                    {
                                                                                        sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "2"));
                                                                                        sqlOutEntities.DP2.Add(AddDp2(winPrinterWorkstream));
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        var roes = minilab.RoesOrb;
                                                                                        if (roes != null)
                                                                                        {
                                                                                            // The code "7" is written only when none of the
                                                                                            // child relations exist and the stored type is
                                                                                            // already "7"; any other minilab with no children
                                                                                            // adds nothing, saves zero rows and is not returned.
                                                                                            sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "O", roes.BackprintId, backprintsIds));
                                                                                            sqlOutEntities.RoesOrbs.Add(AddRoes(roes));
                                                                                        }
                                                                                        else if (minilab.MinilabType == "7")
                                                                                        {
                                                                                            sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "7"));
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Only rows that actually wrote something are reported and
                                // returned, so minilabs that matched no branch do not appear in
                                // the id list used for channels.
                                if (sqlOutEntities.SaveChanges() > 0)
                                {
                                    OnProgress((int)Math.Round(thisPercent), $"Outputs {i}/{count} {minilab.Name}");
                                    minilabs.Add(minilab.MinilabId);
                                }
                                // Commit runs even when nothing was added, which leaves the output
                                // unchanged for that row.
                                omOutDbContextTransaction.Commit();
                            }
                            catch (Exception)
                            {
                                // Any failure in mapping or saving is reported with the minilab
                                // name and rolled back, and the loop goes on with the next
                                // minilab.
                                OnProgress((int) Math.Round(thisPercent), $"Outputs {i}/{count} {minilab.Name} ERROR", true);
                                omOutDbContextTransaction.Rollback();
                            }
                        }
                    }
                }
            }

            return minilabs;
        }

        /// <summary>
        /// Copies minilabs of stored type "T" with their wallet and pages, each in its own context
        /// and transaction, and returns the ids of those written.
        /// </summary>
        private List<Guid> SaveWallets()
        {
            var minilabs = new List<Guid>();

            using (var sqlInEntities = GetSqlInEntities)
            {
                // ToList materialises the source rows before the loop, so the input reader is
                // closed while the output is written.
                var minis = sqlInEntities.Minilabs.Where(p => p.MinilabType == "T").ToList();
                foreach (var minilab in minis)
                {
                    using (var sqlOutEntities = GetOm2020OutEntities)
                    {
                        using (var omOutDbContextTransaction = sqlOutEntities.Database.BeginTransaction())
                        {
                            try
                            {
                                var wallet = minilab.Wallet;
                                // A "T" minilab without a wallet row is skipped with no output.
                                if (wallet == null) continue;
                                // The wallet is only written when the minilab it is attached to is
                                // already saved in the output; otherwise nothing is added,
                                // SaveChanges returns 0 and the id is not collected.
                                if (sqlOutEntities.Minilabs.Any(p => p.MinilabId == wallet.AttachedMinilabId))
                                {
                                    sqlOutEntities.Wallets.Add(AddWallet(wallet));
                                    sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "T"));
                                }
                                // The commit happens before the count check, so an empty save
                                // still closes the transaction normally.
                                var i = sqlOutEntities.SaveChanges();
                                omOutDbContextTransaction.Commit();
                                if (i > 0)
                                {
                                    minilabs.Add(minilab.MinilabId);
                                }
                            }
                            catch (Exception)
                            {
                                omOutDbContextTransaction.Rollback();
                            }
                        }
                    }
                }
            }


            return minilabs;
        }
        /// <summary>
        /// Copies minilabs of stored type "B" with their PDF press settings, each in its own
        /// context and transaction, and returns the ids of those written. The backprint link is
        /// kept only when it is among the backprint ids already saved.
        /// </summary>
        private List<Guid> SavePdfPress(List<Guid> backprintsIds)
        {
            var minilabs = new List<Guid>();

            using (var sqlInEntities = GetSqlInEntities)
            {
                // Materialised first, for the same reason as in SaveWallets.
                var minis = sqlInEntities.Minilabs.Where(p => p.MinilabType == "B").ToList();
                foreach (var minilab in minis)
                {
                    using (var sqlOutEntities = GetOm2020OutEntities)
                    {
                        using (var omOutDbContextTransaction = sqlOutEntities.Database.BeginTransaction())
                        {
                            try
                            {
                                var pdfPressOld = minilab.PdfPress;
                                if (pdfPressOld == null) continue;

                                // The hot folder is found by name among minilabs already in the
                                // output, so it must have been saved by SaveMinilabs or by an
                                // earlier press in this loop; if several share the name, the first
                                // returned wins.
                                var hotFolder =
                                    sqlOutEntities.Minilabs.FirstOrDefault(p => p.Name == pdfPressOld.HotFolderName);

                                // Both branches write the press and its minilab; only the
                                // hot-folder id differs, being null when no name matched.
                                // UpdatePdfPressHotFolderId later tries the lookup again.
                                if (hotFolder != null)
                                {
                                    sqlOutEntities.PdfPresses.Add(AddPdfPress(pdfPressOld, hotFolder.MinilabId));
                                    sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "B", pdfPressOld.BackPrintId, backprintsIds));
                                }
                                else
                                {
                                    sqlOutEntities.PdfPresses.Add(AddPdfPress(pdfPressOld,null));
                                    sqlOutEntities.Minilabs.Add(AddMinilab(minilab, "B",  pdfPressOld.BackPrintId, backprintsIds));
                                }
                                var i = sqlOutEntities.SaveChanges();
                                omOutDbContextTransaction.Commit();
                                if (i > 0)
                                {
                                    minilabs.Add(minilab.MinilabId);
                                }
                            }
                            catch (Exception)
                            {
                                omOutDbContextTransaction.Rollback();
                            }
                        }
                    }
                }
            }

            return minilabs;
        }
        /// <summary>
        /// Copies channels whose MinilabId is in the given list of saved minilab ids; the parameter
        /// holds Guids despite its name. Progress is reported for every source row, including
        /// skipped ones.
        /// </summary>
        private void SaveChannels(List<Guid> minilabNames, int startPercent, int percent)
        {
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                using (var sqlInEntities = GetSqlInEntities)
                {
                    var count = sqlInEntities.Channels.Select(p => p).Count();
                    if (count == 0)
                    {
                        OnProgress(startPercent+percent, "Channels");
                        return;
                    }
                    var i = 0;
                    foreach (var id in sqlInEntities.Channels)
                    {
                        i++;
                        double thisPercent = startPercent + (percent * ((double)i / count));
                        OnProgress((int)Math.Round(thisPercent), $"Channels {i}/{count}");
                        // Channels of minilabs that were skipped or failed are left out, so no
                        // channel points at a missing minilab.
                        if (minilabNames.Contains(id.MinilabId) == false)
                        {
                            continue;
                        }

                        var channel = new Channel();
                        channel.Channel1 = id.channel1;
                        channel.Description = id.description;
                        channel.Id = id.id;
                        channel.MinilabId = id.MinilabId;
                        channel.Options = id.options;
                        channel.Sequence = id.sequence;
                        sqlOutEntities.Channels.Add(channel);
                    }
                    SaveChange(sqlOutEntities);
                }
            }

        }
        /// <summary>
        /// Copies every business name with its source id and saves them in one call; an empty
        /// source reports the end of the band and returns.
        /// </summary>
        private void SaveBusinessNames(int startPercent, int percent)
        {
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                using (var sqlInEntities = GetSqlInEntities)
                {
                    var count = sqlInEntities.BusinessNames.Select(p => p).Count();
                    if (count == 0)
                    {
                        OnProgress(startPercent+percent, "BusinessNames");
                        return;
                    }
                    var i = 0;
                    foreach (var id in sqlInEntities.BusinessNames)
                    {
                        i++;
                        double thisPercent = startPercent + (percent * ((double)i / count));
                        OnProgress((int)Math.Round(thisPercent), $"BusinessNames {i}/{count}");
                        var businessName = new OMSqlite2020a.BusinessName();
                        businessName.Code = id.code;
                        businessName.Enabled = id.enabled;
                        businessName.Fullname = id.fullname;
                        businessName.Shortname = id.shortname;
                        businessName.Id = id.id;
                        sqlOutEntities.BusinessNames.Add(businessName);

                    }
                    SaveChange(sqlOutEntities);
                }
            }

        }
        /// <summary>
        /// Copies categories keyed on the Category1 and Group_Text pair instead of the source id. A
        /// pair not found in the output gets a new Guid; a pair already present in the output is
        /// skipped.
        /// </summary>
        private void SaveCategories(int startPercent, int percent)
        {
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                using (var sqlInEntities = GetSqlInEntities)
                {
                    var count = sqlInEntities.Categories.Select(p => p).Count();
                    if (count == 0)
                    {
                        OnProgress(startPercent+percent, "Categories");
                        return;
                    }
                    var i = 0;
                    foreach (var businessName in sqlInEntities.Categories)
                    {
                        i++;
                        double thisPercent = startPercent + (percent * ((double)i / count));
                        OnProgress((int)Math.Round(thisPercent), $"Categories {i}/{count}");
                        // The lookup queries the output database, so it sees categories saved
                        // before this call, not the ones added in this loop and not yet saved.
                        var qry = sqlOutEntities.Categories.Where(cat => cat.Category1 == businessName.Category1 && cat.Group_Text== businessName.Group_Text).FirstOrDefault();
                        Category cat;
                        if(qry==null)
                        {
                            // New categories get a fresh id; the source row's id is not carried
                            // over.
                            cat = new Category();
                            cat.Id = Guid.NewGuid();
                        }
                        else
                        {
                            // Tests the same pair as the lookup above, so when a match was found
                            // this is true and the row is skipped.
                            if (sqlOutEntities.Categories.Where(q => q.Category1 == qry.Category1 && q.Group_Text == qry.Group_Text).Any())
                            {
                                continue;
                            }

                            cat = qry;
                        }
                        cat.Category1 = businessName.Category1;
                        cat.Group_Text = businessName.Group_Text;
                        sqlOutEntities.Categories.Add(cat);
                    }
                    SaveChange(sqlOutEntities);
                }
            }

        }
        /// <summary>
        /// Copies every trigger with its source id, setting and text, saving once at the end.
        /// </summary>
        private void SaveTriggers(int startPercent, int percent)
        {
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                using (var sqlInEntities = GetSqlInEntities)
                {
                    var count = sqlInEntities.Triggers.Select(p => p).Count();
                    if (count == 0)
                    {
                        OnProgress(startPercent+percent, "Triggers");
                        return;
                    }
                    var i = 0;
                    foreach (var id in sqlInEntities.Triggers)
                    {
                        i++;
                        double thisPercent = startPercent + (percent * ((double)i / count));
                        OnProgress((int)Math.Round(thisPercent), $"Triggers {i}/{count}");
                        var trigger = new Trigger();
                        trigger.Setting = id.Setting;
                        trigger.Text = id.Text;
                        trigger.Id = id.id;
                        sqlOutEntities.Triggers.Add(trigger);

                    }
                    SaveChange(sqlOutEntities);
                }
            }

        }


        /// <summary>
        /// Copies every setting name and value with its source id, saving once at the end; an empty
        /// source reports the end of the band.
        /// </summary>
        private void SaveSettings(int startPercent, int percent)
        {
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                using (var sqlInEntities = GetSqlInEntities)
                {
                    var count = sqlInEntities.Settings.Select(p => p).Count();
                    if (count == 0)
                    {
                        OnProgress(startPercent+percent, "Settings");
                        return;
                    }
                    var i = 0;
                    foreach (var id in sqlInEntities.Settings)
                    {
                        i++;
                        double thisPercent = startPercent + (percent * ((double)i / count));
                        OnProgress((int)Math.Round(thisPercent), $"Settings {i}/{count}");
                        var setting = new Setting();
                        setting.SettingName = id.SettingName;
                        setting.SettingValue = id.SettingValue;
                        setting.Id = id.id;
                        sqlOutEntities.Settings.Add(setting);
                    }
                    SaveChange(sqlOutEntities);
                }
            }
        }
        /// <summary>
        /// Copies minilab channels and the formats nested under each, but only for minilabs in the
        /// saved id list; an empty source returns without reporting progress.
        /// </summary>
        private void SaveMinilabChannels(List<Guid> minilabIDs, int startPercent, int percent)
        {
            using (var sqlInEntities = GetSqlInEntities)
            {
                var count = sqlInEntities.MinilabChannels.Select(p => p).Count();
                // Unlike the other steps, this early return reports no progress.
                if (count == 0)
                {
                    return;
                }

                var i = 0;
                using (var sqlOutEntities = GetOm2020OutEntities)
                {
                    foreach (var formatChannel in sqlInEntities.MinilabChannels)
                    {
                        i++;
                        double thisPercent = startPercent + (percent * ((double)i / count));
                        OnProgress((int)Math.Round(thisPercent), $"Minilabchannels {i}/{count}");
                        // Rows for minilabs that were not saved are dropped together with their
                        // formats.
                        if (minilabIDs.Contains(formatChannel.MinilabId))
                        {
                            var mlc = new MinilabChannel
                            {
                                Channel = formatChannel.Channel,
                                Height = (double?)formatChannel.Height,
                                Width = (double?)formatChannel.Width,
                                MinilabId = formatChannel.MinilabId,
                                Options = formatChannel.Options,
                                Id = formatChannel.id
                            };
                            sqlOutEntities.MinilabChannels.Add(mlc);
                            // Formats keep their own MlChannelId and id from the source, and are
                            // added to the same context so they are saved in the one call below.
                            foreach (var format in formatChannel.Formats)
                            {
                                var f = new Format
                                {
                                    MlChannelId = format.MlChannelId,
                                    Id = format.id,
                                    Spec = format.Spec,
                                    Value = format.Value,
                                    Source = format.Source
                                };
                                sqlOutEntities.Formats.Add(f);
                            }
                        }
                    }
                    SaveChange(sqlOutEntities);
                }
            }
        }

        /// <summary>
        /// Maps a source minilab to a new one with the given type code and no backprint link. When
        /// the source's stored type differs from the chosen code, a "was invalid and reconfigured"
        /// line is added to sbErrors; for example, a source stored as "Z" whose first found child
        /// selects "D" is saved as "D" with that message.
        /// </summary>
        private Minilab AddMinilab(OMSqlite2017a.Minilab oldMinilab, string minilabType)
        {
            if (oldMinilab.MinilabType != minilabType)
            {
                sbErrors.AppendLine($"{oldMinilab.Name} was invalid and reconfigured");
            }
            var minilab = new Minilab
            {
                MinilabId = oldMinilab.MinilabId,
                ClearOutput = oldMinilab.ClearOutput,
                IccProfile = oldMinilab.IccProfile,
                IpAddress = oldMinilab.IpAddress,
                MaxFileSize = (double?)oldMinilab.MaxFileSize,
                MinilabType = minilabType,
                Name = oldMinilab.Name,
                Options = oldMinilab.Options,
                OutputFolder = oldMinilab.OutputFolder,
                IndexEnum = oldMinilab.PrintBatch,
                UseIccProfile = oldMinilab.UseIccProfile,
                AddProfile = oldMinilab.AddProfile,
                PrintDpi = oldMinilab.PrintDpi == null ? (int?)null : (int)oldMinilab.PrintDpi,
            };

            return minilab;
        }

        /// <summary>
        /// Same mapping as the two-argument overload, plus the backprint link when it is valid.
        /// </summary>
        private Minilab AddMinilab(OMSqlite2017a.Minilab oldMinilab, string minilabType,
            Guid? backprintId, List<Guid> backprintsIds)
        {
            if (oldMinilab.MinilabType != minilabType)
            {
                sbErrors.AppendLine($"{oldMinilab.Name} was invalid and reconfigured");
            }
            var minilab = new Minilab
            {
                MinilabId = oldMinilab.MinilabId,
                ClearOutput = oldMinilab.ClearOutput,
                IccProfile = oldMinilab.IccProfile,
                IpAddress = oldMinilab.IpAddress,
                MaxFileSize = (double?)oldMinilab.MaxFileSize,
                MinilabType = minilabType,
                Name = oldMinilab.Name,
                Options = oldMinilab.Options,
                OutputFolder = oldMinilab.OutputFolder,
                IndexEnum = oldMinilab.PrintBatch,
                UseIccProfile = oldMinilab.UseIccProfile,
                AddProfile = oldMinilab.AddProfile,
                PrintDpi = oldMinilab.PrintDpi == null ? (int?)null : (int)oldMinilab.PrintDpi,
            };
            // The link is set only when the id is present and was among the backprints saved
            // earlier; otherwise Backprint_id is left unset, so a minilab never points at a
            // backprint missing from the output.
            if (backprintId.HasValue && backprintsIds.Contains(backprintId.Value))
            {
                minilab.Backprint_id = backprintId;
            }
            return minilab;
        }

        /// <summary>
        /// Builds the new record from the old fields through Add2020aEntities, then copies each
        /// surface and, under each surface, its widths, keeping their source ids so the whole tree
        /// is saved with the parent.
        /// </summary>
        private Agfa AddAllAgfa(OMSqlite2017a.Agfa agfa)
        {
            var a = Add2020aEntities.AddAgfa(agfa.MinilabId, agfa.border, agfa.dealer_name, agfa.dtfs,
                agfa.folder_setup, agfa.machine_number, agfa.model, agfa.port, agfa.repro_mode);
            foreach (var oldAgfaSurface in agfa.AgfaSurfaces)
            {
                var aSurface = Add2020aEntities.AddAgfaSurface(oldAgfaSurface.id, oldAgfaSurface.MinilabId,
                    oldAgfaSurface.surfacename, oldAgfaSurface.surface);
                a.AgfaSurfaces.Add(aSurface);
                foreach (var oldAgfaWidth in oldAgfaSurface.AgfaWidths)
                {
                    var w = Add2020aEntities.AddAgfaWidth(oldAgfaWidth.id, oldAgfaWidth.surface_id,
                        oldAgfaWidth.width);
                    aSurface.AgfaWidths.Add(w);
                }
            }
            return a;
        }

        /// <summary>
        /// Builds the new child record from the old one's minilab id and settings fields.
        /// </summary>
        private EpsonDpof AddEpson(OMSqlite2017a.EpsonDpof oldEpsonDpof)
        {
            return Add2020aEntities.AddEpson(oldEpsonDpof.MinilabId, oldEpsonDpof.cd, oldEpsonDpof.customerinfo,
                oldEpsonDpof.extended_order, oldEpsonDpof.order_number);
        }

        /// <summary>
        /// Builds the new child record from the old minilab id, device, mode and remove_order
        /// fields.
        /// </summary>
        private Frontline AddFrontline(OMSqlite2017a.Frontline oldFrontline)
        {
            return Add2020aEntities.AddFrontline(oldFrontline.MinilabId, oldFrontline.device, oldFrontline.mode,
                oldFrontline.remove_order);
        }

        /// <summary>
        /// Builds the new child record from the old minilab id and its device, file and server
        /// fields.
        /// </summary>
        private FujiC8 AddFujiC8(OMSqlite2017a.FujiC8 oldFujiC8)
        {
            return Add2020aEntities.AddFujiC8(oldFujiC8.MinilabId, oldFujiC8.backprint, oldFujiC8.device,
                oldFujiC8.devicefileloc, oldFujiC8.devicelist, oldFujiC8.dsc_chk, oldFujiC8.fitfill, oldFujiC8.server);
        }

        /// <summary>
        /// Builds one job surface from the old row, keeping its id and printing-order option id.
        /// </summary>
        private FujiJobSurface AddFujiJobSurface(OMSqlite2017a.FujiJobSurface oldFujiJobSurface)
        {
            return Add2020aEntities.AddFujiJobSurface(oldFujiJobSurface.id, oldFujiJobSurface.MinilabId,
                oldFujiJobSurface.printorderoptid, oldFujiJobSurface.surface);
        }

        /// <summary>
        /// Builds the job record and attaches a converted copy of each of its surfaces, so they are
        /// saved with it.
        /// </summary>
        private FujiJob AddFujiJob(OMSqlite2017a.FujiJob oldFujiJob)
        {
            var fujiJob = Add2020aEntities.AddFujiJob(oldFujiJob.MinilabId, oldFujiJob.Surface, oldFujiJob.Printer,
                oldFujiJob.FormatLocation, oldFujiJob.AutoCorrect, oldFujiJob.CDStagingFolder, oldFujiJob.Cd,
                oldFujiJob.ImageFolder);
            foreach (var oldFujiJobSurface in oldFujiJob.FujiJobSurfaces)
            {
                fujiJob.FujiJobSurfaces.Add(AddFujiJobSurface(oldFujiJobSurface));
            }
            return fujiJob;
        }

        /// <summary>
        /// Builds the new record from the old minilab id, folder and version fields.
        /// </summary>
        private OMSqlite2020a.FujiPic addFujiPic(OMSqlite2017a.FujiPic oldFujiPic)
        {
            return Add2020aEntities.addFujiPic(oldFujiPic.MinilabId, oldFujiPic.formatlocation, oldFujiPic.imagefolder,
                oldFujiPic.version, oldFujiPic.sparseoutput);
        }

        /// <summary>
        /// Builds the new record from the old minilab id, its folder fields and version.
        /// </summary>
        private FujiPicPro addFujiPicPro(OMSqlite2017a.FujiPicPro oldFujiPicPro)
        {
            return Add2020aEntities.addFujiPicPro(oldFujiPicPro.MinilabId, oldFujiPicPro.formatlocation,
                oldFujiPicPro.imagefolder, oldFujiPicPro.orderfolder, oldFujiPicPro.mergefolder,
                oldFujiPicPro.tempFolder, oldFujiPicPro.version);
        }

        /// <summary>
        /// Builds the hot-folder record from the old minilab id and its order-field flags.
        /// </summary>
        private HotFolder AddHotfolder(OMSqlite2017a.HotFolder oldHotfolder)
        {
            return Add2020aEntities.AddHotfolder(oldHotfolder.MinilabId, oldHotfolder.AlphaNumeric,
                oldHotfolder.Customer, oldHotfolder.MultiImages, oldHotfolder.OrderNumber,
                oldHotfolder.OrderOptions, oldHotfolder.Product, oldHotfolder.Quantity);
        }

        /// <summary>
        /// Builds the new record from the old minilab id, cd, customer and order fields.
        /// </summary>
        private NoritsuNet AddNoritsu(OMSqlite2017a.NoritsuNet oldNoritsu)
        {
            return Add2020aEntities.AddNoritsu(oldNoritsu.MinilabId, oldNoritsu.cd, oldNoritsu.customerinfo,
                oldNoritsu.extended_order, oldNoritsu.order_number);
        }

        /// <summary>
        /// Builds the record with its border cast to a nullable double, then attaches each surface
        /// and each surface's widths with their source ids.
        /// </summary>
        private NoritsuHF AddAllNoritsuHf(OMSqlite2017a.NoritsuHF oldNoritsu)
        {
            var n = Add2020aEntities.AddAllNoritsuHf(oldNoritsu.MinilabId,
                (double?)oldNoritsu.Border, oldNoritsu.CmsFlag, oldNoritsu.DeleteImage, oldNoritsu.Fitting, oldNoritsu.Surface);
            foreach (var oldNoritsuHfSurface in oldNoritsu.NoritsuHFSurfaces)
            {
                var nSurface = Add2020aEntities.AddNoritsuHfSurface(oldNoritsuHfSurface.id,
                    oldNoritsuHfSurface.MinilabId, oldNoritsuHfSurface.surface);
                n.NoritsuHFSurfaces.Add(nSurface);
                foreach (var oldNoritsuHfSurfaceWidth in oldNoritsuHfSurface.NoritsuHFWidths)
                {
                    nSurface.NoritsuHFWidths.Add(Add2020aEntities.AddNoritsuHfWidth(oldNoritsuHfSurfaceWidth.id,
                        oldNoritsuHfSurfaceWidth.surface_id, oldNoritsuHfSurfaceWidth.width));
                }
            }
            return n;
        }

        /// <summary>
        /// Copies every PDF page with its source id, saving once, and returns the ids written;
        /// returns null when the source has no pages.
        /// </summary>
        private List<Guid> SavePdfPages()
        {
            var entries = new List<Guid>();
            using (var sqlOutEntities = GetOm2020OutEntities)
            {
                using (var sqlInEntities = GetSqlInEntities)
                {
                    var count = sqlInEntities.PdfPages.Select(p => p).Count();
                    if (count == 0)
                    {
                        return null;
                    }

                    foreach (var id in sqlInEntities.PdfPages)
                    {
                        sqlOutEntities.PdfPages.Add(AddPdfPage(id));
                        entries.Add(id.id);
                    }
                    SaveChange(sqlOutEntities);
                }
            }
            return entries;
        }

        /// <summary>
        /// Maps one page field for field; the size and margin values are cast to nullable doubles,
        /// so null source values stay null.
        /// </summary>
        private PdfPage AddPdfPage(OMSqlite2017a.PdfPage oldPdf)
        {
            return new PdfPage

            {
                Channel = oldPdf.channel,
                Defined = oldPdf.defined,
                Height = (double?)oldPdf.height,
                Id = oldPdf.id,
                MarginLeft = (double?)oldPdf.marginLeft,
                MarginRight = (double?)oldPdf.marginRight,
                MarginTop = (double?)oldPdf.marginTop,
                MarginBottom = (double?)oldPdf.marginBottom,
                Units = oldPdf.units,
                Width = (double?)oldPdf.width

            };
        }

        /// <summary>
        /// Builds the new PDF record and keeps only the page lookups whose page id already exists
        /// in the output context passed in; the parameter is that output context despite its name.
        /// Each kept lookup is bound to the new record's MinilabId.
        /// </summary>
        private Pdf AddPdf(OMSqlite2017a.Pdf oldPdf, OM2020Entities OM2017aEntities)
        {
            var newPdf = Add2020aEntities.AddPdf(oldPdf.MinilabId, oldPdf.UsePages,oldPdf.UseFolders);
            // Reads the page ids saved by SavePdfPages; if that step failed or found no pages, the
            // list is empty and every lookup is dropped.
            var pages = OM2017aEntities.PdfPages.Select(p => p.Id).ToList();
            foreach (var pdfPageLookup in oldPdf.PdfPageLookups)
            {
                if (pages.Contains(pdfPageLookup.Page_id))
                {
                    PdfPageLookup look =
                        Add2020aEntities.AddPdfPageLookup(pdfPageLookup.id, pdfPageLookup.Page_id, newPdf.MinilabId);
                    newPdf.PdfPageLookups.Add(look);
                }
            }

            return newPdf;
        }


        /// <summary>
        /// Builds the press record with the resolved hot-folder minilab id, which may be null, and
        /// the old settings cast to nullable types.
        /// </summary>
        private PdfPress AddPdfPress(OMSqlite2017a.PdfPress oldPdf, Guid? hotFolderID)
        {
            return Add2020aEntities.AddPdfPress(oldPdf.MinilabId, hotFolderID, oldPdf.HotFolderName, (bool?)oldPdf.AddBleed, (double?)oldPdf.Bleed,
                (bool?)oldPdf.CropBox, (bool?)oldPdf.CropMarks, (bool?)oldPdf.Folders, oldPdf.Font,
                oldPdf.SecurityOwner, oldPdf.SecurityUser, oldPdf.Unit, (double?)oldPdf.SlugB, (double?)oldPdf.SlugL,
                (double?)oldPdf.SlugR, (double?)oldPdf.SlugT);
        }

        /// <summary>
        /// Sets HotFolderMinilabId on each saved PDF press whose HotFolderName matches the name of
        /// a saved minilab, then saves. Presses with no match keep their current value. Returns
        /// true when there are no presses or the save succeeds, and false when the save throws.
        /// </summary>
        private static bool UpdatePdfPressHotFolderId(OM2020Entities entities)
        {
            if (!entities.PdfPresses.Any())
            {
                return true;
            }

            foreach (var entitiesPdfPress in entities.PdfPresses)
            {
                // The first minilab with the matching name wins, so duplicate names resolve to
                // whichever row the query returns first.
                var hotFolderID = entities.Minilabs.FirstOrDefault(p => p.Name == entitiesPdfPress.HotFolderName);
                if (hotFolderID != null)
                {
                    entitiesPdfPress.HotFolderMinilabId = hotFolderID.MinilabId;
                }
            }

            try
            {
                entities.SaveChanges();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the wallet with its attached minilab id, then attaches a converted copy of each
        /// wallet page with its layout values cast to nullable doubles.
        /// </summary>
        private Wallet AddWallet(OMSqlite2017a.Wallet oldWallet)
        {
            var wallet = Add2020aEntities.AddWallet(oldWallet.MinilabId, oldWallet.AttachedMinilabId);
            foreach (var oldWalletPage in oldWallet.WalletPages)
            {
                var wallPage =  Add2020aEntities.GetWalletPage(oldWalletPage.Id,oldWalletPage.MinilabId, oldWalletPage.Name,oldWalletPage.Channel,oldWalletPage.Columns,oldWalletPage.Rows, (double?)oldWalletPage.ProdHeight,(double?)oldWalletPage.ProdWidth,(double?)oldWalletPage.GapX, (double?)oldWalletPage.GapY,oldWalletPage.IsPortrait,(double?)oldWalletPage.Margin,(double?)oldWalletPage.OffsetX,(double?)oldWalletPage.OffsetY);
                wallet.WalletPages.Add(wallPage);
            }
            return wallet;
        }

        /// <summary>
        /// Builds the printer record from the old name and mode, then attaches each of its pages
        /// with their source ids.
        /// </summary>
        private WinPrinter AddWinprinter(OMSqlite2017a.WinPrinter oldWinprinter)
        {
            var winPrinter =
                Add2020aEntities.AddWinprinter(oldWinprinter.MinilabId, oldWinprinter.printer_name,
                    oldWinprinter.printmode);
            foreach (var oldWinPrinterPage in oldWinprinter.WinPrinterPages)
            {
                var winPrinterPage = Add2020aEntities.GetWinPrinterPage(oldWinPrinterPage.id,
                    oldWinPrinterPage.MinilabId, oldWinPrinterPage.name, oldWinPrinterPage.devmode,
                    oldWinPrinterPage.page_mode, oldWinPrinterPage.printer_name, oldWinPrinterPage.schemaNumber);
                winPrinter.WinPrinterPages.Add(winPrinterPage);
            }
            return winPrinter;
        }

        /// <summary>
        /// Converts each old workstream into a new one, keeping its id, minilab id, path and short
        /// name; the list is returned for AddRange in SaveMinilabs.
        /// </summary>
        private IEnumerable<Workstream> AddWorkstream(ICollection<OMSqlite2017a.Workstream> oldWorkstreams)
        {
            var workstreams = new List<Workstream>();
            foreach (var oldWorkstream in oldWorkstreams)
            {
                var workstream = Add2020aEntities.GetWorkstream(oldWorkstream.id,
                    oldWorkstream.MinilabId, oldWorkstream.Path, oldWorkstream.ShortName);
                workstreams.Add(workstream);
            }

            return workstreams;
        }

        /// <summary>
        /// Builds the new record from the old minilab id, image folder and its print option flags.
        /// </summary>
        private OMSqlite2020a.DP2 AddDp2(OMSqlite2017a.DP2 oldDp2)
        {
            return Add2020aEntities.AddDp2(oldDp2.MinilabId, oldDp2.ImageFolder, oldDp2.Autoprint, oldDp2.Autobalance, oldDp2.SendProfile, oldDp2.CropSettings);
        }

        /// <summary>
        /// Builds the new record from the old minilab id and its lab, image-url and server fields.
        /// </summary>
        private OMSqlite2020a.RoesOrb AddRoes(OMSqlite2017a.RoesOrb oldRoes)
        {
            return Add2020aEntities.AddRoes(oldRoes.MinilabId, oldRoes.LabId, oldRoes.IsRalrenoImage, oldRoes.ImageUrl, oldRoes.IsTest, oldRoes.ServerPassword, oldRoes.ServerUrl, oldRoes.ServerId, oldRoes.ImageUrlUser,
                oldRoes.ImageUrlPassword, oldRoes.ImageUrlLocal);
        }
    }
}
