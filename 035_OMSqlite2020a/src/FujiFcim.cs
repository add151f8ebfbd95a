/*
 * Per-minilab FujiFcim settings holding an image folder and a surface string, keyed by MinilabId.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class FujiFcim
    {
        public System.Guid MinilabId { get; set; }
        public string ImageFolder { get; set; }
        public string Surface { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
