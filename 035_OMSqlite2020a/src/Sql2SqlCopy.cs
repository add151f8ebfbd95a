/*
 * Copies the configuration in one SQLite database file into another through two OM2020Entities
 * contexts, one on the source file and one on the destination, and reports percent progress
 * through the Progress event. ConvertDb is the only public entry point. It sets the two file paths
 * that every context getter reads, optionally builds the destination, checks both files, counts
 * source rows to size progress, clears the destination and then copies table groups so that rows
 * others refer to are saved first. Each copy step saves its contexts before the next step runs, so
 * later steps can query what earlier ones wrote. Some failures are collected as text and returned,
 * while others throw and end the run.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using OMInterfaces.Progress;

namespace OMSqlite2020a
{
    /// <summary>
    /// An instance keeps run state in its fields: the two file paths, the running percent, the
    /// total that scales it, and the error text. ConvertDb sets the paths and the total. It adds to
    /// the percent and the error text without clearing them, so both carry over if the same
    /// instance runs more than once.
    /// </summary>
    public class Sql2SqlCopy
    {
        #region Declarations

        /// <summary>
        /// Path of the file read from. When it is null, the source context keeps the connection
        /// that the OM2020Entities constructor gives it (see GetSqlInEntities).
        /// </summary>
        private string _sqlInFile;
        /// <summary>
        /// Path of the file written to; every destination context is pointed at it.
        /// </summary>
        private string _sqlOutFile;
        /// <summary>
        /// Running percent, kept as a double so fractional steps such as 0.25 add up before the
        /// cast to int in PercentProgress; it is capped at 100.
        /// </summary>
        private double _percentProgress;
        /// <summary>
        /// Collects one line per recoverable problem, such as a skipped output, a failed step or a
        /// reconfigured minilab; ConvertDb returns its text as the second item of its result.
        /// </summary>
        private StringBuilder sbErrors = new StringBuilder();
        /// <summary>
        /// Row total that PercentProgress divides by. It starts at 1 so the zero-unit progress
        /// calls made before the source is counted have a nonzero divisor; ConvertDb then replaces
        /// it with DbCount.Total().
        /// </summary>
        private int _totalCount = 1;

        /// <summary>
        /// Both are built again on each read from the current path, so they follow whatever
        /// ConvertDb last assigned.
        /// </summary>
        private string SqlInConnection => GetSource(_sqlInFile);
        private string SqlOutConnection => GetSource(_sqlOutFile);
        #endregion

        /// <summary>Event that is called when the percent complete changes.</summary>
        public event EventHandler<ProgressEventArgs> Progress;

        /// <summary>
        /// Raises Progress with a whole percent and a message; with no subscribers nothing happens.
        /// </summary>
        private void OnProgress(int percent, string message)
        {
            Progress?.Invoke(this, new ProgressEventArgs { Message = message, Percent = percent });
        }

        /// <summary>
        /// Reports, as an error progress event, a minilab whose type-specific settings row is
        /// absent. counter and count fill the "n/m" part of the message: counter 3 and count 10
        /// give "Outputs 3/10". SaveMinilabs calls it both for types it fills with an empty
        /// settings row and for types it skips.
        /// </summary>
        private void OnProgressMissing(int percent, int count, int counter, string minilabName)
        {
            var errorMessage = $@"Outputs {counter}/{count} {minilabName} Definition missing. It is reset to default settings and will need to be edited.";
            Progress?.Invoke(this, new ProgressEventArgs { Message = errorMessage, Percent = percent, IsError = true });
        }
        /// <summary>
        /// Appends two SQLite connection options to the data source text from
        /// BuildOm2020a.GetDatasource. BinaryGuid=False makes the SQLite provider store and read
        /// Guid values as text, and foreign keys=true turns on foreign key checks for the
        /// connection. With the checks on, referenced rows such as backprints and PDF pages have to
        /// be saved before the rows that point at them, which is the order ConvertDb follows.
        /// </summary>
        private static string GetSource(string sqlFile)
        {
            // allow some rudimentary UNC path on local area network, by the database's own rule
            return BuildOm2020a.GetDatasource(sqlFile) + @";BinaryGuid=False;foreign keys=true;";
        }

        /// <summary>
        /// Creates a new destination context on every read; the caller owns it and disposes it
        /// through using. Because each step gets a fresh context, no tracked entities carry over
        /// from one step to the next.
        /// </summary>
        private OM2020Entities GetOm2020aOutEntities
        {
            get
            {
                var context = new OM2020Entities();
                context.Database.Connection.ConnectionString = SqlOutConnection;
                return context;
            }
        }

        /// <summary>
        /// Creates a new source context on every read and points it at the source file when a path
        /// is set. Otherwise it stays on the connection the parameterless OM2020Entities
        /// constructor gives it. The caller disposes it.
        /// </summary>
        private OM2020Entities GetSqlInEntities
        {
            get
            {
                var context = new OM2020Entities();
                if (_sqlInFile != null)
                {
                    context.Database.Connection.ConnectionString = SqlInConnection;
                }

                return context;
            }
        }

        /// <summary>
        /// Adds a share of 100 percent in proportion to progress units over _totalCount, caps the
        /// sum at 100 and reports the truncated whole number. With 400 source rows one default unit
        /// adds 0.25, so four rows move the reported value by 1. A call with 0 units only reports a
        /// new message at the same percent.
        /// </summary>
        private void PercentProgress(string message, double progress = 1)
        {
            _percentProgress += 100.0 * (progress / _totalCount);
            if (_percentProgress > 100.0)
            {
                _percentProgress = 100.0;
            }
            OnProgress((int)_percentProgress, message);
        }

        /// <summary>
        /// Converts database to new version if necessary.
        /// </summary>
        public (bool, string) ConvertDb(string source, string destination, bool buildNew)
        {
            // The paths have to be set before anything else, since every context getter reads
            // them.
            _sqlOutFile = destination;
            _sqlInFile = source;

            #region Build the Destination Database
            // When buildNew is true, a fresh destination is built and EmptyTables is skipped
            // further down; when it is false, the existing destination is emptied instead.
            if (buildNew)
            {
                PercentProgress("Building tables", 0);
                var buildOm2020A = new BuildOm2020a(destination);
                try
                {
                    // A build failure is rethrown with the build exception kept as the inner
                    // exception, ending the run before any table is copied.
                    buildOm2020A.BuildDb();
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot save the backup file", e);
                }
            }
            #endregion

            #region Verify tables
            PercentProgress("Verifying tables", 0);
            // Both files are checked before anything is deleted. If either result text does not
            // start with "ok", the run stops, and the exception message holds both paths and both
            // results.
            var checkSql = BuildOm2020a.IntegrityCheck(source);
            var checkDestination = BuildOm2020a.IntegrityCheck(destination);

            if (!checkSql.StartsWith("ok") || !checkDestination.StartsWith("ok"))
            {
                sbErrors.AppendLine("Verifying tables FAIL");
                var errorSB = new StringBuilder();
                errorSB.AppendLine("Invalid datafile encountered:");
                errorSB.AppendLine(source);
                errorSB.AppendLine(checkSql);
                errorSB.AppendLine(destination);
                errorSB.AppendLine(checkDestination);
                throw new Exception(errorSB.ToString());
            }

            // The destination needs at least as many tables as the source. Any exception in this
            // block, including the mismatch thrown inside it, surfaces as "Verify table failure"
            // with no inner exception.
            try
            {
                var tables1 = BuildOm2020a.ListTables(source).Count;
                var tables2 = BuildOm2020a.ListTables(destination).Count;
                if (tables1 > tables2)
                {
                    sbErrors.AppendLine("Verifying tables FAIL");
                    throw new Exception("Tables do not match");
                }
            }
            catch (Exception)
            {
                throw new Exception("Verify table failure");
            }

            // calculate progress
            DbCount dbCount = GetDataCount();
            // The source row counts of the seven counted tables become the progress total. For
            // example, 5 minilabs, 10 backprints and 85 other counted rows give 100, so each
            // copied row is worth one percent. Logos, business names, settings and PDF pages are
            // not part of the total.
            _totalCount = dbCount.Total();

            #endregion

            // The live tables are cleared only once the backup has passed the checks above.
            if (!buildNew)
            {
                // A clearing failure keeps the delete exception as the inner exception and ends
                // the run, possibly after some tables were already emptied.
                PercentProgress("Clearing tables", 0);
                try
                {
                    EmptyTables();
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot clear table", e);
                }
            }

            // Starts empty so the minilab step still gets a list if saving backprints fails below;
            // with the list empty, no minilab keeps its backprint link.
            var oldBackprintsIDs = new List<Guid?>();
            try
            {
                // Backprints are deleted again here in both branches, so this step does not depend
                // on EmptyTables having run.
                ClearBackPrints();
                oldBackprintsIDs = SaveBackprints(dbCount.Backprints);
            }
            catch (Exception)
            {
                // A backprint failure is recorded and the run goes on with the empty id list.
                PercentProgress("Error while saving backprints", 0);
                sbErrors.AppendLine("Error while saving backprints");
            }

            try
            {
                // Fuji job surfaces and PDF page lookups point at these rows, so they are copied
                // before the outputs.
                SavePrintingOrderOptions(dbCount.PrintingOrderOptions);
                SavePdfPages();
            }
            catch (Exception)
            {
                // A failure in either call is recorded and the run continues without the rows that
                // call would have written.
                PercentProgress("Error while saving print options and PDF pages", 0);
                sbErrors.AppendLine("Error while saving print options and PDF pages");
            }


            // Collects the source MinilabId of every output written to the destination. The later
            // index print, minilab channel and channel steps copy only rows whose MinilabId is in
            // this list.
            var newMinilabIds = new List<Guid>();
            try
            {
                // SaveMinilabs writes every type except T and B. Those two are written next by
                // SaveWallets and SavePdfPress, because each refers to another minilab that must
                // already be in the destination. A null result means the source has no minilabs,
                // and then the wallet and PDF press steps are skipped too.
                var minilabIDs = SaveMinilabs(oldBackprintsIDs, dbCount.Minilabs);
                if (minilabIDs != null)
                {
                    minilabIDs.AddRange(SaveWallets(oldBackprintsIDs));
                    minilabIDs.AddRange(SavePdfPress(oldBackprintsIDs));
                    // add converted
                    newMinilabIds.AddRange(minilabIDs);
                }
            }
            catch (Exception e)
            {
                // Per-minilab failures are caught inside the save methods. Only errors outside
                // them, such as reading the source minilab list, reach here and end the run.
                throw new Exception("Cannot save minilabs", e);
            }

            try
            {
                // Advances progress by the whole index print share in one call rather than per
                // row.
                PercentProgress("Saving IndexPrints", dbCount.IndexPrints);

                // Logos are saved first so that SaveIndexPrints can check each index print's logo
                // against the ids returned here.
                var logoIds = SaveLogos();

                SaveIndexPrints(newMinilabIds, logoIds);

                // Minilab channels, with their formats, are copied before plain channels; both
                // steps filter on the same minilab id list.
                SaveMinilabChannels(newMinilabIds, dbCount.MinilabChannels);

                SaveChannels(newMinilabIds, dbCount.Channels);
            }
            catch (Exception e)
            {
                throw new Exception("Cannot save minilab channels", e);
            }

            try
            {
                // Adds two progress units for the settings group, which reports no per-row
                // progress of its own.
                PercentProgress("Saving settings", 2);
                SaveBusinessNames();

                SaveCategories(dbCount.Categories);

                SaveSettings();
            }
            catch (Exception)
            {
                // A failure in business names, categories or settings is recorded without detail,
                // and the run still returns true.
                sbErrors.AppendLine("Error encountered while saving settings");
            }

            // Adds 100 units scaled by the row total, then caps at 100. With a total of 100 rows
            // that is a full 100 points; with 400 rows it is 25.
            PercentProgress("Complete", 100);

            // The first item is always true when control gets here. Failures that end the run
            // throw instead, and the recoverable ones are in the returned text.
            return (true, sbErrors.ToString());
        }

        /// <summary>
        /// Deletes all rows from nine destination tables with raw SQL on one context, each in its
        /// own try so the exception names the table that could not be cleared. Each statement runs
        /// as soon as it is called, so a failure leaves the earlier tables already empty. Logos,
        /// IndexPrints, MinilabChannels and PdfPages are not in this list: SaveLogos and
        /// SaveIndexPrints look for existing rows, and SavePdfPages clears its own table.
        /// </summary>
        private void EmptyTables()
        {
            using (var om2020AaEntities = GetOm2020aOutEntities)
            {
                try
                {
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from Backprints");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Backprints", e);
                }

                try
                {
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from PrintingOrderOptions");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete PrintingOrderOptions", e);
                }

                try
                {
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from Channels");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Channels", e);
                }

                try
                {
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from BusinessNames");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete BusinessNames", e);
                }

                try
                {
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from Categories");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Categories", e);
                }

                try
                {
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from Triggers");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Triggers", e);
                }

                try
                {
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from Settings");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Settings", e);
                }

                try
                {
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from Formats");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Formats", e);
                }

                try
                {
                    // Minilabs is deleted last, after tables such as Channels, whose rows carry a
                    // minilab id, and Formats, whose rows carry a channel id.
                    om2020AaEntities.Database.ExecuteSqlCommand("delete from Minilabs");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete minilabs", e);
                }
            }
        }

        /// <summary>
        /// Saves the pending changes and returns the number of rows written. Any failure is
        /// rethrown as "Cannot save database" with the original as the inner exception, so callers
        /// see one message whatever the cause.
        /// </summary>
        private int SaveChange(OM2020Entities om2020aEntities)
        {
            try
            {
                return om2020aEntities.SaveChanges();
            }
            catch (Exception e)
            {
                throw new Exception("Cannot save database", e);
            }
        }

        /// <summary>
        /// Source row counts for the tables whose copy steps drive progress. It is a value type, so
        /// GetDataCount hands back a copy.
        /// </summary>
        private struct DbCount
        {

            public int Minilabs;
            public int Backprints;
            public int PrintingOrderOptions;
            public int Channels;
            public int Categories;
            public int IndexPrints;
            public int MinilabChannels;

            /// <summary>
            /// Sum of all seven counts, which ConvertDb uses as the progress divisor.
            /// </summary>
            public int Total()
            {
                return Minilabs + Backprints + PrintingOrderOptions + Channels + Categories + IndexPrints + MinilabChannels;

            }
        }

        /// <summary>
        /// Counts source rows with one query per table on a single source context. Every field is
        /// assigned before the return, as the compiler requires for the unassigned struct local.
        /// </summary>
        private DbCount GetDataCount()
        {
            DbCount count;
            using (var om2020AaEntities = GetSqlInEntities)
            {
                count.Minilabs = om2020AaEntities.Minilabs.Count();
                count.Backprints = om2020AaEntities.Backprints.Count();
                count.PrintingOrderOptions = om2020AaEntities.PrintingOrderOptions.Count();
                count.Channels = om2020AaEntities.Channels.Count();
                count.Categories = om2020AaEntities.Categories.Count();
                count.IndexPrints = om2020AaEntities.IndexPrints.Count();
                count.MinilabChannels = om2020AaEntities.MinilabChannels.Count();
            }

            return count;
        }

        /// <summary>
        /// Deletes every destination backprint in its own context. A failure is rethrown naming the
        /// table, and ConvertDb records it instead of stopping.
        /// </summary>
        private void ClearBackPrints()
        {
            using (var om2020Entities = GetOm2020aOutEntities)
            {
                try
                {
                    om2020Entities.Database.ExecuteSqlCommand("delete from Backprints");
                }
                catch (Exception e)
                {
                    throw new Exception("Cannot delete Backprints", e);
                }
            }
        }

        /// <summary>
        /// Logo
        /// </summary>
        /// <returns></returns>
        private List<Guid> SaveLogos()
        {
            // Returns one destination logo id per source logo, in source order.
            var newLogoIds = new List<Guid>();
            using (var om2020AaEntities = GetOm2020aOutEntities)
            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {

                // With no source logos, an empty list is returned and nothing is saved.
                if (om2020AaEntitiesOld.Logos.Count() == 0)
                {
                    return newLogoIds;
                }

                int count = 0;
                foreach (var logo in om2020AaEntitiesOld.Logos)
                {
                    // The lookup below queries the database, not the context's pending additions.
                    // A second source logo with the same name as one added earlier in this loop
                    // therefore also becomes a new row.
                    count++;
                    // see if it exists
                    var logoNew = om2020AaEntities
                        .Logos
                        .FirstOrDefault(l => l.Name == logo.Name);

                    // Logos are matched by Name, since EmptyTables leaves them in place. An
                    // existing logo keeps its destination Id and takes the source file name and
                    // image. A missing one is created with a new Guid, so its Id differs from the
                    // source logo's Id.
                    if (logoNew == null)
                    {
                        // save converted
                        logoNew = new Logo();
                        om2020AaEntities.Logos.Add(logoNew);
                        logoNew.Id = System.Guid.NewGuid();
                        logoNew.Name = logo.Name;
                    }
                    logoNew.FileName = logo.FileName;
                    logoNew.Image = logo.Image;

                    newLogoIds.Add(logoNew.Id);
                }

                // All logos are written in one save; a failure throws out into ConvertDb's index
                // print block, which ends the run.
                SaveChange(om2020AaEntities);
            }
            return newLogoIds;
        }

        /// <summary>
        /// Copies index prints that belong to a minilab in minilabIds and matches destination rows
        /// by Id, so an existing row is updated rather than added a second time. All changes go in
        /// one save.
        /// </summary>
        private List<Guid> SaveIndexPrints(List<Guid> minilabIds, List<Guid> logoIds)
        {
            var newIndexPrintIds = new List<Guid>();
            using (var om2020AaEntities = GetOm2020aOutEntities)
            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {

                if (om2020AaEntitiesOld.IndexPrints.Count() == 0)
                {
                    return newIndexPrintIds;
                }

                int count = 0;
                foreach (var indexPrint in om2020AaEntitiesOld.IndexPrints)
                {
                    // Index prints of minilabs that were not written are skipped.
                    if (minilabIds.Contains(indexPrint.MinilabId))
                    {
                        count++;

                        // see if it exists
                        var indexPrintNew = om2020AaEntities
                            .IndexPrints
                            .FirstOrDefault(l => l.Id == indexPrint.Id);

                        if (indexPrintNew == null)
                        {
                            // save converted
                            indexPrintNew = new IndexPrint();
                            indexPrintNew.Id = indexPrint.Id;
                            om2020AaEntities.IndexPrints.Add(indexPrintNew);

                        }
                        indexPrintNew.Channel = indexPrint.Channel;
                        indexPrintNew.Height = indexPrint.Height;
                        indexPrintNew.IsMetric = indexPrint.IsMetric;
                        indexPrintNew.MinilabId = indexPrint.MinilabId;
                        indexPrintNew.Name = indexPrint.Name;
                        indexPrintNew.Width = indexPrint.Width;
                        // The logo link is set only when the source LogoId is among the ids
                        // SaveLogos returned. Those are destination ids, so the link survives only
                        // when the destination already held a same-named logo with that same Id.
                        // Otherwise a new row gets no logo and an existing row keeps the link it
                        // had.
                        if (indexPrint.LogoId.HasValue)
                        {
                            if (logoIds.Contains(indexPrint.LogoId.Value))
                            {
                                indexPrintNew.LogoId = indexPrint.LogoId;
                            }
                        }

                    }
                }
                SaveChange(om2020AaEntities);
            }

            return newIndexPrintIds;
        }

        /// <summary>
        /// Copies every source backprint with its Id unchanged, all in one save, and returns those
        /// ids so minilabs can tell which backprint links still resolve. count comes from
        /// GetDataCount and is used only for the early return and the progress text.
        /// </summary>
        private List<Guid?> SaveBackprints(int count)
        {
            var oldBackprintIds = new List<Guid?>();
            using (var om2020AaEntities = GetOm2020aOutEntities)
            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {
                if (count == 0)
                {
                    return oldBackprintIds;
                }
                int counter = 0;
                foreach (var oldBackprint in om2020AaEntitiesOld.Backprints)
                {
                    // Each backprint adds one progress unit and reports its position, such as
                    // "Backprints 3/10".
                    PercentProgress($"Backprints {++counter}/{count}");

                    var backprint = new Backprint();
                    backprint.Id = oldBackprint.Id;
                    backprint.Name = oldBackprint.Name;
                    om2020AaEntities.Backprints.Add(backprint);
                    backprint.BPDateFormat = oldBackprint.BPDateFormat;
                    backprint.BPLine1Value = oldBackprint.BPLine1Value;
                    backprint.BPLine1aText = oldBackprint.BPLine1aText;
                    backprint.BPLine1bText = oldBackprint.BPLine1bText;
                    backprint.BPLine2Value = oldBackprint.BPLine2Value;
                    backprint.BPLine2aText = oldBackprint.BPLine2aText;
                    backprint.BPLine2bText = oldBackprint.BPLine2bText;
                    backprint.CustomText = oldBackprint.CustomText;
                    backprint.Type = oldBackprint.Type;

                    // The source Id is kept, so the list holds ids that are valid in both files.
                    oldBackprintIds.Add(backprint.Id);
                }
                SaveChange(om2020AaEntities);
            }

            return oldBackprintIds;
        }

        /// <summary>
        /// Returns name unchanged if no destination backprint already has it. Otherwise it appends
        /// underscores one at a time until the name is free, so with "A" and "A_" taken, "A"
        /// becomes "A__". Each step queries the database, so pending additions in the context are
        /// not seen.
        /// </summary>
        private string UniqueBackprintName(OM2020Entities om2015OutEntities, string name)
        {
            if (om2015OutEntities.Backprints.Where(i => i.Name == name).Any())
            {
                var newName = name + "_";
                return UniqueBackprintName(om2015OutEntities, newName);
            }
            return name;
        }

        /// <summary>
        /// Copies every print order option in one save, keeping its Id and PrintOrdOptID. With
        /// count 0 it only reports completion and opens no destination context.
        /// </summary>
        private void SavePrintingOrderOptions(int count)
        {
            using (var om2020Aold = GetSqlInEntities)
            {
                if (count == 0)
                {
                    PercentProgress("Print Options, complete", 0);
                    return;
                }

                using (var om2020ANew = GetOm2020aOutEntities)
                {
                    int counter = 0;
                    foreach (var oldPrintingOrderOption in om2020Aold.PrintingOrderOptions)
                    {
                        // One progress unit per row.
                        PercentProgress($"Print Options {++counter}/{count}");
                        var printingOrderOption = new PrintingOrderOption();
                        printingOrderOption.PrintOrdOptID = oldPrintingOrderOption.PrintOrdOptID;
                        printingOrderOption.Businessname = oldPrintingOrderOption.Businessname;
                        printingOrderOption.Group_id = oldPrintingOrderOption.Group_id;
                        printingOrderOption.Group_text = oldPrintingOrderOption.Group_text;
                        printingOrderOption.Id = oldPrintingOrderOption.Id;
                        printingOrderOption.Text = oldPrintingOrderOption.Text;

                        om2020ANew.PrintingOrderOptions.Add(printingOrderOption);

                    }
                    SaveChange(om2020ANew);
                }
            }

        }

        /// <summary>
        /// Writes each source minilab except types T and B into the destination, together with its
        /// type-specific settings row. Each minilab gets its own context and transaction, so a bad
        /// one is rolled back and logged without affecting the others. Returns the source
        /// MinilabIds that were written, or null when count is 0.
        /// </summary>
        private List<Guid> SaveMinilabs(List<Guid?> backprintsIds, int count)
        {
            if (count == 0)
            {
                return null;
            }
            var minilabIDs = new List<Guid>();
            int counter = 0;
            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {
                foreach (var oldMinilab in om2020AaEntitiesOld.Minilabs)
                {
                    // A new context per minilab means a failed save leaves no pending entities for
                    // the next one. Leaving the block by continue disposes the transaction without
                    // Commit, so nothing is written for that minilab.
                    using (var om2020AaEntities = GetOm2020aOutEntities)
                    using (var transaction = om2020AaEntities.Database.BeginTransaction())
                        try
                        {
                            // counter is incremented here, so from this point on it is the 1-based
                            // position used in the messages.
                            var progress = ((double)(counter++)) / ((double)count);
                            // The type letter selects which settings navigation property to copy.
                            // When the row is missing for N, J, P or W, an empty settings object
                            // carrying only the MinilabId takes its place and the minilab is still
                            // written. For the other checked letters the minilab is reported,
                            // skipped and given no progress unit.
                            switch (oldMinilab.MinilabType)
                            {
                                case "D":
                                    var agfa = oldMinilab.Agfa;
                                    if (agfa == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.Agfas.Add(AddAllAgfa(agfa));
                                    break;
                                case "S":
                                    var epsonDpof = oldMinilab.EpsonDpof;
                                    if (epsonDpof == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.EpsonDpofs.Add(AddEpson(epsonDpof));
                                    break;
                                case "N":
                                    var noritsu = oldMinilab.NoritsuNet;
                                    if (noritsu == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        noritsu = new NoritsuNet { MinilabId = oldMinilab.MinilabId };
                                    }
                                    om2020AaEntities.NoritsuNets.Add(AddNoritsu(noritsu));
                                    break;
                                case "H":
                                    var noritsuHf = oldMinilab.NoritsuHF;
                                    if (noritsuHf == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.NoritsuHFs.Add(AddAllNoritsuHf(noritsuHf));
                                    break;
                                case "F":
                                    var fujiC8 = oldMinilab.FujiC8;
                                    if (fujiC8 == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.FujiC8.Add(AddFujiC8(fujiC8));
                                    break;
                                case "L":
                                    var frontline = oldMinilab.Frontline;
                                    if (frontline == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.Frontlines.Add(AddFrontline(frontline));
                                    break;
                                case "J":
                                    var fujiJob = oldMinilab.FujiJob;
                                    if (fujiJob == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        fujiJob = new FujiJob { MinilabId = oldMinilab.MinilabId };
                                    }
                                    om2020AaEntities.FujiJobs.Add(AddFujiJob(fujiJob));
                                    break;
                                case "P":
                                    var fujipic = oldMinilab.FujiPic;
                                    if (fujipic == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        fujipic = new FujiPic { MinilabId = oldMinilab.MinilabId };
                                    }
                                    om2020AaEntities.FujiPics.Add(addFujiPic(fujipic));
                                    break;
                                case "R":
                                    var fujiPicPro = oldMinilab.FujiPicPro;
                                    if (fujiPicPro == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.FujiPicProes.Add(addFujiPicPro(fujiPicPro));
                                    break;
                                case "Z":
                                    var hotfolder = oldMinilab.HotFolder;
                                    if (hotfolder == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.HotFolders.Add(AddHotfolder(hotfolder));
                                    break;
                                case "A":
                                    var pdf = oldMinilab.Pdf;
                                    if (pdf == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.Pdfs.Add(AddPdf(pdf, om2020AaEntities));
                                    break;
                                case "W":
                                    var winprinter = oldMinilab.WinPrinter;
                                    if (winprinter == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        winprinter = new WinPrinter
                                        {
                                            MinilabId = oldMinilab.MinilabId
                                        };
                                    }
                                    om2020AaEntities.WinPrinters.Add(AddWinprinter(winprinter));
                                    break;
                                case "C":
                                    var workstreams = oldMinilab.Workstreams;
                                    // C minilabs have no single settings row. Their workstreams
                                    // are added when there are any, and the minilab is written
                                    // either way.
                                    if (workstreams != null && workstreams.Count > 0)
                                    {
                                        om2020AaEntities.Workstreams.AddRange(AddWorkstream(workstreams));
                                    }
                                    break;
                                case "2":
                                    var dp2 = oldMinilab.DP2;
                                    if (dp2 == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.DP2.Add(AddDp2(dp2));
                                    break;
                                case "O":
                                    var roes = oldMinilab.RoesOrb;
                                    if (roes == null)
                                    {
                                        OnProgressMissing((int)progress, count, counter, oldMinilab.Name);
                                        continue;
                                    }
                                    om2020AaEntities.RoesOrbs.Add(AddRoes(roes));
                                    break;
                                // T and B minilabs are written afterwards by SaveWallets and
                                // SavePdfPress.
                                case "T":
                                case "B":
                                    // will add as set later
                                    continue;
                                // Any other letter writes the Minilab row alone.
                                default:
                                    break;
                            }
                            // The minilab row and its settings go into the same save and
                            // transaction.
                            om2020AaEntities.Minilabs.Add(AddMinilab(oldMinilab, backprintsIds, oldMinilab.MinilabType));
                            var changes = om2020AaEntities.SaveChanges();
                            transaction.Commit();
                            // A save that wrote nothing neither advances progress nor adds the id,
                            // so later steps copy no rows for this minilab.
                            if (changes > 0)
                            {
                                PercentProgress($"Outputs {counter}/{count} {oldMinilab.Name}");
                                minilabIDs.Add(oldMinilab.MinilabId);
                            }

                        }
                        catch (Exception)
                        {
                            // The failure is logged by name and still advances one progress unit,
                            // and the transaction is undone so no partial rows remain.
                            sbErrors.AppendLine("Error saving " + oldMinilab.Name);
                            PercentProgress($"Outputs {counter}/{count} {oldMinilab.Name} ERROR");
                            transaction.Rollback();
                        }

                }
            }
            return minilabIDs;
        }

        /// <summary>
        /// Writes wallet minilabs (type T) once the other outputs exist. A wallet and its minilab
        /// row are added only when its AttachedMinilabId is already in the destination. Otherwise
        /// the save writes nothing and the wallet is dropped without an error line. Returns the
        /// MinilabIds written.
        /// </summary>
        private List<Guid> SaveWallets(List<Guid?> backprintsIds)
        {
            var minilabIDs = new List<Guid>();

            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {
                // ToList reads the whole filtered set before the loop starts.
                foreach (var oldMinilab in om2020AaEntitiesOld.Minilabs.Where(p => p.MinilabType == "T").ToList())
                {
                    using (var om2020AaEntities = GetOm2020aOutEntities)
                    using (var transaction = om2020AaEntities.Database.BeginTransaction())
                        try
                        {
                            var wallet = oldMinilab.Wallet;

                            // A T minilab without a wallet row is skipped without a message.
                            if (wallet == null)
                            {
                                continue;
                            }

                            // See if attached minilab still exists.
                            if (om2020AaEntities.Minilabs.Any(p=>p.MinilabId == wallet.AttachedMinilabId))
                            {
                                // Add wallet
                                om2020AaEntities.Wallets.Add(AddWallet(wallet));

                                // add minilab
                                om2020AaEntities.Minilabs.Add(AddMinilab(oldMinilab, backprintsIds, "T"));
                            }


                            var changes = om2020AaEntities.SaveChanges();
                            transaction.Commit();
                            // A saved wallet reports no progress; only failures do, and with zero
                            // units.
                            if (changes > 0)
                            {
                                minilabIDs.Add(oldMinilab.MinilabId);
                            }

                        }
                        catch (Exception)
                        {
                            sbErrors.AppendLine("Error saving " + oldMinilab.Name);
                            PercentProgress("Outputs  " + oldMinilab.Name + " ERROR", 0);
                            transaction.Rollback();
                        }

                }
            }
            return minilabIDs;
        }

        /// <summary>
        /// Writes PDF press minilabs (type B), each in its own context and transaction. A press
        /// whose hot folder minilab is absent from the destination is still written, with no hot
        /// folder link instead of being dropped.
        /// </summary>
        private List<Guid> SavePdfPress(List<Guid?> backprintsIds)
        {
            var minilabIDs = new List<Guid>();

            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {
                foreach (var oldMinilab in om2020AaEntitiesOld.Minilabs.Where(p => p.MinilabType == "B").ToList())
                {
                    using (var om2020AaEntities = GetOm2020aOutEntities)
                    using (var transaction = om2020AaEntities.Database.BeginTransaction())
                        try
                        {
                            var pdfPressOld = oldMinilab.PdfPress;
                            // Without a PdfPress row the minilab is skipped and no error line is
                            // written.
                            if (pdfPressOld == null)
                            {
                                continue;
                            }

                            // Find parent 
                            if (om2020AaEntities.Minilabs.Any(p=>p.MinilabId == pdfPressOld.HotFolderMinilabId))
                            {
                                om2020AaEntities.PdfPresses.Add(AddPdfPress(pdfPressOld, pdfPressOld.HotFolderMinilabId));

                            }
                            else
                            {
                                om2020AaEntities.PdfPresses.Add(AddPdfPress(pdfPressOld, null));
                            }

                            // add minilab
                            om2020AaEntities.Minilabs.Add(AddMinilab(oldMinilab, backprintsIds, "B"));

                            var changes = om2020AaEntities.SaveChanges();
                            transaction.Commit();
                            if (changes > 0)
                            {
                                // Success reports with zero units, so PDF presses do not move the
                                // percent.
                                PercentProgress("Outputs  " + oldMinilab.Name, 0);
                                minilabIDs.Add(oldMinilab.MinilabId);
                            }

                        }
                        catch (Exception)
                        {
                            sbErrors.AppendLine("Error saving " + oldMinilab.Name);
                            PercentProgress("Outputs  " + oldMinilab.Name + " ERROR", 0);
                            transaction.Rollback();
                        }

                }
            }
            return minilabIDs;
        }

        /// <summary>
        /// Copies, in one save, the channels whose MinilabId is in the list passed as minilabNames,
        /// keeping their Ids. count is the source channel count from GetDataCount, and with 0
        /// nothing is opened.
        /// </summary>
        private void SaveChannels(List<Guid> minilabNames, int count)
        {
            if (count == 0)
            {
                return;
            }

            using (var om2020AaEntities = GetOm2020aOutEntities)
            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {
                // Complete channel list cannot be duplicated.
                int counter = 0;
                foreach (var channel in om2020AaEntitiesOld.Channels)
                {

                    counter++;
                    // Progress advances for every source channel, including those skipped below,
                    // so the full channel share is added.
                    PercentProgress($"Channels {counter}/{count}");

                    if (minilabNames.Contains(channel.MinilabId))
                    {
                        var newChannel = new Channel();
                        newChannel.Channel1 = channel.Channel1;
                        newChannel.Description = channel.Description;
                        newChannel.Id = channel.Id;
                        newChannel.MinilabId = channel.MinilabId;
                        newChannel.Options = channel.Options;
                        newChannel.Sequence = channel.Sequence;
                        newChannel.Width = channel.Width;
                        newChannel.Height = channel.Height;

                        om2020AaEntities.Channels.Add(newChannel);
                    }
                }

                SaveChange(om2020AaEntities);
            }
        }

        /// <summary>
        /// Copies every business name with its Id unchanged in one save, with no existence check
        /// against the destination.
        /// </summary>
        private void SaveBusinessNames()
        {
            using (var om2020AaEntities = GetOm2020aOutEntities)
            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {
                foreach (var businessNameOld in om2020AaEntitiesOld.BusinessNames)
                {
                    var businessNameNew = new BusinessName();
                    businessNameNew.Code = businessNameOld.Code;
                    businessNameNew.Enabled = businessNameOld.Enabled;
                    businessNameNew.Fullname = businessNameOld.Fullname;
                    businessNameNew.Shortname = businessNameOld.Shortname;
                    businessNameNew.Id = businessNameOld.Id;
                    om2020AaEntities.BusinessNames.Add(businessNameNew);
                }

                SaveChange(om2020AaEntities);
            }

        }

        /// <summary>
        /// Copies categories that are not yet in the destination, where a match means the same
        /// Category1 and Group_Text. New rows get a fresh Guid rather than the source Id, and all
        /// of them go in one save.
        /// </summary>
        private void SaveCategories(int count)
        {
            if (count == 0)
            {
                return;
            }

            using (var om2020AaEntities = GetOm2020aOutEntities)
            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {
                int counter = 0;
                foreach (var oldCategory in om2020AaEntitiesOld.Categories)
                {
                    counter++;

                    // first test for existing
                    var qry = om2020AaEntities
                        .Categories
                        .Where(cat => cat.Category1 == oldCategory.Category1 && cat.Group_Text == oldCategory.Group_Text)
                        .FirstOrDefault();

                    Category newCategory;
                    // When no destination row matches, a new category is built. When one matches,
                    // the check below finds it again and the source row is skipped.
                    if (qry == null)
                    {
                        newCategory = new Category();
                        newCategory.Id = System.Guid.NewGuid();
                    }
                    else
                    {
                        // continue loop if new exists.
                        // It is a duplicate.
                        if (om2020AaEntities.Categories.Where(q => q.Category1 == qry.Category1 && q.Group_Text == qry.Group_Text).Any())
                        {
                            continue;
                        }
                        newCategory = qry;
                    }

                    // set values and save.
                    newCategory.Category1 = oldCategory.Category1;
                    newCategory.Group_Text = oldCategory.Group_Text;

                    // The lookups above go to the database, so two source categories with the same
                    // pair, both new in this run, are both added.
                    om2020AaEntities.Categories.Add(newCategory);
                }

                SaveChange(om2020AaEntities);
            }
        }

        /// <summary>
        /// Copies every setting with its Id unchanged in one save; nothing is written when the
        /// source has no settings.
        /// </summary>
        private void SaveSettings()
        {
            // check to see if there are any settings
            using (var om2020AaEntities = GetOm2020aOutEntities)
            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {

                if (om2020AaEntitiesOld.Settings.Select(p => p).Count() == 0)
                {
                    return;
                }


                int counter = 0;
                foreach (var setting in om2020AaEntitiesOld.Settings)
                {
                    counter++;
                    var settingNew = new Setting();
                    settingNew.SettingName = setting.SettingName;
                    settingNew.SettingValue = setting.SettingValue;
                    settingNew.Id = setting.Id;
                    om2020AaEntities.Settings.Add(settingNew);
                }

                SaveChange(om2020AaEntities);
            }
        }

        /// <summary>
        /// Copies the minilab channels whose MinilabId is in minilabIDs, together with every format
        /// of each copied channel, keeping all Ids, in one save. The row count used for progress
        /// text is read again from the source here.
        /// </summary>
        private void SaveMinilabChannels(List<Guid> minilabIDs, int percent)
        {

            using (var om2020AaEntitiesOld = GetSqlInEntities)
            {
                int count = om2020AaEntitiesOld.MinilabChannels.Select(p => p).Count();
                if (count == 0)
                {
                    return;
                }

                int counter = 0;
                using (var om2020AaEntities = GetOm2020aOutEntities)
                {
                    double progressStep = ((double)percent) / ((double)count);
                    foreach (var oldMinilabChannel in om2020AaEntitiesOld.MinilabChannels)
                    {
                        counter++;
                        // Each source minilab channel adds one progress unit, whether it is copied
                        // or not.
                        PercentProgress($"Minilabchannels {counter}/{count}");

                        if (minilabIDs.Contains(oldMinilabChannel.MinilabId))
                        {
                            var minilabChannel = new MinilabChannel();
                            minilabChannel.Channel = oldMinilabChannel.Channel;
                            minilabChannel.Height = oldMinilabChannel.Height;
                            minilabChannel.Width = oldMinilabChannel.Width;
                            minilabChannel.MinilabId = oldMinilabChannel.MinilabId;
                            minilabChannel.Options = oldMinilabChannel.Options;
                            minilabChannel.Id = oldMinilabChannel.Id;
                            minilabChannel.IndexPrintId = oldMinilabChannel.IndexPrintId;
                            om2020AaEntities.MinilabChannels.Add(minilabChannel);
                            // Formats are read through the source channel's navigation property
                            // and keep their MlChannelId, so they point at the channel row added
                            // just above.
                            foreach (var format in oldMinilabChannel.Formats)
                            {
                                var formatOutput = new Format();
                                formatOutput.MlChannelId = format.MlChannelId;
                                formatOutput.Id = format.Id;
                                formatOutput.Spec = format.Spec;
                                formatOutput.Value = format.Value;
                                formatOutput.Source = format.Source;
                                om2020AaEntities.Formats.Add(formatOutput);
                            }
                        }
                    }

                    SaveChange(om2020AaEntities);
                }
            }

        }


        #region Minilabs
        /// <summary>
        /// Builds the destination minilab through Add2020aEntities.AddMinilab from the source row's
        /// fields. The backprint link is kept only when its id is in backprintsIds, the list of
        /// copied backprints. If saving backprints failed, that list is empty and every minilab is
        /// written without a backprint.
        /// </summary>
        private Minilab AddMinilab(Minilab oldMinilab, List<Guid?> backprintsIds, string minilabType)
        {
            // minilabType is the type the caller is writing, and a mismatch with the stored type
            // is logged. The stored MinilabType is still the value passed on.
            if (oldMinilab.MinilabType != minilabType)
            {
                sbErrors.AppendLine($"{oldMinilab.Name} was invalid and reconfigured");
            }

            Guid? backPrintId = null;
            if (oldMinilab.Backprint_id.HasValue && backprintsIds.Contains(oldMinilab.Backprint_id))
            {
                backPrintId = oldMinilab.Backprint_id;
            }

            return Add2020aEntities.AddMinilab(
                         oldMinilab.MinilabId,
                         oldMinilab.ClearOutput,
                         oldMinilab.IccProfile,
                         oldMinilab.IpAddress,
                         oldMinilab.MaxFileSize,
                         oldMinilab.MinilabType,
                         oldMinilab.Name,
                         oldMinilab.Options,
                         oldMinilab.OutputFolder,
                         oldMinilab.IndexEnum,
                         oldMinilab.UseIccProfile,
                         oldMinilab.AddProfile,
                         oldMinilab.PrintDpi,
                         backPrintId,
                         oldMinilab.PrintDpi,
                         oldMinilab.CorrIncrement,
                         oldMinilab.QuickServer);


        }

        /// <summary>
        /// Rebuilds the Agfa settings with its surfaces and each surface's widths, keeping their
        /// Ids. The children are attached through the parent's collections, so adding the returned
        /// Agfa to a DbSet also adds the whole untracked graph, as Entity Framework does for
        /// related entities.
        /// </summary>
        private static Agfa AddAllAgfa(Agfa agfa)
        {
            var result = Add2020aEntities.AddAgfa(agfa.MinilabId, agfa.Border, agfa.Dealer_name, agfa.Dtfs, agfa.Folder_setup, agfa.Machine_number, agfa.Model, agfa.Port,
                                 agfa.Repro_mode);
            foreach (var agfaSurface in agfa.AgfaSurfaces)
            {
                var newAgfaSurface = Add2020aEntities.AddAgfaSurface(agfaSurface.Id, agfaSurface.MinilabId, agfaSurface.Surfacename, agfaSurface.Surface);
                result.AgfaSurfaces.Add(newAgfaSurface);
                foreach (var agfaWidth in agfaSurface.AgfaWidths)
                {
                    var newAgfaWidth = Add2020aEntities.AddAgfaWidth(agfaWidth.Id, agfaWidth.Surface_id, agfaWidth.Width);
                    newAgfaSurface.AgfaWidths.Add(newAgfaWidth);
                }
            }

            return result;
        }

        private static EpsonDpof AddEpson(EpsonDpof oldEpsonDpof)
        {
            return Add2020aEntities.AddEpson(oldEpsonDpof.MinilabId, oldEpsonDpof.Cd, oldEpsonDpof.Customerinfo, oldEpsonDpof.Extended_order, oldEpsonDpof.Order_number);
        }
        private static Frontline AddFrontline(Frontline oldFrontline)
        {
            var result = Add2020aEntities.AddFrontline(oldFrontline.MinilabId, oldFrontline.Device, oldFrontline.Mode, oldFrontline.Remove_order
                );
            return result;
        }

        private static FujiC8 AddFujiC8(FujiC8 oldFujiC8)
        {
            var result = Add2020aEntities.AddFujiC8(oldFujiC8.MinilabId, oldFujiC8.Backprint, oldFujiC8.Device, oldFujiC8.Devicefileloc, oldFujiC8.Devicelist, oldFujiC8.Dsc_chk, oldFujiC8.Fitfill,
                                 oldFujiC8.Server);
            return result;
        }
        /// <summary>
        /// Keeps the surface's Id and Printorderoptid, so the print order option it names has to be
        /// in the destination already; ConvertDb copies print options before outputs.
        /// </summary>
        private static FujiJobSurface AddFujiJobSurface(FujiJobSurface oldFujiJobSurface)
        {
            var result = Add2020aEntities.AddFujiJobSurface(oldFujiJobSurface.Id, oldFujiJobSurface.MinilabId, oldFujiJobSurface.Printorderoptid, oldFujiJobSurface.Surface)
                ;
            return result;
        }

        /// <summary>
        /// Copies the job settings and adds one rebuilt surface per source surface to the returned
        /// object's collection.
        /// </summary>
        private static FujiJob AddFujiJob(FujiJob oldFujiJob)
        {
            var result = Add2020aEntities.AddFujiJob(oldFujiJob.MinilabId, oldFujiJob.Surface, oldFujiJob.Printer, oldFujiJob.FormatLocation, oldFujiJob.AutoCorrect,
                                oldFujiJob.CDStagingFolder, oldFujiJob.Cd, oldFujiJob.ImageFolder);

            foreach (var fujiJobSurface in oldFujiJob.FujiJobSurfaces)
            {
                result.FujiJobSurfaces.Add(AddFujiJobSurface(fujiJobSurface));
            }

            return result;
        }
        private static FujiPic addFujiPic(FujiPic oldFujiPic)
        {
            var result = Add2020aEntities.addFujiPic(oldFujiPic.MinilabId, oldFujiPic.Formatlocation, oldFujiPic.Imagefolder, oldFujiPic.Version, oldFujiPic.Sparseoutput
                );
            return result;
        }

        private static FujiPicPro addFujiPicPro(FujiPicPro oldFujiPicPro)
        {
            var result = Add2020aEntities.addFujiPicPro(oldFujiPicPro.MinilabId, oldFujiPicPro.Formatlocation, oldFujiPicPro.Imagefolder, oldFujiPicPro.Orderfolder,
                oldFujiPicPro.Mergefolder, oldFujiPicPro.TempFolder, oldFujiPicPro.Version
                );
            return result;
        }

        private static HotFolder AddHotfolder(HotFolder oldHotfolder)
        {
            var result = Add2020aEntities.AddHotfolder(oldHotfolder.MinilabId, oldHotfolder.AlphaNumeric, oldHotfolder.Customer, oldHotfolder.MultiImages,
                                 oldHotfolder.OrderNumber, oldHotfolder.OrderOptions, oldHotfolder.Product, oldHotfolder.Quantity);
            return result;
        }

        private static NoritsuNet AddNoritsu(NoritsuNet oldNoritsu)
        {
            var result = Add2020aEntities.AddNoritsu(oldNoritsu.MinilabId, oldNoritsu.Cd, oldNoritsu.Customerinfo, oldNoritsu.Extended_order, oldNoritsu.Order_number
                );
            return result;
        }
        /// <summary>
        /// Follows the same shape as AddAllAgfa: surfaces and their widths are rebuilt under the
        /// returned object with their Ids kept.
        /// </summary>
        private static NoritsuHF AddAllNoritsuHf(NoritsuHF oldNoritsu)
        {
            var result = Add2020aEntities.AddNoritsuHf(oldNoritsu.MinilabId, oldNoritsu.Border, oldNoritsu.CmsFlag, oldNoritsu.DeleteImage,
                                oldNoritsu.Fitting, oldNoritsu.Surface);
            foreach (var noritsuSurface in oldNoritsu.NoritsuHFSurfaces)
            {
                var newSurface = Add2020aEntities.AddNoritsuHfSurface(noritsuSurface.Id, noritsuSurface.MinilabId, noritsuSurface.Surface);
                result.NoritsuHFSurfaces.Add(newSurface);
                foreach (var newWidth in noritsuSurface.NoritsuHFWidths)
                {
                    newSurface.NoritsuHFWidths.Add(Add2020aEntities.AddNoritsuHfWidth(newWidth.Id, newWidth.Surface_id, newWidth.Width));
                }
            }

            return result;
        }

        /// <summary>
        /// Empties the destination PdfPages table, then copies every source page with its Id in one
        /// save and returns the ids. The delete runs at once, so when the source has no pages the
        /// destination is left with none and null is returned.
        /// </summary>
        private List<Guid> SavePdfPages()
        {
            var pagesIds = new List<Guid>();
            // first clear old pdf pages
            using (var om2020AaEntities = GetOm2020aOutEntities)
            {
                om2020AaEntities.Database.ExecuteSqlCommand("delete from PdfPages");
                using (var om2020AaEntitiesOld = GetSqlInEntities)
                {

                    if (om2020AaEntitiesOld.PdfPages.Select(p => p).Count() == 0)
                    {
                        return null;
                    }

                    // poppulate pages
                    foreach (var oldPdf in om2020AaEntitiesOld.PdfPages)
                    {
                        om2020AaEntities.PdfPages.Add(AddPdfPage(oldPdf));
                        pagesIds.Add(oldPdf.Id);
                    }

                    SaveChange(om2020AaEntities);

                    return pagesIds;
                }

            }

        }
        private static PdfPage AddPdfPage(PdfPage oldPdf)
        {
            return Add2020aEntities.AddPdfPage(oldPdf.Id, oldPdf.Channel, oldPdf.Defined, oldPdf.Height, oldPdf.Width, oldPdf.MarginLeft, oldPdf.MarginRight,
                                oldPdf.MarginBottom, oldPdf.MarginTop, oldPdf.Units
                );
        }
        /// <summary>
        /// Rebuilds the PDF settings and keeps only the page lookups whose Page_id is already among
        /// the destination PdfPages, read through the context passed in; lookups to other pages are
        /// dropped. This is why SavePdfPages runs before SaveMinilabs. Each kept lookup is tied to
        /// the new Pdf's MinilabId.
        /// </summary>
        private static Pdf AddPdf(Pdf oldPdf, OM2020Entities OM2020Entities)
        {
            var newPDF = Add2020aEntities.AddPdf(oldPdf.MinilabId, oldPdf.UsePages, oldPdf.UseFolders);
            var pageIds = OM2020Entities.PdfPages.Select(p => p.Id).ToList();
            foreach (var oldPdfPageLookup in oldPdf.PdfPageLookups)
            {
                if (pageIds.Contains(oldPdfPageLookup.Page_id))
                {
                    var newPdfPageLookup = Add2020aEntities.AddPdfPageLookup(oldPdfPageLookup.Id, oldPdfPageLookup.Page_id, newPDF.MinilabId);
                    newPDF.PdfPageLookups.Add(newPdfPageLookup);
                }
            }

            return newPDF;
        }
        /// <summary>
        /// The hot folder link is passed separately so SavePdfPress can pass null when the linked
        /// minilab was not written.
        /// </summary>
        private static PdfPress AddPdfPress(PdfPress oldPdf, Guid? oldPdfHotFolderMinilabId)
        {
            return Add2020aEntities.AddPdfPress(oldPdf.MinilabId, oldPdfHotFolderMinilabId,
                    oldPdf.HotFolderName, oldPdf.AddBleed, oldPdf.Bleed, oldPdf.CropBox, oldPdf.CropMarks, oldPdf.Folders, oldPdf.Font,
                    oldPdf.SecurityOwner, oldPdf.SecurityUser, oldPdf.Unit, oldPdf.SlugB, oldPdf.SlugL, oldPdf.SlugR, oldPdf.SlugT);
        }
        /// <summary>
        /// Rebuilds the wallet with its attached minilab id and one page per source page, keeping
        /// page Ids; the pages go in through the wallet's collection.
        /// </summary>
        private static Wallet AddWallet(Wallet oldWallet)
        {
            var wallet = Add2020aEntities.AddWallet(oldWallet.MinilabId, oldWallet.AttachedMinilabId);
            foreach (var oldPage in oldWallet.WalletPages)
            {
                var walletPage = Add2020aEntities.GetWalletPage(oldPage.Id, oldPage.MinilabId,
                                        oldPage.Name, oldPage.Channel, oldPage.Columns, oldPage.Rows,
                                        oldPage.ProdHeight, oldPage.ProdWidth, oldPage.GapX, oldPage.GapY, oldPage.IsPortrait, oldPage.Margin, oldPage.OffsetX, oldPage.OffsetY);

                wallet.WalletPages.Add(walletPage);
            }

            return wallet;
        }

        /// <summary>
        /// Uses the same pattern for WinPrinter settings and their pages, with page Ids kept.
        /// </summary>
        private static WinPrinter AddWinprinter(WinPrinter oldWinprinter)
        {
            var winprinter = Add2020aEntities.AddWinprinter(oldWinprinter.MinilabId, oldWinprinter.Printer_name, oldWinprinter.Printmode);
            foreach (var oldPage in oldWinprinter.WinPrinterPages)
            {
                var winprinterPage = Add2020aEntities.GetWinPrinterPage(oldPage.Id, oldPage.MinilabId, oldPage.Name, oldPage.Devmode, oldPage.Page_mode, oldPage.Printer_name, oldPage.SchemaNumber);

                winprinter.WinPrinterPages.Add(winprinterPage);
            }

            return winprinter;
        }

        /// <summary>
        /// Returns one new workstream per source workstream with Id, MinilabId, Path and ShortName
        /// kept; the caller adds them with AddRange.
        /// </summary>
        private static IEnumerable<Workstream> AddWorkstream(ICollection<Workstream> oldWorkstreams)
        {
            List<Workstream> result = new List<Workstream>();
            foreach (var oldworkstream in oldWorkstreams)
            {
                var workstream = Add2020aEntities.GetWorkstream(oldworkstream.Id, oldworkstream.MinilabId, oldworkstream.Path, oldworkstream.ShortName);
                result.Add(workstream);
            }

            return result;
        }

        private static DP2 AddDp2(DP2 oldDp2)
        {
            var newDp2 = Add2020aEntities.AddDp2(oldDp2.MinilabId, oldDp2.ImageFolder, oldDp2.Autoprint, oldDp2.Autobalance, oldDp2.SendProfile, oldDp2.CropSettings)
                ;
            return newDp2;
        }

        private static RoesOrb AddRoes(RoesOrb oldRoes)
        {
            return Add2020aEntities.AddRoes(oldRoes.MinilabId, oldRoes.LabId, oldRoes.IsRalrenoImage, oldRoes.ImageUrl, oldRoes.IsTest, oldRoes.ServerPassword,
                                oldRoes.ServerUrl, oldRoes.ServerId, oldRoes.ImageUrlUser, oldRoes.ImageUrlPassword, oldRoes.ImageUrlLocal);
        }

        #endregion

    }
}
