/*
 * Holds per-minilab PDF options keyed by MinilabId. It links to pages through PdfPageLookup rows,
 * and the constructor starts that collection empty rather than null.
 */
namespace OMSqlite2020a
{
    using System;
    using System.Collections.Generic;

    public partial class Pdf
    {
        public Pdf()
        {
            this.PdfPageLookups = new HashSet<PdfPageLookup>();
        }

        public Nullable<bool> UseFolders { get; set; }
        public Nullable<bool> UsePages { get; set; }
        public System.Guid MinilabId { get; set; }

        public virtual Minilab Minilab { get; set; }
        public virtual ICollection<PdfPageLookup> PdfPageLookups { get; set; }
    }
}
