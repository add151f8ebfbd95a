/*
 * Two plain data holders for order options: one with group and item ids and texts, one pairing a
 * business with group text.
 */
namespace OMInterfaces
{
    public class EldaFeningOrderOption
    {
        public string group_id { get; set; }
        public string group_text { get; set; }
        public string id { get; set; }
        public string text { get; set; }
    }

    public class PrintOrderOpt
    {
        public string Business { get; set; }
        public string GroupText { get; set; }
    }
}
