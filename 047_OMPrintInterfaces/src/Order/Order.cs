using System;
using System.Collections.Generic;

namespace OMPrintInterfaces.Order
{
    /// <summary>
    /// An order as written to XML for the outputs that read one.
    /// </summary>
    [Serializable]
    public class Order
    {
        public string OrderNumber { get; set; }
        public string CustomerName { get; set; }
        public string Comment { get; set; }
        public string Channel { get; set; }
        public double WidthIn { get; set; }
        public double HeightIn { get; set; }
        public List<Print> PrintJobs { get; set; } = new List<Print>();
    }
}
