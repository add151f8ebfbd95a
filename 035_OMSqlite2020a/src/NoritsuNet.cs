/*
 * Order and CD flags for one minilab's NoritsuNet output, tied to the Minilab solely by MinilabId;
 * every setting may be null.
 */
using System;

namespace OMSqlite2020a
{
    public class NoritsuNet
    {
        public Guid MinilabId { get; set; }
        public bool? Extended_order { get; set; }
        public int? Order_number { get; set; }
        public bool? Cd { get; set; }
        public bool? Customerinfo { get; set; }

        public virtual Minilab Minilab { get; set; }
    }
}
