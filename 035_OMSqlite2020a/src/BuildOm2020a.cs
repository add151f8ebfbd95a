using Notify;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace OMSqlite2020a
{
    public class BuildOm2020a
    {
        private readonly string _fileName;
        /// <summary>
        /// _sqlFileName is the path of the schema script, not the database. Both constructors
        /// assign it, so this initial value is always replaced.
        /// </summary>
        private readonly string _sqlFileName = "BuildOM2020a.sql";

        /// <summary>
        /// A relative path resolves against the process's current directory when File.Exists and
        /// CreateFile run.
        /// </summary>
        public BuildOm2020a(string sqlFileName, string fileName)
        {
            _sqlFileName = sqlFileName;
            _fileName = fileName;
        }

        /// <summary>
        /// With this constructor, the script must be found under the default name relative to the
        /// current directory.
        /// </summary>
        public BuildOm2020a(string fileName)
        {
            _sqlFileName = "BuildOM2020a.sql";
            _fileName = fileName;
        }

        /// <summary>
        /// Gets a database version
        /// </summary>
        /// <returns></returns>
        public static string GetDbVersion(string fileName)
        {
            // GetDatasource adds the extra leading backslashes needed for network paths.
            string datafile = GetDatasource(fileName);
            string dbVersion = null;
            string sqlStr = "select [version] from dbVersion";

            using (SQLiteConnection sQLiteConnection = new SQLiteConnection(datafile))
            {
                try
                {
                    sQLiteConnection.Open();
                    using (SQLiteCommand sCmd = new SQLiteCommand(sqlStr, sQLiteConnection))
                    {
                        using (SQLiteDataReader sql = sCmd.ExecuteReader())
                        {
                            // If dbVersion has several rows, the last one read wins. With no rows,
                            // the method returns null.
                            while (sql.Read())
                            {
                                dbVersion = sql.GetString(0);
                            }
                        }
                    }
                    return dbVersion;
                }
                catch (Exception e)
                {
                    // Any failure, such as a missing dbVersion table, reaches the caller as this
                    // wrapper, with the original exception as InnerException.
                    throw new Exception("Database failure", e);
                }
                finally
                {
                    sQLiteConnection.Close();
                }
            }

        }

        /// <summary>
        ///  Builds the backup database
        /// </summary>
        public void BuildDb(string filename)
        {
            // The schema script must exist. CreateFile then creates the file empty and the script
            // is run against it.
            if (!File.Exists(_sqlFileName))
            {
                throw new Exception("Missing sql data file");
            }
            // The database file must exist before the script runs, because AddTables opens it by
            // path.
            if (!BuildFile(filename))
            {
                throw new Exception("Cannot build backup file");
            }
            // Script errors propagate from AddTables unchanged, and there is no retry here, unlike
            // BuildDbFile. The created file is left in place when the script fails.
            AddTables(filename, File.ReadAllText(_sqlFileName));
        }
        /// <summary>
        ///  Builds the main database
        /// </summary>
        public void BuildDb()
        {
 
            // Same checks as the overload above, but the file built is _fileName, and script
            // failures are retried through BuildDbFile.
            if (!File.Exists(_sqlFileName))
            {
                throw new Exception("Missing sql data file");
            }
            if (!BuildFile())
            {
                throw new Exception("Cannot build backup file");
            }

            // Runs only after the file has been created. BuildDbFile returns true on success and
            // otherwise throws once its retries run out.
            if (!BuildDbFile())
            {
                throw new Exception("Cannot build backup file");
            }
        }

        /// <summary>
        /// Despite its name, sqlFileName here is the database path handed to CreateFile. Starting
        /// at 5, each IOException is logged, waits one second and recurses with the counter one
        /// lower. That allows up to six attempts (5 down to 0) before the call with -1 returns
        /// false. Any other exception returns false at once.
        /// </summary>
        private bool BuildFile(string sqlFileName, int counter = 5)
        {
            if (counter < 0)
            {
                return false;
            }
            try
            {
                SQLiteConnection.CreateFile(sqlFileName);                
                return true;
            }
            catch (IOException ex)
            {
                counter -= 1;
                MessageLog.MessageLogInstance.AddMessage(ex, "Build file error");
                Thread.Sleep(1000);

                //recursive call decrease counter
                return BuildFile(sqlFileName, counter);
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex,"Build file error");
                return false;
            }

        }

        /// <summary>
        /// Same retry scheme as the overload above, but it always targets _fileName.
        /// </summary>
        private bool BuildFile(int counter = 5)
        {
            if (counter < 0)
            {
                return false;
            }
            try
            {
                SQLiteConnection.CreateFile(_fileName);
                return true;
            }
            catch (IOException ex)
            {
                counter -= 1;
                MessageLog.MessageLogInstance.AddMessage(ex, "Build file error");
                Thread.Sleep(1000);

                //recursive call decrease counter
                return BuildFile(counter);
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Build file error");
                return false;
            }

        }

        /// <summary>
        /// On any exception from AddTables, it logs, waits 500 ms and recurses, opening and reading
        /// the script again. With the default of 5, the script runs at most six times. The seventh
        /// call, at -1, throws instead of returning false.
        /// </summary>
        private bool BuildDbFile(int counter = 5)
        {
            if (counter < 0)
            { throw new Exception("Cannot build data file"); }
            //read sql commands from original database
            using (StreamReader r = new StreamReader(_sqlFileName))
            {
                string cmdstr = r.ReadToEnd();
                // Closing the script file here releases it before the script runs and before any
                // recursive retry opens it again.
                r.Close();
                try
                {
                    AddTables(_fileName, cmdstr);
                    return true;
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Build file error");
                    Thread.Sleep(500);
                    counter--;
                    return BuildDbFile(counter);
                }
            }
        }
        /// <summary>
        /// Run integrity check on backup database
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string IntegrityCheck(string filename)
        {
            StringBuilder retVal = new StringBuilder();
            string query = "PRAGMA integrity_check";

            using (SQLiteConnection sQLiteConnection = new SQLiteConnection(GetDatasource(filename)))
            {
                try
                {
                    sQLiteConnection.Open();
                    using (SQLiteCommand sCmd = new SQLiteCommand(query, sQLiteConnection))
                    {
                        using (SQLiteDataReader sql = sCmd.ExecuteReader())
                        {
                            while (sql.Read())
                            {
                                retVal.AppendLine(sql.GetString(0));
                            }

                        }
                    }
                    return retVal.ToString();
                }
                catch (SQLiteException ex)
                {
                    // SQLite errors come back as their message text instead of an exception, so
                    // the return value can be either check output or error text.
                    return ex.Message;
                }
                catch (Exception)
                {
                    // Any non-SQLite failure collapses to this fixed text.
                    return "Invalid database";
                }
                finally
                {
                    sQLiteConnection.Close();
                }
            }

        }
        /// <summary>
        /// Takes a full connection string, not a file name. Returns true when the result is the
        /// single row "ok", and false on any exception.
        /// </summary>
        public static bool IntegrityCheckConn(string connectionString)
        {
            StringBuilder retVal = new StringBuilder();
            string query = "PRAGMA integrity_check";

            using (SQLiteConnection sQLiteConnection = new SQLiteConnection(connectionString))
            {
                try
                {
                    sQLiteConnection.Open();
                    using (SQLiteCommand sCmd = new SQLiteCommand(query, sQLiteConnection))
                    {
                        using (SQLiteDataReader sql = sCmd.ExecuteReader())
                        {
                            while (sql.Read())
                            {
                                retVal.AppendLine(sql.GetString(0));
                            }

                        }
                    }
                    // Trim removes the newline that AppendLine added. Any extra rows or other text
                    // count as a failed check.
                    if (retVal.ToString().Trim() == "ok")
                    { return true; }
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    sQLiteConnection.Close();
                }
            }
            return false;
        }

        /// <summary>
        ///  Lists all table in database
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static List<string> ListTables(string filename)
        {
            // Opens the file through GetDatasource and reads the provider's Tables schema
            // collection, which TableList reduces to names.
            using (SQLiteConnection sQLiteConnection = new SQLiteConnection(GetDatasource(filename)))

                try
                {
                    sQLiteConnection.Open();
                    DataTable dt = sQLiteConnection.GetSchema("Tables");

                    List<string> tableList = TableList(dt);
                    dt.Dispose();
                    return tableList;
                }
                catch (SQLiteException ex)
                {
                    // SQLite errors are rethrown carrying only their message. Every other error
                    // becomes the generic text below.
                    throw new Exception(ex.Message);
                }
                catch (Exception ex)
                {
                    throw new Exception("Database error");
                }
                finally
                {
                    sQLiteConnection.Close();
                }
            
        }

        /// <summary>
        /// Creates list of only table names
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static List<string> TableList(DataTable dt)
        {
            List<string> strList = new List<string>();

            foreach (DataRow r in dt.Rows)
            {
                // Only TABLE_NAME is kept from each schema row, so the result has exactly one
                // entry per row of dt.
                strList.Add(r["TABLE_NAME"].ToString());
            }
            return strList;

        }
        /// <summary>
        /// Compress database
        /// </summary>
        public static bool VacuumDb(string filename)
        {
            // Builds the connection string directly instead of through GetDatasource, so network
            // paths are not given the extra prefix here. The method returns true only when VACUUM
            // completes and false on any failure.
            using (SQLiteConnection sQLiteConnection = new SQLiteConnection(string.Format(@"data source={0}", filename)))

                try
                {
                    sQLiteConnection.Open();

                    using (var cmd = sQLiteConnection.CreateCommand())
                    {
                        cmd.CommandText = "vacuum;";
                        cmd.ExecuteNonQuery();
                        return true;
                    }


                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    sQLiteConnection.Close();
                }
            
        }
        /// <summary>
        ///  Gets the datasource for the file name so handles use case like networked drives correctly with a prepended \
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal static string GetDatasource(string filename)
        {
            // Example: "\\server\share\om.db" becomes "data source=\\\\server\share\om.db".
            // "C:\om.db" and "\om.db" are only prefixed.
            return filename.StartsWith(@"\\") && !filename.StartsWith(@"\\\\") ? @"data source=\\" + filename : @"data source=" + filename;
        }

        /// <summary>
        /// Duplicates and backups main database for usage during system crash
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        /// <returns></returns>
        public static bool BackupDb(string source, string dest)
        {
            // Both connection strings bypass GetDatasource and turn foreign keys on.
            using (SQLiteConnection sourceConnection = new SQLiteConnection(@"Data Source=" + source + ";foreign keys=True"))
            using (SQLiteConnection destConnection = new SQLiteConnection(@"Data Source=" + dest + ";foreign keys=True"))
            {
                try
                {

                    sourceConnection.Open();
                    destConnection.Open();
                    // Copies the main schema of source into main of dest. A page count of -1
                    // copies all pages in one step, and no progress callback is passed.
                    sourceConnection.BackupDatabase(destConnection, "main", "main", -1, null, -1);
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {

                    // Close is guarded by State because either Open may have thrown before
                    // reaching this point.
                    if (sourceConnection.State == System.Data.ConnectionState.Open)
                        sourceConnection.Close();

                    if (destConnection.State == System.Data.ConnectionState.Open)
                        destConnection.Close();
                }
                // True only when both opens and the backup step finished without throwing.
                return true;
            }
        }


        /// <summary>
        ///  Executes the sql command to add all tables into database file
        /// </summary>
        /// <param name="cmdStr"></param>
        private static void AddTables(string filename, string cmdStr)
        {
            // The whole script is sent as one command text, and System.Data.SQLite executes its
            // statements in turn. Nothing is caught here, so each caller chooses between retrying,
            // as BuildDbFile does, and failing, as BuildDb(string) does.
            using (SQLiteConnection sqlite = new SQLiteConnection(GetDatasource(filename)))
            {
                sqlite.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(cmdStr, sqlite))
                {
                    cmd.ExecuteNonQuery();
                }
            }


        }


    }
}
