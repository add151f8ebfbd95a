/*
 * One surface entry under a NoritsuHF record, linked back by MinilabId; its NoritsuHFWidths
 * collection starts empty so widths can be added before saving.
 */
using System;
using System.Collections.Generic;

namespace OMSqlite2020a
{
    public class NoritsuHFSurface
    {
        public NoritsuHFSurface()
        {
            NoritsuHFWidths = new HashSet<NoritsuHFWidth>();
        }

        public Guid Id { get; set; }
        public Guid MinilabId { get; set; }
        public byte Surface { get; set; }

        public virtual NoritsuHF NoritsuHF { get; set; }
        public virtual ICollection<NoritsuHFWidth> NoritsuHFWidths { get; set; }
    }
}
