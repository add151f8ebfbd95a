using System;

namespace OMPrintInterfaces.Order
{
    /// <summary>
    /// One image of an order and how many prints of it are made.
    /// </summary>
    [Serializable]
    public class Print
    {
        public string ImageFilename { get; set; }
        public string Channel { get; set; }
        public int Quantity { get; set; }
        public int FrameNum { get; set; }
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
    }
}
