/*
 * Contract for building drawing visuals of an image or a blank page for printing, with crop-mark
 * and centring switches.
 */
using System.Windows;
using System.Windows.Media;

namespace ImageInterfaces.ColorConvert {
	public interface IWinProcessor {
		DrawingVisual GetVisual1(string fileName, AdjustValuesEventArgs printJobAdjustValues,
			Rect pageRect96, Size pageSizePx, Size productSize96, Size productSizePx, bool printJobInvert, int pageNumber);
		DrawingVisual GetBlankBitmapSource(Rect pageRect96, short dpi);
		bool CropMarks { get; set; }
		bool CentreImage { get; set; }
	}
}
