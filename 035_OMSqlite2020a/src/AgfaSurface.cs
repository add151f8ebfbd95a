/*
 * One surface entry for an Agfa row, with its own Id, linked to its parent through MinilabId and
 * owning AgfaWidth children.
 */
namespace OMSqlite2020a
{
    using System;
    using System.Collections.Generic;
    
    public class AgfaSurface
    {
        public AgfaSurface()
        {
            // Starts empty so widths can be added at once.
            this.AgfaWidths = new HashSet<AgfaWidth>();
        }
    
        public System.Guid Id { get; set; }
        public System.Guid MinilabId { get; set; }
        public int Surface { get; set; }
        public string Surfacename { get; set; }
    
        public virtual Agfa Agfa { get; set; }
        public virtual ICollection<AgfaWidth> AgfaWidths { get; set; }
    }
}
