/*
 * Reads and updates DP2 settings for a minilab found by Name, combining the Minilab row with the
 * DP2 row reached through its DP2.Minilab navigation. Each method opens its own OM2020Entities
 * context. Setters change one field and return the result of MinilabData.SaveEntitities, or false
 * when no matching row exists. The customer name is kept in the minilab's IpAddress column, and
 * the relative-path setting as a MinilabOption flag.
 */
using Notify;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Linq;

namespace OMSqlite2020a
{
    public class Dp2Data : IDp2
    {
        /// <summary>
        /// Fills every out parameter and returns true only when both the minilab and its DP2 row
        /// are found. A missing DP2 row is logged, and like any caught exception it ends in the
        /// defaults at the bottom with a false result.
        /// </summary>
        public bool Dp2AllSettings(string minilabname, out string outputFolder, out string imageFolder, out bool autoPrint, out double? maxSize, out bool relativePath, out string customerName)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                try
                {
                    Minilab minilab = entities.Minilabs.Where(
                        p => p.Name == minilabname)
                                .FirstOrDefault();
                    // relativePath mirrors the RelativeOutputPath option flag, the same flag that
                    // SetRelativePath sets and clears.
                    if (MinilabData.HasOption(minilab,
                            OMInterfaces.Enums.MinilabOption.RelativeOutputPath))
                    {
                        relativePath = true;
                    }
                    else
                    {
                        relativePath = false;
                    }
                    outputFolder = minilab.OutputFolder;
                    DP2 dp2 = entities.DP2.Where
                            (p => p.Minilab.Name == minilabname).FirstOrDefault();
                    if (dp2 != null)
                    {
                        // The size limit is read through dp2.Minilab; maxSize stays null when that
                        // minilab has no MaxFileSize.
                        if (dp2.Minilab.MaxFileSize.HasValue)
                        {
                            maxSize = dp2.Minilab.MaxFileSize.Value;
                        }
                        else
                        {
                            maxSize = default(double?);
                        }

                        // Autoprint is stored as a number and only 1 means on. A value of 0, null
                        // or anything else, such as 2, reads as false.
                        if (dp2.Autoprint.HasValue && dp2.Autoprint.Value == 1)
                        {
                            autoPrint = true;
                        }
                        else
                        {
                            autoPrint = false;
                        }
                        imageFolder = dp2.ImageFolder;
                        // customerName is read from IpAddress, the column that SetCustomerName
                        // writes.
                        customerName = minilab.IpAddress;
                        return true;
                    }
                    else
                    {
                        MessageLog.MessageLogInstance.AddMessage("Misiing item", 
                            "Database error", true);
                    }
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                }
            }
            // Shared failure exit. Out parameters must be assigned on every path, so these
            // defaults cover both the logged missing-row case and the catch.
            imageFolder = null;
            outputFolder = null;
            autoPrint = false;
            maxSize = default(double?);
            relativePath = false;
            customerName = null;
            return false;
        }

        /// <summary>
        /// Writes the minilab's OutputFolder, which Dp2AllSettings returns as outputFolder. Returns
        /// false without saving when no minilab has the name.
        /// </summary>
        public bool SetFolder(string minilabName, string folder)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                Minilab minilab = entities.Minilabs.Where(p => p.Name == minilabName).FirstOrDefault();
                if (minilab != null)
                {
                    minilab.OutputFolder = folder;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps at most 15 characters, so a 20-character name is stored as its first 15. The save
        /// runs whether or not a minilab matched, and its result is returned.
        /// </summary>
        public bool SetCustomerName(string minilabName, string customerName)
        {
            if (customerName.Length > 15)
            {
                customerName = customerName.Substring(0, 15);
            }
            using (OM2020Entities entities = new OM2020Entities())
            {
                Minilab minilab = entities.Minilabs.Where(p => p.Name == minilabName).FirstOrDefault();
                if (minilab != null)
                {
                    minilab.IpAddress = customerName;
                }
                return MinilabData.SaveEntitities(entities);
            }
        }

        /// <summary>
        /// Returns null both when no DP2 row matches and when the row's ImageFolder is itself null.
        /// </summary>
        public string GetImageFolder(string minilabName)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                DP2 dp2 = entities.DP2.Where(p => p.Minilab.Name == minilabName).FirstOrDefault();
                if (dp2 != null)
                {
                    return dp2.ImageFolder;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores true as 1 and false as 0, the values Dp2AllSettings maps back, so a round trip
        /// returns the same bool.
        /// </summary>
        public bool SetAutoprint(string minilabName, bool autoPrint)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                DP2 dp2 = entities.DP2.Where(p => p.Minilab.Name == minilabName).FirstOrDefault();
                if (dp2 != null)
                {
                    if (autoPrint)
                    {
                        dp2.Autoprint = 1;
                    }
                    else
                    {
                        dp2.Autoprint = 0;
                    }
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        public bool SetImageFolder(string minilabName, string imageFolder)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                DP2 dp2 = entities.DP2.Where(p => p.Minilab.Name == minilabName).FirstOrDefault();
                if (dp2 != null)
                {
                    dp2.ImageFolder = imageFolder;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        /// <summary>
        /// Adds or removes the RelativeOutputPath flag on the minilab through MinilabData, then
        /// saves. Returns false when no minilab has the name.
        /// </summary>
        public bool SetRelativePath(string minilabName, bool setting)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                Minilab minilab = 
                    entities.Minilabs.Where(
                        p => p.Name == minilabName).FirstOrDefault();
                if (minilab != null)
                {
                    if (setting)
                    {
                        MinilabData.SetOption(minilab,
                            OMInterfaces.Enums.MinilabOption.RelativeOutputPath);
                    }
                    else
                    {
                        MinilabData.RemoveOption(minilab,
                            OMInterfaces.Enums.MinilabOption.RelativeOutputPath);

                    }
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }
    }
}
