/*
 * A single integer width belonging to one NoritsuHFSurface, referenced through Surface_id.
 */
using System;

namespace OMSqlite2020a
{
    public class NoritsuHFWidth
    {
        public Guid Id { get; set; }
        public int Width { get; set; }
        public Guid Surface_id { get; set; }

        public virtual NoritsuHFSurface NoritsuHFSurface { get; set; }
    }
}
