/*
 * Per-minilab EpsonDpof settings keyed by MinilabId. Every setting is nullable, so an unset value
 * stays null.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class EpsonDpof
    {
        public System.Guid MinilabId { get; set; }
        public Nullable<bool> Extended_order { get; set; }
        public Nullable<int> Order_number { get; set; }
        public Nullable<bool> Cd { get; set; }
        public Nullable<bool> Customerinfo { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
