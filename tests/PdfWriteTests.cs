using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using OMPrintInterfaces;
using PdfSharp.Pdf.IO;
using PdfWrite;
using Xunit;

namespace Tests
{
	public class PdfWriteTests
	{
		/// <summary>
		/// PdfManage's constructor takes an IImageProcessor, and nothing implementing it (not even a
		/// proxy) loads under Mono, since it names WPF's BitmapFrame. So the writer is made without
		/// its constructor: no image processor and no profile, units millimetres (Units' first
		/// member). The image render needs WPF and fails inside AddImage2Page, which leaves each
		/// page without its image.
		/// </summary>
		private static PdfManage NewPdfManage()
		{
			return (PdfManage)FormatterServices.GetUninitializedObject(typeof(PdfManage));
		}

		private static PdfOrder TwoFileOrder()
		{
			var order = new PdfOrder { OrderNumber = "1001" };
			order.PdfFiles.Add(new PdfFile { FileName = "a.jpg", BackPrint = "1001 a" });
			order.PdfFiles.Add(new PdfFile { FileName = "b.jpg", BackPrint = "1001 b" });
			return order;
		}

		[Fact]
		public void PrintDocumentWritesAPageOfTheGivenSizePerFile()
		{
			var file = Path.Combine(Path.GetTempPath(), "pdfwrite" + Guid.NewGuid().ToString("N") + ".pdf");
			try
			{
				var pdfManage = NewPdfManage();
				var progress = new List<PdfProgressArgs>();
				pdfManage.progress += progress.Add;
				var order = TwoFileOrder();

				Assert.Equal(2, pdfManage.PrintDocument(order, file, 4, 6));

				using (var pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
				{
					Assert.Equal(2, pdf.PageCount);
					foreach (var page in pdf.Pages)
					{
						Assert.Equal(288, page.Width.Point, 2);
						Assert.Equal(432, page.Height.Point, 2);
					}
				}
				var last = progress[progress.Count - 1];
				Assert.Same(order, last.PdfOrder);
				Assert.Equal(SuccessStatus.Printed, last.Status);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// 8x10 in with 6.35 mm (18 pt) slug and 3.175 mm (9 pt) bleed: bleed not in the artwork adds
		/// both on each side; bleed included adds only the slug. The trim box lies inside slug and
		/// bleed, the bleed box inside the slug; the crop box is set only when asked for.
		/// </summary>
		[Theory]
		[InlineData(false, true, 630, 774)]
		[InlineData(true, false, 612, 756)]
		public void PrintPressDocumentAddsSlugAndBleedAroundTheTrimBox(bool bleedIncluded, bool cropBox, double width, double height)
		{
			var file = Path.Combine(Path.GetTempPath(), "pdfpress" + Guid.NewGuid().ToString("N") + ".pdf");
			try
			{
				Assert.Equal(2, NewPdfManage().PrintPressDocument(TwoFileOrder(), file, 8, 10, 6.35, 3.175, bleedIncluded, true, cropBox));

				using (var pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
				{
					Assert.Equal(2, pdf.PageCount);
					var page = pdf.Pages[1];
					Assert.Equal(width, page.Width.Point, 2);
					Assert.Equal(height, page.Height.Point, 2);
					Assert.Equal(27, page.TrimBox.X1, 2);
					Assert.Equal(width - 27, page.TrimBox.X2, 2);
					Assert.Equal(18, page.BleedBox.Y1, 2);
					Assert.Equal(cropBox, page.Elements.ContainsKey("/CropBox"));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void PrintDocumentReportsFailureWhenTheFileCannotBeSaved()
		{
			var file = Path.Combine(Path.GetTempPath(), "missing" + Guid.NewGuid().ToString("N"), "out.pdf");
			var pdfManage = NewPdfManage();
			var progress = new List<PdfProgressArgs>();
			pdfManage.progress += progress.Add;

			Assert.Equal(0, pdfManage.PrintDocument(TwoFileOrder(), file, 4, 6, 5));

			Assert.Equal(SuccessStatus.Failed, progress[progress.Count - 1].Status);
		}
	}
}
