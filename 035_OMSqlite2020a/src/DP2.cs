/*
 * Settings for DP2 output of one minilab, keyed by MinilabId, with an image folder, three nullable
 * byte flags and crop settings text.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class DP2
    {
        public System.Guid MinilabId { get; set; }
        public string ImageFolder { get; set; }
        public Nullable<byte> Autoprint { get; set; }
        public Nullable<byte> Autobalance { get; set; }
        public Nullable<byte> SendProfile { get; set; }
        public string CropSettings { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
