// Stand-in for Patagames.Pdf.Net.PdfFont (Pdfium.Net SDK): a font by family name and style, made
// into a PDFsharp font when text is measured or drawn (PDFsharp embeds it as Unicode, so the
// character set is not needed).
using Patagames.Pdf.Enums;
using PdfSharp.Drawing;

namespace Patagames.Pdf.Net
{
	public class PdfFont
	{
		private string _familyName;
		private XFontStyleEx _style;

		public static PdfFont CreateFont(PdfDocument document, string familyName, FontCharSet charset = FontCharSet.Default,
			bool isBold = false, bool isItalic = false, bool isVertical = false)
		{
			var style = XFontStyleEx.Regular;
			if (isBold)
				style |= XFontStyleEx.Bold;
			if (isItalic)
				style |= XFontStyleEx.Italic;
			return new PdfFont { _familyName = familyName, _style = style };
		}

		internal XFont GetXFont(float size) => new XFont(_familyName, size, _style);
	}
}
