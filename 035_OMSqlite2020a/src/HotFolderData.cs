/*
 * Maps a minilab's HotFolders row, plus parts of its Minilab row, to and from HotFolderOptions
 * through Entity Framework, with a fresh OM2020Entities context per call. The two read methods do
 * the same mapping, one blocking and one awaiting the query. They turn nullable byte columns into
 * enums or booleans with the private Convert helpers, and option flags into Crop and Trigger via
 * MinilabData.HasOption. Writes find the row by minilab name rather than id: SaveOption changes
 * one HotFolders column chosen by a one-letter code, and SaveDpi sets PrintDpi on the Minilab.
 */
using System.Linq;
using System.Data.Entity;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class HotFolderData : IHotFolder
    {
        HotFolderOptions IHotFolder.HotFolderAllSettings(Guid minilabId)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                // Matches through the Minilab navigation, so the row is found by its minilab's id.
                // Returns null when none exists.
                var result = db.HotFolders.Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefault();

                if (result != null)
                {
                    // The options are filled inside the using block, while the context that loaded
                    // result and its Minilab is still open.
                    HotFolderOptions options = new HotFolderOptions();
                    options.MinilabName = result.Minilab.Name;
                    options.AlphaNumeric = result.AlphaNumeric.Value;
                    options.OrderNumber = ConvertFolderFile(result.OrderNumber);
                    options.AddCustomer = ConvertBool(result.Customer);
                    options.Product = ConvertFolderFile(result.Product);
                    options.AddOrderOptions = ConvertBool(result.OrderOptions);
                    options.Quantity = ConvertQty(result.Quantity);
                    options.MaxImageSize = result.Minilab.MaxFileSize;
                    // When PrintDpi is null, Dpi keeps the HotFolderOptions default; otherwise the
                    // value is narrowed to short.
                    if (result.Minilab.PrintDpi != null)
                        options.Dpi = (short)result.Minilab.PrintDpi;

                    // Crop mirrors the minilab's CropWithFlexbit flag, and Trigger mirrors its
                    // EnableHotFolderTrigger flag.
                    if(MinilabData.HasOption(result.Minilab, OMInterfaces.Enums.MinilabOption.CropWithFlexbit))
                    {
                        options.Crop = true;
                    }
                    else
                    {
                        options.Crop = false;
                    }

                    options.Trigger = MinilabData.HasOption(result.Minilab, OMInterfaces.Enums.MinilabOption.EnableHotFolderTrigger);

                    return options;
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the same field mapping as HotFolderAllSettings, so both return equal options for
        /// the same row. Only the query is awaited.
        /// </summary>
        async Task<HotFolderOptions> IHotFolder.HotFolderAllSettingsAsync(Guid minilabId)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                var result = await db.HotFolders.Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefaultAsync();

                if (result != null)
                {
                    HotFolderOptions options = new HotFolderOptions();
                    options.MinilabName = result.Minilab.Name;
                    options.AlphaNumeric = result.AlphaNumeric.Value;
                    options.OrderNumber = ConvertFolderFile(result.OrderNumber);
                    options.AddCustomer = ConvertBool(result.Customer);
                    options.Product = ConvertFolderFile(result.Product);
                    options.AddOrderOptions = ConvertBool(result.OrderOptions);
                    options.Quantity = ConvertQty(result.Quantity);
                    options.MaxImageSize = result.Minilab.MaxFileSize;
                    if (result.Minilab.PrintDpi != null)
                        options.Dpi = (short)result.Minilab.PrintDpi;

                    if(MinilabData.HasOption(result.Minilab, OMInterfaces.Enums.MinilabOption.CropWithFlexbit))
                    {
                        options.Crop = true;
                    }
                    else
                    {
                        options.Crop = false;
                    }

                    options.Trigger = MinilabData.HasOption(result.Minilab, OMInterfaces.Enums.MinilabOption.EnableHotFolderTrigger);

                    return options;
                }
                return null;
            }
        }

        Dictionary<Guid, string> IHotFolder.HotFolderDictionary()
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                try
                {
                    // ToDictionary throws on a duplicate MinilabId. That error, like any database
                    // error, is logged and turned into a null result, so callers get either the
                    // full map or null.
                    var myList = db.HotFolders.ToDictionary(entHotFolder => entHotFolder.MinilabId, entHotFolder => entHotFolder.Minilab.Name);
                    return myList;
                }
                catch (Exception e)
                {
                    Notify.MessageLog.MessageLogInstance.AddMessage(e, "Database error");
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns false without saving for an unknown name or an unknown option code. The value is
        /// unboxed straight to the column type, so q, n and p need a boxed byte, and a, c and o
        /// need a boxed bool or null. Any other boxed type throws InvalidCastException.
        /// </summary>
        bool IHotFolder.SaveOption(string minilabname, string option, Object value)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                var entHotFolder = db.HotFolders.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if(entHotFolder != null)
                {
                    switch (option)
                    {
                        case "q":
                            entHotFolder.Quantity = (byte)value;
                            break;
                        case "a":
                            entHotFolder.AlphaNumeric = (bool?)value;
                            break;
                        case "n":
                            entHotFolder.OrderNumber = (byte)value;
                            break;
                        case "p":
                            entHotFolder.Product = (byte)value;
                            break;
                        case "c":
                            // Customer and OrderOptions are stored as bytes. True writes 1, while
                            // false and null both write 0, which ConvertBool reads back as false.
                            if ((bool?)value == true)
                            {
                                entHotFolder.Customer = 1;
                            }
                            else
                            {
                                entHotFolder.Customer = 0;
                            }
                            break;
                        case "o":
                            if ((bool?)value == true)
                            {
                                entHotFolder.OrderOptions = 1;
                            }
                            else
                            {
                                entHotFolder.OrderOptions = 0;
                            }
                            break;
                        default:
                            return false;
                    }

                    return MinilabData.SaveEntitities(db);
                }
                return false;
            }
        }
        /// <summary>
        /// PrintDpi is stored on the Minilab row, so this works for a minilab without a HotFolders
        /// row. A null dpi clears it.
        /// </summary>
        bool IHotFolder.SaveDpi(string minilabname, short? dpi)
        {
            using (OM2020Entities db = new OM2020Entities())
            {
                var entMinilab = db.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                if (entMinilab != null)
                {
                    entMinilab.PrintDpi = dpi;

                    return MinilabData.SaveEntitities(db);
                }
                return false;
            }
        }

        /// <summary>
        /// A null column maps to the enum member with value 0. For example, null gives
        /// (FolderFile)0 and 2 gives (FolderFile)2; values are not checked against the defined
        /// members.
        /// </summary>
        private static HotFolderOptions.FolderFile ConvertFolderFile(byte? inp)
        {
            return inp != null ? (HotFolderOptions.FolderFile)inp : (HotFolderOptions.FolderFile)0;
        }

        private static HotFolderOptions.FolderFileQty ConvertQty(byte? inp)
        {
            return inp != null ? (HotFolderOptions.FolderFileQty)inp : (HotFolderOptions.FolderFileQty)0;
        }

        /// <summary>
        /// Any nonzero byte counts as true: null and 0 give false, while 1 or 5 give true.
        /// </summary>
        private static bool ConvertBool(byte? inp)
        {
            return inp != null && inp > 0;
        }

    }
}
