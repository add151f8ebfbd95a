// Stand-in for Patagames.Pdf.Net.PdfCommon (Pdfium.Net SDK): library start-up.
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

namespace Patagames.Pdf.Net
{
	public static class PdfCommon
	{
		private static bool _initialized;

		/// <summary>
		/// Takes the licence key as the SDK does; the stand-in has no licence of its own to check.
		/// Sets up fonts for PDFsharp once: Windows fonts under Windows, elsewhere PDFsharp's
		/// built-in fallback (Segoe WP, shipped inside the PDFsharp package).
		/// </summary>
		public static void Initialize(string licenseKey = null)
		{
			if (_initialized)
				return;
			GlobalFontSettings.UseWindowsFontsUnderWindows = true;
			if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
				GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
			_initialized = true;
		}
	}
}
