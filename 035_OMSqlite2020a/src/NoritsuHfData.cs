/*
 * Reads and writes the hot-folder settings stored per minilab in a NoritsuHF row, which most
 * methods look up by minilab name in a fresh OM2020Entities context. The three settings readers
 * copy fields from that row and its Minilab into a NoritsuHfSettings and throw when no row
 * matches. The setters take DbLocker.Locker, change one field, and return
 * MinilabData.SaveEntitities' result, or false when no row matches. Paper widths are
 * NoritsuHFWidth rows under a NoritsuHFSurface keyed by minilab and surface. GetNoritsuPaperLists
 * flags which known widths are stored, and SetNhfPaperLists makes the stored set match a given
 * list.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;

namespace OMSqlite2020a
{
    /// <summary>
    /// Every member implements INoritsuHotFolder explicitly, so callers reach them only through
    /// that interface.
    /// </summary>
    public class NoritsuHfData : INoritsuHotFolder
    {
        NoritsuHfSettings INoritsuHotFolder.NoritsuHFAllSettings(string minilabname)
        {
            {
                using (var context = new OM2020Entities())
                {
                    // FirstOrDefault takes one row when several share the name, and gives null
                    // when none does, which leads to the exception below.
                    var query = context.NoritsuHFs.FirstOrDefault(p => p.Minilab.Name == minilabname);
                    {
                        if (query == null)
                        {
                            throw new Exception("Invalid name:" + minilabname + " ");
                        }
                        // Backprint id and max file size come from the Minilab row, the rest from
                        // NoritsuHF; a null Fitting stays null instead of being cast to an enum
                        // value.
                        return new NoritsuHfSettings()
                        {
                            backprintid = query.Minilab.Backprint_id,
                            border = query.Border,
                            cmsflag = query.CmsFlag,
                            deleteimage = query.DeleteImage,
                            noritsuPageFitting =
                                query.Fitting == null ? null : (NoritsuPageFitting?)query.Fitting,
                            maxFileSize = query.Minilab.MaxFileSize,
                            TriggerTxt = MinilabData.HasOption(query.Minilab, MinilabOption.AllMediaCodes),
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as the synchronous reader, with the lookup awaited through Entity
        /// Framework's FirstOrDefaultAsync; the using block keeps the context open until the await
        /// completes.
        /// </summary>
        async Task<NoritsuHfSettings> INoritsuHotFolder.NoritsuHFAllSettingsAsync(string minilabname)
        {
            {
                using (var context = new OM2020Entities())
                {
                    var query = await context.NoritsuHFs.FirstOrDefaultAsync(p => p.Minilab.Name == minilabname);
                    {
                        if (query == null)
                        {
                            throw new Exception("Invalid name:" + minilabname + " ");
                        }
                        return new NoritsuHfSettings()
                        {
                            backprintid = query.Minilab.Backprint_id,
                            border = query.Border,
                            cmsflag = query.CmsFlag,
                            deleteimage = query.DeleteImage,
                            noritsuPageFitting =
                                query.Fitting == null ? null : (NoritsuPageFitting?)query.Fitting,
                            maxFileSize = query.Minilab.MaxFileSize,
                            TriggerTxt = MinilabData.HasOption(query.Minilab, MinilabOption.AllMediaCodes),
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Finds the row by MinilabId rather than by name, and the exception message carries no
        /// identifier.
        /// </summary>
        async Task<NoritsuHfSettings> INoritsuHotFolder.NoritsuHFAllSettingsAsync(Guid minilabId)
        {
            {
                using (var context = new OM2020Entities())
                {
                    var query = await context.NoritsuHFs.FirstOrDefaultAsync(p => p.Minilab.MinilabId == minilabId);
                    {
                        if (query == null)
                        {
                            throw new Exception("Invalid minilab");
                        }
                        return new NoritsuHfSettings()
                        {
                            backprintid = query.Minilab.Backprint_id,
                            border = query.Border,
                            cmsflag = query.CmsFlag,
                            deleteimage = query.DeleteImage,
                            noritsuPageFitting =
                                query.Fitting == null ? null : (NoritsuPageFitting?)query.Fitting,
                            maxFileSize = query.Minilab.MaxFileSize,
                            TriggerTxt =
                                MinilabData.HasOption(query.Minilab, MinilabOption.AllMediaCodes),
                        };
                    }
                }
            }
        }

        /// <summary>
        /// The decimal is converted to double for the Border column, so 3.5m is stored as 3.5, and
        /// null clears the border.
        /// </summary>
        bool INoritsuHotFolder.SetBorder(string minilabname, decimal? border)
        {
            lock (DbLocker.Locker)
            {
                using (var context = new OM2020Entities())
                {
                    var query = context.NoritsuHFs.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                    if (query != null)
                    {
                        var item = query;
                        item.Border = border == null ? (double?)null : (double)border;
                        return MinilabData.SaveEntitities(context);
                    }
                }
                // Reached only when no NoritsuHF row has this minilab name, so nothing is saved.
                return false;
            }
        }

        /// <summary>
        /// This overload stores the double as given, with null clearing the border.
        /// </summary>
        bool INoritsuHotFolder.SetBorder(string minilabname, double? border)
        {
            lock (DbLocker.Locker)
            {
                using (var context = new OM2020Entities())
                {
                    var query = context.NoritsuHFs.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                    if (query != null)
                    {
                        query.Border = border;
                        return MinilabData.SaveEntitities(context);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Builds one entry per value of MinilabInterfaces.Widths(), in that order, all unselected,
        /// in a new array on each call.
        /// </summary>
        private NoritsuHfPaperList[] WidthsList()
        {
            var result = new List<NoritsuHfPaperList>();
            foreach (var item in MinilabInterfaces.Widths())
            {
                result.Add(new NoritsuHfPaperList()
                {
                    IsSelected = false,
                    Width = item,
                });
            }
            return result.ToArray();
        }

        /// <summary>
        /// Widths stored for the minilab but absent from MinilabInterfaces.Widths() never appear in
        /// the result.
        /// </summary>
        NoritsuHfPaperList[] INoritsuHotFolder.GetNoritsuPaperLists(string minilabname, int surface)
        {
            var result = WidthsList();

            using (var context = new OM2020Entities())
            {
                foreach (var item in result)
                {
                    // Runs one Any query per known width, all in the same context, matching
                    // minilab name, surface and width.
                    bool isSelected = context.NoritsuHFWidths
                        .Where(p => p.NoritsuHFSurface.NoritsuHF.Minilab.Name == minilabname
                        && p.NoritsuHFSurface.Surface == surface
                        && p.Width == item.Width).Any();
                    item.IsSelected = isSelected;
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the checked paper sizes for this Minilab/surface.
        /// </summary>
        bool INoritsuHotFolder.SetNhfPaperLists(string minilabname, byte surface, int surfaceName, List<int> nhfPaperLists)
        {
            // Under the shared lock, the whole change is saved once at the end: unlisted widths
            // are removed, listed ones are reused or added, and all of them are tied to the
            // surface row.
            lock (DbLocker.Locker)
            {
                using (var context = new OM2020Entities())
                {
                    // An unknown name yields Guid.Empty, and the lookups that follow filter on
                    // that value.
                    var minilabId = context.Minilabs.Where(p => p.Name == minilabname)
                        .Select(p => p.MinilabId).FirstOrDefault();

                    Guid Surface_id;
                    var Surface = context.NoritsuHFSurfaces
                        .Where(p => p.MinilabId == minilabId && p.Surface == surface)
                        .FirstOrDefault();
                    if (Surface != null)
                    {
                        // An existing surface with an empty list is removed and saved at once, and
                        // the method returns before either width loop runs.
                        if (nhfPaperLists.Count == 0)
                        {
                            context.NoritsuHFSurfaces.Remove(Surface);
                            return MinilabData.SaveEntitities(context);
                        }

                        Surface_id = Surface.Id;
                    }
                    else
                    {
                        // A missing surface is created even when the list is empty, so an empty
                        // list for a new surface saves a surface with no widths.
                        var item = new NoritsuHFSurface();
                        item.Id = Guid.NewGuid();
                        item.MinilabId = minilabId;
                        item.Surface = surface;
                        context.NoritsuHFSurfaces.Add(item);
                        Surface_id = item.Id;
                    }

                    // Width is cast to int before the comparison, so a stored 152 is kept when the
                    // list holds 152 and is removed otherwise.
                    foreach (var item in context.NoritsuHFWidths
                        .Where(p => p.NoritsuHFSurface.MinilabId == minilabId
                        && p.NoritsuHFSurface.Surface == surface))
                    {
                        var width = (int)item.Width;
                        if (!nhfPaperLists.Contains(width))
                        {
                            context.NoritsuHFWidths.Remove(item);
                        }
                    }
                    foreach (var agfaPaperList in nhfPaperLists)
                    {
                        // Each lookup reads the database, not rows added earlier in this loop, so
                        // a width listed twice yields two new rows.
                        var item = context.NoritsuHFWidths
                        .Where(p => p.NoritsuHFSurface.MinilabId == minilabId
                        && p.NoritsuHFSurface.Surface == surface
                        && p.Width == agfaPaperList).FirstOrDefault();
                        NoritsuHFWidth query;
                        if (item == null)
                        {
                            query = new NoritsuHFWidth();
                            query.Id = Guid.NewGuid();
                            context.NoritsuHFWidths.Add(query);
                        }
                        else
                        {
                            query = item;
                        }

                        // Surface_id is either the existing surface's id or the Guid assigned to
                        // the new surface above, which is added in this same save.
                        query.Width = agfaPaperList;
                        query.Surface_id = Surface_id;
                    }
                    return MinilabData.SaveEntitities(context);
                }
            }
        }

        /// <summary>
        /// Passes both arguments unchanged to BackPrintData.SetBackprint and returns its result.
        /// </summary>
        bool INoritsuHotFolder.SetBackprint(Guid minilabname, Guid? guid)
        {
            return BackPrintData.SetBackprint(minilabname, guid);
        }

        /// <summary>
        /// The enum is stored as its byte value, which the settings readers cast back to
        /// NoritsuPageFitting.
        /// </summary>
        bool INoritsuHotFolder.SetFitting(string minilabname, NoritsuPageFitting noritsuPageFitting)
        {
            lock (DbLocker.Locker)
            {
                using (var context = new OM2020Entities())
                {
                    var query = context.NoritsuHFs.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                    if (query != null)
                    {
                        var item = query;
                        item.Fitting = (byte)noritsuPageFitting;
                        return MinilabData.SaveEntitities(context);
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the Surface column of the NoritsuHF row found by name, and returns false when
        /// there is none.
        /// </summary>
        bool INoritsuHotFolder.SetSurface(string minilabname, byte surface)
        {
            lock (DbLocker.Locker)
            {
                using (var context = new OM2020Entities())
                {
                    var query = context.NoritsuHFs.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                    if (query != null)
                    {
                        var item = query;
                        item.Surface = surface;
                        return MinilabData.SaveEntitities(context);
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// item picks the column, either exactly "CMSFlag" or "DeleteImage", and CmsFlag is the new
        /// value for both columns.
        /// </summary>
        bool INoritsuHotFolder.SetBool(string item, string minilabname, bool CmsFlag)
        {
            lock (DbLocker.Locker)
            {
                using (var context = new OM2020Entities())
                {
                    var query = context.NoritsuHFs.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                    if (query == null)
                    {
                        // With no row yet, one is created through AddData with this value as
                        // CmsFlag whatever item says, DeleteImage false, Fitting 0 and the
                        // minilab's Backprint_id set to null.
                        AddData(minilabname, null, CmsFlag, false, 0);
                    }
                    else
                    {
                        if (item == "CMSFlag" && CmsFlag != query.CmsFlag)
                        {
                            query.CmsFlag = CmsFlag;
                        }
                        else if (item == "DeleteImage" && CmsFlag != query.DeleteImage)
                        {
                            query.DeleteImage = CmsFlag;
                        }
                        else
                        {
                            // An unknown item, or a value already stored, returns false without
                            // saving: "DeleteImage" with true when DeleteImage is already true
                            // ends here.
                            return false;
                        }
                        return MinilabData.SaveEntitities(context);
                    }
                    // Only the AddData branch reaches this line, so the method returns false
                    // whatever that save returned.
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a NoritsuHF row with both flags off and no fitting, and sets the minilab's
        /// Backprint_id to Guid.Empty, all in one save under the shared lock.
        /// </summary>
        internal static bool AddData(string minilabname)
        {
            lock (DbLocker.Locker)
            {
                using (var context = new OM2020Entities())
                {
                    var minilab = context.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                    // An unknown name gives MinilabId Guid.Empty instead of an exception, and no
                    // Backprint_id is changed.
                    var minilabId = minilab?.MinilabId ?? Guid.Empty;
                    var query = new NoritsuHF();
                    if (minilab != null) minilab.Backprint_id = Guid.Empty;
                    query.CmsFlag = false;
                    query.DeleteImage = false;
                    query.Fitting = null;
                    query.MinilabId = minilabId;
                    context.NoritsuHFs.Add(query);
                    return MinilabData.SaveEntitities(context);
                }
            }
        }

        /// <summary>
        /// Takes no lock of its own; SetBool calls it while already holding DbLocker.Locker.
        /// </summary>
        internal static bool AddData(string minilabname, Guid? backprintID, bool cmsflag, bool deleteimage, byte fitting)
        {
            using (var context = new OM2020Entities())
            {
                var minilab = context.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                var minilabId = minilab?.MinilabId ?? Guid.Empty;
                var query = new NoritsuHF();
                if (minilab != null) minilab.Backprint_id = backprintID;
                query.CmsFlag = cmsflag;
                query.DeleteImage = deleteimage;
                // Unlike the one-argument overload, Fitting is always set here, so 0 is stored
                // rather than null, while backprintID may be null.
                query.Fitting = (byte)fitting;
                query.MinilabId = minilabId;
                context.NoritsuHFs.Add(query);
                return MinilabData.SaveEntitities(context);
            }
        }
    }
}
