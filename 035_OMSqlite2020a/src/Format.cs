/*
 * Spec, Value and Source text triple attached to one MinilabChannel through MlChannelId.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class Format
    {
        public System.Guid Id { get; set; }
        public System.Guid MlChannelId { get; set; }
        public string Spec { get; set; }
        public string Value { get; set; }
        public string Source { get; set; }
    
        public virtual MinilabChannel MinilabChannel { get; set; }
    }
}
