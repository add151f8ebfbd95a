/*
 * Stores and reads output-device ("minilab") records through Entity Framework, with each operation
 * opening its own short-lived OM2020Entities context and disposing it before returning. Most
 * writes run under the shared DbLocker.Locker, so writers that lock the same object are
 * serialised, and they finish through SaveEntitities, which turns database exceptions into a
 * logged message and a false result. Per-minilab switches are kept as bit flags in the nullable
 * integer Options column and are read and changed with the static SetOption, RemoveOption and
 * HasOption helpers. Creating a minilab also adds a type-specific settings row chosen by its
 * one-character MinilabType code. Index-print choices per minilab name live only in a static
 * in-memory dictionary, while the index option itself is persisted in the IndexEnum column.
 */
using OMInterfaces;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    /// <summary>
    /// Implements IMinilab mostly through explicit interface members, so callers reach them through
    /// an IMinilab reference; the public and internal static helpers can be called directly on the
    /// class.
    /// </summary>
    public class MinilabData : IMinilab
    {
        /// <summary>
        /// Saves all pending changes in the given context and reports success as a bool; any
        /// exception is logged as "Database error" and swallowed, so callers see only false and
        /// nothing is rethrown.
        /// </summary>
        public static bool SaveEntitities(OM2020Entities ent)
        {
            try
            {
                ent.SaveChanges();
                return true;
            }
            catch (Exception exception)
            {
                Notify.MessageLog.MessageLogInstance.AddMessage(exception, "Database error");
                return false;
            }
        }

        /// <summary>
        /// Same as SaveEntitities but returns the number of state entries SaveChanges wrote, or 0
        /// after a logged failure, so 0 means either nothing changed or the save failed.
        /// </summary>
        public static int SaveEntititiesCount(OM2020Entities ent)
        {
            try
            {
                return ent.SaveChanges();
            }
            catch (Exception exception)
            {
                Notify.MessageLog.MessageLogInstance.AddMessage(exception, "Database error");
                return 0;
            }
        }
        /// <summary>
        /// Asynchronous form of SaveEntitities: a fault from SaveChangesAsync is observed by the
        /// await, logged and turned into false instead of a faulted task.
        /// </summary>
        public static async Task<bool> SaveEntititiesAsync(OM2020Entities ent)
        {
            try
            {
                await  ent.SaveChangesAsync();
                return true;
            }
            catch (Exception exception)
            {
                Notify.MessageLog.MessageLogInstance.AddMessage(exception, "Database error");
                return false;
            }
        }

        /// <summary>
        /// Turns a flag on by OR-ing it into Options, treating a null column as 0 first; e.g.
        /// Options 5 (binary 101) with a flag of 2 (010) becomes 7 (111). Setting an already-set
        /// flag leaves the value unchanged.
        /// </summary>
        internal static void SetOption(Minilab minilab, MinilabOption minilabOption)
        {
            if (minilab.Options == null) minilab.Options = 0;
           minilab.Options = minilab.Options.Value | (int)minilabOption;
        }

        /// <summary>
        /// Turns a flag off with AND NOT; e.g. Options 7 (111) minus flag 2 (010) gives 5 (101). A
        /// null column is normalised to 0 and the method returns, since there are no bits to clear.
        /// </summary>
        internal static void RemoveOption(Minilab minilab, MinilabOption minilabOption)
        {
            if (minilab.Options == null)
            {
                minilab.Options = 0;
                return;
            }
            minilab.Options = minilab.Options.Value &~(int)minilabOption;
        }

        /// <summary>
        /// True only when Options has a value and every bit of the flag is set, so a multi-bit flag
        /// value counts only if all its bits are present; a null column means no option is set.
        /// </summary>
        internal static bool HasOption(Minilab minilab, MinilabOption minilabOption)
        {
            if (!minilab.Options.HasValue) return false;
            if((minilab.Options.Value & (int)minilabOption) == (int)minilabOption) return true;
            return false;
        }
        /// <summary>
        /// Same test as the Minilab overload, for callers that hold only the raw Options value.
        /// </summary>
        internal static bool HasOption(int? options, MinilabOption minilabOption)
        {
            if (!options.HasValue) return false;
            if ((options.Value & (int)minilabOption) == (int)minilabOption) return true;
            return false;
        }

        /// <summary>
        /// Returns null unless UseOrdering is set; with ordering on, the ReverseOrder bit chooses
        /// between reverse and normal order.
        /// </summary>
        internal static ImageSortingDirection? GetImageSortingDirection(Minilab minilab)
        {
            if (HasOption(minilab, MinilabOption.UseOrdering))
            {
                 return HasOption(minilab, MinilabOption.ReverseOrder)
                    ? ImageSortingDirection.ReverseOrder : ImageSortingDirection.NormalOrder;
            }
            return null;
        }
        /// <summary>
        /// Also null unless UseOrdering is set. SortOldest is checked before SortNewest, so with
        /// both bits set the result is SortOldest; with neither, file order is used.
        /// </summary>
        internal static ImageSortingDate? GetImageSortingDate(Minilab minilab)
        {
            if (HasOption(minilab, MinilabOption.UseOrdering))
            {
                if(HasOption(minilab, MinilabOption.SortOldest))
                    return ImageSortingDate.SortOldest;
                if (HasOption(minilab, MinilabOption.SortNewest))
                    return ImageSortingDate.SortNewest;
                return ImageSortingDate.SortFileOrder;
            }
            return null;
        }

        /// <summary>
        /// Unlike the synchronous HasOption, an empty or null name yields null rather than false,
        /// letting callers tell "no name given" apart from "option not set"; an unknown name yields
        /// false.
        /// </summary>
        async Task<bool?> IMinilab.HasOptionAsync(string minilabname, MinilabOption minilabOption)
        {
            if (string.IsNullOrEmpty(minilabname)) return null;
            using (var ent = new OM2020Entities())
            {
                var minilab = await ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefaultAsync();
                return minilab != null && HasOption(minilab, minilabOption);
            }
        }
        /// <summary>
        /// Looks up the first minilab with this exact name and tests the flag; an empty name or no
        /// match gives false.
        /// </summary>
        bool IMinilab.HasOption(string minilabname, MinilabOption minilabOption)
        {
            if (string.IsNullOrEmpty(minilabname)) return false;
            using (var ent = new OM2020Entities())
            {
                var minilab = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                if (minilab == null) return false;
                return HasOption(minilab, minilabOption);
            }
        }
        /// <summary>
        /// Loads the minilab by name, sets the flag and saves inside the lock so the
        /// read-modify-write of Options is not interleaved with other locked writers. Returns false
        /// when the name is not found or the save fails.
        /// </summary>
        bool IMinilab.SetOption(string minilabname, MinilabOption minilabOption)
        {
            lock (DbLocker.Locker)
            {
                using (var ent = new OM2020Entities())
                {
                    var minilab = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                    if (minilab != null)
                    {
                        SetOption(minilab, minilabOption);
                        return SaveEntitities(ent);
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// Mirror of SetOption: clears the flag under the lock and returns the save result, or
        /// false for an unknown name.
        /// </summary>
        bool IMinilab.RemoveOption(string minilabname, MinilabOption minilabOption)
        {
            lock (DbLocker.Locker)
            {
                using (var ent = new OM2020Entities())
                {
                    var minilab = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                    if (minilab != null)
                    {
                        RemoveOption(minilab, minilabOption);
                        return SaveEntitities(ent);
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// Reports whether any minilab row exists. Calls are serialised through the static
        /// semaphoreSlim rather than DbLocker, which works with await; the finally releases it even
        /// when the query throws, and any exception is rethrown wrapped as "Database error".
        /// </summary>
        async Task<bool> IMinilab.IsThereOutputsAsync()
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                using (var ent = new OM2020Entities())
                {
                    var s = await ent.Minilabs.Select(p => p).AnyAsync();
                    return s;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Database error", exception);
            }
            finally { semaphoreSlim.Release(); }
        }
        /// <summary>
        /// Resets UseIccProfile to 0 on every minilab and saves in one SaveChanges. The save result
        /// is ignored, so a failure is only logged.
        /// </summary>
        void IMinilab.DemotePro()
        {
            lock (DbLocker.Locker)
            {
                using (var ent = new OM2020Entities())
                {
                    foreach (var item in ent.Minilabs.Select(p => p))
                    {
                        item.UseIccProfile = 0;
                    }
                    SaveEntitities(ent);
                }
            }
        }
        /// <summary>
        /// Builds one MinilabOutput per MinilabType, excluding type "I", each holding a map from
        /// MinilabId to Name; e.g. rows (N, "Lab1"), (N, "Lab2"), (J, "Lab3") give two entries, N
        /// with two names and J with one.
        /// </summary>
        async Task<List<MinilabOutput>> IMinilab.MinilabAllOutputsAsync()
        {
            List<MinilabOutput> minilabslist = new List<MinilabOutput>();
            using (var ent = new OM2020Entities())
            {
                var bygrp = await ent.Minilabs.Where(p => p.MinilabType != "I")
                    .GroupBy(p => p.MinilabType)
                    .Select(p => new { key = p.Key, value = p }).ToListAsync();
                foreach (var item in bygrp)
                {
                    MinilabOutput minilabsgrp = new MinilabOutput();
                    minilabsgrp.Type = item.key;
                    // Each group is enumerated from the list already loaded by ToListAsync, so no
                    // extra query is made per type.
                    foreach (var mini in item.value.ToList())
                    {
                        minilabsgrp.MinilabDictionary.Add(mini.MinilabId, mini.Name);
                    }
                    minilabslist.Add(minilabsgrp);
                }
            }
            return minilabslist;
        }
        /// <summary>
        /// Returns every minilab as a MinilabDetail; when isPro is false, types R, H, A and B are
        /// dropped from the result. Any exception, including a database failure, returns null
        /// instead of throwing.
        /// </summary>
        async Task<List<MinilabDetail>> IMinilab.MinilabOutputs(bool isPro)
        {
            try
            {
                using (var ent = new OM2020Entities())
                {
                    var minilab = await ent.Minilabs
                        .Select(p => new MinilabDetail { Name = p.Name, MinilabType1 = p.MinilabType, MinilabId = p.MinilabId })
                        .ToListAsync();
                    if (!isPro)
                    {
                        // The matches are copied with ToList first because removing items from the
                        // list while enumerating a Where over it would throw.
                        foreach (var detail in minilab.Where(p => p.MinilabType1 == "R" || p.MinilabType1 == "H" || p.MinilabType1 == "A" || p.MinilabType1 == "B").ToList())
                        {
                            minilab.Remove(detail);
                        }
                    }
                    return minilab;
                }
            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Returns only minilabs whose type is in IndexMinilabs, or null on any exception.
        /// </summary>
        async Task<List<MinilabDetail>> IMinilab.MinilabOutputsIndex()
        {
            try
            {
                using (var ent = new OM2020Entities())
                {
                    var minilab = await ent.Minilabs.Where(p => IndexMinilabs.Contains(p.MinilabType))
                        .Select(p => new MinilabDetail { Name = p.Name, MinilabType1 = p.MinilabType, MinilabId = p.MinilabId })
                        .ToListAsync();
                        return minilab;
                }
            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Maps each of the 22 type letters in allletters to true when no minilab of that type
        /// exists, using the concatenated type string from MinilabOutputsFromFile; e.g. with "NJ"
        /// stored, "N" maps to false and "P" to true. When that helper returns null after a
        /// database error, the Contains call here throws.
        /// </summary>
        Dictionary<string,bool> IMinilab.MinilabCountAll()
        {
            var all = ((IMinilab)this).MinilabOutputsFromFile();
            Dictionary<string, bool> keyValue = new Dictionary<string, bool>();
            string allletters = "NHJPRFABZDWEICTLS2MO71";
            for (int i = 0; i < allletters.Length; i++)
            {
                var letter = new string(allletters[i], 1);
                // Each letter must appear once in allletters, since Dictionary.Add throws on a
                // repeated key.
                keyValue.Add(letter, !all.Contains(letter));
            }
            return keyValue;
        }
        /// <summary>
        /// Exact-name check used to keep names unique; it takes no lock, so another writer can
        /// still add the same name between this check and an insert.
        /// </summary>
        bool IMinilab.IsDuplicateName(string name)
        {
            using (var ent = new OM2020Entities())
            {
                var count = ent.Minilabs.Where(p => p.Name == name).Count();
                if (count > 0) return true;
            }
            return false;
        }
        /// <summary>
        /// Creates the minilab with a new Guid and ClearOutput on, and adds its type-specific
        /// default row in the same context, so both are written by one SaveChanges or neither is.
        /// An unknown type makes AddMinilabDefault throw; that is logged and false is returned
        /// before anything is saved.
        /// </summary>
        bool IMinilab.AddMinilab(string name, string minilabType, string folder)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    Minilab mini = new Minilab();
                    mini.MinilabId = Guid.NewGuid();
                    mini.Name = name;
                    mini.OutputFolder = folder;
                    mini.MinilabType = minilabType;
                    mini.ClearOutput = true;
                    ent.Minilabs.Add(mini);
                    try
                    {
                        AddMinilabDefault(minilabType, mini.MinilabId, ent);
                    }
                    catch (Exception exception)
                    {
                        Notify.MessageLog.MessageLogInstance.AddMessage(exception, "Database error");
                        return false;
                    }
                    return SaveEntitities(ent);
                }
            }
        }
        /// <summary>
        /// Renames under the lock, refusing with false when the old name is missing or the new name
        /// is already taken. The static IndexPrintData.indexPrintSettings is reset to null before
        /// the save, so it is cleared even if the save then fails; entries in indexPrintDictionary
        /// stay under the old name.
        /// </summary>
        bool IMinilab.RenameMinilab(string name, string newName)
        {
            lock (DbLocker.Locker)
            {
                using (var ent = new OM2020Entities())
                {
                    var minilab = ent.Minilabs.Where(p => p.Name == name).FirstOrDefault();
                    if (minilab == null) return false;
                    if (ent.Minilabs.Where(p => p.Name == newName).Any()) return false;
                    minilab.Name = newName;
                    IndexPrintData.indexPrintSettings = null;
                    return SaveEntitities(ent);
                }
            }
        }
        /// <summary>
        /// Deletes the named minilab and every MinilabChannels row linked to it in one save. The
        /// shared caches are cleared only after a successful save. The method returns true whether
        /// the minilab existed or the save succeeded.
        /// </summary>
        bool IMinilab.DeleteMinilab(string name)
        {
            using (var ent = new OM2020Entities())
            {
                lock (DbLocker.Locker)
                {
                    var minilab = ent.Minilabs.Where(p => p.Name == name).FirstOrDefault();
                    if (minilab != null)
                    {
                        ent.Minilabs.Remove(minilab);
                        foreach (var b in ent.MinilabChannels.Where(p => p.Minilab.Name == name))
                        {
                            ent.MinilabChannels.Remove(b);
                        }
                        if (SaveEntitities(ent))
                        {
                            StaticLists.FormatValueGroups.Clear();
                            IndexPrintData.indexPrintSettings = null;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Deletes every minilab of the given type together with their channel rows, then clears
        /// the same caches as DeleteMinilab after a successful save. Like DeleteMinilab, it returns
        /// true in every case that does not throw.
        /// </summary>
        bool IMinilab.DeleteMinilabType(string type)
        {
            List<Minilab> minilabs;
            using (var ent = new OM2020Entities())
            {
                lock (DbLocker.Locker)
                {
                    minilabs = ent.Minilabs.Where(p => p.MinilabType == type).ToList();
                    if (minilabs != null)
                    {
                        foreach (var min in minilabs)
                        {
                            ent.Minilabs.Remove(min);
                            // This query selects channels for the whole type, not just the current
                            // minilab, and it runs once for each minilab in the list.
                            foreach (var b in ent.MinilabChannels.Where(p => p.Minilab.MinilabType == type))
                            {
                                ent.MinilabChannels.Remove(b);
                            }
                        }
                        if (SaveEntitities(ent))
                        {
                            StaticLists.FormatValueGroups.Clear();
                            IndexPrintData.indexPrintSettings = null;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Number of minilabs stored with exactly this type code; 0 when none.
        /// </summary>
        int IMinilab.CountMinilabType(string type)
        {
            using (var ent = new OM2020Entities())
            {
                return ent.Minilabs.Where(p => p.MinilabType == type).Count();
            }
        }
        /// <summary>
        /// For a minilab that is not itself of type "T", detaches every Wallet attached to it by
        /// setting AttachedMinilabId to null and deletes those wallets' pages, all in one save.
        /// Returns false when the name is unknown or the minilab is of type "T".
        /// </summary>
        bool IMinilab.DeleteWallets(string name)
        {
            using (var ent = new OM2020Entities())
            {
                lock (DbLocker.Locker)
                {
                    var minilab = ent.Minilabs.Where(p => p.Name == name).FirstOrDefault();
                    if (minilab !=null && minilab.MinilabType != "T")
                    {
                        foreach (var wallet in ent.Wallets.Where(p => p.AttachedMinilabId == minilab.MinilabId))
                        {
                            wallet.AttachedMinilabId = null;
                            // Pages are copied to a list first because removing a page entity can
                            // change the wallet's WalletPages collection while it is being
                            // enumerated.
                            foreach (var page in wallet.WalletPages.Select(page => page).ToList())
                            {
                                ent.WalletPages.Remove(page);
                            }
                        }
                        return SaveEntitities(ent);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the output folder for the first minilab with this name; null when there is no
        /// match or after a logged database error.
        /// </summary>
        string IMinilab.GetFolder(string name)
        {
            using (var ent = new OM2020Entities())
            {
                try
                {
                    return ent.Minilabs.Where(p => p.Name == name).Select(p => p.OutputFolder).FirstOrDefault();
                }
                catch (Exception exception)
                {
                    Notify.MessageLog.MessageLogInstance.AddMessage(exception, "Database error");
                }
            }
            return null;
        }
        /// <summary>
        /// Same as the name overload but keyed by MinilabId.
        /// </summary>
        string IMinilab.GetFolder(Guid minilabId)
        {
            using (var ent = new OM2020Entities())
            {
                try
                {
                    return ent.Minilabs.Where(p => p.MinilabId == minilabId).Select(p => p.OutputFolder).FirstOrDefault();
                }
                catch (Exception exception)
                {
                    Notify.MessageLog.MessageLogInstance.AddMessage(exception, "Database error");
                }
            }
            return null;
        }
        /// <summary>
        /// Updates the output folder by id under the lock; false when the id is not found or the
        /// save fails.
        /// </summary>
        bool IMinilab.SetFolder(Guid id, string folder)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var mlab = ent.Minilabs.Where(p => p.MinilabId == id).FirstOrDefault();
                    if (mlab != null)
                    {
                        mlab.OutputFolder = folder;
                        return SaveEntitities(ent);
                    }
                }
                return false;

            }
        }
        /// <summary>
        /// Name-keyed variant of SetFolder, with the same false results.
        /// </summary>
        bool IMinilab.SetFolder(string name, string folder)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var mlab = ent.Minilabs.Where(p => p.Name == name).FirstOrDefault();
                    if (mlab != null)
                    {
                        mlab.OutputFolder = folder;
                        return SaveEntitities(ent);
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Stores the given address string as is, with no format check; false for an unknown name
        /// or a failed save.
        /// </summary>
        bool IMinilab.SetIpAddress(string name, string ipaddress)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var mlab = ent.Minilabs.Where(p => p.Name == name).FirstOrDefault();
                    if (mlab != null)
                    {
                        mlab.IpAddress = ipaddress;
                        return SaveEntitities(ent);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Id-keyed variant of SetIpAddress.
        /// </summary>
        bool IMinilab.SetIpAddress(Guid id, string ipaddress)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var mlab = ent.Minilabs.Where(p => p.MinilabId == id).FirstOrDefault();
                    if (mlab != null)
                    {
                        mlab.IpAddress = ipaddress;
                        return SaveEntitities(ent);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A null size is written as null, clearing the limit column; false for an unknown id or a
        /// failed save.
        /// </summary>
        bool IMinilab.SetMaxFileSize(Guid id, double? size)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var mlab = ent.Minilabs.Where(p => p.MinilabId == id).FirstOrDefault();
                    if (mlab != null)
                    {
                        mlab.MaxFileSize = size;
                        return SaveEntitities(ent);
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Name-keyed variant of SetMaxFileSize.
        /// </summary>
        bool IMinilab.SetMaxFileSize(string name, double? size)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var mlab = ent.Minilabs.Where(p => p.Name == name).FirstOrDefault();
                    if (mlab != null)
                    {
                        mlab.MaxFileSize = size;
                        return SaveEntitities(ent);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Projects every minilab to name, type and folder in one query; null after a logged error.
        /// </summary>
        async Task<List<MinilabClassList>> IMinilab.ListMinilabOutputs()
        {
            using (var ent = new OM2020Entities())
            {
                try
                {
                    var minilabs = await ent.Minilabs.Select(p => new MinilabClassList()
                    {
                         Name=p.Name,
                         MinilabType2=p.MinilabType,
                         OutputFolder=p.OutputFolder

                    }).ToListAsync();
                    return minilabs;
                }
                catch (Exception exception)
                {
                    Notify.MessageLog.MessageLogInstance.AddMessage(exception, "Database error");
                    return null;
                }
            }
        }
        /// <summary>
        /// Concatenates the distinct MinilabType values from the database into one string, e.g.
        /// types N, N, J give "NJ" in whatever order the database returns. An empty table gives ""
        /// and any exception gives null. The read is taken under DbLocker.Locker.
        /// </summary>
        string IMinilab.MinilabOutputsFromFile()
        {
            string text = "";
            lock (DbLocker.Locker)
            {
                try
                {
                    using (var ent = new OM2020Entities())
                    {
                        foreach (var str in ent.Minilabs.Select(p => p.MinilabType).Distinct().ToArray())
                        {
                            text += str;
                        }
                        return text;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the channels linked to the named minilab, ordered by Sequence, with the raw
        /// Options integer cast to CheckOption?. Returns null for an empty name and an empty list
        /// for an unknown one.
        /// </summary>
        async Task<List<ChData>> IMinilab.GetChannelsMinilab(string minilabname)
        {
            if (string.IsNullOrEmpty(minilabname)) return null;
            using (var ent = new OM2020Entities())
            {
                var channels = await ent.Channels.Where(c => c.Minilab.Name == minilabname).OrderBy(o => o.Sequence).Select(r => new ChData()
                {
                    Channel = r.Channel1,
                    Description = r.Description,
                    Options = (CheckOption?)r.Options,
                    Width=r.Width,
                    Height=r.Height
                }).ToListAsync();
                return channels;
            }
        }

        /// <summary>
        /// Copies the print-related columns of the named minilab into a new MinilabPrintData. An
        /// unknown name leaves min null, so the first member access throws and the catch returns
        /// null, as it does for database errors.
        /// </summary>
        async Task< MinilabPrintData> IMinilab.GetMinilabPrintData(string minilabname)
        {
            MinilabPrintData minilabPrintData = new MinilabPrintData();
            using (var ent = new OM2020Entities())
            {
                try
                {
                    var min = await ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefaultAsync();
                    minilabPrintData.MinilabName = min.Name;
                    minilabPrintData.MinilabId = min.MinilabId;
                    minilabPrintData.type = min.MinilabType;
                    minilabPrintData.folder = min.OutputFolder;
                    minilabPrintData.useIccProfile = min.UseIccProfile;
                    minilabPrintData.addProfile = min.AddProfile;
                    minilabPrintData.iccProfile = min.IccProfile;
                    minilabPrintData.IndexEnum = min.IndexEnum;
                    return minilabPrintData;
                }
                catch (Exception)
                {
                    return null;
                }
            }

        }
       /// <summary>
       /// Writes the ClearOutput flag that AddMinilab turns on by default; false for an unknown
       /// name or a failed save.
       /// </summary>
       bool IMinilab.SetClearOutput(string minilabname, bool clearSetting)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var mlab = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                    if (mlab != null)
                    {
                        mlab.ClearOutput = clearSetting;
                        return SaveEntitities(ent);
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Static and sized (1, 1), so at most one caller across all instances holds it at a time;
        /// here it guards IsThereOutputsAsync.
        /// </summary>
        public static System.Threading.SemaphoreSlim semaphoreSlim = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Records the chosen index-print setting id for a minilab name only in the static
        /// in-memory dictionary, adding or overwriting the entry; a null id is stored as a value.
        /// It always returns true, and the value is lost when the process ends.
        /// </summary>
        bool IMinilab.SetIndexPrintSetting(string minilabName, Guid? id)
        {
            if (indexPrintDictionary.ContainsKey(minilabName))
            {
                indexPrintDictionary[minilabName] = id;
            }
            else
            {
                indexPrintDictionary.Add(minilabName, id);
            }
            return true;
        }
       /// <summary>
       /// Returns the id recorded by SetIndexPrintSetting after a 20 ms delay, or null when none is
       /// recorded; a stored null and a missing name give the same result.
       /// </summary>
       async Task<Guid?> IMinilab.GetIndexPrintSetting(string minilabName)
        {
            await Task.Delay(20);
            if (indexPrintDictionary.ContainsKey(minilabName))
            {
                 return indexPrintDictionary[minilabName];
            }
            return null;
        }

        /// <summary>
        /// Persists the enum as its integer value in IndexEnum; false for an unknown name or a
        /// failed save.
        /// </summary>
        bool IMinilab.SetIdPrintOption(string minilabName, OrderIndexEnum value)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var mlab = ent.Minilabs.Where(p => p.Name == minilabName).FirstOrDefault();
                    if (mlab != null)
                    {
                        mlab.IndexEnum = (int?)value;
                        return SaveEntitities(ent);
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Keyed by minilab name with the default case-sensitive comparer and shared by all
        /// instances; access is not locked.
        /// </summary>
        static Dictionary<string, Guid?> indexPrintDictionary = new Dictionary<string, Guid?>();
       /// <summary>
       /// Reads IndexEnum back as an OrderIndexEnum. An unknown name or a null column gives the
       /// enum's default value (0).
       /// </summary>
       async Task<OrderIndexEnum> IMinilab.GetIdPrintOption(string minilabName)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var mlab = await ent.Minilabs.Where(p => p.Name == minilabName).FirstOrDefaultAsync();
                if (mlab != null)
                {
                    try
                    {
                        if (mlab.IndexEnum == null) return default(OrderIndexEnum);
                        return (OrderIndexEnum)mlab.IndexEnum.Value;
                    }
                    catch (Exception exception)
                    {
                        Notify.MessageLog.MessageLogInstance.AddMessage(exception, "Database error");
                    }
                }
                return default(OrderIndexEnum);
            }

        }

        private static bool AddMinilabDefault(string minilabType, Guid id, OM2020Entities ent)
        {
            switch (minilabType)
            {
                case "N":
                    // NoritsuNet rows start with customer info and extended order off and an order
                    // number of 1.
                    NoritsuNet net = new NoritsuNet { MinilabId = id, Customerinfo = false, Extended_order = false, Order_number = 1 };
                    ent.NoritsuNets.Add(net);
                    break;
                case "H":
                    NoritsuHF hf = new NoritsuHF { MinilabId = id, CmsFlag = false, Fitting = 0 };
                    ent.NoritsuHFs.Add(hf);
                    break;
                case "A":
                    Pdf pdf = new Pdf { MinilabId = id, UseFolders = false };
                    ent.Pdfs.Add(pdf);
                    break;
                case "B":
                    // PdfPress rows start with unit "in", SlugT 0.2, Bleed 0.125 and crop marks
                    // on.
                    PdfPress pdfpress = new PdfPress { MinilabId = id, 
                        Unit = "in", 
                        SlugT = 0.2, 
                        Bleed = 0.125,
                        CropMarks=true};
                    ent.PdfPresses.Add(pdfpress);
                    break;
                case "J":
                    FujiJob order = new FujiJob { MinilabId = id };
                    ent.FujiJobs.Add(order);
                    break;
                case "F":
                    FujiC8 C8 = new FujiC8 { MinilabId = id };
                    ent.FujiC8.Add(C8);
                    break;
                case "P":
                    FujiPic pic = new FujiPic { MinilabId = id };
                    ent.FujiPics.Add(pic);
                    break;
                case "R":
                    FujiPicPro pro = new FujiPicPro { MinilabId = id };
                    ent.FujiPicProes.Add(pro);
                    break;
                case "D":
                    Agfa argfa = new Agfa { MinilabId = id };
                    ent.Agfas.Add(argfa);
                    break;
                case "W":
                    WinPrinter win = new WinPrinter { MinilabId = id };
                    ent.WinPrinters.Add(win);
                    break;
                case "Z":
                    // HotFolder rows start with AlphaNumeric off and the order options, order
                    // number, product, quantity and customer fields set to 1.
                    HotFolder hot = new HotFolder { MinilabId = id, 
                        AlphaNumeric = false,
                        OrderOptions = 1,
                        OrderNumber = 1, 
                        Product = 1, 
                        Quantity = 1,
                        Customer =1
                    };
                    ent.HotFolders.Add(hot);
                    break;
                case "L":
                    Frontline line = new Frontline { MinilabId = id, Remove_order = false };
                    ent.Frontlines.Add(line);
                    break;
                case "T":
                    Wallet wallet = new Wallet { MinilabId = id };
                    ent.Wallets.Add(wallet);
                    break;
                case "S":
                    // EpsonDpof rows start with the same defaults as NoritsuNet.
                    EpsonDpof dpof = new EpsonDpof { MinilabId = id, Customerinfo = false, Extended_order = false, Order_number = 1 };
                    ent.EpsonDpofs.Add(dpof);
                    break;
                case "2":
                    DP2 talos = new DP2 { MinilabId = id };
                    ent.DP2.Add(talos);
                    break;
                case "O":
                    RoesOrb orb = new RoesOrb { MinilabId = id };
                    ent.RoesOrbs.Add(orb);
                    break;
                case "1":
                case "7":
                case "9":
                case "C":
                case "I":
                case "M":
                    break;
                default:
                    throw new Exception("Invalid Minilab type");
            }
            return true;
        }

        /// <summary>
        /// Type codes that MinilabOutputsIndex accepts; a new list is built on each access, so
        /// changing the returned list does not affect later reads.
        /// </summary>
        List<string> IndexMinilabs
        {
            get
            {
                return new List<string>() { "N", "P", "J", "S", "7", "W" };
            }
        }
        /// <summary>
        /// Returns the output folder for the first minilab with this name, or null when none
        /// matches; unlike GetFolder, it does not catch or log exceptions.
        /// </summary>
        private string GetOutputFolder(string name)
        {
            using (var ent = new OM2020Entities())
            {
                var mini = ent.Minilabs.Where(p => p.Name == name).FirstOrDefault();
                if (mini != null)
                {
                    return mini.OutputFolder;
                }
                return null;
            }
        }
    }
}
