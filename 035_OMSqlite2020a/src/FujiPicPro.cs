/*
 * Per-minilab FujiPicPro settings keyed by MinilabId. It holds image, merge, order, format and
 * temp folder paths plus a version string, all as text.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class FujiPicPro
    {
        public System.Guid MinilabId { get; set; }
        public string Imagefolder { get; set; }
        public string Mergefolder { get; set; }
        public string Formatlocation { get; set; }
        public string Orderfolder { get; set; }
        public string Version { get; set; }
        public string TempFolder { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
