/*
 * Static helpers for the SQLite database files: they build a connection string, confirm the live
 * database exists and can be queried, read its stored version and run a quick integrity check.
 * Failure is handled differently in each place. CheckOutputs reports a problem to the user and the
 * message log and returns null. GetDbVersion wraps the failure in an exception. IntegrityCheck
 * turns it into a fixed string.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Notify;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace UpgradeData
{
    public static class DbInfo
    {

        /// <summary>
        /// Simple helper to make connection string.
        /// </summary>
        /// <param name="sqlFile">path.</param>
        /// <returns>a connection string.</returns>
        public static string GetSource(string sqlFile)
        {

            // A network path starting with two backslashes gets two more prepended, so
            // "\\server\share" becomes "\\\\server\share"; paths starting with four backslashes
            // are left as they are.
            if (!sqlFile.StartsWith(@"\\\\") && sqlFile.StartsWith(@"\\"))
            {
                sqlFile = @"\\" + sqlFile;
            }
            // In System.Data.SQLite, BinaryGuid=False stores GUIDs as text, and foreign keys=true
            // turns on foreign-key enforcement for the connection.
            return "data source=" + sqlFile + ";BinaryGuid=False;foreign keys=true;";
        }

        /// <summary>
        /// Check the Live database
        /// </summary>
        /// <param name="dataDirectory">folder holding the database to check</param>
        /// <returns>whether there are outputs, null on a database problem</returns>
        public static async Task<bool?> CheckOutputs(string dataDirectory)
        {
            // The live database file name is fixed; only the folder comes from the caller.
            var liveDataFile = Path.Combine(dataDirectory, @"OM2020a.db");
            if (!File.Exists(liveDataFile))
            {

                MessageBox.Show(liveDataFile + " " + Environment.NewLine +
                                "The database is missing " + Environment.NewLine +
                                " Continuing may cause problems, best to reinstall this application",
                   "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                MessageLog.MessageLogInstance.AddMessage("Database missing", "Database at " + liveDataFile, true);
                // Null is the third state of the result: it means the user has already been shown
                // an error. This is distinct from false, which means the query found no outputs.
                return null;
            }
            try
            {
                IMinilab mgLive = new MinilabData();
                var ret = await mgLive.IsThereOutputsAsync();
                return ret;
            }
            catch (System.Exception e)
            {
                MessageBox.Show("The database is invalid " + Environment.NewLine +
                                e + Environment.NewLine +
                                 " Continuing may cause problems, best to reinstall this application",
                    "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                MessageLog.MessageLogInstance.AddMessage(e, "Database at " + liveDataFile);
                return null;
            }
        }



        public static string GetDbVersion(string filename)
        {
            string ret = null;
            var sql = @"select [version] from dbVersion";
            // The connection opens with a bare data source string, so none of GetSource's path
            // handling or options apply.
            using (var cnSql = new SQLiteConnection("data source=" + filename))
            {
                try
                {
                    cnSql.Open();
                    using (var cmm = new SQLiteCommand(sql, cnSql))
                    {
                        using (var zz = cmm.ExecuteReader())
                        {
                            while (zz.Read())
                            {
                                // Each row overwrites ret, so when there are several rows the last
                                // one read wins; when there are none, null is returned.
                                ret = zz.GetString(0);
                            }
                        }
                    }
                    return ret;
                }
                catch (System.Exception e)
                {
                    // Open, query and read errors, including a missing dbVersion table, all
                    // surface as this wrapper, with the cause as the inner exception.
                    throw new System.Exception("Database failure", e);
                }
                finally
                {
                    cnSql.Close();
                }

            }
        }
        public static string IntegrityCheck(string filename)
        {
            // This check comes first because opening a missing file with System.Data.SQLite would
            // create a new empty database instead of failing.
            if (!File.Exists(filename))
            {
                return "Missing database";
            }
            StringBuilder sb = new StringBuilder();
            // quick_check returns a single row reading ok for a sound database, or one row per
            // problem found; each row becomes a line of the result.
            const string sql = "PRAGMA quick_check";
            using (var cnSql = new SQLiteConnection("data source=" + filename))
            {
                try
                {
                    cnSql.Open();
                    using (var cmm = new SQLiteCommand(sql, cnSql))
                    {
                        using (var zz = cmm.ExecuteReader())
                        {
                            while (zz.Read())
                            {
                                sb.AppendLine(zz.GetString(0));
                            }
                        }
                    }
                    return sb.ToString();
                }
                catch (System.Exception )
                {
                    // Any open or query failure collapses into this fixed text, so callers compare
                    // the result against known strings.
                    return "Invalid database";
                }
                finally
                {
                    cnSql.Close();
                }

            }

        }


    }
}
