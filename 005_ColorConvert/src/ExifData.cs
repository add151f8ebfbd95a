/*
 * Declares an enum of outcomes for reading an image's colour metadata, and a plain struct holding
 * a file name, print size and quantity.
 */
namespace ColorConvert
{
    public enum ExifData
    {
        NoMetaData,
        sRGB,
        AdobeRGB,
        Other,
        NoExif,
        Error,
    }

    public struct ImagePrintSize
    {
        public string FileName;

        public string PrintSize;

        public int Qty;
    }
}
