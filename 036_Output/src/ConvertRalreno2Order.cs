/*
 * Builds a print Order from a RalrenoJob: it copies the order number, customer, channel and page
 * size, derives a comment from the order number and the optional kiosk id, and turns each included
 * image into a numbered Print.
 */
using MeldaNia;
using OMPrintInterfaces.Order;
using System.Collections.Generic;
using OMInterfaces.Enums;

namespace Output
{
    public static class ConvertRalreno2Order
    {
        public static Order GetOrder(RalrenoJob ralrenoJob)
        {
            Order order = new Order();
            order.OrderNumber = ralrenoJob.RalrenoOrder.OrderNumber;
            order.CustomerName = ralrenoJob.RalrenoOrder.Customer.CustomerName;
            // With no kiosk id the comment is just the order number, or an empty string when that
            // is null; otherwise both are joined, e.g. "A12" and "K7" give "A12#K7".
            if (string.IsNullOrWhiteSpace(ralrenoJob.RalrenoOrder.KioskOrderId))
            {
                order.Comment = ralrenoJob.RalrenoOrder.OrderNumber ?? "";
            }
            else
            {
                order.Comment = ralrenoJob.RalrenoOrder.OrderNumber + "#" + ralrenoJob.RalrenoOrder.KioskOrderId;
            }
            order.Channel = ralrenoJob.Name;
            order.WidthIn = ralrenoJob.WidthIn;
            order.HeightIn = ralrenoJob.HeightIn;

            var output = new List<Print>();
            int frame = 0;
            foreach (JobImage jobImage in ralrenoJob.Imagelist)
            {
                // Only non-ignored image entries become prints, and frames count only these, so
                // [image, ignored, image] gets frames 1 and 2 with no gap.
                if (jobImage.ImageFormat == FileFormat.Image && jobImage.Ignore == false)                    
                {
                    var print = new Print();
                    print.ImageFilename = jobImage.ImageFilename;
                    print.PixelHeight = jobImage.PixelHeight;
                    print.PixelWidth = jobImage.PixelWidth;
                    print.FrameNum = ++frame;
                    print.Quantity = jobImage.Quantity;
                    output.Add(print);
                }
            }
            order.PrintJobs = output;
            return order;
        }
    }
}
