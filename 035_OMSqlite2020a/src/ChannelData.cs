/*
 * Stores and reads the ordered list of output channels that belong to one minilab.
 * SaveChannelsAsync replaces a minilab's channels wholesale, numbering them by list position in
 * Sequence. GetChDatasAsync returns them sorted by that Sequence, so the order passed in is the
 * order read back. ClearChannelsAsync and ChannelCountAsync remove or count the same rows. Saves
 * go through MinilabData.SaveEntititiesAsync, whose boolean result decides what the caller gets
 * back.
 */
using Notify;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class ChannelData : ChannelInterfaces.IChannelData
    {
        /// <summary>
        /// Projects each channel to ChData inside the query, converting the stored Options byte to
        /// the CheckOption enum. Exceptions propagate to the caller.
        /// </summary>
        async Task<List<ChData>> ChannelInterfaces.IChannelData.GetChDatasAsync(Guid minilabId)
        {
            using (OM2020Entities ent = new())
            {
                try
                {
                    return
                        await ent.Channels.Where(p => p.Minilab.MinilabId == minilabId).OrderBy(p => p.Sequence).Select(p => new ChData()
                        {
                            Channel = p.Channel1,
                            Description = p.Description,
                            Height = p.Height,
                            Width = p.Width,
                            Options = (CheckOption?)p.Options

                        }).ToListAsync();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Marks every channel of the minilab for removal and saves once. Returns how many were
        /// removed, 0 when there were none, or null when the save reports failure.
        /// </summary>
        async Task<int?> ChannelInterfaces.IChannelData.ClearChannelsAsync(Guid minilabId)
        {
            using (OM2020Entities ent = new())
            {
                var channels = ent.Channels.Where(p => p.MinilabId == minilabId);
                int count = 0;
                foreach (var channel in channels)
                {
                    ent.Channels.Remove(channel);
                    ++count;
                }
                if (await MinilabData.SaveEntititiesAsync(ent))
                    return count;
            }
            return null;
        }

        public async Task<bool> SaveChannelsAsync(Guid minilabId, List<ChData> channellist)
        {
            using (OM2020Entities ent = new())
            {
                // The existing rows are removed and the new ones added in the same context, so one
                // save applies the deletion and the insertion together.
                var list = await ent.Channels.Where(p => p.MinilabId == minilabId).ToListAsync();
                foreach (var li in list)
                {
                    ent.Channels.Remove(li);
                }

                int count = 0;
                foreach (var ch in channellist)
                {
                    // Sequence is 1-based and follows list order. A list of three channels is
                    // stored with Sequence 1, 2 and 3, and each row gets a new Guid id.
                    ++count;
                    Channel channel = new Channel
                    {
                        Id = Guid.NewGuid(),
                        MinilabId = minilabId,
                        Description = ch.Description,
                        Channel1 = ch.Channel,
                        Options = ch.Options == null ? null : (byte)ch.Options,
                        Sequence = count,
                        Width = ch.Width,
                        Height = ch.Height
                    };
                    ent.Channels.Add(channel);
                }
                // ConfigureAwait(true) resumes on the captured synchronization context, such as a
                // UI thread.
                return await MinilabData.SaveEntititiesAsync(ent).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Any exception yields 0, the same value as a minilab with no channels.
        /// </summary>
        public async Task<int> ChannelCountAsync(Guid minilabId)
        {
            try
            {
                using (var ent = new OM2020Entities())

                    return await ent.Channels.Where(p => p.Minilab.MinilabId == minilabId).CountAsync();
            }
            catch (Exception)
            {
                return 0;
            }
            
        }
    }
}
