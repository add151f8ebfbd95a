/*
 * Reads and writes Fuji Pic minilab settings by minilab Guid, through explicit IFujiPic
 * implementations. The reader merges FujiPic columns with fields of the related Minilab. It
 * includes a three-state autocorrect value that is decoded from two option flags on the Minilab,
 * and SetAutocorrect maintains those flags. Each setter opens its own context and saves through
 * MinilabData.SaveEntitities.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces.MinilabInterfaces;
using Notify;
using OMInterfaces;
using OMInterfaces.Enums;

namespace OMSqlite2020a
{
    /// <summary>
    /// Fuji Pic minilab settings
    /// </summary>
    public class FujiPicData : IFujiPic
    {
        /// <summary>
        /// If loading throws, the exception is logged as a database error and the method returns
        /// null. That is the same result as when no row matches.
        /// </summary>
        async Task<FujiPicSettings> IFujiPic.FujiPicAllSettings(Guid minilabId)
        {
            FujiPicSettings rs = new FujiPicSettings();
            using (OM2020Entities pitem = new OM2020Entities())
            {
                try
                {
                    FujiPic ml = await pitem.FujiPics.Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefaultAsync();
                    if (ml != null)
                    {
                        // Autocorrect is decoded from Options: null Options or neither flag gives
                        // null, AutoCorrectOff gives false, and AutoCorrectOn gives true. Off is
                        // tested first, so if both flags were set the result would be false.
                        if (ml.Minilab.Options == null) rs.autocorrect = null;
                        else if (MinilabData.HasOption(ml.Minilab, MinilabOption.AutoCorrectOff)) rs.autocorrect = false;
                        else if (MinilabData.HasOption(ml.Minilab, MinilabOption.AutoCorrectOn)) rs.autocorrect = true;
                        else rs.autocorrect = null;

                        rs.Name = ml.Minilab.Name;
                        rs.maxImageSize = ml.Minilab.MaxFileSize;
                        rs.formatLocation = ml.Formatlocation;
                        rs.imagefolder = ml.Imagefolder;
                        rs.sparseoutput = ml.Sparseoutput;

                        // A null IndexEnum becomes OrderIndexEnum.Default.
                        if(ml.Minilab.IndexEnum != null) rs.IndexEnum = (OrderIndexEnum)ml.Minilab.IndexEnum;
                        else rs.IndexEnum = OrderIndexEnum.Default;

                        return rs;
                    }
                }
                catch (Exception eintit)
                {
                    Notify.MessageLog.MessageLogInstance.AddMessage(eintit, "Database error");
                }
            }
            return null;
        }

        /// <summary>
        /// Autocorrect is kept on the Minilab row, not on FujiPic, so this setter needs only the
        /// Minilab to exist.
        /// </summary>
        bool IFujiPic.SetAutocorrect(Guid minilabId, bool? autocorrect)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                Minilab ml = pitem.Minilabs.Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if(ml == null) return false;

                // Both flags are cleared first so that at most one remains. True then sets
                // AutoCorrectOn, false sets AutoCorrectOff, and null leaves neither, which the
                // reader maps back to null.
                MinilabData.RemoveOption(ml, MinilabOption.AutoCorrectOff);
                MinilabData.RemoveOption(ml, MinilabOption.AutoCorrectOn);
                if (autocorrect != null)
                {
                    if ((bool)autocorrect) MinilabData.SetOption(ml, MinilabOption.AutoCorrectOn);
                    else MinilabData.SetOption(ml, MinilabOption.AutoCorrectOff);
                }

                return MinilabData.SaveEntitities(pitem);
            }
        }

        bool IFujiPic.SetFormatLocation(Guid minilabId, string formatLocation)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiPic c8 = pitem.FujiPics
                    .Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefault();
                if (c8 != null)
                {

                    c8.Formatlocation = formatLocation;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }

        bool IFujiPic.SetSparseOutput(Guid minilabId, bool? kiosktype)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiPic c8 = pitem.FujiPics
                    .Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefault();
                if (c8 != null)
                {
                    // The kiosktype argument is written to the Sparseoutput column, which the
                    // reader returns as sparseoutput.
                    c8.Sparseoutput = kiosktype;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
    }
}
