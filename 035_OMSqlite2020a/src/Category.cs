/*
 * Row pairing the category text in Category1 with its group text, keyed by Id.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class Category
    {
        public System.Guid Id { get; set; }
        public string Category1 { get; set; }
        public string Group_Text { get; set; }
    }
}
