/*
 * Row of the dbVersion table. GetDbVersion reads its version column as text.
 */
namespace OMSqlite2020a
{
    public class dbVersion
    {
        public string version { get; set; }
        public string description { get; set; }
        public int id { get; set; }
    }
}
