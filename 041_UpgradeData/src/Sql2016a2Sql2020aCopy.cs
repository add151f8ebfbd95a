/*
 * Copies configuration data from a database read through OM2016aEntities into one written through
 * OM2020Entities, and reports each step through the Progress event. ConvertDb drives the run: it
 * can build the destination first, requires both files to pass an integrity check, and clears a
 * reused destination. It then copies printing order options, backprints, PDF pages, outputs
 * (minilabs with their device records), PdfPress and wallet outputs, channels, and finally
 * business names, categories, triggers and settings. The order matters because later steps read
 * what earlier ones wrote: saved backprint ids decide which outputs keep a backprint link, saved
 * PDF pages filter PDF page lookups, and gathered output ids decide which channels are copied.
 * Every step opens its own short-lived contexts from the connection properties, so only those id
 * lists and the two file paths pass between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OMInterfaces.Progress;
using OMSqlite2016a;
using OMSqlite2020a;
using Backprint = OMSqlite2020a.Backprint;
using Channel = OMSqlite2020a.Channel;
using Minilab = OMSqlite2020a.Minilab;
using System.Text;
using System.Data.Entity;
using PrintingOrderOption = OMSqlite2020a.PrintingOrderOption;
using Setting = OMSqlite2020a.Setting;
using Category = OMSqlite2020a.Category;

namespace UpgradeData
{
    /// <summary>
    /// A single instance holds the source and destination paths set by ConvertDb, so one conversion
    /// at a time should run on an instance; the connection properties read those paths each time a
    /// context is created.
    /// </summary>
    public class Sql2016a2Sql2020aCopy
    {
        /// <summary>
        /// Handler signature for Progress; the arguments carry a percent from 0 to 100, a message
        /// and an error flag, raised synchronously on the converting thread.
        /// </summary>
        public delegate void UpdateProgress(object sender, ProgressEventArgs progressEventArgs);
        public event UpdateProgress Progress;

        /// <summary>
        /// Raises Progress only when something is subscribed, so a conversion with no listener runs
        /// silently; this overload marks the message as not an error.
        /// </summary>
        private void OnProgress(int percent, string message)
        {
            if (null != Progress)
                Progress(this, new ProgressEventArgs { Message = message, Percent = percent, IsError = false });
        }

        /// <summary>
        /// Same as the two-argument overload, but the caller decides IsError; the catch blocks in
        /// ConvertDb and SaveMinilabs use it with true to report steps that failed without stopping
        /// the run.
        /// </summary>
        private void OnProgress(int percent, string message, bool isError)
        {
            if (null != Progress)
                Progress(this, new ProgressEventArgs { Message = message, Percent = percent, IsError = isError });
        }
        private List<Guid> _pdfPagesList;
        /// <summary>
        /// Path of the source file; null when the one-path ConvertDb overload is used, which makes
        /// GetSqlInEntities keep the input context's default connection.
        /// </summary>
        private string _sqlInFile;
        /// <summary>
        /// Path of the destination file, set at the start of ConvertDb and read by every
        /// destination context created afterwards.
        /// </summary>
        private string _sqlOutFile;

        #region Connections

        /// <summary>
        /// Turns the source path into a connection string through DbInfo.GetSource; read again on
        /// every access, so it follows _sqlInFile if that changes.
        /// </summary>
        private string SqlInConnection
        {
            get { return DbInfo.GetSource(_sqlInFile); }
        }
        
        private string SqlOutConnection
        {
            get { return DbInfo.GetSource(_sqlOutFile);}
        }

        /// <summary>
        /// Each read builds a new destination context pointed at the destination file, so every
        /// caller owns what it gets and disposes it in a using block; two reads never share tracked
        /// entities.
        /// </summary>
        private OM2020Entities GetOm2020OutEntities
        {
            get
            {
                var om2020 = new OM2020Entities();
                om2020.Database.Connection.ConnectionString = SqlOutConnection;
                return om2020;
            }
        }

        /// <summary>
        /// Each read builds a new source context; the connection string is replaced only when a
        /// source path was given, otherwise the context keeps the connection it was constructed
        /// with.
        /// </summary>
        private OM2016aEntities GetSqlInEntities
        {
            get
            {
                var om2017 = new OM2016aEntities();
                if (_sqlInFile != null)
                    om2017.Database.Connection.ConnectionString = SqlInConnection;
                return om2017;
            }
        }

        #endregion

        /// <summary>
        /// Overload without a source path: passes null on, so the source context falls back to its
        /// default connection while the destination still uses the given file.
        /// </summary>
        public bool ConvertDb(string destination, bool buildNew, string fujiTempFolder, string fujiPicProTempFolder)
        {
            string source = null;
            return ConvertDb(source, destination, buildNew, fujiTempFolder, fujiPicProTempFolder);
        }

        /// <summary>
        /// Runs the whole copy and returns true once it reaches the end; a failure in building,
        /// clearing, outputs or channels throws instead, while the other steps only raise an error
        /// progress and let the run continue.
        /// </summary>
        public bool ConvertDb(string source, string destination, bool buildNew, string fujiTempFolder, string fujiPicProTempFolder)
        {
            _sqlOutFile = destination;
            _sqlInFile = source;
            // With buildNew the destination tables are created first; any failure there is
            // rethrown with the original as inner exception and nothing else runs.
            if (buildNew)
            {
                OnProgress(0, "Building tables");
                var buildSqlDb = new BuildOm2020a(destination);
                try
                {
                    buildSqlDb.BuildDb();
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot save the backup file", err);
                }
            }

            // Check tables
            OnProgress(2, "Verifying tables");
            // Both files are checked, including a freshly built destination; the returned text is
            // kept so it can be put into the exception message.
            var src = BuildOm2020a.IntegrityCheck(source);
            var dest = BuildOm2020a.IntegrityCheck(destination);
            // Each result must begin with "ok"; any other text for either file stops the run
            // before anything is deleted or copied, with both paths and both results in the
            // message.
            if (!src.StartsWith("ok") || !dest.StartsWith("ok"))
            {
                OnProgress(4, "Verifying tables: FAIL", true);
                var sb = new StringBuilder();
                sb.AppendLine("Invalid datafile encountered:");
                sb.AppendLine(source);
                sb.AppendLine(src);
                sb.AppendLine(destination);
                sb.AppendLine(dest);
                throw new Exception(sb.ToString());
            }

            if (!buildNew)
            {
                OnProgress(0, "Clearing tables");
                try
                {
                    // When buildNew is false the existing destination is reused, so its tables are
                    // emptied, once both files have passed the check above, to stop copied rows
                    // from clashing with keys already present.
                    EmptyTables();
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot clear table", err);
                }
            }

            // Printing order options fill the 5 to 10 percent band; a failure here is only
            // reported, so the remaining steps still run.
            OnProgress(5, "Options");
            try
            {
                SavePrintingOrderOptions(5, 5);
            }
            catch (Exception)
            {
                OnProgress(5, "Error while saving printing order options", true);
            }
            // Starts empty so that, if the backprint step throws, the minilab step still runs but
            // AddMinilab finds no copied ids and leaves every Backprint_id null.
            var backPrintsIds = new List<Guid?>();
            try
            {
                // Backprints are deleted here whatever buildNew is, so ids copied from the source
                // do not meet rows already in the table; SaveBackprints then fills the 15 to 20
                // percent band.
                ClearBackPrints();
                backPrintsIds = SaveBackprints(15, 5);
            }
            catch (Exception)
            {
                OnProgress(5, "Error while saving backprints", true);
            }

            //pdfpages
            try
            {
                // PDF pages must be saved before the minilabs, because AddPdf keeps only page
                // lookups whose page id already exists in the destination.
                _pdfPagesList = SavePdfPages();
            }
            catch (Exception)
            {
                OnProgress(5, "Error while clearing pdfpages", true);
            }

            // Minilabs
            var outputGuids = new List<Guid>();
            // Collects the ids of outputs that were actually written; the PdfPress and wallet
            // steps append to it, and the channel steps copy only rows whose MinilabId is in it.
            try
            {
                // Outputs fill the 20 to 70 percent band; individual minilab failures are handled
                // inside SaveMinilabs, so an exception reaching here comes from outside its
                // per-minilab try and stops the run.
                outputGuids = SaveMinilabs(backPrintsIds, 20, 50, fujiTempFolder, fujiPicProTempFolder);
            }
            catch (Exception err)
            {
                throw new Exception("Cannot save minilabs", err);
            }

            //pdfpress
            try
            {
                // PdfPress outputs are appended, then hot folder links are resolved in a fresh
                // context so that every minilab saved so far can be matched by name.
                outputGuids.AddRange(SavePdfPress());
                using (var om2020Entities = GetOm2020OutEntities)
                {
                    // A false result means the final save of the hot folder ids failed; it is
                    // reported as an error but the run goes on.
                    if (!UpdatePdfPressHotFolderId(om2020Entities))
                        OnProgress(50, "Error encountered while saving PdfPress settings", true);
                }
            }
            catch (Exception)
            {
                OnProgress(50, "Error encountered while saving PdfPress settings", true);
            }

            //wallets
            try
            {
                // Wallet output ids are appended so their channels are copied too; failure is
                // reported only.
                outputGuids.AddRange(SaveWallets());
            }
            catch (Exception)
            {
                OnProgress(50, "Error encountered while saving Wallet settings", true);
            }

            // Minilabs channels
            try
            {
                // Minilab channels (70 to 75 percent) and channels (75 to 80 percent) are both
                // filtered by outputGuids, so channels of an output that failed or was skipped are
                // not copied.
                SaveMinilabChannels(outputGuids, 70, 5);
                SaveChannels(outputGuids, 75, 5);                
            }
            catch (Exception err)
            {
                throw new Exception("Cannot save minilab channels", err);
            }

            // Finalise
            try
            {
                // These four steps share one try, so the first that throws skips those after it,
                // and only a single error message is raised at 95 percent.
                SaveBusinessNames(80, 5);
                SaveCategories(85, 5);
                SaveTriggers(90, 5);
                SaveSettings(95, 5);
            }
            catch (Exception)
            {
                OnProgress(95, "Error encountered while saving settings", true);
            }

            // Reaching here returns true even if some non-fatal steps reported errors; callers
            // learn of those only through the Progress events.
            OnProgress(100, "Complete");
            return true;
        }

        /// <summary>
        /// Deletes destination rows table by table in a fixed order with one context; each delete
        /// has its own catch so the exception names the table, and the first failure ends the
        /// method, leaving later tables untouched.
        /// </summary>
        private void EmptyTables()
        {
            using (var om2020Entities = GetOm2020OutEntities)
            {
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Backprints");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete Backprints", err);
                }
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from PrintingOrderOptions");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete PrintingOrderOptions", err);
                }
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Channels");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete Channels", err);
                }
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from BusinessNames");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete BusinessNames", err);
                }
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Categories");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete Categories", err);
                }
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Triggers");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete Triggers", err);
                }
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Settings");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete Settings", err);
                }
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Formats");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete Formats", err);
                }
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Minilabs");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete minilabs", err);
                }
            }
        }

        /// <summary>
        /// Wraps SaveChanges so any failure surfaces as "Cannot save database" with the original as
        /// inner exception; returns the number of rows written.
        /// </summary>
        private int SaveChange(OM2020Entities OM2020aEntities)
        {
            try
            {
                return OM2020aEntities.SaveChanges();
            }
            catch (Exception err)
            {
                throw new Exception("Cannot save database", err);
            }
        }

        /// <summary>
        /// Deletes every destination backprint in its own context, rethrowing a failure with the
        /// table named; used just before SaveBackprints.
        /// </summary>
        private void ClearBackPrints()
        {
            using (var om2020Entities = GetOm2020OutEntities)
            {
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Backprints");
                }
                catch (Exception err)
                {
                    throw new Exception("Cannot delete Backprints", err);
                }
            }
        }

        /// <summary>
        /// Copies every source backprint with its id kept, all in one destination context saved
        /// once at the end, and returns the ids queued; an empty source returns an empty list
        /// without saving.
        /// </summary>
        private List<Guid?> SaveBackprints(int startPercent, int percent)
        {
            var backprintsIds = new List<Guid?>();
            using (var om2020Entities = GetOm2020OutEntities)
            {
                using (var om2017Entities = GetSqlInEntities)
                {
                    // The count drives both the early return and the progress fraction.
                    var counter = om2017Entities.Backprints.Select(p => p).Count();
                    if (counter == 0)
                        return backprintsIds;
                    var ctr = 0;
                    foreach (var backprint in om2017Entities.Backprints)
                    {
                        ++ctr;
                        // Spreads progress over the step's band: with startPercent 15, percent 5
                        // and 2 rows, row 1 gives 15 + 2.5 = 17.5, which Math.Round turns into 18
                        // by rounding halves to even, and row 2 gives 20.
                        var progress = Math.Round((double)(startPercent + (percent * ((double)ctr / (double)counter))));
                        OnProgress((int)progress, string.Format("Backprints {0}/{1}", ctr, counter));
                        var om2020Bprint = new OMSqlite2020a.Backprint
                        {
                            Id = backprint.id,
                            Name = backprint.Name
                        };

                        // The entity is tracked as added before its remaining fields are set;
                        // those fields still reach the database because nothing is written until
                        // SaveChange below.
                        om2020Entities.Backprints.Add(om2020Bprint);
                        om2020Bprint.BPDateFormat = backprint.BPDateFormat;
                        om2020Bprint.BPLine1Value = backprint.BPLine1Value;
                        om2020Bprint.BPLine1aText = backprint.BPLine1aText;
                        om2020Bprint.BPLine1bText = backprint.BPLine1bText;
                        om2020Bprint.BPLine2Value = backprint.BPLine2Value;
                        om2020Bprint.BPLine2aText = backprint.BPLine2aText;
                        om2020Bprint.BPLine2bText = backprint.BPLine2bText;
                        om2020Bprint.CustomText = backprint.CustomText;
                        om2020Bprint.Type = backprint.Type;
                        // The id is collected before saving, so if SaveChange throws, the
                        // exception leaves this method and ConvertDb keeps its own empty list
                        // instead of these ids.
                        backprintsIds.Add(om2020Bprint.Id);
                    }
                }
                // One save for all backprints: a single bad row fails the whole batch.
                SaveChange(om2020Entities);
            }
            return backprintsIds;
        }

        private string UniqueBackprintName(OM2020Entities om2015OutEntities, string name)
        {
            if (om2015OutEntities.Backprints.Where(i => i.Name == name).Any())
            {
                var nvalue = name + "_";
                return UniqueBackprintName(om2015OutEntities, nvalue);
            }
            return name;
        }

        /// <summary>
        /// Copies all printing order options with their ids in one destination context and one
        /// save; an empty source reports 10 percent, the end of the band ConvertDb passes (5 plus
        /// 5), and writes nothing.
        /// </summary>
        private void SavePrintingOrderOptions(int startPercent, int percent)
        {
            using (var om2017Entities = GetSqlInEntities)
            {
                var counter = om2017Entities.PrintingOrderOptions.Select(p => p).Count();
                if (counter == 0)
                {
                    OnProgress(10, "Print Options, complete");
                    return;
                }
                var ctr = 0;
                using (var om2020outEntities = GetOm2020OutEntities)
                {
                    foreach (var printOrd in om2017Entities.PrintingOrderOptions)
                    {
                        ++ctr;
                        // With startPercent 5, percent 5 and 4 rows, row 3 gives 5 + 5 × 0.75 =
                        // 8.75, reported as 9.
                        var progress = Math.Round((double)(startPercent + (percent * ((double)ctr / (double)counter))));
                        OnProgress((int)progress, string.Format("Print Options {0}/{1}", ctr, counter));
                        var printOrdOpt = new PrintingOrderOption
                        {
                            PrintOrdOptID = printOrd.PrintOrdOptID,
                            Businessname = printOrd.businessname,
                            Group_id = printOrd.group_id,
                            Group_text = printOrd.group_text,
                            Id = printOrd.id,
                            Text = printOrd.text
                        };
                        om2020outEntities.PrintingOrderOptions.Add(printOrdOpt);                        
                    }
                    SaveChange(om2020outEntities);
                }
            }
        }

        /// <summary>
        /// Copies each source minilab together with its device record, and returns the ids of
        /// minilabs whose save wrote rows. Every minilab gets its own destination context and
        /// transaction, so one failure rolls back only that minilab and the loop goes on.
        /// </summary>
        private List<Guid> SaveMinilabs(List<Guid?> backprintsIds,
            int startPercent, int percent, string fujiTempFolder, string fujiPicProTempFolder)
        {
            var outputGuids = new List<Guid>();

            using (var om2017Entities = GetSqlInEntities)
            {
                var count = om2017Entities.Minilabs.Select(p => p).Count();
                if (count == 0)
                    return outputGuids;
                var ctr = 0;
                // The source context stays open for the whole loop while destination contexts come
                // and go, one per minilab.
                foreach (var oldMinilab in om2017Entities.Minilabs)
                {
                    // A fresh context per minilab means entities added for a failed minilab are
                    // thrown away with the context rather than retried on the next save.
                    using (var om2020Entities = GetOm2020OutEntities)
                    {
                        using (var dbContextTransaction = om2020Entities.Database.BeginTransaction())
                        {
                            ++ctr;
                            // Band is 20 to 70: with 4 minilabs, the first gives 20 + 50 × 0.25 =
                            // 32.5, which rounds to even as 32.
                            var progress = Math.Round((double)((double)startPercent + (double)percent * ((double)ctr / (double)count)));
                            try
                            {
                                // Only the first non-null device record in this fixed order is
                                // copied, so a minilab with two device records gets just the
                                // earlier one. Devices whose record holds a backprint id pass it
                                // with the copied ids so AddMinilab can keep the link.
                                if (oldMinilab.Agfa != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.Agfa.backprint_id, backprintsIds));
                                    om2020Entities.Agfas.Add(AddAllAgfa(oldMinilab.Agfa));
                                }                                
                                else if (oldMinilab.EpsonDpof != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.EpsonDpof.backprint_id, backprintsIds));
                                    om2020Entities.EpsonDpofs.Add(AddEpson(oldMinilab.EpsonDpof));
                                }
                                else if (oldMinilab.Frontline != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.Frontline.backprint_id, backprintsIds));
                                    om2020Entities.Frontlines.Add(AddFrontline(oldMinilab.Frontline));
                                }
                                else if (oldMinilab.FujiC8 != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.FujiC8.backprint_id, backprintsIds));
                                    om2020Entities.FujiC8.Add(AddFujiC8(oldMinilab.FujiC8));
                                }
                                else if (oldMinilab.FujiJob != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.FujiJob.Backprint_id, backprintsIds));
                                    om2020Entities.FujiJobs.Add(AddFujiJob(oldMinilab.FujiJob,fujiTempFolder));
                                }
                                else if (oldMinilab.FujiPic != null)
                                {
                                    // FujiPic, HotFolder, Pdf, Wallet, WinPrinter, Workstream and
                                    // DP2 outputs are built without a backprint id, so their
                                    // Backprint_id stays null.
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                    om2020Entities.FujiPics.Add(addFujiPic(oldMinilab.FujiPic));
                                }
                                else if (oldMinilab.FujiPicPro != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.FujiPicPro.backprint_id, backprintsIds));
                                    om2020Entities.FujiPicProes.Add(addFujiPicPro(oldMinilab.FujiPicPro, fujiPicProTempFolder));
                                }
                                else if (oldMinilab.HotFolder != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                    om2020Entities.HotFolders.Add(AddHotfolder(oldMinilab.HotFolder));
                                }
                                else if (oldMinilab.NoritsuNet != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.NoritsuNet.backprint_id, backprintsIds));
                                    om2020Entities.NoritsuNets.Add(AddNoritsu(oldMinilab.NoritsuNet));
                                }
                                else if (oldMinilab.NoritsuHF != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.NoritsuHF.Backprint_id, backprintsIds));
                                    om2020Entities.NoritsuHFs.Add(AddAllNoritsuHf(oldMinilab.NoritsuHF));
                                }
                                else if (oldMinilab.Pdf != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                    om2020Entities.Pdfs.Add(AddPdf(oldMinilab.Pdf, om2020Entities));
                                }
                                else if (oldMinilab.PdfPress != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.PdfPress.BackPrintId, backprintsIds));
                                    // PdfPress records written here get no hot folder id;
                                    // UpdatePdfPressHotFolderId sets it later by matching the hot
                                    // folder name.
                                    om2020Entities.PdfPresses.Add(AddPdfPress(oldMinilab.PdfPress, null));
                                }
                                else if (oldMinilab.Wallet != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                    om2020Entities.Wallets.Add(AddWallet(oldMinilab.Wallet));
                                }
                                else if (oldMinilab.WinPrinter != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                    om2020Entities.WinPrinters.Add(AddWinprinter(oldMinilab.WinPrinter));
                                }
                                else if (oldMinilab.Workstreams != null && oldMinilab.Workstreams.Count > 0)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                    om2020Entities.Workstreams.AddRange(AddWorkstream(oldMinilab.Workstreams));
                                }
                                else if (oldMinilab.DP2 != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                    om2020Entities.DP2.Add(AddDp2(oldMinilab.DP2));
                                }
                                else if (oldMinilab.RoesOrb != null)
                                {
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab, oldMinilab.RoesOrb.BackprintId, backprintsIds));
                                    om2020Entities.RoesOrbs.Add(AddRoes(oldMinilab.RoesOrb));
                                }                                
                                // When no branch matched, nothing was added, SaveChanges returns
                                // 0, and the minilab is neither reported nor recorded, though the
                                // empty transaction is still committed.
                                if (om2020Entities.SaveChanges() > 0)
                                {
                                    OnProgress((int)progress, string.Format("Outputs {0}/{1} {2}", ctr, count, oldMinilab.Name));
                                    outputGuids.Add(oldMinilab.MinilabId);
                                }
                                // Commit happens after SaveChanges, so the rows and the recorded
                                // id appear together; if SaveChanges throws, the catch rolls back
                                // instead.
                                dbContextTransaction.Commit();
                            }
                            catch (Exception)
                            {
                                // Errors are reported with the minilab name and " ERROR" and then
                                // swallowed, so the id is not recorded and channels of that
                                // minilab are skipped later.
                                OnProgress((int)progress, string.Format("Outputs {0}/{1} {2}", ctr, count, oldMinilab.Name + " ERROR"), true);
                                dbContextTransaction.Rollback();
                            }
                        }
                    }
                }
            }
            return outputGuids;
        }

        /// <summary>
        /// Copies wallet outputs (MinilabType "T") one per context and transaction, adding the
        /// wallet and its minilab only when the minilab it is attached to already exists in the
        /// destination; returns the ids whose save wrote rows.
        /// </summary>
        private List<Guid> SaveWallets()
        {
            var outputGuids = new List<Guid>();

            using (var om2017Entities = GetSqlInEntities)
            {
                // ToList loads the matching minilabs first, so the loop works from a fixed list
                // while destination contexts are opened inside it.
                foreach (var oldMinilab in om2017Entities.Minilabs.Where(p => p.MinilabType == "T").ToList())
                {
                    using (var om2020Entities = GetOm2020OutEntities)
                    {
                        using (var dbContextTransaction = om2020Entities.Database.BeginTransaction())
                        {
                            try
                            {
                                // A missing wallet record skips the minilab; continue leaves the
                                // using blocks, which dispose the uncommitted transaction and the
                                // context.
                                var oldWallet = oldMinilab.Wallet;
                                if (oldWallet == null)
                                    continue;
                                // The check queries the destination as saved so far, so outputs
                                // that failed or were skipped earlier leave wallets attached to
                                // them uncopied.
                                if (om2020Entities.Minilabs.Any(p => p.MinilabId == oldWallet.AttachedMinilabId))
                                {
                                    om2020Entities.Wallets.Add(AddWallet(oldWallet));
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                }
                                // Commit runs even when nothing was added, and the id is recorded
                                // only if the save wrote at least one row; any exception rolls
                                // back this minilab and is not reported.
                                var ool2 = om2020Entities.SaveChanges();
                                dbContextTransaction.Commit();
                                if (ool2 > 0)
                                {
                                    outputGuids.Add(oldMinilab.MinilabId);
                                }

                            }
                            catch (Exception)
                            {
                                dbContextTransaction.Rollback();
                            }
                        }
                    }
                }
            }
            return outputGuids;
        }

        /// <summary>
        /// Copies PdfPress outputs (MinilabType "B") one per context and transaction, linking each
        /// to the destination minilab whose name equals its HotFolderName when one exists; returns
        /// the ids whose save wrote rows.
        /// </summary>
        private List<Guid> SavePdfPress()
        {
            var outputGuids = new List<Guid>();

            using (var om2017Entities = GetSqlInEntities)
            {
                // ToList loads the matching minilabs first so the loop works from a fixed list
                // while destination contexts are opened inside it.
                foreach (var oldMinilab in om2017Entities.Minilabs.Where(p => p.MinilabType == "B").ToList())
                {
                    using (var om2020Entities = GetOm2020OutEntities)
                    {
                        using (var dbContextTransaction = om2020Entities.Database.BeginTransaction())
                        {
                            try
                            {
                                var pdfPressOld = oldMinilab.PdfPress;
                                if (pdfPressOld == null)
                                    continue;
                                // The first minilab whose Name matches is used; with duplicate
                                // names the choice depends on the order the query returns.
                                var hotfolder = om2020Entities.Minilabs.FirstOrDefault(p => p.Name == pdfPressOld.HotFolderName);
                                if (hotfolder != null)
                                {
                                    // With a match the press stores that minilab's id; otherwise
                                    // it is saved with null and UpdatePdfPressHotFolderId tries
                                    // the name again after all outputs are in.
                                    om2020Entities.PdfPresses.Add(AddPdfPress(pdfPressOld, hotfolder.MinilabId));
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                }
                                else
                                {
                                    om2020Entities.PdfPresses.Add(AddPdfPress(pdfPressOld, null));
                                    om2020Entities.Minilabs.Add(AddMinilab(oldMinilab));
                                }
                                var ool2 = om2020Entities.SaveChanges();
                                dbContextTransaction.Commit();
                                if (ool2 > 0)
                                {
                                    outputGuids.Add(oldMinilab.MinilabId);
                                }

                            }
                            catch (Exception)
                            {
                                dbContextTransaction.Rollback();
                            }
                        }
                    }
                }
            }
            return outputGuids;
        }

        /// <summary>
        /// Copies source channels with their ids, but only those whose MinilabId is in
        /// minilabNames, which holds output ids rather than names; all kept rows go in one save.
        /// </summary>
        private void SaveChannels(List<Guid> minilabNames, int startPercent, int percent)
        {
            using (var om2020Entities = GetOm2020OutEntities)
            {
                using (var om2017Entities = GetSqlInEntities)
                {
                    var counter = om2017Entities.Channels.Select(p => p).Count();
                    if (counter == 0)
                    {
                        // An empty source jumps straight to the end of the band, for example 75 +
                        // 5 = 80.
                        OnProgress(startPercent + percent, "Channels");
                        return;
                    }
                    var ctr = 0;
                    foreach (var oldChannel in om2017Entities.Channels)
                    {
                        ++ctr;
                        var progress = Math.Round((double)(startPercent + (percent * ((double)ctr / (double)counter))));
                        OnProgress((int)progress, string.Format("Channels {0}/{1}", ctr, counter));
                        // Progress still counts skipped rows, so the band is covered whether or
                        // not channels are kept.
                        if (minilabNames.Contains(oldChannel.MinilabId))
                        {
                            var newChannel = new Channel()
                            {
                                Channel1 = oldChannel.channel1,
                                Description = oldChannel.description,
                                Id = oldChannel.id,
                                MinilabId = oldChannel.MinilabId,
                                Options = oldChannel.options,
                                Sequence = oldChannel.sequence
                            };
                            om2020Entities.Channels.Add(newChannel);
                        }
                    }
                }
                SaveChange(om2020Entities);
            }
        }

        /// <summary>
        /// Copies every business name with its id in one context and one save; an empty source
        /// reports the end of the band and writes nothing.
        /// </summary>
        private void SaveBusinessNames(int startPercent, int percent)
        {
            using (var om2020Entities = GetOm2020OutEntities)
            {
                using (var om2017Entities = GetSqlInEntities)
                {
                    var counter = om2017Entities.BusinessNames.Select(p => p).Count();
                    if (counter == 0)
                    {
                        OnProgress(startPercent + percent, "BusinessNames");
                        return;
                    }
                    var ctr = 0;
                    foreach (var oldBusName in om2017Entities.BusinessNames)
                    {
                        ++ctr;
                        var progress = Math.Round((double)(startPercent + (percent * ((double)ctr / (double)counter))));
                        OnProgress((int)progress, string.Format("BusinessNames {0}/{1}", ctr, counter));
                        var businessName = new OMSqlite2020a.BusinessName
                        {
                            Code = oldBusName.code,
                            Enabled = oldBusName.enabled,
                            Fullname = oldBusName.fullname,
                            Shortname = oldBusName.shortname,
                            Id = oldBusName.id
                        };
                        om2020Entities.BusinessNames.Add(businessName);
                    }
                }
                SaveChange(om2020Entities);
            }
        }

        /// <summary>
        /// Copies categories by their Category1 and Group_Text pair, giving new rows a fresh Guid
        /// rather than the source id; all additions go into one save.
        /// </summary>
        private void SaveCategories(int startPercent, int percent)
        {
            using (var om2020Entities = GetOm2020OutEntities)
            {
                using (var om2017Entities = GetSqlInEntities)
                {
                    var counter = om2017Entities.Categories.Select(p => p).Count();
                    if (counter == 0)
                    {
                        OnProgress(startPercent + percent, "Categories");
                        return;
                    }
                    var ctr = 0;
                    foreach (var businessName in om2017Entities.Categories)
                    {
                        ++ctr;
                        var progress = Math.Round((double)(startPercent + (percent * ((double)ctr / (double)counter))));
                        OnProgress((int)progress, string.Format("Categories {0}/{1}", ctr, counter));
                        // The lookup runs against rows already stored in the destination, not
                        // against categories queued earlier in this loop.
                        var prev = om2020Entities.Categories.Where(cat => cat.Category1 == businessName.Category1 &&
                                                           cat.Group_Text == businessName.Group_Text).FirstOrDefault();
                        Category cat;
                        // A pair with no stored match becomes a new category with a newly
                        // generated id.
                        if (prev == null)
                            cat = new Category { Id = Guid.NewGuid() };
                        else
                        {
                            // When a stored row with the same pair exists, this query finds it
                            // again, so the source row is skipped and the stored category is left
                            // as it is.
                            if (om2020Entities.Categories.Where(q => q.Category1 == prev.Category1 &&
                                      q.Group_Text == prev.Group_Text).Any())
                                continue;
                            cat = prev;
                        }
                        cat.Category1 = businessName.Category1;
                        cat.Group_Text = businessName.Group_Text;
                        om2020Entities.Categories.Add(cat);
                    }
                }
                SaveChange(om2020Entities);
            }
        }

        /// <summary>
        /// Copies every trigger with its id, Setting and Text in one context and one save; an empty
        /// source reports the end of the band and writes nothing.
        /// </summary>
        private void SaveTriggers(int startPercent, int percent)
        {
            using (var om2020Entities = GetOm2020OutEntities)
            {
                using (var om2017Entities = GetSqlInEntities)
                {
                    var counter = om2017Entities.Triggers.Select(p => p).Count();
                    if (counter == 0)
                    {
                        OnProgress(startPercent + percent, "Triggers");
                        return;
                    }
                    var ctr = 0;
                    foreach (var oldTrigger in om2017Entities.Triggers)
                    {
                        ++ctr;
                        var progress = Math.Round((double)(startPercent + (percent * ((double)ctr / (double)counter))));
                        OnProgress((int)progress, string.Format("Triggers {0}/{1}", ctr, counter));
                        var trigger = new OMSqlite2020a.Trigger
                        {
                            Setting = oldTrigger.Setting,
                            Text = oldTrigger.Text,
                            Id = oldTrigger.id
                        };
                        om2020Entities.Triggers.Add(trigger);
                    }
                }
                SaveChange(om2020Entities);
            }
        }

        /// <summary>
        /// Copies every setting name and value with its id in one context and one save; an empty
        /// source returns after one progress message at the end of the band.
        /// </summary>
        private void SaveSettings(int startPercent, int percent)
        {
            using (var om2020Entities = GetOm2020OutEntities)
            {
                using (var om2017Entities = GetSqlInEntities)
                {
                    var counter = om2017Entities.Settings.Select(p => p).Count();
                    if (counter == 0)
                    {
                        OnProgress(startPercent + percent, "Settings");
                        return;
                    }
                    var ctr = 0;
                    foreach (var oldSetting in om2017Entities.Settings)
                    {
                        ++ctr;
                        var progress = Math.Round((double)(startPercent + (percent * ((double)ctr / (double)counter))));
                        OnProgress((int)progress, string.Format("Settings {0}/{1}", ctr, counter));
                        var newSetting = new Setting
                        {
                            SettingName = oldSetting.SettingName,
                            SettingValue = oldSetting.SettingValue,
                            Id = oldSetting.id
                        };
                        om2020Entities.Settings.Add(newSetting);
                    }
                }
                SaveChange(om2020Entities);
            }
        }

        /// <summary>
        /// Copies source minilab channels, with their formats, for outputs in minilabIDs only; ids
        /// are kept and everything goes in one save at the end.
        /// </summary>
        private void SaveMinilabChannels(List<Guid> minilabIDs, int startPercent, int percent)
        {
            using (var om2017Entities = GetSqlInEntities)
            {
                var mm = om2017Entities.MinilabChannels.Select(p => p).Count();
                // An empty source returns at once without any progress message, unlike the other
                // copy steps.
                if (mm == 0)
                {
                    return;
                }
                var ctr = 0;
                using (var om2020Entities = GetOm2020OutEntities)
                {
                    foreach (var channel in om2017Entities.MinilabChannels)
                    {
                        ++ctr;
                        var progress = Math.Round((double)(startPercent + (percent * ((double)ctr / (double)mm))));
                        OnProgress((int)progress, string.Format("Minilabchannels {0}/{1}", ctr, mm));
                        // Channels of outputs that were not written are skipped, and so are their
                        // formats, since the formats are read only through a kept channel.
                        if (minilabIDs.Contains(channel.MinilabId))
                        {
                            var oMChannel = new OMSqlite2020a.MinilabChannel
                                {
                                    Channel = channel.Channel,
                                    Height = channel.Height == null ? (double?)null : (double)channel.Height,
                                    Width = channel.Width == null ? (double?)null : (double)channel.Width,
                                    MinilabId = channel.MinilabId,
                                    Options = channel.Options,
                                    Id = channel.id
                                };
                            om2020Entities.MinilabChannels.Add(oMChannel);

                            // Each format keeps its own id and its MlChannelId, so it stays tied
                            // to the channel copied just above.
                            foreach (var format in channel.Formats)
                            {
                                var addFfolInRontlineformat = new OMSqlite2020a.Format
                                {
                                    MlChannelId = format.MlChannelId,
                                    Id = format.id,
                                    Spec = format.Spec,
                                    Value = format.Value,
                                    Source = format.Source
                                };
                                om2020Entities.Formats.Add(addFfolInRontlineformat);
                            }
                        }

                    }
                    SaveChange(om2020Entities);
                }
            }
        }
                   

        /// <summary>
        /// Builds the destination minilab with the source id kept; PrintBatch is carried over as
        /// IndexEnum, and nullable numbers are cast with null kept as null. The output keeps its
        /// device's backprint only when that backprint was copied.
        /// </summary>
        private Minilab AddMinilab(OMSqlite2016a.Minilab oldMinilab, Guid? backprintId = null, List<Guid?> backprintsIds = null)
        {
            // MaxFileSize and Options are cast to double? and int?, keeping null as null; the
            // minilab id is kept so channels and device records that carry the same id still
            // match.
            var minilab = new Minilab
            {
                MinilabId = oldMinilab.MinilabId,
                ClearOutput = oldMinilab.ClearOutput,
                IccProfile = oldMinilab.IccProfile,
                IpAddress = oldMinilab.IpAddress,
                MaxFileSize = oldMinilab.MaxFileSize == null ? (double?)null : (double)oldMinilab.MaxFileSize,
                MinilabType = oldMinilab.MinilabType,
                Name = oldMinilab.Name,
                Options = oldMinilab.Options == null ? (int?)null : (int)(oldMinilab.Options),
                OutputFolder = oldMinilab.OutputFolder,
                IndexEnum = oldMinilab.PrintBatch,
                UseIccProfile = oldMinilab.UseIccProfile,
                AddProfile = oldMinilab.AddProfile, 
            };            
            // Both the id and the list are needed: when AddMinilab is called without them, or the
            // device's backprint was not among those copied, Backprint_id stays null, for example
            // when the backprint step failed and the list is empty.
            if (backprintId.HasValue && backprintsIds != null && backprintsIds.Contains(backprintId))
            {
                minilab.Backprint_id = backprintId;
            }
            return minilab;
        }        

        /// <summary>
        /// Builds the Agfa record from its source fields, then attaches each surface and each
        /// surface's widths to the new object's collections, so adding the Agfa to the context also
        /// adds the whole tree.
        /// </summary>
        private OMSqlite2020a.Agfa AddAllAgfa(OMSqlite2016a.Agfa agfa)
        {
            var newAgfa = OMSqlite2020a.Add2020aEntities.AddAgfa(
                agfa.MinilabId,
                agfa.border,
                agfa.dealer_name,
                agfa.dtfs,
                agfa.folder_setup,
                agfa.machine_number,
                agfa.model,
                agfa.port,
                agfa.repro_mode
            );
            // Surfaces and widths keep their source ids, so the width's surface_id still points at
            // the copied surface.
            foreach (var oldSurface in agfa.AgfaSurfaces)
            {
                var newSurface = OMSqlite2020a.Add2020aEntities.AddAgfaSurface(oldSurface.id, oldSurface.MinilabId, oldSurface.surfacename, oldSurface.surface);
                newAgfa.AgfaSurfaces.Add(newSurface);
                foreach (var width in oldSurface.AgfaWidths)
                {
                    var newWidth = OMSqlite2020a.Add2020aEntities.AddAgfaWidth(width.id, width.surface_id, width.width);
                    newSurface.AgfaWidths.Add(newWidth);
                }                
            }
            return newAgfa;
        }

        /// <summary>
        /// Passes the source Epson DPOF fields through Add2020aEntities.AddEpson unchanged; the
        /// minilab id is kept so the record stays tied to its output.
        /// </summary>
        private OMSqlite2020a.EpsonDpof AddEpson(OMSqlite2016a.EpsonDpof oldEpsonDpof)
        {
            var newEpsonDpof = OMSqlite2020a.Add2020aEntities.AddEpson(
                oldEpsonDpof.MinilabId,
                oldEpsonDpof.cd,
                oldEpsonDpof.customerinfo,
                oldEpsonDpof.extended_order,
                oldEpsonDpof.order_number);
            return newEpsonDpof;
        }
        
        /// <summary>
        /// Passes the source Frontline device, mode and remove-order fields through unchanged with
        /// the minilab id.
        /// </summary>
        private OMSqlite2020a.Frontline AddFrontline(OMSqlite2016a.Frontline oldFrontline)
        {
            var newFrontline = OMSqlite2020a.Add2020aEntities.AddFrontline(
                oldFrontline.MinilabId,
                oldFrontline.device,
                oldFrontline.mode,
                oldFrontline.remove_order);
            return newFrontline;
        }

        /// <summary>
        /// Passes every source FujiC8 field, including its backprint value, through unchanged with
        /// the minilab id.
        /// </summary>
        private OMSqlite2020a.FujiC8 AddFujiC8(OMSqlite2016a.FujiC8 oldFujiC8)
        {
            var newFujiC8 = OMSqlite2020a.Add2020aEntities.AddFujiC8(
                oldFujiC8.MinilabId,
                oldFujiC8.backprint,
                oldFujiC8.device,
                oldFujiC8.devicefileloc,
                oldFujiC8.devicelist,
                oldFujiC8.dsc_chk,
                oldFujiC8.fitfill,
                oldFujiC8.server);
            return newFujiC8;
        }        

        /// <summary>
        /// Copies one FujiJob surface with its id, minilab id and printing order option id, so it
        /// still refers to the option copied by SavePrintingOrderOptions.
        /// </summary>
        private OMSqlite2020a.FujiJobSurface AddFujiJobSurface(OMSqlite2016a.FujiJobSurface oldFujiJobSurface)
        {
            var sfc = OMSqlite2020a.Add2020aEntities.AddFujiJobSurface(
                oldFujiJobSurface.id,
                oldFujiJobSurface.MinilabId,
                oldFujiJobSurface.printorderoptid,
                oldFujiJobSurface.surface);
            return sfc;          
        }

        /// <summary>
        /// Builds the FujiJob from its source fields plus imagefolder, which ConvertDb passes in as
        /// the Fuji temp folder, then attaches the copied surfaces so they are added with the job.
        /// </summary>
        private OMSqlite2020a.FujiJob AddFujiJob(OMSqlite2016a.FujiJob oldFujiJob, string imagefolder)
        {
            var fjob = OMSqlite2020a.Add2020aEntities.AddFujiJob(
                oldFujiJob.MinilabId,
                oldFujiJob.Surface,
                oldFujiJob.Printer,
                oldFujiJob.FormatLocation,
                oldFujiJob.AutoCorrect,
                oldFujiJob.CDStagingFolder,
                oldFujiJob.Cd, imagefolder);
            foreach (var fjSurface in oldFujiJob.FujiJobSurfaces)
            {
                fjob.FujiJobSurfaces.Add(AddFujiJobSurface(fjSurface));
            }            
            return fjob;
        }
        
        /// <summary>
        /// Copies the source FujiPic fields, including its own image folder, unchanged with the
        /// minilab id.
        /// </summary>
        private OMSqlite2020a.FujiPic addFujiPic(OMSqlite2016a.FujiPic oldFujiPic)
        {
            var fpic = OMSqlite2020a.Add2020aEntities.addFujiPic(
                oldFujiPic.MinilabId,
                oldFujiPic.formatlocation,
                oldFujiPic.imagefolder,
                oldFujiPic.version,
                oldFujiPic.sparseoutput
                );
            return fpic;
        }

        /// <summary>
        /// Keeps the stored FujiPicPro folders and adds the temp folder that ConvertDb passes in as
        /// fujiPicProTempFolder.
        /// </summary>
        private OMSqlite2020a.FujiPicPro addFujiPicPro(OMSqlite2016a.FujiPicPro oldFujiPicPro, string tempFolder)
        {
            var fpic = OMSqlite2020a.Add2020aEntities.addFujiPicPro(
                oldFujiPicPro.MinilabId,
                oldFujiPicPro.formatlocation,
                oldFujiPicPro.imagefolder,
                oldFujiPicPro.orderfolder,
                oldFujiPicPro.mergefolder,
                tempFolder,
                oldFujiPicPro.version
                );
            return fpic;
        }

        /// <summary>
        /// Passes the source hot folder flags through unchanged with the minilab id.
        /// </summary>
        private OMSqlite2020a.HotFolder AddHotfolder(OMSqlite2016a.HotFolder oldHotfolder)
        {
            var hotfolder = OMSqlite2020a.Add2020aEntities.AddHotfolder(
                oldHotfolder.MinilabId,
                oldHotfolder.AlphaNumeric,
                oldHotfolder.Customer,
                oldHotfolder.MultiImages,
                oldHotfolder.OrderNumber,
                oldHotfolder.OrderOptions,
                oldHotfolder.Product,
                oldHotfolder.Quantity);
            return hotfolder;
        }
        
        /// <summary>
        /// Passes the source NoritsuNet fields through unchanged with the minilab id.
        /// </summary>
        private OMSqlite2020a.NoritsuNet AddNoritsu(OMSqlite2016a.NoritsuNet oldNoritsu)
        {
            var noritsu = OMSqlite2020a.Add2020aEntities.AddNoritsu(
                oldNoritsu.MinilabId,
                oldNoritsu.cd,
                oldNoritsu.customerinfo,
                oldNoritsu.extended_order,
                oldNoritsu.order_number);
            return noritsu;
        }        
        
        /// <summary>
        /// Builds the NoritsuHF record, then attaches its surfaces and each surface's widths, so
        /// one Add on the context inserts the whole tree.
        /// </summary>
        private OMSqlite2020a.NoritsuHF AddAllNoritsuHf(OMSqlite2016a.NoritsuHF oldNoritsu)
        {
            // Border is cast to double?, keeping null as null.
            var noritsu = OMSqlite2020a.Add2020aEntities.AddAllNoritsuHf(
                oldNoritsu.MinilabId,
                oldNoritsu.Border == null ? (double?)null : (double)oldNoritsu.Border,
                oldNoritsu.CmsFlag,
                oldNoritsu.DeleteImage,
                oldNoritsu.Fitting,
                oldNoritsu.Surface);
            // Surfaces and widths keep their source ids, so each width still refers to its copied
            // surface.
            foreach (var oldSurface in oldNoritsu.NoritsuHFSurfaces)
            {
                var newSurface = OMSqlite2020a.Add2020aEntities.AddNoritsuHfSurface(oldSurface.id, oldSurface.MinilabId, oldSurface.surface);
                noritsu.NoritsuHFSurfaces.Add(newSurface);
                foreach (var width in oldSurface.NoritsuHFWidths)
                {
                    newSurface.NoritsuHFWidths.Add(OMSqlite2020a.Add2020aEntities.AddNoritsuHfWidth(width.id, width.surface_id, width.width));
                }
            }
            return noritsu;
        }

        /// <summary>
        /// Deletes all destination PDF pages, then copies every source page with its id in one
        /// save, returning the copied ids; when the source has no pages it returns null and writes
        /// nothing after the delete.
        /// </summary>
        private List<Guid> SavePdfPages()
        {
            var pdfpagesIds = new List<Guid>();
            using (var om2020Entities = GetOm2020OutEntities)
            {
                // The delete runs outside any try here, so a failure goes straight to ConvertDb,
                // which reports it and moves on.
                om2020Entities.Database.ExecuteSqlCommand("delete from PdfPages");
                using (var om2017Entities = GetSqlInEntities)
                {
                    if (om2017Entities.PdfPages.Select(p => p).Count() == 0)
                        return null;
                    foreach (var pdf in om2017Entities.PdfPages)
                    {
                        om2020Entities.PdfPages.Add(AddPdfPage(pdf));
                        pdfpagesIds.Add(pdf.id);
                    }
                }
                SaveChange(om2020Entities);
                return pdfpagesIds;
            }
        }

        /// <summary>
        /// Builds a destination PDF page from a source page; the source keeps one margin, which is
        /// copied to all four sides, so a margin of 5 gives 5 left, right, top and bottom.
        /// </summary>
        private OMSqlite2020a.PdfPage AddPdfPage(OMSqlite2016a.PdfPage oldPdf)
        {
            var newPdf = new OMSqlite2020a.PdfPage
            {
                Channel = oldPdf.channel,
                Defined = oldPdf.defined,
                Height = oldPdf.height == null ? (double?)null : (double)oldPdf.height,
                Id = oldPdf.id,
                MarginLeft = oldPdf.margin == null ? (double?)null : (double)oldPdf.margin,
                MarginRight = oldPdf.margin == null ? (double?)null : (double)oldPdf.margin,
                MarginTop = oldPdf.margin == null ? (double?)null : (double)oldPdf.margin,
                MarginBottom = oldPdf.margin == null ? (double?)null : (double)oldPdf.margin,
                Units = oldPdf.units,
                Width = oldPdf.width == null ? (double?)null : (double)oldPdf.width
            };
            return newPdf;
        }

        /// <summary>
        /// Builds the Pdf output and copies only those page lookups whose page exists in the
        /// destination; OM2017aEntities here is the destination context passed in by SaveMinilabs.
        /// </summary>
        private OMSqlite2020a.Pdf AddPdf(OMSqlite2016a.Pdf oldPdf, OM2020Entities OM2017aEntities)
        {
            var pdf = OMSqlite2020a.Add2020aEntities.AddPdf(
                oldPdf.MinilabId,
                oldPdf.UsePages,
                oldPdf.UseFolders);
            // Reads the ids of pages already saved by SavePdfPages, which is why that step must
            // run before the minilabs.
            var pdfpageids = OM2017aEntities.PdfPages.Select(p => p.Id).ToList();
            foreach (var plook in oldPdf.PdfPageLookups)
            {
                // A lookup pointing at a page missing from the destination is dropped; kept ones
                // keep their own id and are tied to this Pdf's minilab id.
                if (pdfpageids.Contains(plook.Page_id))
                {
                    var plookup = OMSqlite2020a.Add2020aEntities.AddPdfPageLookup(plook.id, plook.Page_id, pdf.MinilabId);
                    pdf.PdfPageLookups.Add(plookup);
                }
            }
            return pdf;
        }

        /// <summary>
        /// Builds the destination PdfPress from the source record; hotFolderID may be null when no
        /// hot folder is known yet, while HotFolderName is always copied so the link can be
        /// resolved later by name.
        /// </summary>
        private OMSqlite2020a.PdfPress AddPdfPress(OMSqlite2016a.PdfPress oldPdf, Guid? hotFolderID)
        {
            var newPdf = OMSqlite2020a.Add2020aEntities.AddPdfPress(
                oldPdf.MinilabId,
                hotFolderID,
                oldPdf.HotFolderName,
                oldPdf.AddBleed,
                null == oldPdf.Bleed ? (double?) null : (double?)oldPdf.Bleed,
                oldPdf.CropBox,
                oldPdf.CropMarks,
                oldPdf.Folders,
                oldPdf.Font,
                oldPdf.SecurityOwner,
                oldPdf.SecurityUser,
                oldPdf.Unit,
                oldPdf.SlugB == null ? (double?)null : (double)oldPdf.SlugB,
                oldPdf.SlugL == null ? (double?)null : (double)oldPdf.SlugL,
                oldPdf.SlugR == null ? (double?)null : (double)oldPdf.SlugR,
                oldPdf.SlugT == null ? (double?)null : (double)oldPdf.SlugT);
            return newPdf;
        }

        /// <summary>
        /// Sets each saved PdfPress's HotFolderMinilabId to the id of the first destination minilab
        /// whose Name equals its HotFolderName; presses with no match keep their current value.
        /// Returns false only when the save fails.
        /// </summary>
        private static bool UpdatePdfPressHotFolderId(OM2020Entities entities)
        {
            // No presses means nothing to link, which counts as success.
            if (!entities.PdfPresses.Any())
                return true;
            foreach (var entitiesPdfPress in entities.PdfPresses)
            {
                var minilabId = entities.Minilabs.FirstOrDefault(p => p.Name == entitiesPdfPress.HotFolderName);
                if (null != minilabId)
                    entitiesPdfPress.HotFolderMinilabId = minilabId.MinilabId;
            }
            // The save error is swallowed and turned into false; ConvertDb reports it as a
            // PdfPress settings error.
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
        /// Builds the wallet with its attached minilab id, then copies each wallet page with its id
        /// and layout values and attaches it to the wallet so they are added together.
        /// </summary>
        private OMSqlite2020a.Wallet AddWallet(OMSqlite2016a.Wallet oldWallet)
        {
            var newWallet = OMSqlite2020a.Add2020aEntities.AddWallet(
                oldWallet.MinilabId,
                oldWallet.AttachedMinilabId);            
            foreach (var page in oldWallet.WalletPages)
            {
                var id = page.Id;
                var minilabId = page.MinilabId;
                var name = page.Name;
                var channel = page.Channel;
                var columns = page.Columns;
                var rows = page.Rows;
                // Each nullable measurement is cast to double?, keeping null as null.
                var prodHeight = page.ProdHeight == null ? (double?) null : (double?) page.ProdHeight;
                var prodWidth = page.ProdWidth == null ? (double?) null : (double?) page.ProdWidth;
                var gapX = page.GapX == null ? (double?) null : (double?) page.GapX;
                var gapY = page.GapY == null ? (double?) null : (double?) page.GapY;
                var isPortrait = page.IsPortrait;
                var margin = page.Margin == null ? (double?) null : (double?) page.Margin;
                var offsetX = page.OffsetX == null ? (double?) null : (double?) page.OffsetX;
                var offsetY = page.OffsetY == null ? (double?) null : (double?) page.OffsetY;
                var newPage = OMSqlite2020a.Add2020aEntities.GetWalletPage(id,
                    minilabId,
                    name,
                    channel, columns,
                    rows, prodHeight,
                    prodWidth,
                    gapX,
                    gapY,
                    isPortrait,
                    margin,
                    offsetX,
                    offsetY
                );
                newWallet.WalletPages.Add(newPage);
            }
            return newWallet;
        }

        /// <summary>
        /// Builds the Windows printer output and attaches a copy of each page, with its device mode
        /// and schema number, so they are added with it.
        /// </summary>
        private OMSqlite2020a.WinPrinter AddWinprinter(OMSqlite2016a.WinPrinter oldWinprinter)
        {
            var newwinp =
                OMSqlite2020a.Add2020aEntities.AddWinprinter(oldWinprinter.MinilabId, oldWinprinter.printer_name, oldWinprinter.printmode);
            foreach (var page in oldWinprinter.WinPrinterPages)
            {
                var id = page.id;
                var minilabId = page.MinilabId;
                var name = page.name;
                var printerName = page.printer_name;
                var devmode = page.devmode;                
                // page_mode is cast to int?, keeping null as null.
                var pagemode = page.page_mode == null ? (int?)null : (int?)page.page_mode;
                var schemaNumber = page.schemaNumber;
                var newPage = OMSqlite2020a.Add2020aEntities.GetWinPrinterPage(id, minilabId, name, devmode,
                    pagemode, printerName, schemaNumber);
                newwinp.WinPrinterPages.Add(newPage);
            }
            return newwinp;
        }

        /// <summary>
        /// Copies each workstream with its id, minilab id, path and short name, and returns them as
        /// a list that the caller adds to the context with AddRange.
        /// </summary>
        private IEnumerable<OMSqlite2020a.Workstream> AddWorkstream(ICollection<OMSqlite2016a.Workstream> oldWorkstreams)
        {
            var newWorkstreams = new List<OMSqlite2020a.Workstream>();
            foreach (var master in oldWorkstreams)
            {
                var newWorkstream = OMSqlite2020a.Add2020aEntities.GetWorkstream(
                    master.id,
                    master.MinilabId,
                    master.Path,
                    master.ShortName);
                newWorkstreams.Add(newWorkstream);
            }
            return newWorkstreams;
        }

        /// <summary>
        /// Passes the source DP2 fields through unchanged with the minilab id.
        /// </summary>
        private OMSqlite2020a.DP2 AddDp2(OMSqlite2016a.DP2 oldDp2)
        {
            var newdp2 = OMSqlite2020a.Add2020aEntities.AddDp2(
                oldDp2.MinilabId,
                oldDp2.ImageFolder,
                oldDp2.Autoprint,
                oldDp2.Autobalance,
                oldDp2.SendProfile,
                oldDp2.CropSettings);
            return newdp2;
        }

        /// <summary>
        /// Passes every source RoesOrb field, including the server and image URL credentials,
        /// through unchanged with the minilab id.
        /// </summary>
        private OMSqlite2020a.RoesOrb AddRoes(OMSqlite2016a.RoesOrb oldRoes)
        {
            var newroes = OMSqlite2020a.Add2020aEntities.AddRoes(
                oldRoes.MinilabId,
                oldRoes.LabId,
                oldRoes.IsRalrenoImage,
                oldRoes.ImageUrl,
                oldRoes.IsTest,
                oldRoes.ServerPassword,
                oldRoes.ServerUrl,
                oldRoes.ServerId,
                oldRoes.ImageUrlUser,
                oldRoes.ImageUrlPassword,
                oldRoes.ImageUrlLocal);
            return newroes;
        }                            
    }
}
