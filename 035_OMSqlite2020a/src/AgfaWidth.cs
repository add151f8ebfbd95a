/*
 * One width value belonging to the AgfaSurface whose Id is stored in Surface_id.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class AgfaWidth
    {
        public System.Guid Id { get; set; }
        public int Width { get; set; }
        public System.Guid Surface_id { get; set; }
    
        public virtual AgfaSurface AgfaSurface { get; set; }
    }
}
