/*
 * Business name row with a code, short and full text and a required Enabled flag, keyed by Id.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class BusinessName
    {
        public System.Guid Id { get; set; }
        public string Code { get; set; }
        public string Shortname { get; set; }
        public string Fullname { get; set; }
        public bool Enabled { get; set; }
    }
}
