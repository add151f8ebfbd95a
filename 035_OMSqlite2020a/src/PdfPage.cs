/*
 * Holds a PDF page definition with a channel, size, four margins, a units string and a Defined
 * string. Pages are tied to Pdf rows through PdfPageLookup.
 */
namespace OMSqlite2020a
{
    using System;
    using System.Collections.Generic;
    
    public partial class PdfPage
    {
        public PdfPage()
        {
            this.PdfPageLookups = new HashSet<PdfPageLookup>();
        }

        public System.Guid Id { get; set; }
        public string Channel { get; set; }
        /// <summary>
        /// The size and all margins are nullable, so a page may leave any of them unset. Units is
        /// free text rather than an enum.
        /// </summary>
        public Nullable<double> Width { get; set; }
        public Nullable<double> Height { get; set; }
        public string Units { get; set; }
        public Nullable<double> MarginTop { get; set; }
        public string Defined { get; set; }
        public Nullable<double> MarginBottom { get; set; }
        public Nullable<double> MarginLeft { get; set; }
        public Nullable<double> MarginRight { get; set; }

        public virtual ICollection<PdfPageLookup> PdfPageLookups { get; set; }
    }
}
