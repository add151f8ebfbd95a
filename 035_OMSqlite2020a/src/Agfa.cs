/*
 * Entity holding one minilab's settings of type Agfa, keyed by the minilab Guid. It has a Minilab
 * navigation and a collection of AgfaSurface children.
 */
namespace OMSqlite2020a
{
    using System;
    using System.Collections.Generic;
    
    public class Agfa
    {
        public Agfa()
        {
            // An empty set is created up front so surfaces can be added without a null check.
            this.AgfaSurfaces = new HashSet<AgfaSurface>();
        }
    
        public System.Guid MinilabId { get; set; }
        public Nullable<bool> Dtfs { get; set; }
        public string Dealer_name { get; set; }
        public Nullable<bool> Folder_setup { get; set; }
        public Nullable<byte> Border { get; set; }
        public Nullable<int> Machine_number { get; set; }
        public Nullable<bool> Repro_mode { get; set; }
        public string Port { get; set; }
        public Nullable<byte> Model { get; set; }
    
        public virtual Minilab Minilab { get; set; }
        public virtual ICollection<AgfaSurface> AgfaSurfaces { get; set; }
    }
}
