/*
 * Finds candidate database and backup files and copies a chosen file into the per-user app folder.
 * GetLatestBackups is the entry point. It tries .om7backup files in the given folders, then
 * .om6backup files, then loose database files through GetLatestDb, and finally the Apps\2.0 data
 * folder, stopping at the first stage that finds anything. Every candidate passes through
 * GetBackupFileInfo, which labels it with a DatabaseVersion taken from its file name or, failing
 * that, its extension. Results are BackupFileInfo records, newest first by last write time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvveBex.Backup;
using OMPrintInterfaces;

namespace EvveBex.Updates
{
    public static class Upgrade
    {
        /// <summary>
        /// If "DataDirectory" was never set, GetData returns null and ToString throws
        /// NullReferenceException.
        /// </summary>
        public static string DataDirectory()
        {
            return AppDomain.CurrentDomain.GetData("DataDirectory").ToString();
        }

        /// <summary>
        /// Copies the source file under its own name into the app's folder under
        /// LocalApplicationData, creating the folder first if needed, and overwrites any file of
        /// the same name. A null path gives a null file name, and nothing is copied.
        /// </summary>
        public static async Task CopyDb2AppData(string sourceFilePath)
        {
            var userFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var userFilePath = Path.Combine(userFolderPath, "GARVARENOrderManager");
            if (!Directory.Exists(userFilePath))
            {
                await FileHelper.DirectoryCreateAsync(userFilePath);
            }
            
            var fileName = Path.GetFileName(sourceFilePath);
            if (fileName != null)
            {
                var targetFilePath = Path.Combine(userFilePath, fileName);
                File.Copy(sourceFilePath, targetFilePath, true);
            }
        }


        /// <summary>
        /// Each stage runs only while the list is still empty, so the result holds one kind of
        /// file: if the folders contain a.om7backup and b.om6backup, only a is returned. A null or
        /// empty folder list goes straight to the Apps\2.0 search. The returned list may be empty
        /// but is never null.
        /// </summary>
        public static List<BackupFileInfo> GetLatestBackups(List<string> backupFolders = null)
        {
            var dbFiles = new List<BackupFileInfo>();
            if (backupFolders != null && backupFolders.Any())
            {
                // get backups first
                var backups = GetSpecifiedBackups(".om7backup", backupFolders);
                if (backups != null)
                {
                    dbFiles.AddRange(backups);
                }

                if (!dbFiles.Any())
                {
                    var prevBackups = GetSpecifiedBackups(".om6backup", backupFolders);
                    if (prevBackups != null)
                    {
                        dbFiles.AddRange(prevBackups);
                    }
                }

                // no backups check for posible ls db
                if (!dbFiles.Any())
                {
                    var dbFile = GetLatestDb(backupFolders);
                    if (dbFile != null)
                    {
                        dbFiles.Add(dbFile);
                    }
                }
            }

            //check the app data
            if (!dbFiles.Any())
            {
                var appDataDbs = GetDbsFromAppData();
                if (appDataDbs != null)
                {
                    dbFiles.AddRange(appDataDbs);
                }
            }

            try
            {
                // If sorting throws, the unsorted list is returned instead.
                var final = dbFiles.OrderByDescending(p => p.FileDate)
                    .ToList();
                return final;
            }
            catch (Exception)
            {
                return dbFiles;
            }
        }


        /// <summary>
        /// Prefers OM2020a.db in the app folder plus .om7backup files, and falls back to the 2017
        /// sources in GetPreviousDb only when none exist. Returns the single newest match, or null
        /// when nothing is found.
        /// </summary>
        private static BackupFileInfo GetLatestDb(List<string> backupFolders=null)
        {
            // OM2020a.db
            var dbFiles = GetSpecifiedDbs("OM2020a.db", ".om7backup", backupFolders);
            if (!dbFiles.Any())
            {
                dbFiles.AddRange(GetPreviousDb(backupFolders));
            }

            if (dbFiles == null) return null;
            var result = dbFiles.OrderByDescending(p => p.FileDate).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Missing folders are skipped, because GetDbfromBackup returns null for them; the folder
        /// list itself must not be null.
        /// </summary>
        private static List<BackupFileInfo> GetSpecifiedBackups(string fileExt, List<string> backupFolders)
        {
            var dbFileList = new List<BackupFileInfo>();
            foreach (var folder in backupFolders)
            {
                var foundDbs = GetDbfromBackup(folder, fileExt);
                if (foundDbs != null)
                {
                    dbFileList.AddRange(foundDbs);
                }
            }

            return dbFileList;
        }

        /// <summary>
        /// Combines one named database from the app's LocalApplicationData folder with backups of
        /// the given extension from the folders, when any are passed.
        /// </summary>
        private static List<BackupFileInfo> GetSpecifiedDbs(string dbFile, string fileExt, List<string> backupFolders = null)
        {
            var dbFileList = new List<BackupFileInfo>();
            var dbFromAppData = GetDbfromAppData(dbFile);
            if (dbFromAppData != null)
            {
                dbFileList.Add(dbFromAppData);
            }

            if (backupFolders != null)
            {
                dbFileList.AddRange(GetSpecifiedBackups(fileExt, backupFolders));
            }

            return dbFileList;
        }

        /// <summary>
        /// Gathers every 2017 candidate: OM2017a.db in the app's LocalApplicationData folder,
        /// .om6backup files in the folders, OM2017a.db under CommonApplicationData, and the kept
        /// Apps\2.0 databases.
        /// </summary>
        private static List<BackupFileInfo> GetPreviousDb(List<string> backupFolders)
        {
            // OM2017a.db
            var dbFiles = GetSpecifiedDbs("OM2017a.db", ".om6backup", backupFolders);

            var fromPrevAppData = Get2017DbFromProgramDataData();
            if (fromPrevAppData != null)
            {
                dbFiles.Add(fromPrevAppData);
            }

            var fromAppData = GetDbsFromAppData();
            if(fromAppData != null)
            {
                dbFiles.AddRange(fromAppData);
            }

            return dbFiles;
        }

        /// <summary>
        /// Returns null when either the app folder or the named file is absent.
        /// </summary>
        private static BackupFileInfo GetDbfromAppData(string dbFile)
        {
            var appFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var omFolder = Path.Combine(appFolderPath, "GARVARENOrderManager");
            if (!Directory.Exists(omFolder))
            {
                return null;
            }

            var omDb = Path.Combine(omFolder, dbFile);
            return File.Exists(omDb) ? GetBackupFileInfo(omDb) : null;
        }

        private static List<BackupFileInfo> GetDbfromBackup(string folder, string dbFileExt)
        {
            if (!Directory.Exists(folder))
            {
                return null;
            }

            // enum dir
            var files = Directory.EnumerateFileSystemEntries(folder, $"*{dbFileExt}");
            var dbFileList = new List<BackupFileInfo>();
            foreach (var file in files)
            {
                dbFileList.Add(GetBackupFileInfo(file));
            }

            return dbFileList;
        }

        /// <summary>
        /// Newest kept Apps\2.0 database, or null when the folder is missing or holds no kept file.
        /// </summary>
        public static BackupFileInfo GetDbFromAppData()
        {
            var fileList = GetDbsFromAppData();

            if (fileList == null)
            {
                return null;
            }

            var result = fileList.OrderByDescending(p => p.FileDate).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Searches LocalApplicationData\Apps\2.0\Data and all its subfolders for names matching
        /// "OM2????.db". Returns null rather than an empty list when either folder is missing.
        /// </summary>
        private static List<BackupFileInfo> GetDbsFromAppData()
        {
            var appFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!Directory.Exists(appFolderPath))
            {
                return null;
            }

            var resultList = new List<BackupFileInfo>();

            const string singleFileAppName = @"Apps\2.0";
            var searchPath = Path.Combine(appFolderPath, singleFileAppName, "Data");
            const string searchPattern = "OM2????.db";

            if (!Directory.Exists(searchPath))
            {
                return null;
            }


            var di = new DirectoryInfo(searchPath);
            var results = di.EnumerateFiles(searchPattern, SearchOption.AllDirectories).ToList();

            // keep only OM2017a.db and unrecognised databases

            foreach (var databaseBackupInfo in results)
            {
                var backup = GetBackupFileInfo(databaseBackupInfo);
                var databaseVersion = backup.Version;
                // Names map as in GetBackupFileInfo: OM2017a.db is kept; OM2020a.db, OM2016a.db
                // and OM2015a.db are dropped; any other match, such as OM2018a.db, is Unknown and
                // kept.
                switch (databaseVersion)
                {
                    case DatabaseVersion.Unknown:
                    case DatabaseVersion.V2017:
                        resultList.Add(backup);
                        break;
                }
            }

            return resultList;
        }

        /// <summary>
        /// Looks for OM2017a.db only in the top level of the app's folder under
        /// CommonApplicationData. It labels the file V2017 directly and turns any enumeration error
        /// into null.
        /// </summary>
        private static BackupFileInfo Get2017DbFromProgramDataData()
        {
            var appFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            if (!Directory.Exists(appFolderPath))
            {
                return null;
            }

            const string singleFileAppName = "GARVARENOrderManager";
            var searchPath = Path.Combine(appFolderPath, singleFileAppName);
            const string searchPattern = "OM2017a.db";

            if (!Directory.Exists(searchPath))
            {
                return null;
            }

            var di = new DirectoryInfo(searchPath);

            try
            {
                var file = di.EnumerateFiles(searchPattern, SearchOption.TopDirectoryOnly).FirstOrDefault();
                if (file == null) return null;
                return new BackupFileInfo(file.LastWriteTime, file.FullName, DatabaseVersion.V2017);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static BackupFileInfo GetBackupFileInfo(string fileName)
        {
            return GetBackupFileInfo(new FileInfo(fileName));
        }

        // OM2020a.db
        // OM2017a.db
        // OM2016a.db
        // OM2015a.db
        private static BackupFileInfo GetBackupFileInfo(FileInfo di)
        {
            // check what version the backup is
            var backupVersion = DatabaseVersion.Unknown;
            // A recognised database file name wins outright, compared without regard to case, and
            // only otherwise is the extension checked. For example, "om2020a.db" becomes Current,
            // "shop.om6backup" becomes V2017, and "data.db" stays Unknown.
            var fileName = di.Name;

            if (fileName.Equals("OM2020a.db", StringComparison.InvariantCultureIgnoreCase))
            {
                backupVersion = DatabaseVersion.Current;
            }
            else if (fileName.Equals("OM2017a.db", StringComparison.InvariantCultureIgnoreCase))
            {
                backupVersion = DatabaseVersion.V2017;
            }
            else if (fileName.Equals("OM2016a.db", StringComparison.InvariantCultureIgnoreCase))
            {
                backupVersion = DatabaseVersion.V2016;
            }
            else if (fileName.Equals("OM2015a.db", StringComparison.InvariantCultureIgnoreCase))
            {
                backupVersion = DatabaseVersion.V2015;
            }

            if (backupVersion != DatabaseVersion.Unknown)
            {
                // FileDate is the file's last write time, which callers sort on.
                return new BackupFileInfo(di.LastWriteTime, di.FullName, backupVersion);
            }
            // check backup file extension
            var fileExtension = Path.GetExtension(fileName);
            if (fileExtension.Equals(".om7backup", StringComparison.InvariantCultureIgnoreCase))
            {
                backupVersion = DatabaseVersion.Current;
            }
            else if (fileExtension.Equals(".om6backup", StringComparison.InvariantCultureIgnoreCase))
            {
                backupVersion = DatabaseVersion.V2017;
            }
            else if (fileExtension.Equals(".om5backup", StringComparison.InvariantCultureIgnoreCase))
            {
                backupVersion = DatabaseVersion.V2016;
            }
            else if (fileExtension.Equals(".om4backup", StringComparison.InvariantCultureIgnoreCase))
            {
                backupVersion = DatabaseVersion.V2015;
            }

            return new BackupFileInfo(di.LastWriteTime, di.FullName, backupVersion);
        }
    }

    /// <summary>
    /// Immutable description of one candidate file: its full path, its last write time and the
    /// version inferred from its name.
    /// </summary>
    public class BackupFileInfo : IEquatable<BackupFileInfo>
    {
        public BackupFileInfo(DateTime fileDate, string fileName, DatabaseVersion databaseVersion)
        {
            FileDate = fileDate;
            FileName = fileName;
            Version = databaseVersion;
        }

        public string FileName { get; }
        public DateTime FileDate { get; }
        public DatabaseVersion Version { get; }

        /// <summary>
        /// Equal only when version, date and path all match. The path comparison is ordinal and
        /// case-sensitive, so the same file spelled with different letter case counts as different.
        /// </summary>
        public bool Equals(BackupFileInfo other)
        {
            if (other is null) return false;
            if (other.Version != Version) return false;
            if (other.FileDate != FileDate) return false;
            if (!other.FileName.Equals(FileName)) return false;
            return true;
        }


    }

    
}
