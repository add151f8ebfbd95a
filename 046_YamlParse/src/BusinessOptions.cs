/*
 * Holds a result flag, a business name and an autoconfiguration code as plain public fields.
 */
namespace YamlParse
{
    public struct BusinessOptions
    {
        public bool result;
        public string businessName;
        public string autoconfigurationCode;

    }
}
