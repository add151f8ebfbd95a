/*
 * Reads and writes a minilab's PdfPress settings row, found by the minilab's name, through Entity
 * Framework. The synchronous and asynchronous readers copy the same fields into a new
 * PdfPressStoredData, add the backprint id and a collate flag taken from the related Minilab row,
 * and return null when no press row matches. SaveOption changes one named setting per call under
 * DbLocker.Locker, converting the loosely typed value for that setting, and reports the result of
 * MinilabData.SaveEntitities. Each call opens and disposes its own context.
 */
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class PdfPressData : IPdfPressData
    {
        /// <summary>
        /// Returns null rather than an empty settings object when no PdfPress row belongs to the
        /// named minilab; the object created up front is then discarded.
        /// </summary>
        PdfPressStoredData IPdfPressData.PdfPressAllSettings(string minilabname)
        {
            PdfPressStoredData settings = new PdfPressStoredData();
            using (OM2020Entities context = new OM2020Entities())
            {
                PdfPress press = context.PdfPresses.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (press != null)
                {
                    settings.AddBleed = press.AddBleed;
                    settings.Bleed = press.Bleed;
                    settings.CropBox = press.CropBox;
                    settings.CropMarks = press.CropMarks;
                    settings.Folders = press.Folders;
                    settings.Font = press.Font;
                    settings.HotFolderMinilabId = press.HotFolderMinilabId;
                    settings.HotFolderName = press.HotFolderName;
                    settings.MinilabId = press.MinilabId;
                    settings.SecurityOwner = press.SecurityOwner;
                    settings.SecurityUser = press.SecurityUser;
                    // The entity's SlugT value is copied into the Slug property.
                    settings.Slug = press.SlugT;
                    settings.Unit = press.Unit;
                    settings.SelectedBackprintId = press.Minilab.Backprint_id;
                    // Collate is true only when Options equals exactly 8; zero, any other number
                    // or a null Options all give false.
                    if (press.Minilab.Options.HasValue)
                    {
                        settings.Collate = press.Minilab.Options.Value == 8 ? true : false;
                    }
                    else
                    {
                        settings.Collate = false;
                    }
                    return settings;
                }
            }
            return null;
        }

        /// <summary>
        /// Performs the same copy as PdfPressAllSettings but awaits the press query; the Minilab
        /// fields are read afterwards while the context is still open.
        /// </summary>
        async Task<PdfPressStoredData> IPdfPressData.PdfPressAllSettingsAsync(string minilabname)
        {
            PdfPressStoredData settings = new PdfPressStoredData();
            using (OM2020Entities context = new OM2020Entities())
            {
                PdfPress press = await context.PdfPresses.Where(p => p.Minilab.Name == minilabname).FirstOrDefaultAsync();
                if (press != null)
                {
                    settings.AddBleed = press.AddBleed;
                    settings.Bleed = press.Bleed;
                    settings.CropBox = press.CropBox;
                    settings.CropMarks = press.CropMarks;
                    settings.Folders = press.Folders;
                    settings.Font = press.Font;
                    settings.HotFolderMinilabId = press.HotFolderMinilabId;
                    settings.HotFolderName = press.HotFolderName;
                    settings.MinilabId = press.MinilabId;
                    settings.SecurityOwner = press.SecurityOwner;
                    settings.SecurityUser = press.SecurityUser;
                    settings.Slug = press.SlugT;
                    settings.Unit = press.Unit;
                    settings.SelectedBackprintId = press.Minilab.Backprint_id;
                    if (press.Minilab.Options.HasValue)
                    {
                        settings.Collate = press.Minilab.Options.Value == 8 ? true : false;
                    }
                    else
                    {
                        settings.Collate = false;
                    }
                    return settings;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies one setting, named by option, to the named minilab's press row. Returns false
        /// when no press row matches or the option is not one of the cases below; otherwise returns
        /// the save result.
        /// </summary>
        bool IPdfPressData.SaveOption(string minilabname, string option, object value)
        {
            // Text that does not parse as a double becomes 0, e.g. "abc" gives 0 and "2.5" gives
            // 2.5 where the current culture uses a period.
            double ToDouble(object o)
            {
                double result;
                if (!double.TryParse(o.ToString(), out result))
                    return 0d;
                return result;
            }

            // Only text that bool.TryParse accepts, such as "True" or "false", can give true;
            // anything else becomes false.
            bool ToBool(object o)
            {
                bool result;
                if (!bool.TryParse(o.ToString(), out result))
                    return false;
                return result;
            }

            // A null or unparsable value becomes null, which clears the backprint link instead of
            // failing.
            Guid? ToGuid(object o)
            {
                if (o == null)
                    return null;
                Guid result;
                if (!Guid.TryParse(o.ToString(), out result))
                    return null;
                return result;
            }

            // Holding DbLocker.Locker makes this read, modify and save exclusive with any other
            // code that takes the same lock.
            lock (DbLocker.Locker)
            {
                using (OM2020Entities context = new OM2020Entities())
                {
                    PdfPress press = context.PdfPresses.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                    if (press != null)
                    {
                        switch (option)
                        {
                            case "AddBleed":
                                press.AddBleed = ToBool(value);
                                break;
                            case "BackPrintId":
                                // This changes the related Minilab row, which the same context
                                // saves along with the press row.
                                press.Minilab.Backprint_id = ToGuid(value);
                                break;
                            case "Bleed":
                                press.Bleed = ToDouble(value);
                                break;
                            case "CropBox":
                                press.CropBox = ToBool(value);
                                break;
                            case "CropMarks":
                                press.CropMarks = ToBool(value);
                                break;
                            case "SlugT":
                                press.SlugT = ToDouble(value);
                                break;
                            case "Unit":
                                // Unit, Collate and HotFolderName cast value directly, so a value
                                // of another type throws instead of falling back as the converters
                                // above do.
                                press.Unit = (string)value;
                                break;
                            case "Collate":
                                // Stores 8 for on and 0 for off, the values the readers test.
                                press.Minilab.Options = (bool)value ? 8 : 0;
                                break;
                            case "HotFolderName":
                                // Expects a pair of the hot folder's minilab id and its name; both
                                // columns are set together.
                                var v = (KeyValuePair<Guid, string>)value;
                                press.HotFolderName = v.Value;
                                press.HotFolderMinilabId = v.Key;
                                break;
                            default:
                                return false;
                        }
                        return MinilabData.SaveEntitities(context);
                    }
                }
                // Reached only when no press row matched the minilab name.
                return false;
            }
        }

    }
}
