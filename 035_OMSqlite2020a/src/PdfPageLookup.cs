/*
 * A row pairing one Pdf with one PdfPage, carrying its own Guid Id.
 */
namespace OMSqlite2020a
{
    using System;
    
    public partial class PdfPageLookup
    {
        public System.Guid Id { get; set; }
        public System.Guid Page_id { get; set; }
        public System.Guid Pdf_minilabId { get; set; }

        public virtual Pdf Pdf { get; set; }
        public virtual PdfPage PdfPage { get; set; }
    }
}
