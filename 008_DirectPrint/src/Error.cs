/*
 * Describes an error report for XmlSerializer. The eight string properties map to XML elements.
 * The four [XmlIgnore] fields are never read or written by it, so they keep their defaults after
 * deserializing.
 */
using System;
using System.Xml.Serialization;

namespace DirectPrint
{
    public enum ErrorReset
    {
        NeedsReset = 0,
        NoReset = 1,
        HasReset = 2
    }

    [Serializable]
    public class Error
    {
        [XmlIgnore] public int EventCode;
        [XmlIgnore] public int FatalEventCode;
        /// <summary>
        /// Defaults to NeedsReset, the enum's zero member.
        /// </summary>
        [XmlIgnore] public ErrorReset IsReset;
        [XmlIgnore] public long EventTime;
        public string ErrorLevel { get; set; }
        public string MachineID { get; set; }
        public string WarningCode { get; set; }
        public string ErrorString1 { get; set; }
        public string ErrorString2 { get; set; }
        public string ErrorString3 { get; set; }
        public string ErrorNo { get; set; }
        public string Recovery { get; set; }
    }
}
