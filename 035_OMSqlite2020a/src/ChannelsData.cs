/*
 * Stores an ordered channel list per minilab in the Channels table; each row is linked by
 * MinilabId and ordered by Sequence. All members are explicit IChannnel implementations, so they
 * are reachable only through that interface. Minilabs are resolved by name, either through the
 * Minilab navigation or through a Minilabs query, or by id. The write methods hold
 * DbLocker.Locker, while the read methods do not and turn exceptions into 0 or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OMInterfaces;
using OMInterfaces.Channels;

namespace OMSqlite2020a
{
    public class ChannelsData : IChannnel
    {
        /// <summary>
        /// Any exception yields 0, which cannot be told apart from a minilab with no channels.
        /// </summary>
        int IChannnel.ChannelCount(string minilabname)
        {
            try
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    return (from p in ent.Channels where p.Minilab.Name == minilabname select p).Count();
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same as the name-based count, but matching on the minilab id.
        /// </summary>
        int IChannnel.ChannelCount(Guid minilabId)
        {
            try
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    return (from p in ent.Channels where p.Minilab.MinilabId == minilabId select p).Count();
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Ascending Sequence order puts rows from InsertRow, which get ever lower numbers, ahead
        /// of rows from AddRows. An unknown name gives an empty list; an exception gives null.
        /// </summary>
        List<ChannelItem> IChannnel.GetMlChannels(string minilabname)
        {
            try
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    return (from p in (from p in ent.Channels where p.Minilab.Name == minilabname orderby p.Sequence select p) select new ChannelItem { ID = p.Id, Channel = p.Channel1, Description = p.Description }).ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Removes all channels of the named minilab in one save; when none match, the save result
        /// is still returned.
        /// </summary>
        bool IChannnel.DeleteRows(string minilabName)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    var channels = from p in ent.Channels where p.Minilab.Name == minilabName select p;
                    if (channels == null)
                    {
                        return false;
                    }

                    foreach (Channel ch in channels)
                    {
                        ent.Channels.Remove(ch);
                    }

                    return MinilabData.SaveEntitities(ent);
                }
            }
        }

        /// <summary>
        /// Stops at the first id with no row and returns false without saving. Removals already
        /// queued in this call are discarded along with the context.
        /// </summary>
        bool IChannnel.DeleteRow(List<Guid> id)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    foreach (var guid in id)
                    {
                        Channel ch = (from p in ent.Channels where p.Id == guid select p).FirstOrDefault();
                        if (ch == null)
                        {
                            return false;
                        }
                        ent.Channels.Remove(ch);
                    }
                    return MinilabData.SaveEntitities(ent);
                }
            }
        }
        /// <summary>
        /// An unknown minilab name resolves to Guid.Empty. A channel name that already exists for
        /// that minilab is rejected with false.
        /// </summary>
        bool IChannnel.InsertRow(string name, string channel, string description)
        {
            lock (DbLocker.Locker)
            {
                int maxSeq = 0;
                using (OM2020Entities ent = new OM2020Entities())
                {
                    Guid minilabId = (from p in ent.Minilabs where p.Name == name select p.MinilabId).FirstOrDefault();

                    if ((from p in ent.Channels where p.Minilab.Name == name && p.Channel1 == channel select p).Count()
                        > 0)
                    {
                        return false;
                    }
                    // The new row gets one less than the smallest existing Sequence so that it
                    // sorts first. For example, existing sequences 1, 2, 3 give 0, and a minilab
                    // with no channels gives 0.
                    var sequence = from p in ent.Channels where p.MinilabId == minilabId select p.Sequence;
                    if ((sequence.Any()))
                    {
                        maxSeq = sequence.Min() - 1;
                    }

                    Channel c = new Channel();
                    {
                        c.Id = Guid.NewGuid();
                        c.Description = description;
                        c.Channel1 = channel;
                        c.Sequence = maxSeq;
                        c.MinilabId = minilabId;
                    }
                    ent.Channels.Add(c);
                    return MinilabData.SaveEntitities(ent);
                }
            }
        }
        /// <summary>
        /// Replaces all channels of the named minilab with the dictionary entries. An empty
        /// dictionary returns 0 before the database is touched. If the deletion save fails, 0 is
        /// returned and the uncommitted transaction is rolled back when disposed.
        /// </summary>
        int IChannnel.AddRows(Dictionary<string, string> channel, string name)
        {
            if (!channel.Any())
            {
                return 0;
            }
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    Guid minilabId = (from p in ent.Minilabs where p.Name == name select p.MinilabId).FirstOrDefault();
                    using (var tx = ent.Database.BeginTransaction())
                    {
                        foreach (var ch in
                            from p in ent.Channels where p.MinilabId == minilabId select p)
                        {
                            ent.Channels.Remove(ch);
                        }
                        // The old channels are deleted and saved before the new ones are added, in one
                        // transaction that is committed only when the second save succeeds.
                        if (!MinilabData.SaveEntitities(ent))
                        {
                            return 0;
                        }
                        // New rows are numbered 1, 2, 3 and so on in the dictionary's enumeration
                        // order. For example, three entries get sequences 1 to 3.
                        int seq = 0;
                        foreach (KeyValuePair<string, string> ch in channel)
                        {
                            seq = seq + 1;
                            Channel c = new Channel();
                            c.Id = Guid.NewGuid();
                            c.Description = ch.Value;
                            c.Channel1 = ch.Key;
                            c.Sequence = seq;
                            c.MinilabId = minilabId;
                            ent.Channels.Add(c);
                        }
                        // The transaction is committed only when this count is positive. Otherwise
                        // disposing it rolls back the earlier deletion too, and the count is
                        // returned as is.
                        int count = MinilabData.SaveEntititiesCount(ent);
                        if (count > 0)
                        {
                            tx.Commit();
                        }
                        return count;
                    }
                }
            }
        }
    }
}
