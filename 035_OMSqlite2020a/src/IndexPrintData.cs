/*
 * Stores index print settings and logos in the database through the OM2020Entities context, which
 * each method opens and disposes within its own call. Index prints are keyed by Guid id and logos
 * by name; the add methods update a matching row or insert a new one. Reads of the full settings
 * list go through a static cache, which AddIndexPrint and DeleteIndexPrintAsync set to null so
 * that the next read reloads it. Exceptions from saving are caught and turned into a null id or
 * false, so callers must check the result.
 */
using OMInterfaces.IndexPrint;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces.MinilabInterfaces;

namespace OMSqlite2020a
{

    public class IndexPrintData : IIndexPrint
    {
        /// <summary>
        /// Static, so the cached list is shared by every instance and survives until an add or
        /// delete, or a delete or rename of an output (MinilabData), clears it.
        /// </summary>
        internal static IList<IndexPrintSetting> indexPrintSettings;

        /// <summary>
        /// Queries only when the cache is null. The projection runs in the database and pulls the
        /// name and type from the related Minilab row. Every caller then gets the same list
        /// instance, so changing the returned list changes the cache.
        /// </summary>
        async Task<IList<IndexPrintSetting>> IIndexPrint.GetIndexPrintSettingsAsync()
        {
            if (indexPrintSettings is null)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {

                    // The assignment happens after the await, so two callers that both find the
                    // cache null can each run the query, and the later one's list is kept.
                    indexPrintSettings = await ent.IndexPrints.Select(p => new IndexPrintSetting
                    {
                        Width = p.Width,
                        Name = p.Name,
                        Height = p.Height,
                        Channel = p.Channel,
                        Id = p.Id,
                        MinilabId = p.MinilabId,
                        MinilabName = p.Minilab.Name,
                        MinilabType= p.Minilab.MinilabType

                    }).ToListAsync();
                }
            }

            return indexPrintSettings;
        }

        /// <summary>
        /// Updates the row with this id, or adds a row that takes the caller's id. minilabType is
        /// accepted but not stored. Returns the id after a save, or null if the save throws.
        /// </summary>
        async Task<Guid?> IIndexPrint.AddIndexPrint(Guid id, Guid minilabId, string minilabType, string name, string channel, double width, double height, bool isMetric, Guid? logoId)
        {
            // The cache is cleared before anything else, so even a failed save forces the next
            // read to reload.
            indexPrintSettings = null;
            using (OM2020Entities ent = new OM2020Entities())
            {
                IndexPrint indexPrint = await ent.IndexPrints.FirstOrDefaultAsync(p => p.Id == id);
                if (indexPrint == null)
                {
                    indexPrint = new IndexPrint();
                    indexPrint.Id = id;
                    ent.IndexPrints.Add(indexPrint);
                }
                indexPrint.Channel = channel;
                indexPrint.Height = height;
                indexPrint.Width = width;
                indexPrint.MinilabId = minilabId;
                indexPrint.Name = name;

                indexPrint.IsMetric = isMetric;
                indexPrint.LogoId = logoId;
                try
                {
                    await ent.SaveChangesAsync();
                    return indexPrint.Id;
                }
                catch (Exception)
                {
                    return null;
                }

             
            }
        }

        /// <summary>
        /// Returns the id, name and file name of every logo, without the image bytes. The result is
        /// not cached.
        /// </summary>
        async Task<IList<LogoSetting>> IIndexPrint.GetLogos()
        {

            using (OM2020Entities ent = new OM2020Entities())
            {

                return await ent.Logos.Select(p => new LogoSetting
                {
                    FileName = p.FileName,
                    Id = p.Id,
                    Name = p.Name,
                }).ToListAsync();
            }

        }

        /// <summary>
        /// Logos are matched by name: an existing name keeps its id and gets the new file name and
        /// image.
        /// </summary>
        async Task<Guid?> IIndexPrint.AddLogo(string name, string fileName, byte[] bytes)
        {

            using (OM2020Entities ent = new OM2020Entities())
            {
                Logo logo = await ent.Logos.FirstOrDefaultAsync(p => p.Name == name);
                if (logo == null)
                {
                    logo = new Logo();
                    logo.Id = Guid.NewGuid();
                    logo.Name = name;
                    logo.FileName = fileName;
                    logo.Image = bytes;
                    ent.Logos.Add(logo);
                }
                // Needed for the existing-logo path; for a new logo it repeats the assignments
                // above.
                logo.FileName = fileName;
                logo.Image = bytes;
                try
                {
                    await ent.SaveChangesAsync();

                    return logo.Id;
                }
                catch (Exception)
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Returns false both when no logo has the name and when the save throws. The settings
        /// cache is left as it is.
        /// </summary>
        async Task<bool> IIndexPrint.DeleteLogo(string name)
        {

            using (OM2020Entities ent = new OM2020Entities())
            {
                Logo ch = await ent.Logos.FirstOrDefaultAsync(p => p.Name == name);
                if (ch is null)
                {
                    return false;
                }

                ent.Logos.Remove(ch);
                try
                {
                    await ent.SaveChangesAsync();

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            }

        }

        /// <summary>
        /// Returns false when no row has the id or the save throws, but the cache has already been
        /// cleared in either case.
        /// </summary>
        async Task<bool> IIndexPrint.DeleteIndexPrintAsync(Guid id)
        {

            indexPrintSettings = null;
            using (OM2020Entities ent = new OM2020Entities())
            {
                IndexPrint ch = await ent.IndexPrints.FirstOrDefaultAsync(p => p.Id == id);
                if (ch is null)
                {
                    return false;
                }

                ent.IndexPrints.Remove(ch);
                try
                {
                    await ent.SaveChangesAsync();

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            }

        }

        /// <summary>
        /// Takes channel, id, size and name from the row and the minilab values from the arguments.
        /// IsMetric and LogoId are not copied into the result.
        /// </summary>
        private IndexPrintSetting GetIndexPrintSetting(IndexPrint indexPrint, Guid minilabId, string minilabType, string minilabName, string outFolder)
        {
            IndexPrintSetting indexPrintSetting = new IndexPrintSetting()
            {
                Channel = indexPrint.Channel,
                Id = indexPrint.Id,
                Width = indexPrint.Width,
                Name = indexPrint.Name,
                Height = indexPrint.Height,
                MinilabId = minilabId,
                MinilabType = minilabType,
                MinilabName = minilabName,
            };

            return indexPrintSetting;
        }

        /// <summary>
        /// Returns null when the id is unknown. The minilab values are read through
        /// indexPrint.Minilab inside the using block, while the context is still open.
        /// </summary>
        async Task<IndexPrintSetting> IIndexPrint.GetIndexPrint(Guid id)
        {

            using (var ent = new OM2020Entities())
            {
                var indexPrint = await ent.IndexPrints.FirstOrDefaultAsync(p => p.Id == id);

                if (indexPrint != null)
                {
                    return GetIndexPrintSetting(indexPrint, indexPrint.Minilab.MinilabId, indexPrint.Minilab.MinilabType, indexPrint.Minilab.Name, indexPrint.Minilab.OutputFolder);
                }
              return null;
            }
        }

        /// <summary>
        /// Same lookup and mapping as GetIndexPrint, done synchronously. It falls through to null
        /// when no row matches.
        /// </summary>
        IndexPrintSetting IIndexPrint.GetIndexPrintNotAsync(Guid id)
        {

            using (var ent = new OM2020Entities())
            {
                var indexPrint = ent.IndexPrints.FirstOrDefault(p => p.Id == id);

                if (indexPrint != null)
                {
                    return GetIndexPrintSetting(indexPrint, indexPrint.Minilab.MinilabId, indexPrint.Minilab.MinilabType, indexPrint.Minilab.Name, indexPrint.Minilab.OutputFolder);
                }

            }
            return null;

        }

        /// <summary>
        /// Asks the database directly rather than the cache, so the answer reflects rows saved by
        /// any instance.
        /// </summary>
        bool IIndexPrint.AnyIndexprints()
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                return ent.IndexPrints.Any();
            }
        }


    }

   


}
