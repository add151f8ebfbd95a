// Stand-in for Patagames.Pdf.Net.Controls.Wpf.PdfViewer (Pdfium.Net SDK's WPF viewer control):
// only the document it holds; it shows nothing.
namespace Patagames.Pdf.Net.Controls.Wpf
{
	public class PdfViewer
	{
		public PdfDocument Document { get; set; }
	}
}
