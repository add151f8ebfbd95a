/*
 * Loads and updates the Fuji job settings of a minilab identified by its Guid. All members are
 * explicit IFujiJobData implementations, so callers reach them only through that interface. The
 * reader combines columns of the FujiJob row with fields of the related Minilab into a
 * FujiJobSettings object and maps null enum and option columns to defaults. Each setter opens its
 * own OM2020Entities context, changes one column of the first matching FujiJob row and saves
 * through MinilabData.SaveEntitities.
 */
using System;
using System.Data.Entity;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces.MinilabInterfaces;
using Notify;
using OMInterfaces;
using OMInterfaces.Enums;
using System.Dynamic;

namespace OMSqlite2020a
{
    /// <summary>
    /// Fuji job minilab settings
    /// </summary>
    public class FujiJobData : IFujiJobData
    {
        /// <summary>
        /// Get all Fuji setttings for a minilab
        /// </summary>
        /// <param name="minilabId">The id of the minilab</param>
        /// <returns>The settings, or null if the minilab has none</returns>
        async Task<FujiJobSettings> IFujiJobData.FujiJobAllSettings(Guid minilabId)
        {
            // The result object is created up front but is returned only when a row is found;
            // otherwise the method returns null.
            FujiJobSettings rs = new FujiJobSettings();
            using (OM2020Entities pitem = new OM2020Entities())
            {
                // The query is awaited inside the using block, so the context is still open when
                // the Minilab properties below are read.
                FujiJob ml = await
                    pitem.FujiJobs
                    .Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefaultAsync();
                if (ml != null)
                {
                    rs.Name = ml.Minilab.Name;
                    rs.backprintid = ml.Minilab.Backprint_id;
                    rs.surface = ml.Surface;
                    rs.printer = ml.Printer;

                    rs.autocorrect = ml.AutoCorrect;

                    rs.formatLocation = ml.FormatLocation;

                    rs.cd = ml.Cd;
                    rs.cDStagingFolder = ml.CDStagingFolder;
                    rs.maxImageSize = ml.Minilab.MaxFileSize;
                    rs.clearFolders = ml.Minilab.ClearOutput;
                    rs.imageFolder = ml.ImageFolder;
                    // A null IndexEnum maps to OrderIndexEnum.Default. Otherwise the stored number
                    // is cast directly, so a value with no matching enum member passes through
                    // unchanged.
                    if (ml.Minilab.IndexEnum != null) rs.IndexPrintEnum = (OrderIndexEnum)ml.Minilab.IndexEnum;
                    else rs.IndexPrintEnum = OrderIndexEnum.Default;

                    // splitJobs is true only when Options is not null and has the MergeFiles bit
                    // set. For example, Options holding MergeFiles together with other bits still
                    // gives true.
                    if (ml.Minilab.Options != null) rs.splitJobs = ((MinilabOption)ml.Minilab.Options).HasFlag(MinilabOption.MergeFiles);
                    else rs.splitJobs = false;

                    return rs;
                }
            }
            return null;
        }

        /// <summary>
        /// write the backprint attribute
        /// </summary>
        /// <param name="minilabname">name of minilab</param>
        /// <param name="guid">guid to identify backprint record</param>
        /// <returns>Success</returns>
        bool IFujiJobData.SetBackprint(Guid minilabname, Guid? guid)
        {
            // Forwards both Guids unchanged to BackPrintData.SetBackprint.
            return BackPrintData.SetBackprint(minilabname, guid);
        }

        bool IFujiJobData.SetSurface(Guid minilabId, string surface)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                // This lookup filters on the FujiJob's own MinilabId column, whereas the reader
                // and SetPrinter filter through Minilab.MinilabId.
                FujiJob c8 = pitem.FujiJobs
                    .Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (c8 != null)
                {
                    c8.Surface = surface;

                    // Returns the save result, or false below when no FujiJob row matches.
                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
        bool IFujiJobData.SetPrinter(Guid minilabId, string printer)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiJob c8 = pitem.FujiJobs
                    .Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefault();
                if (c8 != null)
                {
                    c8.Printer = printer;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
        /// <summary>
        /// set the autocorrect attribute
        /// </summary>
        /// <param name="minilabId">id of minilab</param>
        /// <param name="autocorrect">Autocorrect - done in workstation</param>
        /// <returns>Success</returns>
        bool IFujiJobData.SetAutocorrect(Guid minilabId, bool? autocorrect)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiJob c8 = pitem.FujiJobs
                    .Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (c8 != null)
                {
                    // A null autocorrect is stored as null, and FujiJobAllSettings passes it back
                    // unchanged.
                    c8.AutoCorrect = autocorrect;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
        bool IFujiJobData.SetFormatLocation(Guid minilabId, string formatLocation)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiJob c8 = pitem.FujiJobs
                    .Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (c8 != null)
                {

                    c8.FormatLocation = formatLocation;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
        bool IFujiJobData.SetImageFolder(Guid minilabId, string formatLocation)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiJob c8 = pitem.FujiJobs
                    .Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (c8 != null)
                {

                    // The formatLocation argument is written to the ImageFolder column, which the
                    // reader returns as imageFolder.
                    c8.ImageFolder = formatLocation;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }

        bool IFujiJobData.SetCD(Guid minilabId, bool? cd)
        {
            using(OM2020Entities pitem = new OM2020Entities())
            {
                FujiJob c8 = pitem.FujiJobs
                    .Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if(c8 != null)
                {
                    // Cd is nullable, so passing null clears the setting; the reader returns it as
                    // cd.
                    c8.Cd = cd;

                    return MinilabData.SaveEntitities(pitem);
                }
            }

            return false;
        }

        bool IFujiJobData.SetCdStagingFolder(Guid minilabId, string cDStagingFolder)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiJob c8 = pitem.FujiJobs
                    .Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (c8 != null)
                {
                    // The staging folder is read back by FujiJobAllSettings as cDStagingFolder.
                    c8.CDStagingFolder = cDStagingFolder;

                    MinilabData.SaveEntitities(pitem);
                }
            }

            return true;
        }
    }
}
