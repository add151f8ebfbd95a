/*
 * Turns an image file into JPEG bytes and pixel dimensions for PDF output. BitmapProcessing
 * converts the product size into a WPF Size. It then asks the injected image processor for a
 * BitmapFrame at the given dpi, with optional adjustments and inversion. ConvertImage then encodes
 * that single frame as JPEG in memory.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;

namespace PdfWrite
{
    public class BitmapProcessing
    {
        private readonly IImageProcessor _imageProcessor;
        public BitmapProcessing(IImageProcessor imageProcessor)
        {
            _imageProcessor = imageProcessor;
        }
        public (byte[] ImageBytes, int ImageWidthtPx, int ImageHeightPx) GetImageBytes(string inputFile, System.Drawing.SizeF productSizeF, short dpi, bool invert, AdjustValuesEventArgs adjustValues = null)
        {
            Size productSize = new Size(productSizeF.Width, productSizeF.Height);

            BitmapFrame bitmapFrame = _imageProcessor.GetPdfBitmapSource(inputFile, productSize, dpi, adjustValues, invert);

            // Width and height are the frame's own pixel counts, returned with the encoded bytes.
            return (ConvertImage.GetJpgBytes(bitmapFrame), bitmapFrame.PixelWidth, bitmapFrame.PixelHeight);
        }

    }

    public static class ConvertImage
    {
        public static byte[] GetJpgBytes(BitmapFrame bitmapFrame)
        {
            var jpegEncoder = new JpegBitmapEncoder();
            jpegEncoder.Frames.Add(bitmapFrame);
            using (var memoryStream = new System.IO.MemoryStream())
            {
                jpegEncoder.Save(memoryStream);
                // ToArray copies the buffer, so the bytes stay usable after the stream is
                // disposed.
                return memoryStream.ToArray();
            }
        }
    }
}
