/*
 * Holds one order job as a tree of plain string fields: the settings hold batches, each batch
 * holds orders, and each order holds images with a quantity, a path, two back-print rows and a
 * rotation angle. Output.Print walks this tree in list order to build order.xml. Every value,
 * including the flag and the angle, is a string and is written out as it is.
 */
using System.Collections.Generic;

namespace FrontLineOutput
{
    public class FrontLineOutSettings
    {
        public string OrderNumber;
        /// <summary>
        /// Copied verbatim into the removeAfterProcess attribute of the root frontline element.
        /// </summary>
        public string RemoveAfterProcess = "false";
        
        public List<Batch> Batches = new List<Batch>();

        public FrontLineOutSettings(string orderNumber)
        {
            OrderNumber = orderNumber;
        }

        public class Batch
        {
            public string BatchCode;
            public string CustomerId;
            /// <summary>
            /// Used for the device child element of the batch unless the caller replaces it.
            /// </summary>
            public string Device = "Ralreno";
            public List<Order> Orders = new List<Order>();

            public class Order
            {
                public string Sort;

                public List<Image> Images = new List<Image>();

                public Order(string sort)
                {
                    Sort = sort;
                }

                public class Image
                {
                    public string Quantity;
                    public string Path;
                    public string BackprintRow1;
                    public string BackprintRow2;

                    /// <summary>
                    /// The constructor never sets this, so an image is written with
                    /// rotationAngle="0" unless the caller changes it.
                    /// </summary>
                    public string RotationAngle = "0";

                    /// <summary>
                    /// The path comes before the quantity here, unlike the field order above.
                    /// </summary>
                    public Image(string path, string qty, string bp1, string bp2)
                    {
                        Quantity = qty;
                        Path = path;

                        BackprintRow1 = bp1;
                        BackprintRow2 = bp2;
                    }
                }
            }
        }
    }
}
