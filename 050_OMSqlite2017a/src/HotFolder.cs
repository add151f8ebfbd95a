/*
 * Hot folder settings of one Minilab, referenced by MinilabId. Every setting is nullable, so an
 * unset column reads as null, not false or zero, and callers must check HasValue.
 */
namespace OMSqlite2017a
{
    using System;
    
    public partial class HotFolder
    {
        public System.Guid MinilabId { get; set; }
        public Nullable<bool> AlphaNumeric { get; set; }
        public Nullable<bool> MultiImages { get; set; }
        public Nullable<byte> OrderNumber { get; set; }
        public Nullable<byte> Product { get; set; }
        public Nullable<byte> Quantity { get; set; }
        public Nullable<byte> Customer { get; set; }
        public Nullable<byte> OrderOptions { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
