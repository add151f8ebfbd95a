/*
 * Settings for one minilab's NoritsuHF output, tied to its Minilab through MinilabId instead of an
 * Id of its own, and owning a set of NoritsuHFSurface rows that each list widths.
 */
using System;
using System.Collections.Generic;

namespace OMSqlite2020a
{
    public class NoritsuHF
    {
        public NoritsuHF()
        {
            NoritsuHFSurfaces = new HashSet<NoritsuHFSurface>();
        }

        public Guid MinilabId { get; set; }
        public bool? DeleteImage { get; set; }
        public bool? CmsFlag { get; set; }
        public byte? Fitting { get; set; }
        public byte? Surface { get; set; }
        public double? Border { get; set; }

        public virtual Minilab Minilab { get; set; }
        public virtual ICollection<NoritsuHFSurface> NoritsuHFSurfaces { get; set; }
    }
}
