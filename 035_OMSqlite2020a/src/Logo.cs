/*
 * Stored image bytes with a display name and source file name, which any number of IndexPrint rows
 * can reference through LogoId.
 */
namespace OMSqlite2020a
{
    using System;
    using System.Collections.Generic;
    
    public class Logo
    {
        public Logo()
        {
            // Starts empty so the referencing index prints can be added directly.
            this.IndexPrints = new HashSet<IndexPrint>();
        }
    
        public System.Guid Id { get; set; }
        public byte[] Image { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
    
        public virtual ICollection<IndexPrint> IndexPrints { get; set; }
    }
}
