using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Controls.Wpf;
using Patagames.Pdf.Net.Exceptions;
namespace PdfWrite
{
    public sealed class PdfManage
    {
        private enum TextLocate
        {
            top,
            bottom,
            left,
            right
        }

        public event Progress progress;

        private readonly BitmapProcessing _bitmapProcessing;

        private double _bleedPoints;
        private double _slugPoints;
        private double _bleedIn;
        private double _slugIn;
        private bool _cropMarks;
        private short _dpi;
        private bool _bleedIncluded;
        private bool _cropBox;
        private PdfOrder _pdfOrder;
        private string _iccProfileUri;
        private const string fontName = "Arial";

        private Units _units;


        public PdfManage(ImageInterfaces.ColorConvert.IImageProcessor imageProcessor, Units units, short dpi = 300)
        {

            _iccProfileUri = imageProcessor.ProfileUri;
            _bitmapProcessing = new BitmapProcessing(imageProcessor);

            _units = units;
            _dpi = dpi;
        }
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        public int PrintDocument(PdfOrder printOrder, string fileName, double widthIn, double heightIn, double? margin = null)
        {
            // PrintDocument uses only _slugPoints. The bleed and crop fields keep whatever a
            // previous PrintPressDocument call left in them.
            _slugPoints = margin != null ? Points((double)margin, _units) : 0;
            return PrintDocument(printOrder, fileName, new SizeF((float)widthIn, (float)heightIn));
        }

        public int PrintPressDocument(PdfOrder pdfOrder, string fileName, double widthIn, double heightIn, double? slugs,
            double? bleed, bool? bleedIncluded, bool? cropMarks, bool? cropBox)
        {


            // All margins are converted twice, once to points for PDF boxes and once to inches for
            // page and image sizes. Null means no margin.
            _bleedPoints = bleed != null ? Points((double)bleed, _units) : 0;
            _slugPoints = slugs != null ? Points((double)slugs, _units) : 0;
            _bleedIn = bleed != null ? Inches((double)bleed, _units) : 0;
            _slugIn = slugs != null ? Inches((double)slugs, _units) : 0;
            _cropMarks = cropMarks != null && (bool)cropMarks;
            _bleedIncluded = bleedIncluded != null && (bool)bleedIncluded;
            _cropBox = cropBox != null && (bool)cropBox;
            return PrintPressDocument(pdfOrder, fileName, new SizeF((float)widthIn, (float)heightIn));
        }
        private int PrintPressDocument(PdfOrder pdfOrder, string fileName, SizeF docSizeIn)
        {

            _pdfOrder = pdfOrder;
            var pdfFiles = pdfOrder.PdfFiles;
            OnProgress(0, pdfFiles.Count, "Preparing");
            SizeF pageSizeF;
            if (_bleedIncluded)
            {
                // When the artwork already includes bleed, the caller's size covers it, so only
                // the slug is added on each side.
                pageSizeF = new SizeF(docSizeIn.Width + (float)_slugIn * 2, docSizeIn.Height + (float)_slugIn * 2);
            }
            else
            {
                // Bleed is not in the artwork, so slug and bleed are each added twice per
                // dimension, e.g. 8 in + 2*0.125 + 2*0.125 = 8.5 in.
                pageSizeF = new SizeF(docSizeIn.Width + (float)_slugIn * 2 + (float)_bleedIn * 2, docSizeIn.Height + (float)_slugIn * 2 + (float)_bleedIn * 2);
            }
            Patagames.Pdf.Net.PdfCommon.Initialize(OMPrintInterfaces.PdfLicense.License);

            var slugBorder = (float)(_slugPoints + _bleedPoints);
            // Page space in points (72 per inch). Inset by slug plus bleed on every side, e.g. an
            // 8x10 in page with 0.125 in slug and bleed, 0.25 in total each side: 9 pt in from
            // each edge of a 612x792 pt page.
            FS_RECTF mediaBox = new FS_RECTF(slugBorder, pageSizeF.Height * 72 - slugBorder, pageSizeF.Width * 72 - slugBorder, slugBorder);


            // With bleed, this box is inset by the slug only, so it reaches the bleed edge.
            // Without bleed it is the same box as mediaBox.
            FS_RECTF cropBox = _bleedPoints > 0
                ? new FS_RECTF((float)_slugPoints, pageSizeF.Height * 72 - (float)_slugPoints,
                    pageSizeF.Width * 72 - (float)_slugPoints, (float)_slugPoints)
                : mediaBox;


            // The image is sized to the bleed-inclusive box in inches. GetImageBytes gets this
            // size, so the bitmap covers the bleed area as well.
            SizeF imageSizeIn = new SizeF(cropBox.Width / 72, cropBox.Height / 72);

            // The font grows with the slug width, e.g. an 18 pt slug gives a 10 pt font.
            float textFontSize = 1 + (float)_slugPoints / 2;


            using (PdfDocument doc = PdfDocument.CreateNew())
            {
                var pdfIndirectList = PdfIndirectList.FromPdfDocument(doc);
                int profileSettings = 0;
                if (!string.IsNullOrWhiteSpace(_iccProfileUri))
                {
                    profileSettings = GetProfileSetting(_iccProfileUri, pdfIndirectList);
                }


                SetDocProperties(doc, "GARVAREN Press pdf", pdfOrder.OrderNumber);
                PdfFont textFont = CreateCalibryBold(doc);
                int count = 0;
                foreach (var file in pdfFiles)
                {
                    using (var page = AddNewPage(doc, pageSizeF.Width, pageSizeF.Height))
                    {
                        OnProgress(++count, pdfFiles.Count, "Processing");
                        // The trim box, and the crop box when asked for, are set to the inset box,
                        // which leaves the slug and bleed outside the visible page. The bleed box
                        // uses the wider cropBox.
                        if (_cropBox)
                            page.CropBox = mediaBox;
                        page.TrimBox = mediaBox;
                        page.BleedBox = cropBox;
                        // The image is placed in the bleed-inclusive box in both cases, so it
                        // fills the bleed area too.
                        FS_RECTF imageBox = cropBox;
                        if (!AddImage2Page(page, imageBox, file, imageSizeIn))
                        {
                            OnProgress(count, pdfFiles.Count, "Image error " + file.FileName, OMPrintInterfaces.SuccessStatus.Failed);
                            return 0;
                        }
                        // Slug text is drawn only when the slug is wider than 5 pt. A narrower
                        // slug cannot hold readable text.
                        if (_slugPoints > 5 && !imageSizeIn.IsEmpty)
                        {
                            InsertAllText(page, file.BackPrint, pageSizeF, textFont, FS_COLOR.Black, textFontSize);
                        }


                        if (_cropMarks)
                        {
                            // Crop marks stop at the outer page edge. Their length equals the full
                            // slug plus bleed margin, and they start 5 pt off each corner.
                            DrawCropMarks(page, mediaBox, (float)_slugPoints + (float)_bleedPoints);


                        }

                        // Zero means there is no profile or it was not loaded. The DefaultRGB
                        // entry is added only when a valid object number exists.
                        if (profileSettings > 0)
                        {
                            AddColorSpace(page, pdfIndirectList, profileSettings);
                        }

                        // Content must be generated before flattening, or the objects added above
                        // are not written into the page stream.
                        page.GenerateContent();
                        page.FlattenPage(FlattenFlags.Print);
                    }
                }
                // The count is the number of pages processed. The return value is the full file
                // count on success and 0 if saving fails.
                OnProgress(count, pdfFiles.Count, $"Saving {Path.GetFileName(fileName)}...");
                if (SaveDoc(doc, fileName))
                {
                    OnProgress(count, pdfFiles.Count, "Saved to " + fileName, OMPrintInterfaces.SuccessStatus.Printed);
                    return pdfFiles.Count;
                }
                else
                {
                    OnProgress(count, pdfFiles.Count, "NOT Saved to " + fileName, OMPrintInterfaces.SuccessStatus.Failed);
                    return 0;
                }

            }
        }

        private int PrintDocument(PdfOrder pdfOrder, string fileName, SizeF docSizeIn)
        {

            _pdfOrder = pdfOrder;
            var pdfFiles = pdfOrder.PdfFiles;
            OnProgress(0, pdfFiles.Count, "Preparing");
            PdfCommon.Initialize(OMPrintInterfaces.PdfLicense.License);
            SizeF pageSizeF = new SizeF(docSizeIn.Width, docSizeIn.Height);
            FS_RECTF rectangle = new FS_RECTF(0, pageSizeF.Height * 72, pageSizeF.Width * 72, 0);
            FS_RECTF rectangle1 = rectangle;


            // The image area is the page minus the slug on both sides, taken from _slugPoints.
            SizeF imageSizeIn = new SizeF((float)(docSizeIn.Width - _slugPoints / 72 * 2), (float)(docSizeIn.Height - _slugPoints / 72 * 2));
            // The image is inset by the slug in points on every side. The right and top
            // edges are measured from the reduced image size, not from the page size.
            FS_RECTF rectangle2 = new FS_RECTF((float)_slugPoints, (float)_slugPoints + imageSizeIn.Height * 72, (float)_slugPoints + imageSizeIn.Width * 72, (float)_slugPoints);

            using (PdfDocument doc = PdfDocument.CreateNew())
            {
                var pdfIndirectList = PdfIndirectList.FromPdfDocument(doc);
                int profileSettings = 0;
                if (!string.IsNullOrWhiteSpace(_iccProfileUri))
                {
                    profileSettings = GetProfileSetting(_iccProfileUri, pdfIndirectList);
                }

                SetDocProperties(doc, "GARVAREN pdf", pdfOrder.OrderNumber);
                int count = 0;
                foreach (var file in pdfFiles)
                {

                    using (var page = AddNewPage(doc, pageSizeF.Width, pageSizeF.Height))
                    {
                        OnProgress(++count, pdfFiles.Count, "Processing");
                        page.CropBox = rectangle;
                        page.TrimBox = rectangle;
                        page.BleedBox = rectangle1;
                        if (!AddImage2Page(page, rectangle2, file, imageSizeIn))
                        {
                            OnProgress(count, pdfFiles.Count, "Image error " + file.FileName, OMPrintInterfaces.SuccessStatus.Failed);
                            return 0;
                        }
                        if (profileSettings > 0)
                        {
                            AddColorSpace(page, pdfIndirectList, profileSettings);
                        }

                        page.GenerateContent();
                        page.FlattenPage(FlattenFlags.Print);
                    }
                }
                OnProgress(count, pdfFiles.Count, $"Saving {Path.GetFileName(fileName)}...");
                if (SaveDoc(doc, fileName))
                {
                    OnProgress(count, pdfFiles.Count, "Saved to " + fileName, OMPrintInterfaces.SuccessStatus.Printed);
                    return pdfFiles.Count;
                }
                else
                {
                    OnProgress(count, pdfFiles.Count, "NOT Saved to " + fileName, OMPrintInterfaces.SuccessStatus.Failed);
                    return 0;
                }

            }
        }

        private static void SetDocProperties(PdfDocument doc, string title, string orderNumber)
        {
            doc.Creator = "GARVAREN Order Manager";
            doc.Author = "GARVAREN";
            doc.CreationDate = DateTime.Now.ToString();
            doc.Keywords = "PDF";
            doc.ModificationDate = DateTime.Now.ToString();
            doc.Producer = "GARVAREN";
            doc.Subject = orderNumber;
            doc.Title = title;
        }
        private static bool SaveDoc(PdfDocument doc, string fileName)
        {
            try
            {
                // The Creator info entry is written again as an ANSI string just before saving.
                // Any failure here is ignored so that saving still goes ahead.
                var creator =
                    doc.Info.FirstOrDefault(p => p.Key == "Creator").Value as PdfTypeString;
                if (creator != null)
                    creator.AnsiString = "GARVAREN Order Manager";
            }
            catch (Exception) { }

            // Save PDF document to file
            try
            {
                // A full rewrite instead of an incremental save. Any save error is reported as
                // false, not thrown.
                doc.Save(fileName, SaveFlags.NoIncremental);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public int PrintDocument(PdfOrder pdfOrder, string fileName)
        {

            _pdfOrder = pdfOrder;
            var pdfFiles = pdfOrder.PdfFiles;
            OnProgress(0, pdfFiles.Count, "Preparing");
            PdfCommon.Initialize(OMPrintInterfaces.PdfLicense.License);
            using (PdfDocument doc = PdfDocument.CreateNew())
            {
                var pdfIndirectList = PdfIndirectList.FromPdfDocument(doc);
                int profileSettings = 0;
                if (!string.IsNullOrWhiteSpace(_iccProfileUri))
                {
                    profileSettings = GetProfileSetting(_iccProfileUri, pdfIndirectList);
                }

                int count = 0;
                foreach (var file in pdfFiles)
                {
                    // Page size is taken from pixel dimensions at a fixed 300 dpi, e.g. 2400x3000
                    // px gives an 8x10 in page.
                    double pageWidthIn = file.ImageWidthtPx / 300d;
                    double pageHeightIn = file.ImageHeightPx / 300d;


                    using (var page = AddNewPage(doc, (float)pageWidthIn, (float)pageHeightIn))
                    {
                        OnProgress(++count, pdfFiles.Count, "Processing");
                        FS_RECTF mediaBox = new FS_RECTF(0, pageHeightIn * 72, pageWidthIn * 72, 0);
                        page.CropBox = mediaBox;
                        page.TrimBox = mediaBox;
                        page.BleedBox = mediaBox;
                        FS_RECTF cropBox = new FS_RECTF(0, pageHeightIn * 72, pageWidthIn * 72, 0);


                        SizeF imageSizeIn = new SizeF(mediaBox.Width / 72, mediaBox.Height / 72);
                        if (!AddImage2Page(page, cropBox, file, imageSizeIn))
                        {
                            OnProgress(count, pdfFiles.Count, "Image error " + file.FileName, OMPrintInterfaces.SuccessStatus.Failed);
                            return 0;
                        }

                        if (profileSettings > 0)
                        {
                            AddColorSpace(page, pdfIndirectList, profileSettings);
                        }

                        page.GenerateContent();
                        page.FlattenPage(FlattenFlags.Print);
                    }
                }

                OnProgress(count, pdfFiles.Count, $"Saving {Path.GetFileName(fileName)}...");
                if (SaveDoc(doc, fileName))
                {
                    OnProgress(count, pdfFiles.Count, "Saved to " + fileName, OMPrintInterfaces.SuccessStatus.Printed);
                    return pdfFiles.Count;
                }
                else
                {
                    OnProgress(count, pdfFiles.Count, "NOT Saved to " + fileName, OMPrintInterfaces.SuccessStatus.Failed);
                    return 0;
                }
            }
        }
        private bool AddImage2Page(PdfPage page, FS_RECTF imageBox, PdfFile file, SizeF imageSizeFIn)
        {
            try
            {
                // A transparent rectangle is drawn over the image box before the image.
                InsertRectIn(page, imageBox.left, imageBox.bottom, imageBox.Width + imageBox.left,
                    imageBox.Height + imageBox.bottom, FS_COLOR.Transparent);


                (byte[] bitmap, int imageWidth, int imageHeight) =
                    _bitmapProcessing.GetImageBytes(file.FileName, imageSizeFIn, _dpi, file.Invert, file.AdjustValues);


                InsertImageAt1(page, imageBox.left, imageBox.bottom, imageBox.Width, imageBox.Height,
                            bitmap, imageWidth, imageHeight);
                    return true;
            }
            catch (Exception) { return false; }
        }


        private static double Points(double length, Units measure)
        {
            switch (measure)
            {
                case Units.Mm:
                    // 72/25.4 points per mm, so 3 mm is about 8.5 pt. Units not listed are passed
                    // through unchanged.
                    return length * 2.834645669;
                case Units.In:
                    return length * 72;
                case Units.Pt:
                    return length;
                default:
                    return length;
            }
        }
        private static double Inches(double length, Units measure)
        {
            switch (measure)
            {
                case Units.Mm:
                    // 1/25.4 inches per mm, so 3 mm is about 0.118 in.
                    return length * .03937;
                case Units.In:
                    return length;
                case Units.Pt:
                    return length / 72;
                default:
                    return length;
            }
        }

        public List<PdfResult> GetDoc(string filename, PdfCrop pdfCrop)
        {

            Patagames.Pdf.Net.PdfCommon.Initialize(OMPrintInterfaces.PdfLicense.License);
            List<PdfResult> results = new List<PdfResult>();

            int dpi = 300;

            var pdfViewer = new PdfViewer();
            PdfDocument document = PdfDocument.Load(filename);

            pdfViewer.Document = document;
            var doc = pdfViewer.Document;
            int i = 0;
            foreach (PdfPage pdfPage in doc.Pages)
            {
                var pobs = pdfPage.PageObjects;
                var pd = pdfPage.Dictionary;

                var horRes = pd["Resources"] as PdfTypeDictionary;
                var xob = horRes["XObject"];

                var rect = GetRect(pdfCrop, pdfPage.Dictionary);
                // When the requested box is missing, the MediaBox is used instead.
                rect ??= GetArray(pdfPage.Dictionary, "MediaBox");
                if (rect != null)
                {
                    var rectangle = (FS_RECTF)rect;
                    (Point point, Size size) = GetPointSize1(rectangle, dpi);
                    float width = rectangle.Width / 72;
                    float height = rectangle.Height / 72;
                    Bitmap bmp = new Bitmap(size.Width, size.Height);
                    // The render size is the bitmap size minus twice the offset, e.g. a box at 9
                    // pt on a 300 dpi render gives a 37.5 px offset, so 75 px less in each
                    // dimension.
                    var sizeInner = new Size(size.Width - point.X * 2, size.Height - point.Y * 2);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        pdfPage.Render(g, point, sizeInner, PageRotate.Normal,
                            RenderFlags.None);
                        var n = ++i;

#if DEBUG
                        if (Directory.Exists("e:\\temp"))
                            bmp.Save($"e:\\temp\\testBitmap{n}.jpg", ImageFormat.Jpeg);
#endif
                    }

                    PdfResult pdfResult = new PdfResult();
                    pdfResult.Image = bmp;
                    // Dimensions are in inches, rounded to 2 decimals.
                    pdfResult.Dimensions = new SizeF((float)Math.Round(width, 2, MidpointRounding.AwayFromZero), (float)Math.Round(height, 2, MidpointRounding.AwayFromZero));
                    results.Add(pdfResult);

                    pdfPage.Dispose();
                }
            }

            return results;
        }

        private static (Point, Size) GetPointSize1(FS_RECTF trimBox, int dpi)
        {
            const float k = 72;
            float widthIn = trimBox.Width / k;
            float heightIn = trimBox.Height / k;
            float maxDimension = Math.Max(widthIn, heightIn);
            // Renders are capped at about 6000 px on the longer side. The dpi drops to 20 divided
            // by the longest inch, times the current dpi, e.g. a 40 in side at 300 dpi gives 150
            // dpi and a 6000 px side.
            if (maxDimension * dpi > 6000f)
            {
                dpi = (int)(dpi * 20f / maxDimension);
            }
            float dpiWidth = widthIn * dpi;
            float dpiHeight = heightIn * dpi;

            float xpx = dpi * trimBox.left / k;
            float ypx = dpi * trimBox.bottom / k;
            return GetPointSize(xpx, ypx, dpiWidth, dpiHeight);

        }

        private static (Point, Size) GetPointSize(float xpx, float ypx, float widpx, float htpx)
        {
            Point point = new Point((int)-Math.Round(xpx), (int)-Math.Round(ypx));
            Size size = new Size((int)Math.Round(widpx), (int)Math.Round(htpx));


            return (point, size);
        }

        private static Size GetSize(float xpx, float ypx, float widpx, float htpx)
        {


            return new Size((int)widpx + (int)(2 * xpx), (int)htpx + (int)(2 * ypx));

        }

        public List<SizeF> GetSizes(string filename, PdfCrop pdfCrop)
        {
            PdfCommon.Initialize(OMPrintInterfaces.PdfLicense.License);
            List<SizeF> levels = new List<SizeF>();
            var pdfViewer = new PdfViewer();
            PdfDocument document = PdfDocument.Load(filename);

            pdfViewer.Document = document;

            foreach (PdfPage pdfPage in pdfViewer.Document.Pages)
            {
                var rect = GetRect(pdfCrop, pdfPage.Dictionary);
                if (rect != null)
                {
                    var rectangle = (FS_RECTF)rect;
                    // Sizes are rounded to whole inches, so near-equal pages group together below.
                    float width = (float)Math.Round(rectangle.Width / 72);
                    float height = (float)Math.Round(rectangle.Height / 72);

                    levels.Add(new SizeF(width, height));
                }

            }

            // Duplicate width and height pairs are reduced to one entry, keeping the order of
            // first appearance.
            var outputs = from p in levels
                          group p by new { Width = p.Width, Height = p.Height }
                into g
                          select g.FirstOrDefault();
            return outputs.ToList();



        }
        /// <summary>
        /// The crop option chooses which page box to read. Any value not listed reads the MediaBox.
        /// The result is null when the chosen key is absent.
        /// </summary>
        private static FS_RECTF? GetRect(PdfCrop pdfCrop, PdfTypeDictionary docPageDictionary) => pdfCrop switch
        {
            PdfCrop.TrimBox => GetArray(docPageDictionary, "TrimBox"),
            PdfCrop.BleedBox => GetArray(docPageDictionary, "BleedBox"),
            PdfCrop.CropBox => GetArray(docPageDictionary, "CropBox"),
            _ => GetArray(docPageDictionary, "MediaBox")
        };

        private static FS_RECTF? GetArray(PdfTypeDictionary pageDict, string key)
        {
            if (pageDict.ContainsKey(key))
            {
                return ConvertToPdfRect(pageDict[key] as PdfTypeArray);
            }
            return null;

        }

        /// <summary>
        /// PDF rectangles are stored as [llx lly urx ury]. The array must hold four numbers, or the
        /// casts throw.
        /// </summary>
        private static FS_RECTF ConvertToPdfRect(PdfTypeArray cropBoxArray)
        {
            FS_RECTF rectangle = new FS_RECTF();
            rectangle.left = ((PdfTypeNumber)cropBoxArray[0]).FloatValue;
            rectangle.bottom = ((PdfTypeNumber)cropBoxArray[1]).FloatValue;
            rectangle.right = ((PdfTypeNumber)cropBoxArray[2]).FloatValue;
            rectangle.top = ((PdfTypeNumber)cropBoxArray[3]).FloatValue;
            return rectangle;
        }
        private FS_RECTF? GetTrimBox(PdfPage pdfPage)
        {
            try
            {
                return pdfPage.TrimBox;
            }
            catch (EntryNotFoundException)
            {

                return null;
            }

        }

        private FS_RECTF? GetMediaBox(PdfPage pdfPage)
        {
            try
            {
                return pdfPage.MediaBox;
            }
            catch (EntryNotFoundException)
            {
                return null;
            }

        }

        private System.Windows.Media.Imaging.BitmapSource CreateGdiBitmap(PdfBitmap bitmap, int _dpi)
        {
            bool isCmyk = bitmap.IsCmyk;
            // Pdfium formats are mapped to WPF pixel formats. Formats not listed are treated as
            // 32-bit BGRA.
            System.Windows.Media.PixelFormat pixelFormat = bitmap.Format switch
            {
                Patagames.Pdf.Enums.BitmapFormats.FXDIB_Rgb => System.Windows.Media.PixelFormats.Bgr24,
                Patagames.Pdf.Enums.BitmapFormats.FXDIB_Rgb32 => System.Windows.Media.PixelFormats.Bgra32,
                Patagames.Pdf.Enums.BitmapFormats.FXDIB_Argb => System.Windows.Media.PixelFormats.Bgra32,
                Patagames.Pdf.Enums.BitmapFormats.FXDIB_Rgba => System.Windows.Media.PixelFormats.Bgra32,
                Patagames.Pdf.Enums.BitmapFormats.FXDIB_1bppRgb => System.Windows.Media.PixelFormats.Indexed1,
                Patagames.Pdf.Enums.BitmapFormats.FXDIB_Cmyk => System.Windows.Media.PixelFormats.Cmyk32,
                Patagames.Pdf.Enums.BitmapFormats.FXDIB_Cmyka => System.Windows.Media.PixelFormats.Cmyk32,
                _ => System.Windows.Media.PixelFormats.Bgra32,
            };

            System.Windows.Media.Imaging.BitmapSource bmpSource = System.Windows.Media.Imaging.BitmapSource.Create(bitmap.Width, bitmap.Height, _dpi, _dpi, pixelFormat, null, bitmap.Buffer, bitmap.Stride * bitmap.Height, bitmap.Stride);
            return bmpSource;
        }


        public static System.Windows.Media.Imaging.BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {

            var ip = source.GetHbitmap();
            System.Windows.Media.Imaging.BitmapSource bs = null;
            try
            {
                bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // GetHbitmap makes a GDI handle that the garbage collector does not free. It is
                // released here even when the conversion throws.
                DeleteObject(ip);
            }

            return bs;
        }


        public Bitmap ResizeBitmap(Bitmap bmp, int width, int height)
        {
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(bmp, 0, 0, width, height);
            }

            return result;
        }

        public Bitmap ResizeBitmap(Bitmap bmp, SizeF size)
        {
            int width = (int)Math.Round(size.Width);
            int height = (int)Math.Round(size.Height);
            // The bitmap is only ever scaled down. A bitmap that already fits is returned as the
            // same instance, not a copy.
            if (bmp.Width > width || bmp.Height > height)
            {
                Bitmap result = new Bitmap(width, height);
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.DrawImage(bmp, 0, 0, width, height);

                }

                return result;
            }
            else
            {
                return bmp;
            }
        }

        private Bitmap CropBitmap(Bitmap bitmap, SizeF size)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;

            // Both ratios are short side over long side, so orientation is ignored. ar below 1 is
            // how much to shrink along one axis to centre-crop the bitmap to the target shape.
            double arimg = (double)Math.Min(w, h) / Math.Max(w, h);
            double arcrop = (double)Math.Min(size.Width, size.Height) / Math.Max(size.Width, size.Height);
            double ar = Math.Min(arcrop, arimg) / Math.Max(arcrop, arimg);
            System.Windows.Rect rect = new System.Windows.Rect();
            if (arimg > arcrop)
            {
                if (w > h)
                {
                    rect.Width = w;
                    rect.Height = h * ar;
                    rect.Y = (h - rect.Height) / 2;
                }
                else
                {
                    rect.Height = h;
                    rect.Width = w * ar;
                    rect.X = (w - rect.Width) / 2;
                }
            }
            else
            {
                if (w > h)
                {
                    rect.Height = h;
                    rect.Width = w * ar;
                    rect.X = (w - rect.Width) / 2;
                }
                else
                {
                    rect.Width = w;
                    rect.Height = h * ar;
                    rect.Y = (h - rect.Height) / 2;
                }
            }


            Rectangle cropArea = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
            Bitmap result = new Bitmap(cropArea.Width, cropArea.Height);
            using (Graphics g = Graphics.FromImage(result))
            {

                g.DrawImage(bitmap, new Rectangle(0, 0, result.Width, result.Height), cropArea, GraphicsUnit.Pixel);

            }
            return result;

        }

        private Bitmap CropBitmap(Bitmap bitmap, int width, int height)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            var rect = new System.Windows.Rect();
            double arimg = (double)Math.Min(w, h) / Math.Max(w, h);
            double arcrop = (double)Math.Min(width, height) / Math.Max(width, height);
            double ar = Math.Min(arcrop, arimg) / Math.Max(arcrop, arimg);
            if (arimg > arcrop)
            {
                if (w > h)
                {
                    rect.Width = w;
                    rect.Height = h * ar;
                    rect.Y = (h - rect.Height) / 2;
                }
                else
                {
                    rect.Height = h;
                    rect.Width = w * ar;
                    rect.X = (w - rect.Width) / 2;
                }
            }
            else
            {
                if (w > h)
                {
                    rect.Height = h;
                    rect.Width = w * ar;
                    rect.X = (w - rect.Width) / 2;
                }
                else
                {
                    rect.Width = w;
                    rect.Height = h * ar;
                    rect.Y = (h - rect.Height) / 2;
                }
            }


            Rectangle cropArea = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
            Bitmap result = new Bitmap(cropArea.Width, cropArea.Height);
            using (Graphics g = Graphics.FromImage(result))
            {

                g.DrawImage(bitmap, new Rectangle(0, 0, result.Width, result.Height), cropArea, GraphicsUnit.Pixel);

            }
            return result;

        }

        private PdfFont CreateCalibry(PdfDocument doc)
        {

            return PdfFont.CreateFont(doc, fontName, FontCharSet.Default, false, false, false);
        }
        private PdfFont CreateCalibryBold(PdfDocument doc)
        {

            return PdfFont.CreateFont(doc, fontName, FontCharSet.Default, true, false, false);
        }

        private Size ScaleSize(SizeF pageSizeF, Size imageSizeF)
        {
            // Fit scale: the smaller of the width and height ratios keeps the aspect ratio, and
            // the result truncates to whole pixels.
            float scale = pageSizeF.Width / imageSizeF.Width;
            float akc1 = pageSizeF.Height / imageSizeF.Height;
            scale = Math.Min(scale, akc1);
            akc1 = scale;
            return new Size((int)(imageSizeF.Width * scale), (int)(imageSizeF.Height * akc1));
        }




        private SizeF ScalePageSize(SizeF pageSizeFIn, Size imageSizeF, int dpi)
        {
            SizeF pageSizeF = new SizeF();
            float aspectRatio = (float)imageSizeF.Width / imageSizeF.Height;
            if (pageSizeFIn.Width > pageSizeFIn.Height && imageSizeF.Width > imageSizeF.Height)
            {
                pageSizeF.Height = pageSizeFIn.Height * dpi;
                pageSizeF.Width = pageSizeF.Height * aspectRatio;
            }
            else
            {
                pageSizeF.Width = pageSizeFIn.Width * dpi;
                pageSizeF.Height = pageSizeF.Width / aspectRatio;
            }
            return pageSizeF;

        }
        private SizeF ScalePageSize(SizeF pageSizeFIn, Size imageSizeF)
        {
            SizeF pageSizeF = new SizeF();
            float aspectRatio = (float)imageSizeF.Width / imageSizeF.Height;
            if (pageSizeFIn.Width > pageSizeFIn.Height && imageSizeF.Width > imageSizeF.Height)
            {
                pageSizeF.Height = pageSizeFIn.Height * 72;
                pageSizeF.Width = pageSizeF.Height * aspectRatio;
            }
            else
            {
                pageSizeF.Width = pageSizeFIn.Width * 72;
                pageSizeF.Height = pageSizeF.Width / aspectRatio;
            }
            return pageSizeF;

        }
        private SizeF ScalePageSize(FS_RECTF pageSizeF, Size imageSizeF)
        {
            SizeF ageSizeFinal = new SizeF();
            float aspectRatio = (float)imageSizeF.Width / imageSizeF.Height;
            if (pageSizeF.Width > pageSizeF.Height && imageSizeF.Width > imageSizeF.Height)
            {
                ageSizeFinal.Height = pageSizeF.Height;
                ageSizeFinal.Width = ageSizeFinal.Height * aspectRatio;
            }
            else
            {
                ageSizeFinal.Width = pageSizeF.Width;
                ageSizeFinal.Height = ageSizeFinal.Width / aspectRatio;
            }
            return ageSizeFinal;

        }




        private static PdfPage AddNewPage(PdfDocument doc, float width, float height)
        {
            // Page size is in inches, converted to points. The new page is always appended at the
            // end.
            doc.Pages.InsertPageAt(doc.Pages.Count, width * 72, height * 72);
            return doc.Pages[doc.Pages.Count - 1];
        }
        private static void InsertImageAt1(PdfPage page, float x, float y, float width, float height, Bitmap bitmap)
        {
            using (var copy = new PdfBitmap(bitmap.Width, bitmap.Height, true))
            {
                using (Graphics graphics = Graphics.FromImage(copy.Image))
                {
                    graphics.DrawImage(bitmap, 0, 0,
                        bitmap.Width,
                        bitmap.Height);
                }

                using (var newImg = PdfImageObject.Create(page.Document, copy, 0, 0))
                {
                    newImg.Matrix = new FS_MATRIX
                    {
                        a = width,
                        b = 0,
                        c = 0,
                        d = height,
                        e = x,
                        f = y
                    };
                    page.PageObjects.Add(newImg);
                }
            }

        }

        private static void InsertImageAt1(PdfPage page, float x, float y, float width, float height, byte[] bitmap, int imageWidth, int imageHeight)
        {

            using (var copy = new PdfBitmap(imageWidth, imageHeight, true))
            {
                using (var newImg = PdfImageObject.Create(page.Document, copy, 0, 0))
                {
                    // The JPEG bytes replace the blank placeholder bitmap the object was created
                    // with. The matrix scales the unit image square to the target box in points.
                    newImg.LoadJpegFile(bitmap);

                    newImg.Matrix = new FS_MATRIX
                    {
                        a = width,
                        b = 0,
                        c = 0,
                        d = height,
                        e = x,
                        f = y
                    };
                    page.PageObjects.Add(newImg);
                }
            }

        }

        private static void LoadImage(PdfPage page, byte[] jpgFile, float x, float y, int width, int height)
        {
            using (var newImg = PdfImageObject.Create(page.Document))
            {
                newImg.LoadJpegFile(jpgFile);
                newImg.Matrix = new FS_MATRIX
                {
                    a = width,
                    b = 0,
                    c = 0,
                    d = height,
                    e = x,
                    f = y
                };
                page.PageObjects.Add(newImg);
            }

        }

        private static void InsertAllText(PdfPage page, string text, SizeF pageSize, PdfFont font,
            FS_COLOR FS_COLOR, float fontSize)
        {
            TextLocate textLocate = TextLocate.top;
            InsertText(page, text, pageSize, font, FS_COLOR, textLocate, fontSize);
            textLocate = TextLocate.left;
            InsertText(page, text, pageSize, font, FS_COLOR, textLocate, fontSize);
            textLocate = TextLocate.bottom;
            InsertText(page, text, pageSize, font, FS_COLOR, textLocate, fontSize);
            textLocate = TextLocate.right;
            InsertText(page, text, pageSize, font, FS_COLOR, textLocate, fontSize);
        }
        private static void InsertText(PdfPage page, string text, SizeF pageSize, PdfFont font,
            FS_COLOR FS_COLOR, TextLocate textLocate, float fontSize = 11.04f)
        {
            float fStrokeWidth = 0.1f;
            float X;
            float Y;
            switch (textLocate)
            {
                case TextLocate.top:
                    // Positions are in inches. The bottom and right cases use negative coordinates
                    // because their rotation below maps them back onto the page.
                    X = pageSize.Width / 2;
                    Y = pageSize.Height - fStrokeWidth;
                    break;
                case TextLocate.bottom:
                    X = -pageSize.Width / 2;
                    Y = -fStrokeWidth;
                    break;
                case TextLocate.left:
                    X = pageSize.Height / 2;
                    Y = -fStrokeWidth;
                    break;
                case TextLocate.right:
                    X = -pageSize.Height / 2;
                    Y = pageSize.Width - fStrokeWidth;
                    break;
                default:
                    X = 0;
                    Y = 0;
                    break;
            }

            PdfTextObject text1 = PdfTextObject.Create(text, X * 72, Y * 72, font, fontSize);
            // The text is shifted by half its bounding box so that it is centred on the anchor
            // point.
            float X1 = text1.BoundingBox.Width / 2;
            float Y1 = text1.BoundingBox.Height / 2;

            text1.Location = new FS_POINTF(text1.Location.X - X1, text1.Location.Y - Y1);

            FS_MATRIX matrix = text1.Matrix;
            switch (textLocate)
            {
                case TextLocate.left:
                    matrix.Rotate((float)Math.PI / 2, false);
                    break;
                case TextLocate.right:
                    matrix.Rotate((float)-Math.PI / 2, false);
                    break;

                case TextLocate.bottom:
                    matrix.Rotate((float)(Math.PI), false);
                    break;
                default:
                    // Top text is not rotated, so its matrix is left as it is.
                    matrix = null;
                    break;
            }
            if (matrix != null)
            {
                text1.Matrix = matrix;
            }
            text1.FillColor = FS_COLOR;
            page.PageObjects.Add(text1);
        }

        private void InsertRect(PdfPage page, float x1, float y1, float x2, float y2, FS_COLOR fillFS_COLOR)
        {
            PdfPathObject pdfPathObject = PdfPathObject.Create(FillModes.Alternate, true);
            pdfPathObject.FillColor = fillFS_COLOR;
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x1 * 72, y1 * 72, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x2 * 72, y1 * 72, PathPointFlags.LineTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x2 * 72, y2 * 72, PathPointFlags.LineTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x1 * 72, y2 * 72, PathPointFlags.LineTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x1 * 72, y1 * 72, PathPointFlags.LineTo | PathPointFlags.CloseFigure));

            page.PageObjects.Add(pdfPathObject);
        }
        private static void InsertRectIn(PdfPage page, float x1, float y1, float x2, float y2, FS_COLOR fillFS_COLOR)
        {
            PdfPathObject pdfPathObject = PdfPathObject.Create(FillModes.Alternate, false);
            pdfPathObject.FillColor = fillFS_COLOR;
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x1, y1, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x2, y1, PathPointFlags.LineTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x2, y2, PathPointFlags.LineTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x1, y2, PathPointFlags.LineTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(x1, y1, PathPointFlags.LineTo | PathPointFlags.CloseFigure));

            page.PageObjects.Add(pdfPathObject);
        }
        private static void DrawCropMarks(PdfPage page, FS_RECTF cropBox, float length = 20.0f)
        {
            PdfPathObject pdfPathObject = PdfPathObject.Create(FillModes.Alternate, true);
            pdfPathObject.LineWidth = 1.0f;
            pdfPathObject.FillColor = FS_COLOR.Black;

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left - 5, cropBox.top, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left - length, cropBox.top, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left, cropBox.top + 5, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left, cropBox.top + length, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left, cropBox.bottom - 5, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left, cropBox.bottom - length, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left - 5, cropBox.bottom, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left - length, cropBox.bottom, PathPointFlags.LineTo));


            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right, cropBox.bottom - 5, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right, cropBox.bottom - length, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right + 5, cropBox.bottom, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right + length, cropBox.bottom, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right, cropBox.top + 5, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right, cropBox.top + length, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right + 5, cropBox.top, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right + length, cropBox.top, PathPointFlags.LineTo));
            page.PageObjects.Add(pdfPathObject);
        }

        private static void DrawCropMarksOld(PdfPage page, FS_RECTF cropBox, float length = 20.0f)
        {
            PdfPathObject pdfPathObject = PdfPathObject.Create(FillModes.Alternate, true);
            pdfPathObject.LineWidth = 1.5f;
            pdfPathObject.FillColor = FS_COLOR.Black;

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left - 5, cropBox.top, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left - length, cropBox.top, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left, cropBox.top + 5, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left, cropBox.top + length, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left, cropBox.bottom - 5, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left, cropBox.bottom - length, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left - 5, cropBox.bottom, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.left - length, cropBox.bottom, PathPointFlags.LineTo));


            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right, cropBox.bottom - 5, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right, cropBox.bottom - length, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right + 5, cropBox.bottom, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right + length, cropBox.bottom, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right, cropBox.top + 5, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right, cropBox.top + length, PathPointFlags.LineTo));

            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right + 5, cropBox.top, PathPointFlags.MoveTo));
            pdfPathObject.Path.Add(new FS_PATHPOINTF(cropBox.right + length, cropBox.top, PathPointFlags.LineTo));
            page.PageObjects.Add(pdfPathObject);
        }








        private void OnProgress(PdfProgressArgs pdfprogress)
        {
            progress?.Invoke(pdfprogress);
        }
        private void OnProgress(int count, int total, string message = "",
            OMPrintInterfaces.SuccessStatus status = OMPrintInterfaces.SuccessStatus.Printing)
        {
            PdfProgressArgs pdfprogress = new PdfProgressArgs
            {
                CurrentPage = count,
                TotalPages = total,
                Message = message,
                PdfOrder = _pdfOrder,
                Status = status
            };
            progress?.Invoke(pdfprogress);
        }
        private static void AddColorSpace(PdfPage page, PdfIndirectList pdfIndirectList, int iccNum)
        {
            var horRes = page.Dictionary["Resources"] as PdfTypeDictionary;
            PdfTypeDictionary csdict = PdfTypeDictionary.Create();
            // DefaultRGB points to the ICCBased array object, so device RGB content on the page is
            // read through that profile.
            csdict.Add("DefaultRGB", PdfTypeIndirect.Create(pdfIndirectList, iccNum));
            horRes.Add("ColorSpace", csdict);
        }

        private static int GetProfileSetting(string profile, PdfIndirectList pdfIndirectList, int pageCount = 3)
        {
            var quadArray = GetProfileBytes(profile);

            var str = PdfTypeStream.Create();
            str.SetContent(quadArray, true);
            // N is the number of profile colour components, 3 by default, which matches the RGB
            // use above.
            str.Dictionary["N"] = PdfTypeNumber.Create(pageCount);
            var strIndex = pdfIndirectList.Add(str);
            var indirectObject = PdfTypeIndirect.Create(pdfIndirectList, strIndex);

            var icc = PdfTypeArray.Create();
            icc.Add(PdfTypeName.Create("ICCBased"));
            icc.Add(indirectObject);
            return pdfIndirectList.Add(icc);


        }

        private static byte[] GetProfileBytes(string fileName)
        {
            byte[] quadArray;
            using (FileStream file = File.OpenRead(fileName))
            {
                quadArray = new byte[file.Length];

                // A single Read call is trusted to fill the whole buffer.
                file.Read(quadArray, 0, quadArray.Length);
                file.Close();
            }

            return quadArray;
        }



    }
}
