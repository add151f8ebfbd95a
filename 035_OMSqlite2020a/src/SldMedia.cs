/*
 * A media entry with a Guid id, a code and a name.
 */
namespace OMSqlite2020a
{
    using System;
    
    public partial class SldMedia
    {
        public System.Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
