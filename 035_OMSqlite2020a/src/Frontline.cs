/*
 * Per-minilab Frontline settings keyed by MinilabId: a device string, an optional mode byte and a
 * remove-order flag.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class Frontline
    {
        public System.Guid MinilabId { get; set; }
        public Nullable<bool> Remove_order { get; set; }
        public Nullable<byte> Mode { get; set; }
        public string Device { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
