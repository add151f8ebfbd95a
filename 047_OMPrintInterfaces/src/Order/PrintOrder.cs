/*
 * Carries one job of an order to an output: the order's text details, its print size, layout
 * options and the list of PrintJob items to make, with no behaviour of its own.
 */
using System.Collections.Generic;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;

namespace OMPrintInterfaces.Order
{
    /// <summary>
    /// One job of an order as the outputs print it: the order's details and its prints.
    /// </summary>
    public class PrintOrder
    {
        public string OrderNumber { get; set; }
        public string KioskOrderId { get; set; }
        public string CustomerName { get; set; }
        public string Comment { get; set; }
        public string Channel { get; set; }
        public string Printsize { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string BackprintLine1 { get; set; }
        public string BackprintLine2 { get; set; }
        public double WidthIn { get; set; }
        public double HeightIn { get; set; }
        /// <summary>
        /// Starts as an empty list, so prints can be added to a new order without creating the list
        /// first.
        /// </summary>
        public List<PrintJob> PrintJobs { get; set; } = new List<PrintJob>();
        public OrderIndexEnum IndexEnum { get; set; }
        public CheckOption Option { get; set; }
        public PageFill FitFill { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from a count of zero.
        /// </summary>
        public int? DuplexQty { get; set; }
        public bool? AutoCorrect { get; set; }
    }
}
