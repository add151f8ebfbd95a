/*
 * Creates an SQLite database file and fills it by running a SQL script, and offers static helpers
 * that open an existing database by path or connection string to read its version, run an
 * integrity check, list its tables or copy it to another file. An instance holds the target
 * database path and the script path given to its constructor. BuildDb then works in a fixed order:
 * it checks that the script exists, creates the empty file and runs the script into it, and each
 * of the last two steps retries before it gives up. The static helpers share no state, and each
 * opens and closes its own connection.
 */
using Notify;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Threading;

namespace OMSqlite2016a
{
    public class BuildOm2016a
    {
        public BuildOm2016a(string sqlFileName, string fileName)
        {
            _sqlFileName = sqlFileName;
            _fileName = fileName;
        }

        public BuildOm2016a(string fileName)
        {
            // The default script name is relative, so BuildDb looks for it in the process's
            // current directory.
            _sqlFileName = "BuildOM2016a.sql";
            _fileName = fileName;
        }

        public static string GetDbVersion(string connectionString)
        {
            // Stays null when dbVersion has no rows. With several rows the loop overwrites it each
            // time, so the last row read wins.
            string version = null;
            string sqlstr = "select [version] from dbVersion";

            using (SQLiteConnection myconn = new SQLiteConnection(connectionString))
            {
                try
                {
                    myconn.Open();

                    using (SQLiteCommand mycmd = new SQLiteCommand(sqlstr, myconn))
                    {
                        using (SQLiteDataReader myReader = mycmd.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                version = myReader.GetString(0);
                            }
                        }
                    }
                    return version;
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing dbVersion table, reaches the caller
                    // wrapped, with the original exception as InnerException.
                    throw new Exception("Database failure", ex);
                }
                finally
                {
                    myconn.Close();
                }
            }
        }

        public void BuildDb()
        {
            // This is checked before the database file is created, so a missing script leaves no
            // new file behind.
            if (!File.Exists(_sqlFileName))
            {
                throw new Exception("Missing sql data file");
            }

            if (!BuildFile())
            {
                throw new Exception("Cannot build backup file");
            }

            if (!BuildDbFile())
            {
                throw new Exception("Cannot build backup file");
            }
        }

        /// <summary>
        /// Creates the empty database file at _fileName. An IOException is logged and retried after
        /// a one-second pause: with the default counter of 5 that allows up to six tries, counting
        /// 5 down to 0, and the seventh call sees -1 and returns false. Any other exception is
        /// logged and gives false at once.
        /// </summary>
        bool BuildFile(int counter = 5)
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
            catch (IOException io)
            {
                counter--;
                MessageLog.MessageLogInstance.AddMessage(io, "Build file error");
                Thread.Sleep(1000);  //1 second wait
                return BuildFile(counter);
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Build file error");
                return false;
            }
        }

        /// <summary>
        /// Reads the whole script and executes it against the database. A failure is logged, and
        /// the script is reread and run again with no pause. After six failed runs the counter
        /// reaches -1, and this method throws instead of returning false.
        /// </summary>
        private bool BuildDbFile(int counter = 5)
        {
            if (counter < 0)
            {
                throw new Exception("Cannot build data file");
            }

            using (StreamReader sr = new StreamReader(_sqlFileName))
            {
                String cmdStr = sr.ReadToEnd();
                sr.Close();

                try
                {
                    AddTables(_fileName, cmdStr);
                    return true;
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Build file error");
                    counter--;
                    return BuildDbFile(counter);
                }
            }
        }

        /// <summary>
        /// Runs SQLite's integrity_check on the file and returns every row it gives, one per line,
        /// so a healthy file gives "ok" followed by a newline. Any exception yields the text
        /// "Invalid database" instead of being thrown.
        /// </summary>
        public static string IntegrityCheck(string filename)
        {
            StringBuilder builder = new StringBuilder();
            string sqlstr = "PRAGMA integrity_check";

            using (SQLiteConnection myconn = new SQLiteConnection(string.Format("data source={0}", filename)))
            {
                try
                {
                    myconn.Open();
                    using (SQLiteCommand mycmd = new SQLiteCommand(sqlstr, myconn))
                    {
                        using (SQLiteDataReader myReader = mycmd.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                builder.AppendLine(myReader.GetString(0));
                            }
                        }
                    }
                    return builder.ToString();
                }
                catch (Exception)
                {
                    return "Invalid database";
                }
                finally
                {
                    myconn.Close();
                }
            }
        }

        /// <summary>
        /// True when the integrity_check output is the single row "ok"; any exception gives false.
        /// </summary>
        public static bool IntegrityCheckConn(string connectionString)
        {
            StringBuilder builder = new StringBuilder();
            string sqlstr = "PRAGMA integrity_check";

            using (SQLiteConnection myconn = new SQLiteConnection(connectionString))
            {
                try
                {
                    myconn.Open();
                    using (SQLiteCommand mycmd = new SQLiteCommand(sqlstr, myconn))
                    {
                        using (SQLiteDataReader myReader = mycmd.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                builder.AppendLine(myReader.GetString(0));
                            }
                        }
                    }

                    // A healthy database gives exactly one row that reads "ok".
                    if (builder.ToString().Trim() == "ok")
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    myconn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the names in the TABLE_NAME column of the provider's Tables schema collection,
        /// in row order. The list is built after the connection is closed, since TableList only
        /// walks the DataTable that is already filled.
        /// </summary>
        public static List<string> ListTables(string filename)
        {
            using (var cnn = new SQLiteConnection(string.Format("data source={0}", filename)))
            {
                cnn.Open();
                DataTable dt = cnn.GetSchema("Tables");
                cnn.Close();
                cnn.Dispose();
                var list = TableList(dt);
                dt.Dispose();
                return list;
            }
        }
        static List<string> TableList(DataTable dt)
        {
            var list = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                list.Add(row["TABLE_NAME"].ToString());
            }
            return list;
        }

        /// <summary>
        /// Passes the whole script text as one command on a connection to filename. Any error
        /// propagates to BuildDbFile, which logs it and retries.
        /// </summary>
        static void AddTables(string filename, string cmdStr)
        {
            using (SQLiteConnection mysql_conn = new SQLiteConnection("data source=" + filename))
            {
                mysql_conn.Open();
                using (SQLiteCommand mycmd = new SQLiteCommand(cmdStr, mysql_conn))
                {
                    mycmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies the main database of source into the main database of dest using SQLite's online
        /// backup, which replaces dest's contents. A page count of -1 copies all pages in one step,
        /// with no progress callback. Both connections enable foreign keys. Any exception gives
        /// false, and the finally block closes whichever connections were opened.
        /// </summary>
        public static bool BackupDb(string source, string dest)
        {
            using (SQLiteConnection from = new SQLiteConnection("Data Source=" + source + ";foreign keys=True"))
            {
                using (SQLiteConnection to = new SQLiteConnection("Data Source=" + dest + ";foreign keys=True"))
                {
                    try
                    {
                        from.Open();
                        to.Open();
                        from.BackupDatabase(to, "main", "main", -1, null, -1);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    finally
                    {
                        if (from.State == ConnectionState.Open)
                        {
                            from.Close();
                        }
                        if (to.State == ConnectionState.Open)
                        {
                            to.Close();
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Target database path, used by both build steps; _sqlFileName is the path of the script
        /// they run.
        /// </summary>
        private string _fileName;
        private string _sqlFileName;
    }
}
