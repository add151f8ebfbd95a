/*
 * Backprint definition made of two lines, each with a byte value and two text parts, plus a date
 * format, custom text and an optional type byte.
 */
namespace OMSqlite2020a
{
    using System;
    
    public class Backprint
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public Nullable<byte> Type { get; set; }
        public byte BPLine1Value { get; set; }
        public byte BPLine2Value { get; set; }
        public string BPLine1aText { get; set; }
        public string BPLine1bText { get; set; }
        public string BPLine2aText { get; set; }
        public string BPLine2bText { get; set; }
        public string BPDateFormat { get; set; }
        public string CustomText { get; set; }
    }
}
