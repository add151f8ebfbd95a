using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using OMPrintInterfaces;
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
		/// member). The image render needs WPF and fails inside AddImage2Page.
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

		/// <summary>
		/// Each page needs its image, so a file that cannot be rendered fails the document in
		/// every layout: nothing is saved and the failure names the file.
		/// </summary>
		[Fact]
		public void AnImageThatCannotBeRenderedFailsTheDocument()
		{
			var file = Path.Combine(Path.GetTempPath(), "pdfwrite" + Guid.NewGuid().ToString("N") + ".pdf");
			var pdfManage = NewPdfManage();
			var progress = new List<PdfProgressArgs>();
			pdfManage.progress += progress.Add;

			Assert.Equal(0, pdfManage.PrintDocument(TwoFileOrder(), file, 4, 6));
			Assert.Equal(0, pdfManage.PrintDocument(TwoFileOrder(), file));
			Assert.Equal(0, pdfManage.PrintPressDocument(TwoFileOrder(), file, 8, 10, 6.35, 3.175, false, true, true));

			Assert.False(File.Exists(file));
			Assert.Equal(3, progress.FindAll(p => p.Status == SuccessStatus.Failed && p.Message == "Image error a.jpg").Count);
		}
	}
}
