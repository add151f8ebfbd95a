/*
 * Holds a printing order option whose Id, Group_id and Group_text are strings. PrintOrdOptID is
 * its only Guid, and the constructor starts its job-surface collection empty.
 */
namespace OMSqlite2020a
{
    using System;
    using System.Collections.Generic;
    
    public partial class PrintingOrderOption
    {
        public PrintingOrderOption()
        {
            this.FujiJobSurfaces = new HashSet<FujiJobSurface>();
        }

        public string Businessname { get; set; }
        public string Group_id { get; set; }
        public string Group_text { get; set; }
        public string Id { get; set; }
        public string Text { get; set; }
        public System.Guid PrintOrdOptID { get; set; }

        public virtual ICollection<FujiJobSurface> FujiJobSurfaces { get; set; }
    }
}
