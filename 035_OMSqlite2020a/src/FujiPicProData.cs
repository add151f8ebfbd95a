/*
 * Reads and updates the per-minilab settings row in the FujiPicProes table through Entity
 * Framework, keyed by MinilabId. Each method opens its own OM2020Entities context, so calls share
 * no state and can be made in any order. The setters all follow one pattern: load the first
 * matching row, change one column, and return what MinilabData.SaveEntitities returns. When no row
 * matches, they return false without saving. Release mode is not a column of this row but a flag
 * in the linked Minilab's Options, read with MinilabData.HasOption and changed with SetOption or
 * RemoveOption.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces.MinilabInterfaces;

namespace OMSqlite2020a
{
    public class FujiPicProData : IFujiPicPro
    {
        /// <summary>
        /// Projects the row, plus its Minilab's name, backprint id and options, into a
        /// FujiPicProSettings in one query. Returns null when no row has this MinilabId.
        /// </summary>
        async Task<FujiPicProSettings> IFujiPicPro.FujiPicProAllSettingsAsync(Guid minilabId)
        {
            using (var db = new OM2020Entities())
            {
                var result = await db.FujiPicProes
                    .Where(p => p.MinilabId == minilabId)
                    .Select(p => new FujiPicProSettings
                    {
                        Minilabname = p.Minilab.Name,
                        FormatLocation = p.Formatlocation,
                        Backprintid = p.Minilab.Backprint_id,
                        Imagefolder = p.Imagefolder,
                        Mergefolder = p.Mergefolder,
                        Orderfolder = p.Orderfolder,
                        TempFolder = p.TempFolder,
                        Version = p.Version,
                        option = (OMInterfaces.Enums.MinilabOption?)p.Minilab.Options
                    }).FirstOrDefaultAsync();

                // Release is filled after the query because MinilabData.HasOption is an ordinary
                // method outside the Select expression that the query provider translates. The
                // null check skips it when no row was found.
                if (result != null)
                    result.Release = MinilabData.HasOption((int?)result.option, OMInterfaces.Enums.MinilabOption.ReleaseMode);

                return result;
            }
        }

        bool IFujiPicPro.SetFormatLocation(Guid minilabId, string formatLocation)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                // If several rows share the MinilabId, only the first one returned is changed. If
                // none matches, the method falls through to return false.
                FujiPicPro entFujiPicPro = db.FujiPicProes.Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (entFujiPicPro != null)
                {
                    entFujiPicPro.Formatlocation = formatLocation;
                    return MinilabData.SaveEntitities(db);
                }
            }
            return false;

        }

        /// <summary>
        /// The backprint is stored with the minilab, not in this table, so the call goes to
        /// BackPrintData.SetBackprint and its result is returned unchanged.
        /// </summary>
        bool IFujiPicPro.SetBackprint(Guid minilabId, Guid? guid)
        {
            return BackPrintData.SetBackprint(minilabId, guid);
        }

        bool IFujiPicPro.SetOrderFolder(Guid minilabId, string orderfolder)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                FujiPicPro entFujiPicPro = db.FujiPicProes.Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (entFujiPicPro != null)
                {
                    entFujiPicPro.Orderfolder = orderfolder;
                    return MinilabData.SaveEntitities(db);
                }
            }
            return false;
        }

        bool IFujiPicPro.SetImageFolder(Guid minilabId, string imagefolder)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                FujiPicPro entFujiPicPro = db.FujiPicProes.Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (entFujiPicPro != null)
                {
                    entFujiPicPro.Imagefolder = imagefolder;
                    return MinilabData.SaveEntitities(db);
                }
            }
            return false;
        }

        bool IFujiPicPro.SetMergeFolder(Guid minilabId, string mergefolder)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                FujiPicPro entFujiPicPro = db.FujiPicProes.Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (entFujiPicPro != null)
                {
                    entFujiPicPro.Mergefolder = mergefolder;
                    return MinilabData.SaveEntitities(db);
                }
            }
            return false;
        }

        /// <summary>
        /// The Guid parameter is named minilabname but is matched against MinilabId, the same key
        /// the other setters use.
        /// </summary>
        bool IFujiPicPro.SetTempFolder(Guid minilabname, string tempFolder)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                FujiPicPro entFujiPicPro = db.FujiPicProes.Where(p => p.MinilabId == minilabname).FirstOrDefault();
                if (entFujiPicPro != null)
                {
                    entFujiPicPro.TempFolder = tempFolder;
                    return MinilabData.SaveEntitities(db);
                }
            }
            return false;
        }

        bool IFujiPicPro.SetVersion(Guid minilabname, string version)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                FujiPicPro entFujiPicPro = db.FujiPicProes.Where(p => p.MinilabId == minilabname).FirstOrDefault();
                if (entFujiPicPro != null)
                {
                    entFujiPicPro.Version = version;
                    return MinilabData.SaveEntitities(db);
                }
            }
            return false;
        }

        /// <summary>
        /// Public, and it loads the Minilab row directly, so it works even when the minilab has no
        /// FujiPicProes row. Returns false for an unknown id; otherwise returns the save result.
        /// </summary>
        public bool SetRelease(Guid minilabname, bool release)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                Minilab entMinilab = db.Minilabs.Where(p => p.MinilabId == minilabname).FirstOrDefault();
                if (entMinilab == null)
                    return false;

                // True sets ReleaseMode through MinilabData.SetOption and false clears it through
                // RemoveOption. Either change is then saved below.
                if (release)
                {
                    MinilabData.SetOption(entMinilab, OMInterfaces.Enums.MinilabOption.ReleaseMode);
                }
                else
                {
                    MinilabData.RemoveOption(entMinilab, OMInterfaces.Enums.MinilabOption.ReleaseMode);
                }

                return MinilabData.SaveEntitities(db);
            }
        }

    }
}
