using System.Collections.Generic;
using System.IO;
using System.Linq;
using MeldaNia;

namespace YamlParse
{
    /// <summary>
    /// Finds the image files of one order folder for its jobs. A photo order's pictures are looked
    /// for in transformed_photos, then originals; a photo-gift order's rendered pages ("Page 1.jpg",
    /// "Page 2.jpg", ...) in photo_products.
    /// </summary>
    public class GetJobImages
    {
        private readonly string _orderPath;
        private readonly List<string> _imageFolders;

        public GetJobImages(string orderPath, bool isPhotoOrder)
        {
            _orderPath = orderPath;
            _imageFolders = isPhotoOrder
                ? new List<string> { Path.Combine(orderPath, "transformed_photos"), Path.Combine(orderPath, "originals") }
                : new List<string> { Path.Combine(orderPath, "photo_products") };
        }

        /// <summary>
        /// Sets img.ImageFilename to the photo's file in the first image folder that holds it, and
        /// returns true. When no folder holds it, the name points into the first folder and the
        /// result is false. The format name and quantity do not change where the file is looked
        /// for.
        /// </summary>
        public bool GetOrderPrintFilename(string formatName, JobImage img, int qty)
        {
            if (string.IsNullOrWhiteSpace(img.PhotoFilename))
                return false;

            foreach (var folder in _imageFolders)
            {
                var file = Path.Combine(folder, img.PhotoFilename);
                if (File.Exists(file))
                {
                    img.ImageFilename = file;
                    img.ImageFolder = folder;
                    return true;
                }
            }

            img.ImageFilename = Path.Combine(_imageFolders[0], img.PhotoFilename);
            img.ImageFolder = _imageFolders[0];
            return false;
        }

        /// <summary>
        /// One photo-factory job for the gift product: its rendered pages in page order, or, when
        /// the order names a prerendered file (pdf), that file alone. The page size comes from the
        /// first page, in inches when its scale is given as "NNNdpi". Before rendering_complete the
        /// job is NotRendered; after it, a page count that differs from :page_count adds
        /// PageMissing. A product for another store is OutsourcedToOtherStore.
        /// </summary>
        public List<RalrenoJob> GetPhotoGiftJobs(PhotoGiftOrder pg, bool isNormalFulfillment, string currentStoreId,
            List<Store> stores, string pdf)
        {
            var jobStatus = OrderChannelStatus.Ok;
            var storeName = string.Empty;
            if (!isNormalFulfillment)
            {
                var x = Parse.GetFulfiller(pg.FulfillmentType, currentStoreId, pg.FulfillmentStoreId, stores);
                storeName = x.fulfillmentStore;
                if (!x.isOurStore)
                    jobStatus = OrderChannelStatus.OutsourcedToOtherStore;
            }
            else if (stores != null)
            {
                storeName = stores.FirstOrDefault(p => p.Id == pg.FulfillmentStoreId)?.Name;
            }

            var folder = _imageFolders[0];
            var images = new List<JobImage>();
            if (!string.IsNullOrWhiteSpace(pdf))
            {
                images.Add(new JobImage
                {
                    PhotoFilename = pdf,
                    PrerenderedFilename = pdf,
                    ImageFilename = Path.Combine(folder, pdf),
                    ImageFolder = folder,
                    IsPhotoFactory = true,
                    Quantity = pg.Quantity
                });
            }
            else
            {
                var isRenderingComplete = Parse.IsRenderingComplete(_orderPath);
                if (!isRenderingComplete)
                    jobStatus |= OrderChannelStatus.NotRendered;

                var pages = Directory.Exists(folder)
                    ? Directory.EnumerateFiles(folder).Select(f => (file: f, page: Parse.GetPageNumber(f)))
                        .Where(p => p.page > 0).OrderBy(p => p.page).ToList()
                    : new List<(string file, int page)>();
                images.AddRange(pages.Select(p => new JobImage
                {
                    PhotoFilename = Path.GetFileName(p.file),
                    ImageFilename = p.file,
                    ImageFolder = folder,
                    IsPhotoFactory = true,
                    Quantity = pg.Quantity
                }));

                jobStatus = Parse.GetOrderChannelStatus(jobStatus, images.Count, pg.PageCount, isRenderingComplete);
            }

            double widthIn = 0, heightIn = 0;
            var firstPage = pg.PageOrders.FirstOrDefault();
            if (firstPage != null)
            {
                var scale = firstPage.Scale ?? pg.Scale;
                widthIn = PrintSize.GetInch(scale, firstPage.Width);
                heightIn = PrintSize.GetInch(scale, firstPage.Height);
            }

            var job = new RalrenoJob(jobStatus, storeName, pg.FulfillmentStoreId, pg.Name, images, pg.Quantity,
                pg.PageCount, true, pg.SpecList, widthIn, heightIn);
            return new List<RalrenoJob> { job };
        }
    }
}
