/*
 * Builds a WPF DrawingVisual that prints one image on one page, plus a plain white visual for
 * blank pages. GetVisual1 works in 96-per-inch units and GetVisual in device pixels, but both
 * follow the same path. Each reads the image info, turns the product to the page's orientation and
 * picks a decode size capped by the megapixel limit. GetBitmapSource then decodes, colour-converts
 * and adjusts the image, and one of three layouts is chosen: the whole printable rect, a product
 * smaller than the page, or a product at least as large as the page. DrawImage paints the white
 * sheet, optional crop marks, the image and an optional page number. GetVisual also stores the
 * page rect and product size in fields that GetBmsCrop reads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.Extensions;

namespace ColorConvert
{
    public class WinProcess : IWinProcessor
    {
        /// <summary>
        /// Supplies the colour-conversion settings to ImageHelpers and the AddProfile value that is
        /// passed with every output frame.
        /// </summary>
        private readonly ProfileSettings _profileSettings;
        private readonly int _maxMpix;
        /// <summary>
        /// Set by each GetVisual call and read by GetBmsCrop; GetVisual1 leaves this field and
        /// _productSizePx untouched.
        /// </summary>
        private Rect _pageRectPx;
        /// <summary>
        /// Holds the product size after GetVisual has turned it to the page orientation, not the
        /// value that was passed in.
        /// </summary>
        private Size _productSizePx;
        /// <summary>
        /// When true, the image is cropped to the whole printable rect, and the product size only
        /// decides whether the image is rotated.
        /// </summary>
        private readonly bool _fill2Page;
        /// <summary>
        /// Chooses crop-to-fill (true) or fit-the-whole-image (false) when the product, not the
        /// page, drives the layout.
        /// </summary>
        private readonly bool _fill2Product;
        private bool _cropMarks;

        /// <summary>
        /// Crop marks are drawn around a product that is smaller than the page.
        /// </summary>
        public bool CropMarks
        {
            get => _cropMarks;
            set => _cropMarks = value;
        }

        /// <summary>
        /// A product smaller than the page is centred on the printable rect; otherwise it sits at
        /// the rect's top-left corner.
        /// </summary>
        public bool CentreImage { get; set; } = true;
    
        /// <summary>
        /// fill2Page and fill2Product are fixed once constructed; crop marks can still be switched
        /// later through CropMarks.
        /// </summary>
        public WinProcess(ProfileSettings profileSettings,  bool fill2Page,  bool cropMarks, double maxMpix = 12, bool fill2Product = true)
        {
            _profileSettings = profileSettings;
            _fill2Page = fill2Page;
            _cropMarks = cropMarks;
            // The cast truncates, so 2.5 gives 2,500,000. The product must stay within int range,
            // so maxMpix is kept below about 2147.
            _maxMpix = (int)(maxMpix * 1e6);
            _fill2Product = fill2Product;
            
        }

        /// <summary>
        /// crop fills the product with the image, cutting what overflows; otherwise the whole image
        /// is fitted inside the product.
        /// </summary>
        public WinProcess(ProfileSettings profileSettings, bool crop) : this(profileSettings, false, false, 12, crop)
        {
        }

        /// <summary>
        /// Drawing is done in 96-per-inch units (the page rect's X/Y are the unprintable margins);
        /// the device pixel sizes only set how large the image is decoded. A page number above 0 is
        /// written in the bottom-left corner of the printable rect.
        /// </summary>
        public DrawingVisual GetVisual1(string fileName, AdjustValuesEventArgs printJobAdjustValues, Rect pageRect96, Size pageSizePx, Size productSize96, Size productSizePx, bool printJobInvert, int pageNumber)
        {
            // Reads the pixel size, the orientation and the embedded colour contexts; the first
            // context, if there is one, drives the colour conversion below.
            var imInf = ImageHelpers.GetImageInfo(fileName);
            // Turn the product to the page orientation, in both units.
            if (pageRect96.Size.IsLandscape() != productSize96.IsLandscape())
            {
                // Both sizes are turned together, so the pixel budget below still describes the
                // same product as the rect that is drawn.
                productSize96 = productSize96.Rotate();
                productSizePx = productSizePx.Rotate();
            }

            // True when the image and the now page-oriented product differ in orientation, e.g. a
            // portrait photo for a landscape page; it is handed to ImageHelpers.GetBitmapImage
            // along with the decode width.
            var rotate = imInf.IsLandscape() != productSize96.IsLandscape();
            // Decode at no more pixels than the printer puts on the page or on the product.
            var areaPx = _fill2Page || productSizePx.Width > pageSizePx.Width || productSizePx.Height > pageSizePx.Height
                ? pageSizePx.Width * pageSizePx.Height
                : productSizePx.Width * productSizePx.Height;
            // Example: a page of 4800 x 3600 device pixels is 17,280,000, above the default cap of
            // 12,000,000, so the cap is used. A 1200 x 1800 product gives 2,160,000 and is passed
            // on, rounded to int.
            var mpPage = areaPx > _maxMpix ? _maxMpix : Convert.ToInt32(areaPx);
            // wid is derived by ImageHelpers.CalcWidthLength from this pixel budget and from the
            // image's own pixel size.
            var wid = ImageHelpers.CalcWidthLength(mpPage, imInf.PixelWidth, imInf.PixelHeight);
            // ccprofile is the colour context produced by the conversion; it is attached to every
            // frame built below.
            var (bmInput, ccprofile) = GetBitmapSource(fileName, wid, rotate, printJobInvert, imInf.Contexts, printJobAdjustValues);
            // The sheet is the printable rect plus its margin on both sides, starting at the
            // origin; e.g. a rect at (12,12) of 792 x 1032 gives an 816 x 1056 sheet.
            var wholeRect = new Rect(new Point(0, 0), new Size(pageRect96.Width + pageRect96.X * 2, pageRect96.Height + pageRect96.Y * 2));

            if (_fill2Page)
            {
                // Cropped with the printable rect's size as the target, then drawn straight onto
                // that rect with no crop marks.
                bmInput = ImageHelpers.CropBitmap(bmInput, pageRect96.Size);
                return DrawImage(ImageHelpers.GetBitmapFrame(bmInput, null, null, ccprofile, _profileSettings.AddProfile), wholeRect, pageRect96, null, pageNumber, pageRect96);
            }

            // Either dimension alone is enough: a product as wide as the page but shorter than it
            // still takes this branch.
            if (productSize96.Width < pageRect96.Width || productSize96.Height < pageRect96.Height) // product is smaller than page
            {
                // Centring example: a page rect at X 12 that is 768 wide, with a product 384 wide,
                // gives X = 12 + (768 - 384) / 2 = 204.
                var prodRect = CentreImage ? FitProdInPage(productSize96, pageRect96) : new Rect(pageRect96.Location, productSize96);
                Rect imageRect;
                if (_fill2Product)
                {
                    // In fill mode the image covers the product rect exactly, after being cropped
                    // to the product size.
                    imageRect = prodRect;
                    bmInput = ImageHelpers.CropBitmap(bmInput, prodRect.Size);
                }
                else
                {
                    // In fit mode the whole image is scaled to the product size and centred on the
                    // product rect, so part of the product may stay white.
                    imageRect = GetImageRectFit(bmInput, prodRect, productSize96);
                }

                var frame = ImageHelpers.GetBitmapFrame(bmInput, null, null, ccprofile, _profileSettings.AddProfile);
                // Crop marks frame the product rect, not the image rect, so they mark the cut line
                // in both fill and fit modes.
                return DrawImage(frame, wholeRect, imageRect, _cropMarks ? prodRect : (Rect?)null, pageNumber, pageRect96);
            }

            // Here the product covers the printable rect in both dimensions, so the printable rect
            // stands in for it.
            Rect imageRectFit;
            if (_fill2Product)
            {
                bmInput = ImageHelpers.CropBitmap(bmInput, pageRect96.Size);
                // FillImageInProductRect centres the cropped image over the printable rect,
                // letting any remaining overflow fall outside it.
                imageRectFit = FillImageInProductRect(bmInput, pageRect96);
            }
            else
            {
                // Fit keeps the whole image inside the printable rect and leaves white bands
                // wherever the aspect ratios differ.
                imageRectFit = FitImageInProductRect(bmInput, pageRect96);
            }
            // Unlike the smaller-product branch, no crop marks are drawn here even when CropMarks
            // is set.
            return DrawImage(ImageHelpers.GetBitmapFrame(bmInput, null, null, ccprofile, _profileSettings.AddProfile), wholeRect, imageRectFit, null, pageNumber, pageRect96);
        }

        /// <summary>
        /// A white sheet (printable rect plus its margins on both sides) for a page with no image.
        /// The visual is drawn in 96-per-inch units, so the printer's dpi does not change it.
        /// </summary>
        public DrawingVisual GetBlankBitmapSource(Rect pageRect96, short dpi)
        {
            var wholeRect = new Rect(new Point(0, 0), new Size(pageRect96.Width + pageRect96.X * 2, pageRect96.Height + pageRect96.Y * 2));
            var dv = new DrawingVisual();
            // Disposing the context closes it, which commits the white rectangle to the visual.
            using (var dc = dv.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, wholeRect);
            }
            return dv;
        }
        /// <summary>
        /// Pixel-based variant: the page rect and product size are in device pixels and are also
        /// kept in fields. It always centres a smaller product, ignores CentreImage and never draws
        /// a page number.
        /// </summary>
        public DrawingVisual GetVisual(string printJobImageFilename, AdjustValuesEventArgs printJobAdjustValues, Rect pageRectPx, Size productSizePx, bool printJobInvert)
        {
            _pageRectPx = pageRectPx;
            _productSizePx = productSizePx;
            // create visual that will be printed
            var imInf = ImageHelpers.GetImageInfo(printJobImageFilename);
            var isLandscapeProd = _productSizePx.IsLandscape();
            if (pageRectPx.Size.IsLandscape().Equals(isLandscapeProd) == false)
            {
                // Only the stored copy is rotated; the productSizePx parameter keeps its original
                // orientation.
                _productSizePx = _productSizePx.Rotate();
            }

            // Compared against the rotated product, as in GetVisual1.
            var rotate =  imInf.IsLandscape().Equals(_productSizePx.IsLandscape()) == false;
            // calculate size for displaying prints
            var mpPage = _fill2Page
                ? Convert.ToInt32(pageRectPx.Width * pageRectPx.Height * 10)
                : Convert.ToInt32(_productSizePx.Width * _productSizePx.Height * 10);
            // The budget here is ten times the chosen area, with no check that the product fits
            // the page. For example, a 1200 x 1800 product gives 21,600,000, which is cut to
            // 12,000,000 by default.
            if (mpPage > _maxMpix)
            {
                mpPage = _maxMpix;
            }

            var wid = ImageHelpers.CalcWidthLength(mpPage, imInf.PixelWidth,
                imInf.PixelHeight);
            var (bmInput, ccprofile) = GetBitmapSource(printJobImageFilename,  wid, rotate, printJobInvert, imInf.Contexts, printJobAdjustValues);
            var wholeRect = new Rect(new Point(0, 0), new Size(pageRectPx.Width + pageRectPx.X * 2, pageRectPx.Height + pageRectPx.Y * 2));
            if (_fill2Page)
            {
                bmInput = ImageHelpers.CropBitmap(bmInput, _pageRectPx.Size);
                return  DrawImage(ImageHelpers.GetBitmapFrame(bmInput, null, null, ccprofile, _profileSettings.AddProfile), wholeRect, _pageRectPx);
            }

            if (_productSizePx.Width < _pageRectPx.Width || _productSizePx.Height < _pageRectPx.Height) // product is smaller than page
            {
                var prodRectFit = FitProdInPage(_productSizePx, _pageRectPx);
                Rect imageRect;
                if (_fill2Product)
                {
                    imageRect = prodRectFit;
                    bmInput = ImageHelpers.CropBitmap(bmInput, prodRectFit.Size);
                }
                else
                {
                    // Fit mode centres on the printable rect rather than on prodRectFit;
                    // FitProdInPage centres the product on that same rect, so both centres
                    // coincide.
                    imageRect = GetImageRectFit(bmInput, _pageRectPx, _productSizePx);
                }
                
                var dvFrame = ImageHelpers.GetBitmapFrame(bmInput, null, null, ccprofile, _profileSettings.AddProfile);
                // Crop marks go around the centred product rect, as they do in GetVisual1.
                if (_cropMarks)
                {
                    return DrawImage(dvFrame, wholeRect, imageRect, prodRectFit);
                }

                return DrawImage(dvFrame, wholeRect, imageRect);

            }

            Rect imageRectFit;
            if (_fill2Product)
            {
                bmInput = ImageHelpers.CropBitmap(bmInput, _pageRectPx.Size);
                imageRectFit = FillImageInProductRect(bmInput, _pageRectPx); // No change in frame, fill entire page
            }
            else
            {
                imageRectFit = FitImageInProductRect(bmInput, _pageRectPx);
            }
            return DrawImage(ImageHelpers.GetBitmapFrame(bmInput, null, null, ccprofile, _profileSettings.AddProfile), wholeRect, imageRectFit);
        }

        /// <summary>
        /// Returns the smaller of the page width and the product side that lies along it, which is
        /// the height when rotated. For example, a 1200 x 1800 product, rotated, on a 1500-wide
        /// page gives 1500. It reads the fields GetVisual sets, so it only reflects the last
        /// GetVisual call.
        /// </summary>
        private int GetBmsCrop(bool rotate)
        {
            return rotate ? Convert.ToInt32(Math.Min(_productSizePx.Height, _pageRectPx.Width)) : Convert.ToInt32(Math.Min(_productSizePx.Width, _pageRectPx.Width));
        }
        private (BitmapSource bmInput, ColorContext ccprofile) GetBitmapSource(string printJobImageFilename, int wid, bool rotate, bool printJobInvert,
            System.Collections.Generic.IList<ColorContext> imageInfoContexts, AdjustValuesEventArgs printJobAdjustValues)
        {
            // The steps run in a fixed order: decode at the requested width and orientation,
            // colour-convert, then apply the job's adjustments to the converted pixels.
            BitmapSource bmInput =  ImageHelpers.GetBitmapImage(printJobImageFilename,  wid, rotate, printJobInvert);
            // With a context list, its first entry is handed to the conversion, and that entry is
            // null for an empty list. Without a list, only the profile settings are used. The
            // third tuple item is dropped.
            var (item1, item2, _) = imageInfoContexts != null ? ImageHelpers.ColorConvertImage(bmInput, _profileSettings, imageInfoContexts.FirstOrDefault()) : ImageHelpers.ColorConvertImage(bmInput, _profileSettings);
            bmInput = item1;
            ColorContext ccprofile = item2;
            bmInput = ImageHelpers.GetAdjustedBitmapSource(bmInput, printJobAdjustValues);
            return (bmInput, ccprofile);
        }

        /// <summary>
        /// Scales the image to the product size, keeping its aspect, then centres the result on
        /// pageRect. Both ratios are short side over long side, so orientation does not affect
        /// which branch is taken. For example, a 2000 x 3000 image (0.667) and a 500 x 600 product
        /// (0.833) give height 600 and width 400; a 400 x 800 product (0.5) gives width 400 and
        /// height 600.
        /// </summary>
        private static Rect GetImageRectFit(BitmapSource source, Rect pageRect, Size prodSize)
        {
            if (source == null)
            {
                // A null source fails here with an ArgumentException whose message is the
                // parameter name.
                throw new ArgumentException("source");
            }
            var paintRect = new Rect();
            var w = source.PixelWidth;
            var h = source.PixelHeight;
            var imageRatio = (double)Math.Min(w, h) / Math.Max(w, h);
            var prodRatio = Math.Min(prodSize.Width, prodSize.Height) / Math.Max(prodSize.Width, prodSize.Height);
            if (prodRatio > imageRatio)
            {
                if (w > h)
                {
                    paintRect.Width = prodSize.Width;
                    paintRect.Height = paintRect.Width * imageRatio;
                }
                else
                {
                    paintRect.Height = prodSize.Height;
                    paintRect.Width = paintRect.Height * imageRatio;
                }
            }
            else
            {
                if (w > h)
                {
                    paintRect.Height = prodSize.Height;
                    paintRect.Width = paintRect.Height / imageRatio;
                }
                else
                {
                    paintRect.Width = prodSize.Width;
                    paintRect.Height = paintRect.Width / imageRatio;
                }
            }
            paintRect.Y = pageRect.Y + (pageRect.Height - paintRect.Height) / 2.0;
            paintRect.X = pageRect.X + (pageRect.Width - paintRect.Width) / 2.0;
            return paintRect;
        }
        /// <summary>
        /// Same sizing and centring rule as the BitmapSource overload, working from pixel counts
        /// alone and without a null check.
        /// </summary>
        private static Rect GetImageRectFit(int pixelWidth, int pixelHeight, Rect pageRect, Size prodSize)
        {
            var paintRect = new Rect();
            var imageRatio = (double)Math.Min(pixelWidth, pixelHeight) / Math.Max(pixelWidth, pixelHeight);
            var prodRatio = Math.Min(prodSize.Width, prodSize.Height) / Math.Max(prodSize.Width, prodSize.Height);
            if (prodRatio > imageRatio)
            {
                if (pixelWidth > pixelHeight)
                {
                    paintRect.Width = prodSize.Width;
                    paintRect.Height = paintRect.Width * imageRatio;
                }
                else
                {
                    paintRect.Height = prodSize.Height;
                    paintRect.Width = paintRect.Height * imageRatio;
                }
            }
            else
            {
                if (pixelWidth > pixelHeight)
                {
                    paintRect.Height = prodSize.Height;
                    paintRect.Width = paintRect.Height / imageRatio;
                }
                else
                {
                    paintRect.Width = prodSize.Width;
                    paintRect.Height = paintRect.Width / imageRatio;
                }
            }
            paintRect.Y = pageRect.Y + (pageRect.Height - paintRect.Height) / 2.0;
            paintRect.X = pageRect.X + (pageRect.Width - paintRect.Width) / 2.0;
            return paintRect;
        }

        /// <summary>
        /// Fill the product rect to the specified bitmap. Makes zero assumption regarded rotation and width or height of bitmap
        /// </summary>
        /// <param name="bms">BitmapSource to return a bitmap for the product ui</param>
        /// <param name="prodRect">Rect of the product at position 0,0 Adjusted for DPI</param>
        private static Rect FillImageInProductRect(BitmapSource bms, Rect prodRect)
        {
            // Cover rule: the image is scaled until the rect is filled, and the overflow is split
            // evenly between the two sides; only the aspect ratio of bms matters. For example, an
            // 800 x 400 rect (2.0) and a 3:2 image (1.5) give width 800, height 533.3 and a Y
            // offset of -66.7, so that much falls outside at the top and at the bottom.
            var prodRatio = prodRect.Width / prodRect.Height;
            var imgRatio = bms.Width / bms.Height;
            if (prodRatio > imgRatio)
            {
                Rect drawRect = new Rect();
                drawRect.Width = prodRect.Width;
                drawRect.Height = drawRect.Width / imgRatio;
                drawRect.Y = prodRect.Y + (prodRect.Height - drawRect.Height) / 2.0;
                drawRect.X = prodRect.X;
                return drawRect;
            }
            else
            {
                Rect drawRect = new Rect();
                drawRect.Height = prodRect.Height;
                drawRect.Width = drawRect.Height * imgRatio;
                drawRect.X = prodRect.X + (prodRect.Width - drawRect.Width) / 2.0;
                drawRect.Y = prodRect.Y;
                return drawRect;
            }
        }
        /// <summary>
        /// Contain rule, the opposite of FillImageInProductRect: a wider product bounds the image
        /// by height, otherwise by width, and the short side is centred. For example, an 800 x 400
        /// rect and a 3:2 image give height 400, width 600 and an X offset of 100.
        /// </summary>
        private static Rect FitImageInProductRect(BitmapSource bms, Rect prodRect)
        {
           double aspectImage = bms.Width / bms.Height;
            Rect GetRectbyHeight()
            {
                Rect drawRect = new Rect();
                drawRect.Height = prodRect.Height;
                drawRect.Width = drawRect.Height * aspectImage;
                drawRect.X = prodRect.X + (prodRect.Width - drawRect.Width) / 2.0;
                drawRect.Y = prodRect.Y;
                return drawRect;
            }

            Rect GetRectbyWidth()
            {
                Rect drawRect = new Rect();
                drawRect.Width = prodRect.Width;
                drawRect.Height = drawRect.Width / aspectImage;
                drawRect.X = prodRect.X;
                drawRect.Y = prodRect.Y + (prodRect.Height - drawRect.Height) / 2.0;
                return drawRect;
            }
            var prodRatio = prodRect.Width / prodRect.Height;
            if (prodRatio > aspectImage)
            {
                return GetRectbyHeight();
            }

            return GetRectbyWidth();
        }
        /// <summary>
        /// Keeps the product size and centres it in the page rect; a product larger than the page
        /// in one dimension gets a negative offset and overhangs both sides equally.
        /// </summary>
        private static Rect FitProdInPage(Size prodSize, Rect pageSize)
        {
            return new Rect(prodSize)
            {
                Location = new Point()
                {
                    Y = pageSize.Y + (pageSize.Height - prodSize.Height)  / 2.0,
                    X = pageSize.X + (pageSize.Width - prodSize.Width) / 2.0,
                }
            };
        }
        /// <summary>
        /// The drawing order matters: the white sheet first, then crop marks, then the image over
        /// them, then the page number on top. The number is drawn only for a page number above 0
        /// with a print rect, 2 units in from the rect's left and bottom edges, in 8-unit grey
        /// Arial.
        /// </summary>
        private static DrawingVisual DrawImage(BitmapSource bi, Rect fullPageRect,Rect productRect, Rect? rectCrop = null, int pageNumber = 0, Rect? printRect = null)
        {
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();
            dc.DrawRectangle(Brushes.White, null, fullPageRect);
            // Draw crop marks
            if (rectCrop.HasValue)
            {
                DrawCropMarks(ref dc, rectCrop.Value);
            }

           
            dc.DrawImage(bi, productRect);
            if (pageNumber > 0 && printRect.HasValue)
            {
                var text = new FormattedText(pageNumber.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 8, Brushes.Gray, 1.0);
                dc.DrawText(text, new Point(printRect.Value.X + 2, printRect.Value.Bottom - text.Height - 2));
            }
            // Closing the context commits the drawing; the visual stays empty until then.
            dc.Close();
            return dv;
        }
        /// <summary>
        /// Each corner of rect gets one vertical and one horizontal mark, 15 units long, running
        /// from 6 to 21 units out from the corner and sitting 1 unit outside the edge. For example,
        /// a top-left corner at (100,100) gets a vertical mark at x 99 from y 94 to 79, and a
        /// horizontal mark at y 99 from x 94 to 79.
        /// </summary>
        private static void DrawCropMarks(ref DrawingContext dc, Rect rect)
        {
            // draw crop lines
            Point p1a = new Point(rect.X - 1, rect.Y - 1 - 5);
            Point p1b = new Point(rect.X - 1 - 5, rect.Y - 1);            
            Point p2a = new Point(rect.X - 1, rect.Y - 1 - 20);
            Point p2b = new Point(rect.X - 1 - 20, rect.Y - 1);
            Point p3a = new Point((rect.X + rect.Width + 1), rect.Y - 1 - 5);
            Point p3b = new Point((rect.X + rect.Width + 1) + 5, rect.Y - 1);
            Point p4a = new Point((rect.X + rect.Width + 1), rect.Y - 1 - 20);
            Point p4b = new Point((rect.X + rect.Width + 1) + 20, rect.Y - 1);
            Point p5a = new Point((rect.X + rect.Width + 1), rect.Y + rect.Height + 1 + 5);
            Point p5b = new Point((rect.X + rect.Width + 1) + 5, rect.Y + rect.Height + 1);
            Point p6a = new Point((rect.X + rect.Width + 1), rect.Y + rect.Height + 1 + 20);
            Point p6b = new Point((rect.X + rect.Width + 1) + 20, rect.Y + rect.Height + 1);
            Point p7a = new Point(rect.X - 1, rect.Y + rect.Height + 1 + 5);
            Point p7b = new Point(rect.X - 1 - 5, rect.Y + rect.Height + 1);
            Point p8a = new Point(rect.X - 1, rect.Y + rect.Height + 1 + 20);
            Point p8b = new Point(rect.X - 1 - 20, rect.Y + rect.Height + 1);
            Pen myPen = new Pen(Brushes.Gray, 1);
            Pen redPen = new Pen(Brushes.Red, 0.8);
            // The a pairs are the vertical marks and the b pairs the horizontal ones, going
            // top-left, top-right, bottom-right, bottom-left, all drawn with the 1-unit grey pen.
            dc.DrawLine(myPen, p1a, p2a);
            dc.DrawLine(myPen, p1b, p2b);
            dc.DrawLine(myPen, p3a, p4a);
            dc.DrawLine(myPen, p3b, p4b);
            dc.DrawLine(myPen, p5a, p6a);
            dc.DrawLine(myPen, p5b, p6b);
            dc.DrawLine(myPen, p7a, p8a);
            dc.DrawLine(myPen, p7b, p8b);
        }


    }
}
