/*
 * Link row tying the FujiJob of one minilab (MinilabId) to a PrintingOrderOption
 * (Printorderoptid), with the surface text to use.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class FujiJobSurface
    {
        public System.Guid Id { get; set; }
        public System.Guid MinilabId { get; set; }
        public System.Guid Printorderoptid { get; set; }
        public string Surface { get; set; }
    
        public virtual FujiJob FujiJob { get; set; }
        public virtual PrintingOrderOption PrintingOrderOption { get; set; }
    }
}
