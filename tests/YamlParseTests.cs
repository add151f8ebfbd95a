/*
 * Tests check that order folders on disk are read correctly: each test writes a temporary order
 * folder, parses its order.yml into a dictionary with ParseLines, and wraps parts of that
 * dictionary in the typed views. The first test reads a photo order and looks up print images. The
 * second reads a photo-gift order and builds jobs from its rendered pages. The third checks that
 * an order with no time zone is rejected. Every test deletes its folder in a finally block, even
 * when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaNia;
using OMInterfaces.Enums;
using Xunit;
using YamlParse;

namespace Tests
{
	// Parse.GetRalrenoOrder builds a MeldaNia.RalrenoOrder, which has a WPF Brush field and cannot
	// load under Mono; these tests run the parsing beneath it: order.yml into the typed views, and
	// GetJobImages, which finds the images and builds the photo-gift jobs.
	public class YamlParseTests
	{
		private const string PhotoOrder = @"---
:id: 1001
:order_status: :new
:been_paid: true
:charged_price: '12.50'
:year: 2024
:month: 3
:day: 5
:hour: 14
:minute: 7
:zone: UTC
:customer:
  :first_name: ""Ren\xC3\xA9e""
  :last_name: Dupont
:shopping_cart:
  :channel: web
:fulfillment:
  :order_fulfillment: :multiple_fulfillers
  :current_store: '12'
  :fulfillers:
  - '12'
  - '14'
:all_stores:
- :id: '12'
  :name: Main Street
- :id: '14'
  :name: Harbour
:print_formats:
- :id: 7
  :name_en: 4x6 Glossy
:photos:
- :filename: IMG_1.jpg
  :prints:
  - :print_format_id: 7
    :print_width: 6.5
    :print_height: 4
    :quantity: '2'
    :fulfillment_store_id: '12'
- :filename: IMG_2.jpg
  :prints:
  - :print_format_id: 7
    :quantity: 1
    :fulfillment_store_id: '14'
- :filename: IMG_3.jpg
";

		private const string GiftOrder = @"---
:id: 1002
:year: 2024
:month: 3
:day: 6
:hour: 9
:minute: 30
:zone: EST
:fulfillment:
  :order_fulfillment: :normal
:photo_gift_orders:
- :text: Photo Book
  :spec_names: Cover;Paper
  :spec_values: Hard;Matte
  :page_count: 3
  :quantity: 2
  :page_orders:
  - :id: 1
    :width: 1800
    :height: 1200
    :scale: 300dpi
  - :id: 2
    :width: 1800
    :height: 1200
";

		/// <summary>
		/// The same bytes are written into every image file the tests create.
		/// </summary>
		private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xD9 };

		/// <summary>
		/// Builds the folder root/name with order.yml and an empty metadata/download_complete file.
		/// It then writes each image under its relative path, creating subfolders such as
		/// originals/ first.
		/// </summary>
		private static string MakeOrder(string root, string name, string yml, params string[] images)
		{
			var folder = Path.Combine(root, name);
			Directory.CreateDirectory(Path.Combine(folder, "metadata"));
			File.WriteAllText(Path.Combine(folder, "order.yml"), yml);
			File.WriteAllText(Path.Combine(folder, "metadata", "download_complete"), "");
			foreach (var image in images)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, image)));
				File.WriteAllBytes(Path.Combine(folder, image), Jpeg);
			}
			return folder;
		}

		/// <summary>
		/// A GUID in "N" format gives each test its own folder, so runs cannot clash; the whole
		/// root is deleted afterwards.
		/// </summary>
		private static string NewRoot() => Path.Combine(Path.GetTempPath(), "orders" + Guid.NewGuid().ToString("N"));

		[Fact]
		public async Task PhotoOrderIsReadWithCustomerPrintsAndImages()
		{
			var root = NewRoot();
			var folder = MakeOrder(root, "order 1001", PhotoOrder,
				"transformed_photos/IMG_1.jpg", "originals/IMG_1.jpg", "originals/IMG_2.jpg");
			try
			{
				var yml = await ParseLines.GetDictionaryAsync(Path.Combine(folder, "order.yml"));

				var order = new Root(yml);
				Assert.Equal("1001", order.OrderNumber);
				Assert.True(order.BeenPaid);
				Assert.Equal("12.50", order.ChargedPrice);
				// The order's zone is UTC, so the expected time is 14:07 on 5 March converted to
				// local time.
				Assert.Equal(TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2024, 3, 5, 14, 7, 0), TimeZoneInfo.Local), order.DateTime);
				var customer = new YamlParse.Customer(GetValues.SubValues(yml, ":customer"));
				// The first name holds UTF-8 byte escapes; DecodeFromUtf8 must turn them into
				// "Renée" before the name is joined.
				Assert.Equal("Renée Dupont", customer.FirstName.DecodeFromUtf8() + " " + customer.LastName);
				Assert.Equal(new[] { "12", "14" }, new Fulfiller(yml).Fulfillers);

				var photos = GetValues.SubValuesList(yml, ":photos").Select(p => new Photo((Dictionary<object, object>)p)).ToList();
				var prints = photos.SelectMany(p => p.Prints).ToList();
				// The first quantity is the quoted string '2' and the second the plain number 1.
				// Both are expected to come back as ints, and IMG_3 adds no prints.
				Assert.Equal(new[] { 2, 1 }, prints.Select(p => p.Quantity));
				// A decimal point reads the same where the culture's decimal separator is a comma.
				var culture = Thread.CurrentThread.CurrentCulture;
				// In de-DE the comma is the decimal separator. The old culture is restored in
				// finally, so later code on this thread keeps its own culture.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				try
				{
					Assert.Equal((6.5, 4.0), (prints[0].PrintWidth, prints[0].PrintHeight));
				}
				finally
				{
					Thread.CurrentThread.CurrentCulture = culture;
				}
				var stores = GetValues.SubValuesList(yml, ":all_stores").Select(s => new Store((Dictionary<object, object>)s)).ToList();
				// The expected false goes with store id "14" differing from the "12" passed in.
				// The name comes from the :all_stores entry with id 14.
				Assert.Equal(("Harbour", false), Parse.GetFulfiller(":store", "12", prints[1].FullfillmentStoreId, stores));

				// transformed_photos is used before originals; a photo in neither is missing.
				var jobImages = new GetJobImages(folder, true);
				var images = photos.Select(p => new JobImage { PhotoFilename = p.Filename }).ToList();
				// Only IMG_3 has no file in either folder, so it alone gets false.
				Assert.Equal(new[] { true, true, false }, images.Select(i => jobImages.GetOrderPrintFilename("4x6 Glossy", i, 1)));
				Assert.Equal(Path.Combine(folder, "transformed_photos", "IMG_1.jpg"), images[0].ImageFilename);
				Assert.Equal(Path.Combine(folder, "originals", "IMG_2.jpg"), images[1].ImageFilename);
				// The photo whose file was not found gets FileFormat.Invalid.
				Assert.Equal(new[] { FileFormat.Image, FileFormat.Image, FileFormat.Invalid }, images.Select(i => i.ImageFormat).ToArray());
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public async Task PhotoGiftOrderIsOneJobOfItsRenderedPages()
		{
			var root = NewRoot();
			var folder = MakeOrder(root, "order 1002", GiftOrder,
				"photo_products/Page 10.jpg", "photo_products/Page 2.jpg", "photo_products/Page 1.jpg");
			try
			{
				var yml = await ParseLines.GetDictionaryAsync(Path.Combine(folder, "order.yml"));
				var gift = new PhotoGiftOrder((Dictionary<object, object>)GetValues.SubValuesList(yml, ":photo_gift_orders").Single());
				var jobImages = new GetJobImages(folder, false);

				// Without metadata/rendering_complete, the job is expected to be NotRendered.
				Assert.Equal(OrderChannelStatus.NotRendered, jobImages.GetPhotoGiftJobs(gift, true, null, null, null).Single().Status);

				File.WriteAllText(Path.Combine(folder, "metadata", "rendering_complete"), "");
				var job = jobImages.GetPhotoGiftJobs(gift, true, null, null, null).Single();
				Assert.Equal(OrderChannelStatus.Ok, job.Status);
				Assert.Equal(("Photo Book", true, 3, 2), (job.Name, job.IsPhotoFactory, job.Pagecount, job.Printcount));
				// 1800 x 1200 pixels at 300 dpi gives 6 x 4 inches; page 2 has no :scale, yet the
				// same size is expected.
				Assert.Equal((6.0, 4.0), (job.WidthIn, job.HeightIn));
				// A plain string sort would put "Page 10.jpg" before "Page 2.jpg"; the pages are
				// expected in numeric order, 1, 2, 10.
				Assert.Equal(new[] { "Page 1.jpg", "Page 2.jpg", "Page 10.jpg" }, job.Imagelist.Select(i => i.PhotoFilename));
				// Each page carries the gift's :quantity of 2.
				Assert.All(job.Imagelist, i => Assert.Equal(2, i.Quantity));

				File.Delete(Path.Combine(folder, "photo_products", "Page 10.jpg"));
				// Once one page file is gone, the job is expected to be PageMissing.
				Assert.Equal(OrderChannelStatus.PageMissing, jobImages.GetPhotoGiftJobs(gift, true, null, null, null).Single().Status);

				// Passing a file name as the last argument gives one prerendered job whose single
				// image holds that name.
				var prerendered = jobImages.GetPhotoGiftJobs(gift, true, null, null, "book.pdf").Single();
				Assert.True(prerendered.IsPrerendered);
				Assert.Equal("book.pdf", prerendered.Imagelist.Single().PrerenderedFilename);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public async Task OrderWithoutZoneIsNotTaken()
		{
			var root = NewRoot();
			// Replace removes only the zone value and leaves an empty line.
			var folder = MakeOrder(root, "order 1003", GiftOrder.Replace(":zone: EST", ""));
			try
			{
				var yml = await ParseLines.GetDictionaryAsync(Path.Combine(folder, "order.yml"));
				// GetRalrenoOrder turns this into "Cannot compile order".
				Assert.Throws<NullReferenceException>(() => new Root(yml).DateTime);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}
