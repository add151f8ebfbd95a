/*
 * One category row with a Guid key, its name and group text.
 */
namespace OMSqlite2017a
{
    using System;
    
    public partial class Category
    {
        public System.Guid id { get; set; }
        public string Category1 { get; set; }
        public string Group_Text { get; set; }
    }
}
