// Stand-in for Patagames.Pdf.Net.PdfPage (Pdfium.Net SDK): page boxes, the page dictionary and the
// page objects, which GenerateContent draws into the page through PDFsharp. Rendering a page to a
// bitmap needs a PDF renderer, which the stand-in does not have.
using System;
using System.Collections.Generic;
using System.Drawing;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SharpPage = PdfSharp.Pdf.PdfPage;

namespace Patagames.Pdf.Net
{
	public class PdfPage : IDisposable
	{
		internal readonly SharpPage Page;
		private int _generated;

		internal PdfPage(PdfDocument document, SharpPage page)
		{
			Document = document;
			Page = page;
			// A new page gets its resource dictionary at once, as in Pdfium.
			_ = page.Resources;
		}

		public PdfDocument Document { get; }

		/// <summary>
		/// Objects added here reach the page when GenerateContent is called.
		/// </summary>
		public List<PdfPageObject> PageObjects { get; } = new List<PdfPageObject>();

		public PdfTypeDictionary Dictionary => new PdfTypeDictionary(Page);

		public FS_RECTF MediaBox { get => GetBox("/MediaBox"); set => SetBox("/MediaBox", value); }
		public FS_RECTF CropBox { get => GetBox("/CropBox"); set => SetBox("/CropBox", value); }
		public FS_RECTF TrimBox { get => GetBox("/TrimBox"); set => SetBox("/TrimBox", value); }
		public FS_RECTF BleedBox { get => GetBox("/BleedBox"); set => SetBox("/BleedBox", value); }

		private FS_RECTF GetBox(string key)
		{
			PdfRectangle box;
			if (key == "/MediaBox")
				box = Page.MediaBox;
			else if (Page.Elements.ContainsKey(key))
				box = Page.Elements.GetRectangle(key);
			else
				throw new EntryNotFoundException(key.TrimStart('/') + " not found");
			return new FS_RECTF(box.X1, box.Y2, box.X2, box.Y1);
		}

		private void SetBox(string key, FS_RECTF box)
		{
			Page.Elements[key] = new PdfRectangle(new XPoint(box.left, box.bottom), new XPoint(box.right, box.top));
		}

		/// <summary>
		/// Draws the objects added since the last call into the page's content, in the order they
		/// were added.
		/// </summary>
		public void GenerateContent()
		{
			if (_generated == PageObjects.Count)
				return;
			using (var gfx = XGraphics.FromPdfPage(Page, XGraphicsPdfPageOptions.Append))
			{
				// XGraphics measures from the top left, y down; page objects use PDF space.
				gfx.MultiplyTransform(new XMatrix(1, 0, 0, -1, 0, Page.Height.Point));
				for (; _generated < PageObjects.Count; _generated++)
				{
					gfx.Save();
					PageObjects[_generated].Draw(gfx);
					gfx.Restore();
				}
			}
		}

		/// <summary>
		/// Flattening turns annotations and form fields into page content; pages without them are
		/// left as they are.
		/// </summary>
		public void FlattenPage(FlattenFlags flags)
		{
			if (Page.Elements.ContainsKey("/Annots"))
				throw new NotSupportedException("Flattening annotations needs Pdfium; the PDFsharp stand-in cannot do it.");
		}

		public void Render(Graphics graphics, Point location, Size size, PageRotate rotate, RenderFlags flags)
		{
			throw new NotSupportedException("Rendering a PDF page needs Pdfium; the PDFsharp stand-in writes PDFs only.");
		}

		public void Dispose()
		{
		}
	}
}
