/*
 * One business name row: Guid key, code, short and full name, and an enabled flag.
 */
namespace OMSqlite2017a
{
    using System;
    
    public partial class BusinessName
    {
        public System.Guid id { get; set; }
        public string code { get; set; }
        public string shortname { get; set; }
        public string fullname { get; set; }
        public bool enabled { get; set; }
    }
}
