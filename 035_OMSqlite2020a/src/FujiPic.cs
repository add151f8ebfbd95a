/*
 * Per-minilab FujiPic settings keyed by MinilabId: image and format folders, a version string and
 * an optional sparse-output flag.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class FujiPic
    {
        public System.Guid MinilabId { get; set; }
        public string Imagefolder { get; set; }
        public string Formatlocation { get; set; }
        public Nullable<bool> Sparseoutput { get; set; }
        public string Version { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
