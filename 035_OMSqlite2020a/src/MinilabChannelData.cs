/*
 * Stores and reads minilab output channels (formats) and their spec/value Format rows through an
 * Entity Framework context, OM2020Entities. A channel belongs to a Minilab row and carries a
 * channel name, options, an index print reference and optional size. Each method opens and
 * disposes its own context. Most writes and several reads are serialized on the shared
 * MinilabData.semaphoreSlim, which each of those methods takes and releases itself. Methods that
 * add or delete channels through the normal paths clear StaticLists.FormatValueGroups so that
 * cached groupings are rebuilt from the new data.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.Enums;

namespace OMSqlite2020a
{
    /// <summary>
    /// Implements IMinilabChannel with explicit interface members, so callers reach most operations
    /// only through the interface; DeleteFormats is the one public static entry point.
    /// </summary>
    public class MinilabChannelData : IMinilabChannel
    {
        /// <summary>
        /// Looks up one channel by id and projects it to OutputType. The index print name comes
        /// from a second query and is null when IndexPrintId matches no row. When no channel has
        /// the id, control falls past the finally, DeleteFormat removes Format rows still keyed to
        /// that id, and null is returned.
        /// </summary>
        async Task<OutputType> IMinilabChannel.FindOutputAsync(Guid id)
        {
            await MinilabData.semaphoreSlim.WaitAsync();
            try
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var qry = await ent.MinilabChannels.Where(p => p.Id == id).FirstOrDefaultAsync();
                    if (qry != null)
                    {
                        // The Minilab navigation and the IndexPrints lookup are read while the
                        // context is still open inside the using block.
                        return new OutputType
                        {
                            minilabName = qry.Minilab.Name,
                            channel = qry.Channel,
                            mlType = qry.Minilab.MinilabType,
                            indexPrintId = qry.IndexPrintId,
                            option = qry.Options,
                            indexPrintName = ent.IndexPrints.FirstOrDefault(p => p.Id == qry.IndexPrintId)?.Name
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The exception is logged and rethrown, and the finally still releases the
                // semaphore.
                throw;
            }
            finally
            {
                MinilabData.semaphoreSlim.Release();
            }
            // This call must come after the finally has released the semaphore, because
            // DeleteFormat waits on the same SemaphoreSlim and a SemaphoreSlim does not track
            // which caller holds it.
            await DeleteFormat(id);
            return null;
        }

        /// <summary>
        /// Builds a map of all channels keyed by channel Id without taking the semaphore; any error
        /// is logged and rethrown.
        /// </summary>
        async Task<Dictionary<Guid, OutputType>> IMinilabChannel.FindOutputsAsync()
        {
            try
            {
                Dictionary<Guid, OutputType> outputTypes = new Dictionary<Guid, OutputType>();
                using (OM2020Entities ent = new OM2020Entities())
                {
                    foreach (MinilabChannel minilabChannel in await ent.MinilabChannels.ToListAsync())
                    {
                        // Rows whose Id is Guid.Empty are left out of the map.
                        if (minilabChannel.Id != Guid.Empty)
                        {
                            OutputType t = new OutputType
                            {
                                minilabName = minilabChannel.Minilab.Name,
                                channel = minilabChannel.Channel,
                                mlType = minilabChannel.Minilab.MinilabType,
                                indexPrintId = minilabChannel.IndexPrintId,
                                option = minilabChannel.Options,
                                indexPrintName = ent.IndexPrints.FirstOrDefault(p => p.Id == minilabChannel.IndexPrintId)?.Name
                            };
                            // Each channel has already issued its own IndexPrints query for the
                            // name, so the number of queries grows with the number of channels.
                            outputTypes.Add(minilabChannel.Id, t);
                        }
                    }

                    return outputTypes;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Projects the channel to PrintItemBase in the database, then fills the output folder,
        /// index enumeration and ICC profile settings from the owning Minilab row. Returns null
        /// when either the channel or its minilab is missing; any failure is wrapped in a new
        /// Exception with the original as inner exception.
        /// </summary>
        async Task<PrintItemBase> IMinilabChannel.GetFormatAsync(Guid id)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                await MinilabData.semaphoreSlim.WaitAsync();
                try
                {
                    var qry = await ent.MinilabChannels.Where(p => p.Id == id)
                        .Select(p => new PrintItemBase
                        {
                            MinilabName = p.Minilab.Name,
                            MinilabType = p.Minilab.MinilabType,
                            IndexPrintId = p.IndexPrintId,
                            Options = (CheckOption?)p.Options,
                            MinilabId = p.MinilabId
                        }).FirstOrDefaultAsync();
                    if (qry != null)
                    {
                        // A second query by the projected MinilabId supplies the fields the first
                        // projection does not read.
                        var q = await ent.Minilabs.FirstOrDefaultAsync(p => p.MinilabId == qry.MinilabId);
                        if (q != null)
                        {
                            qry.OutFolder = q.OutputFolder;
                            qry.IndexEnum = (OrderIndexEnum?)q.IndexEnum;
                            qry.MinilabId = q.MinilabId;
                            qry.Profilesettings.IccProfileUri = q.IccProfile;
                            qry.Profilesettings.UseIccProfile = (ProfileOption)q.UseIccProfile;
                            // AddProfile is nullable in storage; when it is null, whatever value
                            // Profilesettings already holds is kept.
                            if (q.AddProfile != null)
                            {
                                qry.Profilesettings.AddProfile = q.AddProfile.Value;
                            }
                            return qry;
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    throw new Exception("Data error getting print settings", ex);
                }
                finally
                {
                    MinilabData.semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Builds print settings for an index print by reading the minilab fields through its
        /// navigation property. MinilabId is then resolved by matching the minilab name, so when
        /// several minilabs share a name the first one found is used. When indexId matches nothing
        /// the lookup is null and the next line throws, and that exception is logged and rethrown
        /// instead of null being returned.
        /// </summary>
        async Task<PrintItemBase> IMinilabChannel.GetIndexFormatAsync(Guid indexId)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                await MinilabData.semaphoreSlim.WaitAsync();
                try
                {
                    var minilabChannelLookup = await ent.IndexPrints.Where(p => p.Id == indexId)
                        .Select(p => new PrintItemBase
                        {
                            MinilabName = p.Minilab.Name,
                            MinilabType = p.Minilab.MinilabType,
                            OutFolder = p.Minilab.OutputFolder,
                            IndexPrintId = p.Id,
                            IndexEnum = (OrderIndexEnum?)p.Minilab.IndexEnum
                        }).FirstOrDefaultAsync();
                    minilabChannelLookup.MinilabId = ent.Minilabs.FirstOrDefault(p => p.Name == minilabChannelLookup.MinilabName).MinilabId;
                    return minilabChannelLookup;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
                finally
                {
                    MinilabData.semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Returns every stored channel id without taking the semaphore or filtering out empty ids.
        /// </summary>
        async Task<IList<Guid>> IMinilabChannel.GetFormatIdsAsync()
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                return await ent.MinilabChannels.Select(p => p.Id).ToListAsync();
            }
        }

        /// <summary>
        /// Builds one FormatDisplay per channel, copying its Format rows in as Spec/Value pairs.
        /// Both MinilabChannel_id and Format_id carry the channel Id. Any failure is wrapped in a
        /// new Exception with the original as inner exception.
        /// </summary>
        async Task<IList<FormatDisplay>> IMinilabChannel.ChannelLookups()
        {
            IList<FormatDisplay> channelLookups = new List<FormatDisplay>();
            try
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    foreach (MinilabChannel q in await ent.MinilabChannels.ToListAsync())
                    {
                        FormatDisplay t = new FormatDisplay
                        {
                            MinilabChannel_id = q.Id,
                            Minilab_name = q.Minilab.Name,
                            Channel = q.Channel,
                            Minilab_type = q.Minilab.MinilabType,
                            Format_id = q.Id
                        };
                        channelLookups.Add(t);
                        // Formats are read through the navigation collection while the context is
                        // still open.
                        foreach (Format format in q.Formats)
                        {
                            t.SpecPair.Add(format.Spec, format.Value);
                        }
                    }

                    // A second pass sets InUse when the channel id appears in
                    // StaticLists.FormatIDs; for example, if FormatIDs holds a single channel's
                    // id, only that display is marked in use.
                    foreach (FormatDisplay formatDisplay in channelLookups)
                    {
                        if (StaticLists.FormatIDs.Where(p => p == formatDisplay.Format_id).Any())
                        {
                            formatDisplay.InUse = true;
                        }
                    }

                    return channelLookups;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Data error encountered while accessing formats", ex);
            }
        }

        /// <summary>
        /// Changes the channel name of one row. Returns true only when the row exists and the save
        /// succeeds; a missing row returns false, and an exception is logged and also returns
        /// false.
        /// </summary>
        async Task<bool> IMinilabChannel.UpdateRowSourceMinilabChannel(Guid MinilabChannel_id, string newChannel)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                await MinilabData.semaphoreSlim.WaitAsync();
                try
                {
                    MinilabChannel ch = await ent.MinilabChannels.Where(p => p.Id == MinilabChannel_id).FirstOrDefaultAsync();
                    if (ch != null)
                    {
                        ch.Channel = newChannel;
                        await ent.SaveChangesAsync();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return false;
                }
                finally
                {
                    MinilabData.semaphoreSlim.Release();
                }
            }
            return false;
        }

        /// <summary>
        /// Renames a channel name on every row of one minilab. Returns the number of rows changed,
        /// 0 when none match, or -1 after logging an exception. For example, three rows under
        /// minilab M with channel "4x6" renamed to "5x7" return 3.
        /// </summary>
        async Task<int> IMinilabChannel.UpdateRowSourceMinilabChannel(Guid MinilabId, string oldChannel, string newChannel)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                await MinilabData.semaphoreSlim.WaitAsync();
                try
                {
                    List<MinilabChannel> minilabChannels = await ent.MinilabChannels.Where(p => p.MinilabId == MinilabId && p.Channel == oldChannel).ToListAsync();
                    if (minilabChannels.Any())
                    {
                        foreach (MinilabChannel jf in minilabChannels)
                        {
                            jf.Channel = newChannel;
                        }
                        // One save stores all renamed rows together.
                        await ent.SaveChangesAsync();
                        return minilabChannels.Count;
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return -1;
                }
                finally
                {
                    MinilabData.semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Creates a channel under the named minilab, adding the minilab first when it does not
        /// exist, plus one Format row per JobOption. Returns the new id with an empty string on
        /// success, or Guid.Empty with a message when the minilab or the channel cannot be saved.
        /// </summary>
        async Task<(Guid, string)> IMinilabChannel.AddRowSourceMinilabChannelAsync(List<JobOption> jobOptions
            , string minilabName, string channel, CheckOption? options
            , Guid? indexPrintId, double? height, double? width)
        {
            // This runs before this method waits on the semaphore, because AddMinilabName takes
            // and releases the semaphore itself.
            var minilab = await AddMinilabName(minilabName);
            if (minilab.Item2 == false)
            {
                return (Guid.Empty, "Add deviceFileLoc ERROR");
            }
            using (OM2020Entities ent = new OM2020Entities())
            {
                await MinilabData.semaphoreSlim.WaitAsync();
                var minilabChannel = new MinilabChannel
                {
                    Id = Guid.NewGuid(),
                    Channel = channel,
                    MinilabId = minilab.Item1,
                    Options = (byte?)options,
                    IndexPrintId = indexPrintId,
                    Height = height,
                    Width = width
                };
                ent.MinilabChannels.Add(minilabChannel);
                // Each Format row gets MlChannelId explicitly and is also added to the channel's
                // Formats collection, so everything is stored by the single save below.
                foreach (JobOption jobOption in jobOptions)
                {
                    var row = new Format
                    {
                        Id = Guid.NewGuid(),
                        MlChannelId = minilabChannel.Id,
                        Spec = jobOption.Option.Key,
                        Value = jobOption.Option.Value,
                        Source = jobOption.Source
                    };
                    minilabChannel.Formats.Add(row);
                }
                try
                {
                    await ent.SaveChangesAsync();
                    // The cached groups are cleared only after a successful save, so they are
                    // rebuilt to include the new formats.
                    StaticLists.FormatValueGroups.Clear();
                }
                catch (Exception ex)
                {
                    return (Guid.Empty, ex.Message);
                }
                finally
                {
                    MinilabData.semaphoreSlim.Release();
                }
                return (minilabChannel.Id, "");
            }
        }

        /// <summary>
        /// Returns the id of an existing minilab with this name, or inserts a new Minilab row with
        /// a fresh Guid. The lookup runs outside the semaphore, which is held only across the save.
        /// A failed save returns (Guid.Empty, false).
        /// </summary>
        private async Task<(Guid, bool)> AddMinilabName(string minilabName)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var size = ent.Minilabs.Where(p => p.Name == minilabName).FirstOrDefault();
                if (size != null)
                {
                    return (size.MinilabId, true);
                }
                size = new Minilab
                {
                    MinilabId = Guid.NewGuid(),
                    Name = minilabName
                };
                // The new id is captured before the save so that it can be returned afterwards.
                var minilabId = size.MinilabId;
                ent.Minilabs.Add(size);
                await MinilabData.semaphoreSlim.WaitAsync();
                try
                {
                    await ent.SaveChangesAsync();
                }
                catch (Exception)
                {
                    return (Guid.Empty, false);
                }
                finally
                {
                    MinilabData.semaphoreSlim.Release();
                }
                return (minilabId, true);
            }
        }

        /// <summary>
        /// Works on the caller's context. It counts channels with this minilab id and channel name
        /// and returns true without prompting when there are none. Otherwise it shows a WPF Yes/No
        /// box that defaults to No; answering No returns false with nothing removed, and answering
        /// Yes deletes the channels.
        /// </summary>
        public static async Task<bool> DeleteFormats(OM2020Entities ent, Guid mlId, string chName)
        {
            int formatsAssigned = ent.MinilabChannels.Where(p => p.Minilab.MinilabId == mlId && p.Channel == chName).Count();
            if (formatsAssigned == 0)
            { return true; }
            if (MessageBox.Show($"There are {formatsAssigned} formats assigned to this size. They will need to be re-assigned.{Environment.NewLine}Continue deleting?", "Formats assigned", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }
            return await DeleteFormatAsynclocal(ent, mlId, chName);
        }

        /// <summary>
        /// Removes each matching channel and saves through MinilabData.SaveEntititiesAsync,
        /// clearing the cached groups only on success. Returns true when nothing matches and false
        /// when the save reports failure. Format rows are not removed explicitly here.
        /// </summary>
        private static async Task<bool> DeleteFormatAsynclocal(OM2020Entities ent, Guid ml, string chName)
        {
            // ids is an unexecuted query, so the Any check and the foreach each run it against the
            // database.
            var ids = ent.MinilabChannels.Where(p => p.Minilab.MinilabId == ml && p.Channel == chName).Select(p => p.Id);
            if (!ids.Any())
            {
                return true;
            }
            foreach (var id in ids)
            {
                var mle = ent.MinilabChannels.FirstOrDefault(p => p.Id == id);
                if (mle != null)
                {
                    ent.MinilabChannels.Remove(mle);
                }
            }
            if (await MinilabData.SaveEntititiesAsync(ent))
            {
                StaticLists.FormatValueGroups.Clear();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches by minilab name rather than id. Each channel's Format rows are removed before
        /// the channel itself, and everything is stored by one save.
        /// </summary>
        private async Task<bool> DeleteFormatAsynclocal(string ml, string chName)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var ids = ent.MinilabChannels.Where(p => p.Minilab.Name == ml && p.Channel == chName).Select(p => p.Id);
                if (!ids.Any())
                {
                    return true;
                }
                foreach (var id in ids)
                {
                    var mle = ent.MinilabChannels.FirstOrDefault(p => p.Id == id);
                    if (mle != null)
                    {
                        var fmts = ent.Formats.Where(p => p.MlChannelId == id);
                        foreach (var fmt in fmts)
                        {
                            ent.Formats.Remove(fmt);
                        }
                        ent.MinilabChannels.Remove(mle);
                    }
                }
                if (await MinilabData.SaveEntititiesAsync(ent))
                {
                    StaticLists.FormatValueGroups.Clear();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets a new channel name on every row that matches the minilab name and the old channel
        /// name. Returns true when nothing matches, and false when the save reports failure.
        /// </summary>
        private async Task<bool> RenameFormatAsynclocal(string ml, string chName, string newName)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var ids = ent.MinilabChannels.Where(p => p.Minilab.Name == ml && p.Channel == chName).Select(p => p.Id);
                if (!ids.Any())
                {
                    return true;
                }
                foreach (var id in ids)
                {
                    var mle = ent.MinilabChannels.FirstOrDefault(p => p.Id == id);
                    if (mle != null)
                    {
                        mle.Channel = newName;
                    }
                }
                if (await MinilabData.SaveEntititiesAsync(ent))
                {
                    StaticLists.FormatValueGroups.Clear();
                    return true;
                }
            }
            return false;
        }

        async Task<bool> IMinilabChannel.DeleteFormatAsync(Guid id)
        {
            return await DeleteFormat(id);
        }

        /// <summary>
        /// Has two paths. If a channel has the id, the channel is removed, saved, the cache is
        /// cleared and true is returned. An exception in that path is logged and rethrown after the
        /// semaphore is released.
        /// </summary>
        private async Task<bool> DeleteFormat(Guid id)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                await MinilabData.semaphoreSlim.WaitAsync();
                try
                {
                    MinilabChannel mle = ent.MinilabChannels.FirstOrDefault(p => p.Id == id);
                    if (mle != null)
                    {
                        ent.MinilabChannels.Remove(mle);
                        await ent.SaveChangesAsync();
                        OMInterfaces.StaticLists.FormatValueGroups.Clear();
                        return true;
                    }
                    // This is reached only when no channel has the id. It removes orphaned Format
                    // rows whose MlChannelId still equals the id and returns true even when there
                    // are none; the cache is not cleared on this path.
                    var fmts = ent.Formats.Where(p => p.MlChannelId == id);
                    foreach (var fmt in fmts)
                    {
                        ent.Formats.Remove(fmt);
                    }
                    try
                    {
                        await ent.SaveChangesAsync();
                        return true;
                    }
                    catch (Exception)
                    {
                        // Only a failure of this second save is turned into false; failures
                        // elsewhere reach the outer catch.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
                finally
                {
                    MinilabData.semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Marks each matching channel for removal, or the orphaned Format rows of ids without a
        /// channel, then stores all of it with one SaveChangesAsync, so the changes are saved
        /// together or not at all. Any exception returns false.
        /// </summary>
        async Task<bool> IMinilabChannel.DeleteFormatAsync(List<Guid> ids)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                await MinilabData.semaphoreSlim.WaitAsync();
                try
                {
                    foreach (Guid id in ids)
                    {
                        MinilabChannel mle = await ent.MinilabChannels.Where(p => p.Id == id).FirstOrDefaultAsync();
                        if (mle != null)
                        {
                            ent.MinilabChannels.Remove(mle);
                        }
                        else
                        {
                            var fmts = ent.Formats.Where(p => p.MlChannelId == id);
                            foreach (var fmt in fmts)
                            {
                                ent.Formats.Remove(fmt);
                            }
                        }
                    }
                    await ent.SaveChangesAsync();
                    OMInterfaces.StaticLists.FormatValueGroups.Clear();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    MinilabData.semaphoreSlim.Release();
                }
            }
        }

        bool IMinilabChannel.IsFormatAssigned(string format)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                // Returns true when any Format row has Spec "Format" and a Value equal to the
                // given name, compared the way the database compares strings.
                return ent.Formats.Where(p => p.Spec == "Format" && p.Value == format).Any();
            }
        }

        /// <summary>
        /// Runs one AnyAsync query per distinct string, so a name repeated in the list is checked
        /// once. For example, ["A","A","B"] gives two entries from two queries.
        /// </summary>
        async Task<Dictionary<String, bool>> IMinilabChannel.AreFormatsAssigned(List<String> formats)
        {
            Dictionary<String, bool> formatDictionary = new Dictionary<String, bool>();
            using (OM2020Entities ent = new OM2020Entities())
            {
                foreach (var format in formats)
                {
                    if (!formatDictionary.ContainsKey(format))
                    {
                        var j = await ent.Formats.AnyAsync(p => p.Spec == "Format" && p.Value == format);
                        formatDictionary.Add(format, j);
                    }

                }
                return formatDictionary;
            }
        }
    }
}
