/*
 * Per-minilab FujiC8 settings keyed by MinilabId. It holds device and server strings, a device
 * file location and list, two optional bytes and an optional check flag.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class FujiC8
    {
        public System.Guid MinilabId { get; set; }
        public string Device { get; set; }
        public string Devicefileloc { get; set; }
        public Nullable<byte> Backprint { get; set; }
        public Nullable<byte> Fitfill { get; set; }
        public Nullable<bool> Dsc_chk { get; set; }
        public string Devicelist { get; set; }
        public string Server { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
