/*
 * Reads D700 connector settings for one minilab, found by its Name in the OM2020Entities context.
 * Each method opens and disposes its own context, so calls share no state and can run in any
 * order. Option flags are stored as a nullable number on the minilab row. They are cast to
 * MinilabOption and tested bit by bit, and a null value means every flag is off. Exceptions are
 * caught and logged through MessageLog under "Database error" rather than passed to the caller.
 */
using Notify;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    /// <summary>
    /// Every member is an explicit implementation of ID700ConnectorData, so callers reach these
    /// methods only through a variable of that interface type, not through a D700ConnectorData
    /// variable.
    /// </summary>
    public class D700ConnectorData : ID700ConnectorData
    {
        /// <summary>
        /// Async variant that always returns a settings object. If reading fails partway, fields
        /// assigned before the failure keep their values and the rest keep whatever new
        /// SldConnectorSetting() gave them.
        /// </summary>
        async Task<SldConnectorSetting> ID700ConnectorData.D700ConnectorAllSettings(
            string minilabname)
        {
            SldConnectorSetting sldConnectorSetting = 
                new SldConnectorSetting();
            using (OM2020Entities entities = new OM2020Entities())
            {
                try
                {
                    Minilab minilab = await entities.Minilabs.
                        FirstOrDefaultAsync(p => p.Name == minilabname);

                    sldConnectorSetting.Folder = minilab.OutputFolder;
                    if (minilab.Options != null)
                    {
                        sldConnectorSetting.UseSurface =
                            ((OMInterfaces.Enums.MinilabOption)minilab.Options).HasFlag(
                                OMInterfaces.Enums.MinilabOption.UseSurface);

                        // HoldAutoprint is taken from the UseOrder flag, not from a flag of its
                        // own name. If Options holds only the UseOrder bit, UseSurface is false
                        // and HoldAutoprint is true.
                        sldConnectorSetting.HoldAutoprint =
                            ((OMInterfaces.Enums.MinilabOption)minilab.Options).HasFlag(
                                OMInterfaces.Enums.MinilabOption.UseOrder);
                    }
                    else
                    {
                        sldConnectorSetting.UseSurface = false;
                        sldConnectorSetting.HoldAutoprint = false;
                    }
                    sldConnectorSetting.IndexEnum = (OrderIndexEnum?)minilab.IndexEnum;

                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                }
            }            
            return sldConnectorSetting;
        }

        /// <summary>
        /// Synchronous variant that reports through out parameters. It returns true once all four
        /// values are read, and false after a logged exception.
        /// </summary>
        bool ID700ConnectorData.D700ConnectorAllSettings(string minilabname,
            out string folder, out bool useSurface, out OrderIndexEnum? indexEnum,
            out bool holdAutoprint)
        {
            try
            {
                using (OM2020Entities entities = new OM2020Entities())
                {
                    Minilab minilab = entities.Minilabs.
                        FirstOrDefault(p => p.Name == minilabname);

                    folder = minilab.OutputFolder;
                    if (minilab.Options != null)
                    {
                        useSurface = ((OMInterfaces.Enums.MinilabOption)minilab.Options).HasFlag(
                            OMInterfaces.Enums.MinilabOption.UseSurface);

                        holdAutoprint = ((OMInterfaces.Enums.MinilabOption)minilab.Options).HasFlag(
                            OMInterfaces.Enums.MinilabOption.UseOrder);
                    }
                    else
                    {
                        useSurface = false;
                        holdAutoprint = false;
                    }
                    indexEnum = (OrderIndexEnum?)minilab.IndexEnum;
                    return true;


                }

            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
            }

            // Reached only from the catch path. C# requires every out parameter to be assigned
            // before returning, so these defaults are set here.
            folder = null;
            useSurface = false;
            indexEnum = null;
            holdAutoprint = false;
            return false;
        }

        bool ID700ConnectorData.D700ConnectorSurfaces(
            string minilabName, out bool useSurface, 
            out IDictionary<string,string> surfaces)
        {
            try
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    Minilab minilab = ent.Minilabs.FirstOrDefault(
                        p => p.Name == minilabName);
                    // An unknown name is not treated as an exception here: control falls through
                    // to the fallback below, which returns false with surfaces null.
                    if (minilab != null)
                    {
                        if (minilab.Options != null)
                        {
                            useSurface = ((OMInterfaces.Enums.MinilabOption)minilab.
                                Options).HasFlag(OMInterfaces.Enums.MinilabOption.UseSurface);
                        }
                        else
                        {
                            useSurface = false;
                        }
                        // The surface list comes from D700Media, not from this row. The lookup
                        // only decides useSurface and whether the method returns true.
                        surfaces = D700Media.Surfaces();
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
            }
            surfaces = null;
            useSurface = false;
            return false;

        }

        /// <summary>
        /// Returns true with indexEnum null when the row exists but its IndexEnum column is null,
        /// so callers can tell a missing value from a failed read only by the return value.
        /// </summary>
        bool ID700ConnectorData.D700ConnectorIndexSetting(string minilabName, out OrderIndexEnum? indexEnum)
        {
            try
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    Minilab minilab = ent.Minilabs.FirstOrDefault(
                        p => p.Name == minilabName);
                    indexEnum = (OrderIndexEnum?)minilab.IndexEnum;
                    return true;

                }
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
            }
            indexEnum = null;
            return false;
        }
    }
}
