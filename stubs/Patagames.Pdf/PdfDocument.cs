// Stand-in for Patagames.Pdf.Net.PdfDocument and its page collection (Pdfium.Net SDK): a new or
// loaded document, its pages, document information and saving, handed on to PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace Patagames.Pdf.Net
{
	public class PdfDocument : IDisposable
	{
		internal readonly SharpDocument Document;

		private PdfDocument(SharpDocument document)
		{
			Document = document;
			Pages = new PdfPageCollection(this);
		}

		public static PdfDocument CreateNew() => new PdfDocument(new SharpDocument());

		public static PdfDocument Load(string path) => new PdfDocument(PdfReader.Open(path, PdfDocumentOpenMode.Modify));

		public PdfPageCollection Pages { get; }

		public string Author { get => Document.Info.Author; set => Document.Info.Author = value; }
		public string Creator { get => Document.Info.Creator; set => Document.Info.Creator = value; }
		public string Keywords { get => Document.Info.Keywords; set => Document.Info.Keywords = value; }
		public string Subject { get => Document.Info.Subject; set => Document.Info.Subject = value; }
		public string Title { get => Document.Info.Title; set => Document.Info.Title = value; }

		/// <summary>
		/// PDFsharp writes its own name as the producer when saving.
		/// </summary>
		public string Producer
		{
			get => Document.Info.Elements.GetString("/Producer");
			set => Document.Info.Elements.SetString("/Producer", value);
		}

		public string CreationDate
		{
			get => Document.Info.Elements.GetString("/CreationDate");
			set => SetDate("/CreationDate", value);
		}

		public string ModificationDate
		{
			get => Document.Info.Elements.GetString("/ModDate");
			set => SetDate("/ModDate", value);
		}

		/// <summary>
		/// A date the current culture can read is written as a PDF date; other text as it is.
		/// </summary>
		private void SetDate(string key, string value)
		{
			if (DateTime.TryParse(value, out DateTime date))
				Document.Info.Elements.SetDateTime(key, date);
			else
				Document.Info.Elements.SetString(key, value);
		}

		/// <summary>
		/// The document information entries, keys without the leading slash.
		/// </summary>
		public IEnumerable<KeyValuePair<string, PdfTypeBase>> Info
		{
			get
			{
				var info = Document.Info;
				foreach (var key in info.Elements.Keys)
					yield return new KeyValuePair<string, PdfTypeBase>(key.TrimStart('/'),
						PdfTypeBase.Wrap(info.Elements[key], info, key));
			}
		}

		/// <summary>
		/// PDFsharp always writes the whole file, so every save is a non-incremental save.
		/// </summary>
		public void Save(string path, SaveFlags flags)
		{
			Document.Save(path);
		}

		public void Dispose()
		{
			Document.Dispose();
		}
	}

	public class PdfPageCollection : IEnumerable<PdfPage>
	{
		private readonly PdfDocument _document;
		private readonly List<PdfPage> _pages = new List<PdfPage>();

		internal PdfPageCollection(PdfDocument document)
		{
			_document = document;
			foreach (var page in document.Document.Pages)
				_pages.Add(new PdfPage(document, page));
		}

		public int Count => _pages.Count;

		public PdfPage this[int index] => _pages[index];

		/// <summary>
		/// A new blank page of the given size in points, at index.
		/// </summary>
		public PdfPage InsertPageAt(int index, double width, double height)
		{
			var sharpPage = _document.Document.Pages.Insert(index);
			sharpPage.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(width, height));
			var page = new PdfPage(_document, sharpPage);
			_pages.Insert(index, page);
			return page;
		}

		public IEnumerator<PdfPage> GetEnumerator() => _pages.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
