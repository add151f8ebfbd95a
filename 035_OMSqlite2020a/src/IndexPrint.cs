/*
 * Index print layout for one minilab, named per channel, with required Width and Height, an
 * optional IsMetric flag and an optional Logo reached through the nullable LogoId.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class IndexPrint
    {
        public System.Guid Id { get; set; }
        public System.Guid MinilabId { get; set; }
        public string Channel { get; set; }
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Nullable<bool> IsMetric { get; set; }
        public Nullable<System.Guid> LogoId { get; set; }
    
        public virtual Minilab Minilab { get; set; }
        public virtual Logo Logo { get; set; }
    }
}
