using System;
using System.Xml.Serialization;
using ImageInterfaces;
using OMInterfaces.MinilabInterfaces;

namespace OMPrintInterfaces.Order
{
    /// <summary>
    /// A print as an output makes it: the image, its backprint and how it fills the paper.
    /// </summary>
    [Serializable]
    public class PrintJob : Print
    {
        public string DestFilename { get; set; }
        public string PhotoDate { get; set; }
        public string BackprintLine1 { get; set; }
        public string BackprintLine2 { get; set; }
        public string Filenameshort { get; set; }
        [XmlIgnore]
        public AdjustValuesEventArgs AdjustValues { get; set; }
        public bool IsIndex { get; set; }
        public bool Invert { get; set; }
        public PageFill FitFill { get; set; }
        public double BorderMm { get; set; }

        internal PrintJob Copy()
        {
            return (PrintJob)MemberwiseClone();
        }
    }
}
