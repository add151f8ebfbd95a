/*
 * Describes the report message read by ReadLogMessages and ReadReportStatus. LogMessage starts
 * non-null, so a file lacking that element still yields an empty LogMessage.
 */
using System;
using System.Xml.Serialization;

namespace DirectPrint
{
    [Serializable]
    public class LogMessages
    {
        public String TaskID { get; set; }
        public LogMessage LogMessage { get; set; } = new LogMessage();
    }

    [Serializable]
    public class LogMessage
    {
        public String Type { get; set; }
        public String Text { get; set; }
        public String FujiErrorCode { get; set; }
    }
}
