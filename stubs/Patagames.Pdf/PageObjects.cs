// Stand-in for the Pdfium.Net SDK page objects (Patagames.Pdf.Net: PdfPageObject, PdfImageObject,
// PdfTextObject, PdfPathObject): each keeps what it draws and its matrix in PDF space, and draws
// itself through PDFsharp when its page generates content.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Patagames.Pdf.Enums;
using PdfSharp.Drawing;

namespace Patagames.Pdf.Net
{
	public abstract class PdfPageObject : IDisposable
	{
		private FS_MATRIX _matrix = new FS_MATRIX();

		/// <summary>
		/// A copy: a changed matrix takes effect when it is set back.
		/// </summary>
		public FS_MATRIX Matrix
		{
			get => _matrix.Copy();
			set => _matrix = value.Copy();
		}

		public FS_COLOR FillColor { get; set; } = FS_COLOR.Black;

		internal FS_MATRIX CurrentMatrix => _matrix;

		/// <summary>
		/// Draws in PDF space; the graphics state is saved and restored around the call.
		/// </summary>
		internal abstract void Draw(XGraphics gfx);

		internal static XMatrix ToXMatrix(FS_MATRIX m) => new XMatrix(m.a, m.b, m.c, m.d, m.e, m.f);

		internal static XColor ToXColor(FS_COLOR c) => XColor.FromArgb(c.A, c.R, c.G, c.B);

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The image fills the unit square that its matrix maps onto the page.
	/// </summary>
	public class PdfImageObject : PdfPageObject
	{
		private byte[] _imageData;

		public static PdfImageObject Create(PdfDocument document) => new PdfImageObject();

		/// <summary>
		/// The bitmap is copied, placed at (x, y) one point per pixel. A bitmap nobody drew on is
		/// blank (transparent) and adds nothing.
		/// </summary>
		public static PdfImageObject Create(PdfDocument document, PdfBitmap bitmap, float x, float y)
		{
			var image = new PdfImageObject
			{
				Matrix = new FS_MATRIX(bitmap.Width, 0, 0, bitmap.Height, x, y)
			};
			if (bitmap.HasImage)
			{
				using (var stream = new MemoryStream())
				{
					bitmap.Image.Save(stream, ImageFormat.Png);
					image._imageData = stream.ToArray();
				}
			}
			return image;
		}

		public void LoadJpegFile(byte[] jpegData)
		{
			_imageData = jpegData;
		}

		internal override void Draw(XGraphics gfx)
		{
			if (_imageData == null)
				return;
			var image = XImage.FromStream(new MemoryStream(_imageData));
			gfx.MultiplyTransform(ToXMatrix(CurrentMatrix));
			// Image rows run top down, PDF space bottom up.
			gfx.MultiplyTransform(new XMatrix(1, 0, 0, -1, 0, 1));
			gfx.DrawImage(image, 0, 0, 1, 1);
		}
	}

	/// <summary>
	/// The text starts at its location on the baseline; the matrix holds that location.
	/// </summary>
	public class PdfTextObject : PdfPageObject
	{
		private string _text;
		private PdfFont _font;
		private float _fontSize;

		public static PdfTextObject Create(string text, float x, float y, PdfFont font, float fontSize)
		{
			return new PdfTextObject
			{
				_text = text ?? "",
				_font = font,
				_fontSize = fontSize,
				Matrix = new FS_MATRIX(1, 0, 0, 1, x, y)
			};
		}

		public FS_POINTF Location
		{
			get => new FS_POINTF(CurrentMatrix.e, CurrentMatrix.f);
			set
			{
				CurrentMatrix.e = value.X;
				CurrentMatrix.f = value.Y;
			}
		}

		/// <summary>
		/// The box around the text's advance width, from the font's descent to its ascent, on the
		/// page.
		/// </summary>
		public FS_RECTF BoundingBox
		{
			get
			{
				var font = _font.GetXFont(_fontSize);
				double width = 0;
				if (_text.Length > 0)
				{
					var measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
					width = measure.MeasureString(_text, font).Width;
				}
				double lineSpace = font.GetHeight();
				double ascent = lineSpace * font.CellAscent / font.CellSpace;
				double descent = lineSpace * font.CellDescent / font.CellSpace;
				var m = CurrentMatrix;
				var xs = new List<double>();
				var ys = new List<double>();
				foreach (var (x, y) in new[] { (0d, -descent), (width, -descent), (width, ascent), (0d, ascent) })
				{
					xs.Add(m.a * x + m.c * y + m.e);
					ys.Add(m.b * x + m.d * y + m.f);
				}
				return new FS_RECTF(Min(xs), Max(ys), Max(xs), Min(ys));
			}
		}

		private static double Min(List<double> values) { double r = values[0]; foreach (var v in values) r = Math.Min(r, v); return r; }
		private static double Max(List<double> values) { double r = values[0]; foreach (var v in values) r = Math.Max(r, v); return r; }

		internal override void Draw(XGraphics gfx)
		{
			if (_text.Length == 0)
				return;
			gfx.MultiplyTransform(ToXMatrix(CurrentMatrix));
			// Glyphs rise up the page, y down in XGraphics.
			gfx.MultiplyTransform(new XMatrix(1, 0, 0, -1, 0, 0));
			gfx.DrawString(_text, _font.GetXFont(_fontSize), new XSolidBrush(ToXColor(FillColor)), 0, 0, XStringFormats.BaseLineLeft);
		}
	}

	/// <summary>
	/// Points in PDF space: MoveTo starts a subpath, LineTo draws to the point, CloseFigure closes
	/// the subpath. Filled with the fill mode, outlined when made with stroke; a fully transparent
	/// fill paints nothing. PDFsharp's XGraphicsPath cannot start an open subpath
	/// (StartFigure does nothing), so each subpath is drawn as a path of its own: overlapping
	/// subpaths are filled each on its own.
	/// </summary>
	public class PdfPathObject : PdfPageObject
	{
		private FillModes _fillMode;
		private bool _stroke;

		public static PdfPathObject Create(FillModes fillMode, bool isStroke)
		{
			return new PdfPathObject { _fillMode = fillMode, _stroke = isStroke };
		}

		public List<FS_PATHPOINTF> Path { get; } = new List<FS_PATHPOINTF>();

		public float LineWidth { get; set; } = 1;

		internal override void Draw(XGraphics gfx)
		{
			// Outlines are black, Pdfium's default stroke colour.
			var pen = _stroke ? new XPen(XColors.Black, LineWidth) : null;
			var brush = _fillMode != FillModes.None && FillColor.A > 0 ? new XSolidBrush(ToXColor(FillColor)) : null;
			if (pen == null && brush == null)
				return;

			gfx.MultiplyTransform(ToXMatrix(CurrentMatrix));
			XGraphicsPath figure = null;
			bool hasLines = false;
			XPoint current = default;
			foreach (var point in Path)
			{
				var next = new XPoint(point.X, point.Y);
				if (point.Flags.HasFlag(PathPointFlags.MoveTo))
				{
					DrawFigure(gfx, pen, brush, hasLines ? figure : null);
					hasLines = false;
					figure = new XGraphicsPath
					{
						FillMode = _fillMode == FillModes.Winding ? XFillMode.Winding : XFillMode.Alternate
					};
				}
				else if (point.Flags.HasFlag(PathPointFlags.LineTo) && figure != null)
				{
					figure.AddLine(current, next);
					hasLines = true;
				}
				if (point.Flags.HasFlag(PathPointFlags.CloseFigure))
					figure?.CloseFigure();
				current = next;
			}
			DrawFigure(gfx, pen, brush, hasLines ? figure : null);
		}

		private static void DrawFigure(XGraphics gfx, XPen pen, XBrush brush, XGraphicsPath figure)
		{
			if (figure == null)
				return;
			if (pen != null && brush != null)
				gfx.DrawPath(pen, brush, figure);
			else if (pen != null)
				gfx.DrawPath(pen, figure);
			else
				gfx.DrawPath(brush, figure);
		}
	}
}
