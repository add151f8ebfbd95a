/*
 * Holds per-minilab press output settings. These cover bleed and per-side slug sizes with a unit
 * string, optional flags for bleed, crop marks, crop box and folders, two security strings, a font
 * and hot-folder details.
 */
namespace OMSqlite2020a
{
    using System;
    
    public partial class PdfPress
    {
        public System.Guid MinilabId { get; set; }
        public Nullable<double> Bleed { get; set; }
        public Nullable<double> SlugT { get; set; }
        public Nullable<double> SlugR { get; set; }
        public Nullable<double> SlugB { get; set; }
        public Nullable<double> SlugL { get; set; }
        public string Unit { get; set; }
        public Nullable<bool> AddBleed { get; set; }
        public Nullable<bool> CropMarks { get; set; }
        public Nullable<bool> CropBox { get; set; }
        public Nullable<bool> Folders { get; set; }
        public string SecurityUser { get; set; }
        public string SecurityOwner { get; set; }
        public string HotFolderName { get; set; }
        public string Font { get; set; }
        /// <summary>
        /// Nullable, so a row can have a hot-folder name with no linked minilab id.
        /// </summary>
        public Nullable<System.Guid> HotFolderMinilabId { get; set; }

        public virtual Minilab Minilab { get; set; }
    }
}
