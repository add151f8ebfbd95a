/*
 * Holds one version record: a version string, its description and an integer id.
 */
namespace OMSqlite2017a
{
    public partial class dbVersion
    {
        public string version { get; set; }
        public string description { get; set; }
        public int id { get; set; }
    }
}
