/*
 * Exports and imports the Settings name/value table for backups. GetAllSettings reads the rows
 * into a dictionary; SetAllSettingsAsync writes a dictionary back, updating existing names and
 * adding missing ones. GetUserName reads the single "UserName" setting. Each call opens and
 * disposes its own context.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces;

namespace OMSqlite2020a
{
    public class SettingsDataBackup : ISettingsDataBackup
    {
        /// <summary>
        /// Used to import settings from a backup file.
        /// </summary>
        /// <param name="settingsDictionary">The dictionary to be imported.</param>
        public async Task<bool> SetAllSettingsAsync(Dictionary<string, string> settingsDictionary)
        {
            using (var ent = new OM2020Entities())
            {
                // Each key is looked up separately, and all updates and inserts are written by one
                // save at the end. Settings that are absent from the dictionary are left
                // unchanged.
                foreach (var keyValuePair in settingsDictionary)
                {
                    var setting = await ent.Settings.FirstOrDefaultAsync(p => p.SettingName == keyValuePair.Key);
                    if (setting == null)
                    {
                        setting = new Setting
                                      {
                                          Id = System.Guid.NewGuid(),
                                          SettingName = keyValuePair.Key,
                                      };
                        ent.Settings.Add(setting);
                    }
                    setting.SettingValue = keyValuePair.Value;
                }
                return await MinilabData.SaveEntititiesAsync(ent);
            }
        }

        /// <summary>
        /// Returns an empty string for an empty table. When no "UserName" row exists,
        /// FirstOrDefault gives null and the resulting exception is also turned into an empty
        /// string.
        /// </summary>
        public string GetUserName()
        {
            using (var ent = new OM2020Entities())
            {
                try
                {
                    if (!ent.Settings.Any())
                    {
                        return string.Empty;
                    }
                    return (from p in ent.Settings where p.SettingName == "UserName" select p).FirstOrDefault().SettingValue;
                }
                catch (System.Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// With overwrite false, the rows named UserName, Key, Expiry and WebGuid are left out of
        /// the result. An empty table gives an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetAllSettings(bool overwrite)
        {
            Dictionary<string, string> settingsdic = new Dictionary<string, string>();
            using (OM2020Entities ent = new OM2020Entities())
            {
                foreach (Setting setting in ent.Settings)
                {
                    if (overwrite
                        || (setting.SettingName != "UserName" && setting.SettingName != "Key" && setting.SettingName != "Expiry" && setting.SettingName != "WebGuid"))
                    {
                        // When two rows share a name, the one read later replaces the earlier
                        // value instead of throwing on Add.
                        if (settingsdic.ContainsKey(setting.SettingName))
                        {
                            settingsdic[setting.SettingName] = setting.SettingValue;
                        }
                        else
                        {
                            settingsdic.Add(setting.SettingName, setting.SettingValue);
                        }
                    }
                }
                return settingsdic;
            }
        }
    }
}
