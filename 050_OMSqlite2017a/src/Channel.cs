/*
 * One channel row of an output: name, description, sequence number, owning Minilab through
 * MinilabId and a nullable options byte.
 */
namespace OMSqlite2017a
{
    using System;
    
    public partial class Channel
    {
        public System.Guid id { get; set; }
        public string channel1 { get; set; }
        public string description { get; set; }
        public int sequence { get; set; }
        public System.Guid MinilabId { get; set; }
        public Nullable<byte> options { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
