/*
 * Compacts a SQLite database file by running VACUUM on its own connection and reports success as a
 * boolean.
 */
using System.Data.SQLite;

namespace UpgradeData
{
    public static class SqlHelpers
    {
        public static bool VacuumDb(string filename)
        {
            using (var cnSql = new SQLiteConnection("data source=" + filename))
            {
                try
                {
                    cnSql.Open();
                    using (var cmm = cnSql.CreateCommand())
                    {
                        cmm.CommandText = @"vacuum;";
                        cmm.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (System.Exception )
                {
                    // Any failure, such as a locked or unreadable file, becomes false; the
                    // exception itself is discarded.
                    return false;
                }
                finally
                {
                    cnSql.Close();
                }

            }
        }


    }
}
