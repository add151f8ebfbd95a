/*
 * Defines the objects XmlSerializer fills from status files: OrderStatus for one order, and
 * PrinterStatusList for the list of printers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DirectPrint
{
    public enum StatusCode
    {
        Offline,
        Ok,
        Error,
        Busy
    }

    [Serializable]
    public class OrderStatus
    {
        public String OrderNo { get; set; }
        public String Status { get; set; }
        public String machineID { get; set; }
        public int orderNum { get; set; }
        public int printedNum { get; set; }
    }

    [Serializable]
    public class PrinterStatusList
    {
        /// <summary>
        /// Computed from the list and has no setter, so XmlSerializer neither writes nor reads it.
        /// </summary>
        public int Number => Printers.Count;
        public List<Printer> Printers { get; set; } = new List<Printer>();
    }

    [Serializable]
    public class Printer
    {
        /// <summary>
        /// Public fields are serialized alongside the properties.
        /// </summary>
        public String PrinterName;
        public int MediaCode;
        public String ID { get; set; }
        public String Status { get; set; }
        public byte Code { get; set; }
        public double PaperWidth { get; set; }
    }
}
