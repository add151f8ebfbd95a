/*
 * Plain data for an order written as PDF: its number and files, each with adjustments, back print,
 * inversion and pixel size.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ImageInterfaces;

namespace PdfWrite
{
    public class PdfOrder
    {
        public string OrderNumber;
        /// <summary>
        /// Starts empty, so files can be added without a null check.
        /// </summary>
        public List<PdfFile> PdfFiles = new List<PdfFile>();
    }

    public class PdfFile
    {
        public string FileName;
        public AdjustValuesEventArgs AdjustValues;
        public string BackPrint;
        public int ImageWidthtPx;
        public int ImageHeightPx;
        public bool Invert;
    }
}
