/*
 * A named setting with a Guid id, whose value is stored as a plain string.
 */
namespace OMSqlite2020a
{
    using System;
    
    public partial class Setting
    {
        public System.Guid Id { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
    }
}
