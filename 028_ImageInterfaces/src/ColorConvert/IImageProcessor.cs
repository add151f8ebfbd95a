/*
 * Contract for an image processor that converts an input file to an output file with adjustment
 * values applied and returns a FileData, optionally sized, cropped or set to a dpi for a product.
 * It also renders a PDF input or a blank page as a bitmap frame, makes thumbnails, computes
 * megapixels and reports the profile state.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace ImageInterfaces.ColorConvert {
	public interface IImageProcessor {
		FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues, Size productSize, bool crop, short? dpi = null);
		FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues);
		/// <summary>
		/// A product size crops the image to the product's aspect.
		/// </summary>
		FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues, Size? productSize, short? dpi = null);
		FileData ProcessImage2Tif(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues);
		BitmapFrame GetPdfBitmapSource(string inputFile, Size productSizeIn, short dpi, AdjustValuesEventArgs adjustValues = null, bool invert = false);
		BitmapFrame GetBlankBitmapSource(Size productSizeIn, short dpi);
		void GenerateThumbAndCopy(string filename, string destName);
		double CalcMegaPixel(int dpi, double widthIn, double lengthIn);
		bool ProfileIsSet { get; }
		string ProfileUri { get; }
	}
}
