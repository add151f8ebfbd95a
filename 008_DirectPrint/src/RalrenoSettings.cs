/*
 * Names the XML files the program exchanges, each resolved against CommonFolder. When CommonFolder
 * is null, empty or whitespace, the bare name is returned and resolves against the current
 * directory; otherwise Path.Combine joins them, so C:\share gives C:\share\report.xml. Properties
 * are computed on each read, so changing CommonFolder takes effect at once.
 */
using System.Net.NetworkInformation;

namespace DirectPrint
{
    public static class RalrenoSettings
    {
        public const string _orderXmlFile = "DX100-1.xml";
        public const string _d700orderXmlFile = "D700-1.xml";
        public const string _reportXmlFile = "report.xml";
        public const string _statusXmlFile = "order_status.xml";
        public const string _errorXmlFile = "error.xml";
        public const string _commandXmlFile = "command.xml";
        public const string _printerListXmlFile = "printer_list.xml";

        public static string CommonFolder { get; set; }

        static string CombinePath(string filename) => 
            string.IsNullOrWhiteSpace(CommonFolder) ? filename : System.IO.Path.Combine(CommonFolder, filename);

        public static string OrderXmlFile => CombinePath(_orderXmlFile);

        public static string D700OrderXmlFile => CombinePath(_d700orderXmlFile);

        public static string ReportXmlFile => CombinePath(_reportXmlFile);

        public static string StatusXmlFile => CombinePath(_statusXmlFile);

        public static string PrinterStatusXmlFile => CombinePath(_printerListXmlFile);

        public static string ErrorXmlFile => CombinePath(_errorXmlFile);

        public static string CommandXmlFile => CombinePath(_commandXmlFile);
    }
}
