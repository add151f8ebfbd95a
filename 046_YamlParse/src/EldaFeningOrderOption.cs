/*
 * Holds one order option as four string properties: group id and group text, option id and option
 * text.
 */
namespace YamlParse
{
    public class EldaFeningOrderOption
    {
        //{"group_id":38,"text":"Normal","id":130,"group_text":"Special Effects"}
        public string group_id { get; set; }
        public string group_text { get; set; }
        public string id { get; set; }
        public string text { get; set; }

    }
}
