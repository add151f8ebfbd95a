// Stand-in for the Pdfium.Net SDK enumerations (Patagames.Pdf.Enums) that 040_PdfWrite names.
using System;

namespace Patagames.Pdf.Enums
{
	public enum SaveFlags
	{
		NoIncremental = 2
	}

	public enum FlattenFlags
	{
		Print = 1
	}

	public enum FillModes
	{
		None = 0,
		Alternate = 1,
		Winding = 2
	}

	[Flags]
	public enum PathPointFlags
	{
		CloseFigure = 1,
		LineTo = 2,
		MoveTo = 4
	}

	public enum FontCharSet
	{
		Default = 1
	}

	public enum PageRotate
	{
		Normal = 0
	}

	[Flags]
	public enum RenderFlags
	{
		None = 0
	}

	public enum BitmapFormats
	{
		FXDIB_1bppRgb = 1,
		FXDIB_Rgb,
		FXDIB_Rgb32,
		FXDIB_Argb,
		FXDIB_Rgba,
		FXDIB_Cmyk,
		FXDIB_Cmyka
	}
}
