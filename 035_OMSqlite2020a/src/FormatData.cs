/*
 * Matches a job's options against the format definitions in Formats, grouped by MlChannelId, and
 * caches both the groups and the matched ids in StaticLists. FormatIdAsync gets the groups from
 * GetFormatDatasGroup, which uses the cache when it is filled and otherwise loads the groups from
 * the database sorted by size. It returns the first group whose every Spec/Value pair appears
 * among the options. CleanUpFormats deletes duplicate Format rows, clears both caches so the next
 * match reloads them, and then deletes minilab channels left without formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using OMInterfaces;

namespace OMSqlite2020a
{
    public class FormatData : IFormat
    {
        /// <summary>
        ///     Gets the format ID for jobOptions.
        /// </summary>
        async Task<Guid> IFormat.FormatIdAsync(List<JobOption> jobOptions)
        {
            // If any jobOptions source is not from a dropDown, it must be irrelevant to the matching process
            foreach (JobOption jobOption in jobOptions)
            {
                // Only IsSelected is changed here; options whose Source is "I" keep their current
                // flag.
                if (jobOption.Source != "I")
                {
                    jobOption.IsSelected = false;
                }
            }

            // for each FormatValueGroup in the database, compare values list with jobOptions
            // Return formatID if matched
            foreach (FormatValueGroup formatBlock in await Task.Run(GetFormatDatasGroup))
            {
                // isMatch becomes true only after every pair has been found. A group with an empty
                // ValuesList leaves it false and so never matches.
                bool isMatch = false;
                List<JobOption> selectedJobOptions = new List<JobOption>();
                foreach (var valuePair in formatBlock.ValuesList)
                {
                    // An option matches a pair only when both its Key and its Value are equal to
                    // the pair's.
                    JobOption match =
                        jobOptions.Where(
                            p => p.Option.Key == valuePair.Key && p.Option.Value == valuePair.Value).FirstOrDefault();
                    if (match == null)
                    {
                        // On the first missing pair, the options collected so far are dropped, so
                        // a partly matching group marks nothing.
                        selectedJobOptions.Clear();
                        isMatch = false;
                        break;
                    }
                    else
                    {
                        isMatch = true;
                        selectedJobOptions.Add(match);
                    }
                }

                foreach (var joboption in selectedJobOptions)
                {
                    // Set drop downs               
                    joboption.IsSelected = true;
                }

                // Groups are ordered by pair count descending, so the first full match is the most
                // specific one. For example, if both a 3-pair group and a 2-pair group are
                // contained in the options, the 3-pair group wins.
                if (isMatch)
                {
                    // The group Id is the MlChannelId key set in GetFormatDatasGroup, so the
                    // returned value is a minilab channel id.
                    Guid formatId = formatBlock.Id;
                    // Each matched id is recorded at most once in the shared list.
                    if (!StaticLists.FormatIDs.Contains(formatId))
                    {
                        StaticLists.FormatIDs.Add(formatId);
                    }

                    return formatId;
                }
            }

            // Returned when no group matches, including when there are no groups at all.
            return Guid.Empty;
        }

        private void DeleteFormatId(Guid guid)
        {
            if (StaticLists.FormatIDs.Contains(guid))
            {
                StaticLists.FormatIDs.Remove(guid);
            }
        }
        /// <summary>
        /// Groups all formats by value, source, spec and channel fields, then keeps the first row
        /// of each group and removes the rest; for example, a group of three removes two. Returns
        /// -1 if the save fails, otherwise the duplicates removed plus the value from
        /// DeleteUniqueMlChannels.
        /// </summary>
        async Task<int> IFormat.CleanUpFormats()
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                int count = 0;
                foreach (var forms in (await ent.Formats.ToListAsync()).GroupBy(
                    p => new
                    {
                        p.Value,
                        p.Source,
                        p.Spec,
                        p.MinilabChannel.MinilabId,
                        p.MinilabChannel.Channel,
                        p.MinilabChannel.Options,
                        p.MinilabChannel.IndexPrintId
                    }))
                {
                    {
                        var list = forms.ToList();
                        int l = list.Count;
                        if (l > 1)
                        {
                            for (int i = 1; i < l; i++)
                            {
                                Format f = list[i];
                                ent.Formats.Remove(f);
                                count++;
                            }
                        }
                    }
                }

                try
                {
                    await ent.SaveChangesAsync();
                    // Both caches are cleared only after a successful save, so the next
                    // FormatIdAsync reloads from the database.
                    StaticLists.FormatIDs.Clear();
                    StaticLists.FormatValueGroups.Clear();
                }
                catch (Exception)
                {
                    return -1;
                }

                // A new context is used after this save, so channels whose formats were just
                // removed are seen as having none.
                return await DeleteUniqueMlChannels() + count;
            }
        }

        /// <summary>
        /// Returns the SaveChangesAsync count, or 0 if saving fails.
        /// </summary>
        private async Task<int> DeleteUniqueMlChannels()
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                foreach (var mc in await ent.MinilabChannels.Where(p => !p.Formats.Any()).ToListAsync())
                {
                    ent.MinilabChannels.Remove(mc);
                }

                try
                {
                    return await ent.SaveChangesAsync();
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Replaces empty Channel and zero Width, Height and Options on every minilab channel with
        /// null. Save errors are written to the console and rethrown.
        /// </summary>
        private async Task CleanMinilabChannels()
        {
            using (OM2020Entities ent = new OM2020Entities())
            {

                foreach (MinilabChannel minilabChannel in ent.MinilabChannels)
                {
                    if (minilabChannel.Channel == string.Empty)
                    {
                        minilabChannel.Channel = null;
                    }
                    if (minilabChannel.Width == 0)
                    {
                        minilabChannel.Width = null;
                    }
                    if (minilabChannel.Height == 0)
                    {
                        minilabChannel.Height = null;
                    }
                    if (minilabChannel.Options == 0)
                    {
                        minilabChannel.Options = null;
                    }
                }

                try
                {
                    await ent.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// A filled cache is returned as is, but an empty database result is cached as empty, so
        /// each later call queries again. FormatIDs is cleared before reloading because the ids it
        /// holds came from the previous group set.
        /// </summary>
        private IList<FormatValueGroup> GetFormatDatasGroup()
        {
            // Check if data is cached and return the cached copy

            if (StaticLists.FormatValueGroups.Any())
            {
                return StaticLists.FormatValueGroups;
            }

            // No data has been cached so it needs to be retrieved from the 
            // persistence store.  The result returned will then be stored
            // in the cache for future access.
            // Clears the matched format ID list
            StaticLists.FormatIDs.Clear();

            List<FormatValueGroup> formatData = new List<FormatValueGroup>();
            using (OM2020Entities ent = new OM2020Entities())
            {
                // Each group is keyed by MlChannelId, and every format in it adds one (Spec,
                // Value) pair.
                foreach (var formatValueGroup in from p in ent.Formats group p by p.MlChannelId into g select g)
                {
                    FormatValueGroup formatValue = new FormatValueGroup();
                    {
                        formatValue.Id = formatValueGroup.Key;
                    }

                    formatData.Add(formatValue);

                    foreach (var format in formatValueGroup)
                    {
                        formatValue.ValuesList.Add(new KeyValuePair<string, string>(format.Spec, format.Value));
                    }
                }
            }

            // OrderByDescending is stable, so groups of equal size keep the order in which the
            // database returned them.
            List<FormatValueGroup> formatValueGroups =
                formatData.OrderByDescending(g => g.ValuesList.Count).ToList();
            // Sorts the list descending based on number of format settings
            StaticLists.FormatValueGroups = formatValueGroups;
            return formatValueGroups;
        }
    }
}
