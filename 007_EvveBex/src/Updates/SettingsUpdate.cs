/*
 * Moves the app's user settings to and from flat string dictionaries. BackupSettings saves the
 * current settings, flattens them to text with SettingsDictionary and hands the result to a
 * SettingsDataBackup instance. RestoreSettings reads such a dictionary back through a fixed list
 * of known keys, converting text with GetBool, GetInt and GetByte. SetSettings instead applies any
 * key that names a defined setting, choosing the parse from the type of that setting's current
 * value. Both write into Properties.Settings.Default and call Save once, after every key is
 * handled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces;
using OMSqlite2020a;

namespace EvveBex.Updates
{
    public static class SettingsUpdate
    {
        /// <summary>
        /// Returns false only for a null dictionary. Otherwise each recognised key that is present
        /// overwrites its setting, absent keys leave the current value alone, unlisted keys are
        /// ignored, and the result is true.
        /// </summary>
        public static bool RestoreSettings(Dictionary<string, string> settingsDictionary)
        {
            if (settingsDictionary == null) return false;

            if (settingsDictionary.ContainsKey("RalrenoFolder"))
                Properties.Settings.Default.RalrenoFolder = settingsDictionary["RalrenoFolder"];

            if (settingsDictionary.ContainsKey("LabName"))
                Properties.Settings.Default.LabName = settingsDictionary["LabName"];

            if (settingsDictionary.ContainsKey("UserName"))
                Properties.Settings.Default.UserName = settingsDictionary["UserName"];

            if (settingsDictionary.ContainsKey("Key"))
                Properties.Settings.Default.Key = settingsDictionary["Key"];

            if (settingsDictionary.ContainsKey("MinilabBrand"))
            {
                Properties.Settings.Default.MinilabBrand = settingsDictionary["MinilabBrand"];
            }

            if (settingsDictionary.ContainsKey("YMLLanguage"))
            {
                Properties.Settings.Default.YMLLanguage = settingsDictionary["YMLLanguage"];
            }

            // Booleans go through GetBool, so only the exact text "True" turns a flag on, while
            // "true" or "1" turns it off. This is the text bool.ToString writes in
            // SettingsDictionary.
            if (settingsDictionary.ContainsKey("AdobeCMM"))
                Properties.Settings.Default.AdobeCMM = GetBool(settingsDictionary["AdobeCMM"]);

            if (settingsDictionary.ContainsKey("AutoPrint"))
                Properties.Settings.Default.AutoPrint = GetBool(settingsDictionary["AutoPrint"]);

            if (settingsDictionary.ContainsKey("AutoPrintPrints"))
                Properties.Settings.Default.AutoPrintPrints = GetBool(settingsDictionary["AutoPrintPrints"]);

            if (settingsDictionary.ContainsKey("AutoPrintAll"))
                Properties.Settings.Default.AutoPrintAll = GetBool(settingsDictionary["AutoPrintAll"]);

            if (settingsDictionary.ContainsKey("IsExpanded"))
                Properties.Settings.Default.IsExpanded = GetBool(settingsDictionary["IsExpanded"]);

            if (settingsDictionary.ContainsKey("AutoCloseOrders"))
                Properties.Settings.Default.AutoCloseOrders = GetBool(settingsDictionary["AutoCloseOrders"]);

            if (settingsDictionary.ContainsKey("Hide"))
                Properties.Settings.Default.Hide = GetBool(settingsDictionary["Hide"]);

            if (settingsDictionary.ContainsKey("UseBusinessName"))
                Properties.Settings.Default.UseBusinessName = GetBool(settingsDictionary["UseBusinessName"]);

            // Unlike the other numbers, this uses int.Parse, so text such as "" or "abc" throws
            // FormatException. The method then exits before Save, and the values assigned so far
            // stay only in memory.
            if (settingsDictionary.ContainsKey("ShowDays"))
                Properties.Settings.Default.ShowDays = int.Parse(settingsDictionary["ShowDays"]);

            if (settingsDictionary.ContainsKey("AutoPrintOnline"))
                Properties.Settings.Default.AutoPrintOnline = GetBool(settingsDictionary["AutoPrintOnline"]);


            if (settingsDictionary.ContainsKey("DefaultOutput"))
                Properties.Settings.Default.DefaultOutput = settingsDictionary["DefaultOutput"];

            if (settingsDictionary.ContainsKey("CdFolder"))
                Properties.Settings.Default.CdFolder = settingsDictionary["CdFolder"];

            // The key must match the key written by SettingsDictionary, the setting's own name.
            if (settingsDictionary.ContainsKey("CdImgBurnPath"))
                Properties.Settings.Default.CdImgBurnPath = settingsDictionary["CdImgBurnPath"];

            if (settingsDictionary.ContainsKey("CdUseImgBurn"))
                Properties.Settings.Default.CdUseImgBurn = GetBool(settingsDictionary["CdUseImgBurn"]);

            // GetInt turns unparseable text into 0 rather than throwing.
            if (settingsDictionary.ContainsKey("LowResWarning"))
                Properties.Settings.Default.LowResWarning = GetInt(settingsDictionary["LowResWarning"]);

            if (settingsDictionary.ContainsKey("IsExpanded"))
                Properties.Settings.Default.IsExpanded = GetBool(settingsDictionary["IsExpanded"]);

            if (settingsDictionary.ContainsKey("BackupFolder"))
                Properties.Settings.Default.BackupFolder = settingsDictionary["BackupFolder"];

            if (settingsDictionary.ContainsKey("CdEject"))
                Properties.Settings.Default.CdEject = GetBool(settingsDictionary["CdEject"]);

            if (settingsDictionary.ContainsKey("CdWriter"))
                Properties.Settings.Default.CdWriter = settingsDictionary["CdWriter"];

            // GetByte maps anything outside 0 to 255, such as "300", to 0.
            if (settingsDictionary.ContainsKey("AutoprintBarcode"))
                Properties.Settings.Default.AutoprintBarcode = GetByte(settingsDictionary["AutoprintBarcode"]);

            // WebGuid is restored only when the current one is null or empty, so a machine that
            // already has an identifier keeps it even if the dictionary holds another.
            if (string.IsNullOrEmpty(Properties.Settings.Default.WebGuid) && settingsDictionary.ContainsKey("WebGuid"))
                Properties.Settings.Default.WebGuid = settingsDictionary["WebGuid"];

            if (settingsDictionary.ContainsKey("LogoUrl"))
                Properties.Settings.Default.LogoUrl = settingsDictionary["LogoUrl"];

            if (settingsDictionary.ContainsKey("SortOrdersAscending"))
                Properties.Settings.Default.SortOrdersAscending = GetBool(settingsDictionary["SortOrdersAscending"]);

            if (settingsDictionary.ContainsKey("SortOrdersName"))
                Properties.Settings.Default.SortOrdersName = settingsDictionary["SortOrdersName"];

            // Persists everything assigned above in one step; an exception in an earlier step
            // skips it.
            Properties.Settings.Default.Save();

            return true;
        }

        /// <summary>
        /// Generic counterpart of RestoreSettings: any key naming a defined setting is applied,
        /// other keys are skipped, and the result is true once the loop ends. A null dictionary
        /// makes the foreach throw.
        /// </summary>
        public static bool SetSettings(Dictionary<string, string> settingsDictionary)
        {
            var propertyList =
                Properties.Settings.Default.Properties
                    .OfType<SettingsProperty>().ToList();
            foreach (var setting in settingsDictionary)
            {
                var key = setting.Key;
                var value = setting.Value;
                // Matching is by exact, case-sensitive name, so "labname" would not find
                // "LabName".
                var item = propertyList.Where(p=>p.Name == key).FirstOrDefault();
                if (item == null) continue;
                // The current value decides the conversion below; if it is null, no case matches
                // and the setting stays unchanged.
                var applevel = Properties.Settings.Default[key];
                switch (applevel)
                {
                    // String settings take the text as is, with no parsing.
                    case string stringVal:
                        {
                            Properties.Settings.Default[key] = value;

                            break;
                        }
                    // Because of the when guards, text that fails to parse falls out of the switch
                    // and leaves the old value. For example, "yes" for a bool setting changes
                    // nothing.
                    case bool _ when bool.TryParse(value, out var boolVal):
                        Properties.Settings.Default[key] = boolVal;
                        break;
                    case double _ when double.TryParse(value, out var doubleVal):
                        Properties.Settings.Default[key] = doubleVal;
                        break;
                    case StringCollection _:
                        {
                            var itemSettings = new StringCollection();
                            // Items are separated by '|', so "a|b|c" becomes three entries and an
                            // empty string becomes one empty entry; the new collection replaces
                            // the old one whole.
                            var values = value.Split('|');
                            foreach (var item3 in values)
                            {
                                itemSettings.Add(item3);
                            }

                            Properties.Settings.Default[key] = itemSettings;
                            break;
                        }
                    case int _ when int.TryParse(value, out var intVal):
                        Properties.Settings.Default[key] = intVal;
                        break;
                    case long _ when long.TryParse(value, out var longVal):
                        Properties.Settings.Default[key] = longVal;
                        break;
                    case byte _ when byte.TryParse(value, out var byteVal):
                        Properties.Settings.Default[key] = byteVal;
                        break;
                    case short _ when short.TryParse(value, out var shortVal):
                        Properties.Settings.Default[key] = shortVal;
                        break;
                    case Guid _ when Guid.TryParse(value, out var guidVal):
                        Properties.Settings.Default[key] = guidVal;
                        break;
                }
            }
            
            // As in RestoreSettings, everything is saved once, after the loop.
            Properties.Settings.Default.Save();
            return true;
        }

        private static bool GetBool(string input)
        {
            // Exact, case-sensitive comparison with "True"; any other text, including null, yields
            // false.
            return input == bool.TrueString;
        }

        private static int GetInt(string input)
        {
            // For example, "12" gives 12, while "" or "abc" gives 0.
            return int.TryParse(input, out var value) ? value : 0;
        }

        private static byte GetByte(string input)
        {
            return byte.TryParse(input,out var byteOut)?byteOut:(byte)0;
        }

        /// <summary>
        /// Saves the in-memory settings first, so the snapshot and the stored settings agree, then
        /// sends the snapshot to SettingsDataBackup. Exceptions from the await propagate, so a
        /// result of true only means the call completed.
        /// </summary>
        public static async Task<bool> BackupSettings()
        {
            Properties.Settings.Default.Save();
            ISettingsDataBackup backup = new SettingsDataBackup();
            await backup.SetAllSettingsAsync(SettingsDictionary());
            return true;
        }

        /// <summary>
        /// All values are text, and booleans become "True" or "False" so GetBool can read them
        /// back. Keys must be unique, because the collection initializer calls Add, which throws on
        /// a duplicate. Type, UseCategories and UserUsed are written here, but RestoreSettings
        /// reads no such keys; SetSettings can still apply them by name.
        /// </summary>
        private static Dictionary<string, string> SettingsDictionary()
        {
            return new Dictionary<string, string>
            {
                {"LabName", Properties.Settings.Default.LabName},
                {"RalrenoFolder", Properties.Settings.Default.RalrenoFolder},
                {"AutoCloseOrders", Properties.Settings.Default.AutoCloseOrders.ToString()},
                {"Hide", Properties.Settings.Default.Hide.ToString()},
                {"UseBusinessName", Properties.Settings.Default.UseBusinessName.ToString()},
                {"ShowDays", Properties.Settings.Default.ShowDays.ToString()},
                {"Type", Properties.Settings.Default.Type.ToString()},
                {"AdobeCMM", Properties.Settings.Default.AdobeCMM.ToString()},
                {"YMLLanguage", Properties.Settings.Default.YMLLanguage},
                {"UserName", Properties.Settings.Default.UserName},
                {"WebGuid", Properties.Settings.Default.WebGuid},
                {"Key", Properties.Settings.Default.Key},
                {"AutoPrint", Properties.Settings.Default.AutoPrint.ToString()},
                {"AutoPrintOnline", Properties.Settings.Default.AutoPrintOnline.ToString()},
                {"AutoPrintAll", Properties.Settings.Default.AutoPrintAll.ToString()},
                {"AutoPrintPrints", Properties.Settings.Default.AutoPrintPrints.ToString()},
                {"IsExpanded", Properties.Settings.Default.IsExpanded.ToString()},
                {"DefaultOutput", Properties.Settings.Default.DefaultOutput},
                {"CdFolder", Properties.Settings.Default.CdFolder},
                {"CdImgBurnPath", Properties.Settings.Default.CdImgBurnPath},
                {"CdUseImgBurn", Properties.Settings.Default.CdUseImgBurn.ToString()},
                {"UseCategories", Properties.Settings.Default.UseCategories.ToString()},
                {"CdEject", Properties.Settings.Default.CdEject.ToString()},
                {"CdWriter", Properties.Settings.Default.CdWriter},
                {"AutoprintBarcode", Properties.Settings.Default.AutoprintBarcode.ToString()},
                {"MinilabBrand", Properties.Settings.Default.MinilabBrand},
                {"UserUsed", Properties.Settings.Default.UserUsed.ToString()},
                {"LowResWarning", Properties.Settings.Default.LowResWarning.ToString()},
                {"BackupFolder", Properties.Settings.Default.BackupFolder.ToString()},
                {"LogoUrl", Properties.Settings.Default.LogoUrl},
                {"SortOrdersName", Properties.Settings.Default.SortOrdersName },
                { "SortOrdersAscending", Properties.Settings.Default.SortOrdersAscending.ToString() }
            };
        }
    }
}
