/*
 * Per-minilab FujiJob settings keyed by MinilabId, with printer, folder and flag values. It owns a
 * set of FujiJobSurface rows that pair printing order options with surfaces.
 */
namespace OMSqlite2020a
{
    using System;
    using System.Collections.Generic;
    
    public class FujiJob
    {
        public FujiJob()
        {
            // Starts empty so surfaces can be added without a null check.
            this.FujiJobSurfaces = new HashSet<FujiJobSurface>();
        }
    
        public System.Guid MinilabId { get; set; }
        public string Surface { get; set; }
        public string Printer { get; set; }
        public Nullable<bool> Cd { get; set; }
        public Nullable<bool> AutoCorrect { get; set; }
        public string FormatLocation { get; set; }
        public string CDStagingFolder { get; set; }
        public string ImageFolder { get; set; }
    
        public virtual Minilab Minilab { get; set; }
        public virtual ICollection<FujiJobSurface> FujiJobSurfaces { get; set; }
    }
}
