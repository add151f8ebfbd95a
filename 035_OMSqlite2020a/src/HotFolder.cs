/*
 * Per-minilab HotFolder settings keyed by MinilabId. It has two nullable flags and five nullable
 * byte fields for order number, product, quantity, customer and order options.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class HotFolder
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
