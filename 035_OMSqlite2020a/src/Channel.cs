/*
 * Channel belonging to one minilab through MinilabId, ordered by the required Sequence, with an
 * optional options byte and nullable width and height.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class Channel
    {
        public System.Guid Id { get; set; }
        public string Channel1 { get; set; }
        public string Description { get; set; }
        public int Sequence { get; set; }
        public System.Guid MinilabId { get; set; }
        public Nullable<byte> Options { get; set; }
        public Nullable<double> Width { get; set; }
        public Nullable<double> Height { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
