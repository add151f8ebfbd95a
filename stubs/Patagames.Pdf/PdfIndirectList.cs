// Stand-in for Patagames.Pdf.Net.PdfIndirectList (Pdfium.Net SDK): a document's numbered
// (indirect) objects, kept by PDFsharp's object table.
using System;
using Patagames.Pdf.Net.BasicTypes;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf.Net
{
	public class PdfIndirectList
	{
		private readonly PdfDocument _document;

		private PdfIndirectList(PdfDocument document)
		{
			_document = document;
		}

		public static PdfIndirectList FromPdfDocument(PdfDocument document) => new PdfIndirectList(document);

		/// <summary>
		/// Makes the object an indirect object of the document and returns its object number.
		/// Only dictionaries, streams and arrays can be made indirect here.
		/// </summary>
		public int Add(PdfTypeBase obj)
		{
			if (!(obj.Item is PdfObject pdfObject))
				throw new NotSupportedException("Only dictionaries, streams and arrays can be added as indirect objects.");
			_document.Document.Internals.AddObject(pdfObject);
			return PdfInternals.GetObjectNumber(pdfObject);
		}

		internal PdfObject GetObject(int objectNumber)
		{
			return _document.Document.Internals.GetObject(new PdfObjectID(objectNumber))
				?? throw new ArgumentOutOfRangeException(nameof(objectNumber), "No object " + objectNumber + " in the document.");
		}
	}
}
