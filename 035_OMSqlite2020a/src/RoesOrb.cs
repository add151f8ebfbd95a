/*
 * Holds per-minilab connection settings: a server URL with id and password strings, local and
 * remote image URLs with their own user and password, a test flag, an image flag and a lab id.
 */
namespace OMSqlite2020a
{
    using System;
    
    public partial class RoesOrb
    {
        public System.Guid MinilabId { get; set; }
        public Nullable<bool> IsTest { get; set; }
        public string ServerUrl { get; set; }
        public string ImageUrlLocal { get; set; }
        public string ImageUrl { get; set; }
        public string ImageUrlUser { get; set; }
        public string ImageUrlPassword { get; set; }
        public string ServerId { get; set; }
        public string ServerPassword { get; set; }
        public Nullable<bool> IsRalrenoImage { get; set; }
        public string LabId { get; set; }

        public virtual Minilab Minilab { get; set; }
    }
}
