/*
 * Lays out and renders index sheets, which are grids of thumbnails under a header and logo, and
 * single order sheets as JPEG files at 360 dpi. Sizes are turned into inches in the constructor
 * and then into WPF units of 96 per inch for drawing. For index sheets, SplitPages cuts the image
 * list into pages and GetImageRects1 places each page's cells. SaveIndexPages then renders each
 * page to a new GUID-named file and reports its height in millimetres. Order sheets pick a height,
 * are drawn by GetDvOrderPrint and are saved through SaveImage, which encodes a RenderTargetBitmap
 * capture as JPEG and retries the file write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ColorConvert
{
    /// <summary>
    /// Holds one printer's page geometry, fixed at construction, and uses it for every sheet it
    /// renders.
    /// </summary>
    public class IndexPrint
    {
        private bool _isInch;

        /// <summary>
        /// Print width in inches, whatever unit the constructor was given.
        /// </summary>
        private readonly double _widthIn;

        /// <summary>
        /// Margin on each side of a thumbnail cell, in inches, so every cell takes the thumbnail
        /// size plus 0.02 in both across and down.
        /// </summary>
        private const double marginIn = 0.01;
        /// <summary>
        /// Header space above the grid in inches; it counts toward page height and reduces the rows
        /// that fit on a page.
        /// </summary>
        private readonly double _topMarginIn = 0.45;
        private readonly double _bottomMarginIn = 0.2;

        /// <summary>
        /// Null means index pages stretch to fit their rows; otherwise index pages and order sheets
        /// use this height in inches.
        /// </summary>
        private readonly double? _fixedPrintHtIn;
        private readonly string _logoFileName;
        private readonly PrinterType _printerType;

        private readonly PrintMode _printMode;

        /// <summary>
        /// Side of the square thumbnail cell in inches.
        /// </summary>
        private readonly double _thumbNailSize = 0.8;

        /// <summary>
        /// Output resolution; SaveImage scales 96-per-inch layout units to this, so a 4 in width
        /// becomes 1440 pixels.
        /// </summary>
        private const int Dpi = 360;

        /// <summary>
        /// With isInch false, width and height are read as millimetres and divided by 25.4, so
        /// 152.4 becomes 6 in. Passing fixedPrintHt selects FixedSize mode, and leaving it null
        /// selects StretchToFit.
        /// </summary>
        public IndexPrint(bool isInch, double width, string logoFileName, PrinterType printerType,  double? fixedPrintHt = null, double thumbNailSize = 0.8)
        {
            _isInch = isInch;
            _printMode = fixedPrintHt == null ? PrintMode.StretchToFit : PrintMode.FixedSize;
            if (!isInch)
            {
                _widthIn = width / 25.4;
                if (fixedPrintHt != null)
                {
                    _fixedPrintHtIn = fixedPrintHt / 25.4;
                }
            }
            else
            {
                _widthIn = width;
                _fixedPrintHtIn = fixedPrintHt;
            }

            _thumbNailSize = thumbNailSize;
            _logoFileName = logoFileName;
            _printerType = printerType;
        }

       
        /// <summary>
        /// Returns one (file path, page height in millimetres) pair per rendered page. The header
        /// line is built as "date Order:number: customer".
        /// </summary>
        public  List<(string, double)> SaveIndexPrint(string labName, string customerName,
             string orderNumber, string date, int printQuantity, int imageQuantity, string folder, List<ImagePrintSize> imageFilesList)
        {
            // Thumbnail cells are square.
            Size imageSizeIn = new Size(_thumbNailSize, _thumbNailSize);
            //Split images into pages
            IList<IndexPage> pages = GetImageRects(imageSizeIn, imageFilesList);

            return SaveIndexPages(pages, labName,date+" Order:" + orderNumber + ": " + customerName, 
                $"{printQuantity} prints {imageQuantity} images", folder);
        }

        /// <summary>
        /// Uses the fixed height when one was set, else a height by printer type, then converts to
        /// layout units; a 4 in D800 sheet becomes 384 by 192. The text arguments are passed on in
        /// order as the sheet's text lines.
        /// </summary>
        public string SaveIdPrint(string orderNumber, string media, string lengths, string date, int printQuantity, int imageQuantity, string folder, string imageFile1=null, string imageFile2=null)
        {
            double htIn;
            if (_fixedPrintHtIn == null)
            {
                switch (_printerType)
                {
                    case PrinterType.D700:
                        htIn = 3.5;
                        break;
                    case PrinterType.D800:
                        htIn = 2;
                        break;
                    case PrinterType.P3:
                        htIn = 6;
                        break;
                    default:
                        htIn = 6;
                        break;
                }
            }
            else
            {
                htIn = _fixedPrintHtIn.Value;
            }

            var printSize = new Size(_widthIn * 96, htIn * 96);
            return SaveIdPrint(printSize, "Order:" + orderNumber, date, media, lengths, printQuantity, imageQuantity, folder, imageFile1, imageFile2);
        }


        /// <summary>
        /// Returns the new GUID-named JPEG path, or null when rendering or writing throws.
        /// </summary>
        private string SaveIdPrint(Size printSize, string orderNumber, string media, string size, string lengths, int quantity, int imageQuantity,string folder, string imageFile1, string imageFile2)
        {
            RotateSize(printSize);
            DrawingVisual dvPrint = GetDvOrderPrint(printSize, orderNumber, media, size, lengths, quantity, imageQuantity,  imageFile1, imageFile2);
            var fileName = Path.Combine(folder, $"{Guid.NewGuid()}.jpg");
            try
            {
                SaveImage(dvPrint, printSize, Dpi, fileName);
            }
            catch (Exception)
            {
                return null;
            }

            return fileName;
        }

        /// <summary>
        /// In FixedSize mode the fixed height wins. Otherwise the requested height is capped at 6
        /// in for every printer type, so 7.1 gives 6 and 3.2 stays 3.2.
        /// </summary>
        private double GetMaxPrintHtIn(double heightIn)
        {
            if (_printMode == PrintMode.FixedSize && _fixedPrintHtIn!=null)
            {
                return _fixedPrintHtIn.Value;
            }

            switch (_printerType)
            {
                case PrinterType.D700:
                case PrinterType.D800:
                {
                    if (heightIn > 6)
                    {
                        return 6;
                    }

                    return heightIn;
                }
                default:
                {
                    if (heightIn > 6)
                    {
                        return 6;
                    }

                    return heightIn;
                }
            }
        }

        /// <summary>
        /// Page height ceiling used by SplitPages to size pages: the fixed height, or 6 in.
        /// </summary>
        private double GetMaxPrintHtIn()
        {
            if (_printMode == PrintMode.FixedSize&& _fixedPrintHtIn != null)
            {
                return _fixedPrintHtIn.Value;
            }

                switch (_printerType)
                {
                    case PrinterType.D700:
                        return 6;
                    case PrinterType.D800:
                        return 6;
                    default:
                        return 6;
                }
        }

        private static void RotateSize(Size size)
        {
            if (size.Width <= size.Height)
            {
                double h = size.Height;
                size.Height = size.Width;
                size.Width = h;
            }
        }

        /// <summary>
        /// Draws the image anchored to the bottom-right of rect, then the caption at the image's
        /// top-left corner. The caption is limited to rect's width and a third of its height.
        /// Returns false without drawing text when loading or drawing the image throws.
        /// </summary>
        private static bool DrawThumbnail(DrawingContext dc, Rect rect, double emSize, string imageFileName,
            string text)
        {
            Rect pr;
            try
            {
                pr = DrawImage(dc, imageFileName, rect);
            }
            catch (Exception)
            {
                return false;
            }

            var ft = GetText(text, emSize, new SolidColorBrush(Colors.Black));
            ft.MaxTextWidth = rect.Width;
            ft.MaxTextHeight = rect.Height / 3;
            var pt = new Point(pr.Left, pr.Top);
            DrawText(dc, pt, text, emSize, rect.Width, rect.Height / 3, new SolidColorBrush(Colors.Black));
            return true;
        }

        /// <summary>
        /// Centres the image when centre is set. With a print size, the caption goes to the cell's
        /// top-left and a bottom line shows the size on the left and the quantity near the right
        /// edge, both in dark blue. Without a print size, the caption sits on the image's top-left.
        /// </summary>
        private static bool DrawThumbnail(DrawingContext dc, Rect rect, double emSize, string imageFileName,
            string text, string printSize, int qty, bool centre)
        {
            Rect pr;
            try
            {
                pr = DrawImage(dc, imageFileName, rect, centre);
            }
            catch (Exception)
            {
                return false;
            }

            var ft = GetText(text, emSize, new SolidColorBrush(Colors.Black));
            ft.MaxTextWidth = rect.Width;
            ft.MaxTextHeight = rect.Height / 3;
            Point pt;
            if (!String.IsNullOrWhiteSpace(printSize))
            {
                pt = new Point(rect.Left, rect.Top);
                DrawText(dc, new Point(rect.Left, rect.Bottom - 4), printSize, emSize, rect.Width / 2, rect.Height  / 4,
                    new SolidColorBrush(Colors.DarkBlue),TextAlignment.Left);
               // The alignment component pads the quantity to five characters, so 3 prints as four
               // spaces then 3.
               DrawText(dc, new Point(rect.Right - 9, rect.Bottom - 4),$"{qty,5}", emSize, rect.Width / 4, rect.Height / 4,
                    new SolidColorBrush(Colors.DarkBlue), TextAlignment.Left);
            }
            else
            {
                pt = new Point(pr.Left, pr.Top);
            }

            DrawText(dc, pt, text, emSize, rect.Width, rect.Height / 3, new SolidColorBrush(Colors.Black),TextAlignment.Left);
            return true;
        }

        /// <summary>
        /// Paints a white box the size of the wrapped text behind it so the text stays readable
        /// over an image. Width and Height are read after the limits are set, so they reflect the
        /// wrapping.
        /// </summary>
        private static void DrawText(DrawingContext dc, Point point, string text, double emSize,  double width,  double height, Brush brush, TextAlignment textAlignment = TextAlignment.Left)
        {
            var ft = GetText(text, emSize, brush);
            ft.TextAlignment = textAlignment;
            ft.MaxTextWidth = width;
            ft.MaxTextHeight = height;
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.White,1), new Rect(point,new Size(ft.Width,ft.Height)));
            dc.DrawText(ft, point);
        }

        /// <summary>
        /// Uses the upper-right quarter of rect, scaled by 1/2.05 to leave a gap. A 400 by 200 rect
        /// at (10,10) gives about 195.1 by 97.6 at (210,10).
        /// </summary>
        private static void DrawThumbnail1(DrawingContext dc, Rect rect, double emSize, string imageFileName)
        {
            Rect pt = new Rect();
            pt.Width = rect.Width / 2.05;
            pt.Height = rect.Height / 2.05;
            pt.X = rect.X + rect.Width / 2;
            pt.Y = rect.Y;

            DrawThumbnail(dc, pt, emSize, imageFileName, $"Print #{1}");
        }

        /// <summary>
        /// Lower-right quarter, captioned with the print count.
        /// </summary>
        private static void DrawThumbnail2(DrawingContext dc, Rect rect, double emSize, string imageFileName, int printCount)
        {
            Rect pt = new Rect();
            pt.Width = rect.Width / 2.05;
            pt.Height = rect.Height / 2.05;
            pt.X = rect.X + rect.Width / 2;
            pt.Y = rect.Y + rect.Height / 2;

            DrawThumbnail(dc, pt, emSize, imageFileName, $"Print #{printCount}");
        }

        /// <summary>
        /// Draws inside a 10-unit border: up to two thumbnails on the right half, and a text column
        /// on the left with the logo, four text lines and the print and image counts. Each line
        /// moves down by the height of the line about to be drawn. A thumbnail that throws is left
        /// blank.
        /// </summary>
        private DrawingVisual GetDvOrderPrint(Size printSize, string line1, string line2,  string line3, string line4, int printQuantity, int imageQuantity,  string imageFileName1 = null, string imageFileName2=null)
        {
            Rect pageRect = new Rect(new Point(10,10), new Size(printSize.Width -20, printSize.Height-20));
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext dc = drawingVisual.RenderOpen();
            double emSize = 20;

            dc.DrawRectangle(Brushes.White, null, new Rect(printSize));
            if (imageFileName1 != null)
            {
                try
                {
                    DrawThumbnail1(dc, pageRect, 8, imageFileName1);
                }
                catch (Exception)
                {
                }
            }

            if (imageFileName2 != null)
            {
                try
                {
                    DrawThumbnail2(dc, pageRect, 8, imageFileName2, printQuantity);
                }
                catch (Exception)
                {
                }
            }

            // Both X and Top are 10, so the text column starts 20 units down.
            var startPt = new Point(pageRect.X, pageRect.Y+pageRect.Top);
            var bitmap = GetBitmapImage(_logoFileName, 100);
            if (bitmap != null)
            {
                // Keeps the logo's aspect ratio at 30 units high using integer division, so a 300
                // by 100 pixel logo becomes 90 wide.
                int wd = 30 * bitmap.PixelWidth / bitmap.PixelHeight;

                dc.DrawImage(bitmap, new Rect(startPt, new Size(wd, 30)));
                // Moves past the 30-unit logo plus a 13-unit gap.
                startPt.Offset(0, 30 + 13);
            }


            Brush lineColor = new SolidColorBrush(Colors.Black);
            FormattedText ft = GetText(line1, emSize, lineColor);

            dc.DrawText(ft, startPt);
            lineColor = new SolidColorBrush(Colors.Black);
            ft = GetText(line2, emSize, lineColor);

            startPt.Offset(0, ft.Height);
            dc.DrawText(ft, startPt);
            ft = GetText(line3 ?? "", emSize, lineColor);
            startPt.Offset(0, ft.Height);
            dc.DrawText(ft, startPt);
            ft = GetText(line4 ?? "", emSize, lineColor);
            startPt.Offset(0, ft.Height);
            dc.DrawText(ft, startPt);
            string l;
            // Picks the singular word for exactly one, plural otherwise, including zero.
            if (printQuantity == 1)
            {
                l = $"{printQuantity} print";
            }
            else
            {
                l = $"{printQuantity} prints";
            }
            ft = GetText(l ?? "", emSize, lineColor);
            startPt.Offset(0, ft.Height);
            dc.DrawText(ft, startPt);
            string l1;
            if (imageQuantity == 1)
            {
                l1 = $"{imageQuantity} image";
            }
            else
            {
                l1 = $"{imageQuantity} images";
            }
            ft = GetText(l1 ?? "", emSize, lineColor);
            startPt.Offset(0, ft.Height);
            dc.DrawText(ft, startPt);
            dc.Close();
            return drawingVisual;
        }

        /// <summary>
        /// Writes one banner line at half the print height: the first text in black, the quantity
        /// in blue, then " prints". After the first text the point moves right by its width and
        /// down by its height, so the quantity starts below and after it.
        /// </summary>
        private static bool WriteOrderPrint(ref DrawingContext dc, Size printSize, string orderNumber, string kioskId, string customerName, string size, int quantity)
        {
            Rect rect = new Rect(printSize);

            string line1 = orderNumber +" "+customerName+" "+size;
            dc.DrawRectangle(Brushes.White, null, rect);
            var lineColor = new SolidColorBrush(Colors.Black);
            var point = new Point(10, 10);
            FormattedText ft = GetText(line1, printSize.Height/2, lineColor);

            dc.DrawText(ft, point);
            double width = ft.WidthIncludingTrailingWhitespace;
            double height = ft.Height;
            point.Offset(width, height);
            ft = GetText($" {quantity}", printSize.Height/2, Brushes.Blue);
            dc.DrawText(ft, point);
            width = ft.WidthIncludingTrailingWhitespace;
            point.Offset(width, 0);
            ft = GetText(" prints", printSize.Height/2, Brushes.Black);
            dc.DrawText(ft, point);
            width = ft.WidthIncludingTrailingWhitespace;
            point.Offset(width, 0);
            return true;
        }


        /// <summary>
        /// Arial text in the current culture, left to right.
        /// </summary>
        private static FormattedText GetText(string text, double emSize, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Arial"), emSize, brush);
        }

        /// <summary>
        /// Same as GetText but with right-to-left flow.
        /// </summary>
        private static FormattedText GetTextRight(string text, double emSize, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.RightToLeft,
                new Typeface("Arial"), emSize, brush);
        }

        /// <summary>
        /// Scales the image uniformly by the smaller of the height and width ratios so it fits
        /// inside rect. A 300 by 200 image in a 100 by 60 rect gets scale 0.3 and becomes 90 by 60,
        /// placed at X+10 when anchored to the bottom-right. A missing file gives a null image, so
        /// the size lookup throws, which callers catch.
        /// </summary>
        private static Rect DrawImage(DrawingContext dc, string imageFileName, Rect rect, bool centre=false)
        {
            Rect ir = new Rect();
            ImageSource image = GetBitmapImage(imageFileName, 300);
            double htScale = rect.Height / image.Height;
            double widthScale = rect.Width / image.Width;
            if (htScale < widthScale)
            {
                ir.Height = image.Height * htScale;
                ir.Width = image.Width * htScale;

            }
            else
            {
                ir.Height = image.Height * widthScale;
                ir.Width = image.Width * widthScale;
            }

            if (centre)
            {
                ir.X = rect.X+(rect.Width - ir.Width)/2;
                ir.Y = rect.Y + (rect.Height - ir.Height) / 2;
            }
            else
            {
                ir.X = rect.Width - ir.Width + rect.X;
                ir.Y = rect.Height - ir.Height + rect.Y;
            }

            dc.DrawImage(image, ir);
            return ir;

        }

        /// <summary>
        /// Returns null for a blank name, a missing file or a failed decode. Setting only
        /// DecodePixelHeight decodes to that height and scales the width to match.
        /// </summary>
        private static BitmapSource GetBitmapImage(string imageFileName, int decodeHeight)
        {
            if (String.IsNullOrWhiteSpace(imageFileName))
            {
                return null;
            }

            if (!File.Exists(imageFileName))
            {
                return null;
            }

            try
            {
                BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.DecodePixelHeight = decodeHeight;
                    image.UriSource = new Uri(imageFileName);
                    image.EndInit();
                    return image;

            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Same decode from memory; the stream stays attached to the image as its source.
        /// </summary>
        public static BitmapSource GetBitmapImage(byte[] imageData, int decodeHeight)
        {
            BitmapImage image = new BitmapImage();
            MemoryStream imgStream = new MemoryStream(imageData);
            image.BeginInit();
            image.DecodePixelHeight = decodeHeight;
            image.StreamSource = imgStream;
            image.EndInit();

            return image;
        }

        /// <summary>
        /// Pixel size is layout units times dpi/96, so 576 units at 360 dpi gives 2160 pixels. The
        /// visual is rendered, frozen and JPEG-encoded into memory, and the result of WriteImage is
        /// returned.
        /// </summary>
        private static bool SaveImage(DrawingVisual drawingVisual, Size printSize, int dpi, string filename)
        {
            var width = (int) Math.Round(printSize.Width * dpi / 96);
            var height = (int) Math.Round(printSize.Height * dpi / 96);
            RenderTargetBitmap image = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Pbgra32);
            image.Render(drawingVisual);
            image.Freeze();
            using (var stream = new MemoryStream())
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);
                var ret = WriteImage(filename, stream);
                stream.Close();
                return ret;
            }
        }

        /// <summary>
        /// Retries by recursion with a one-second sleep between tries. It gives up once a failure
        /// happens with count above 4, so a call starting at 0 makes at most six attempts.
        /// </summary>
        private static bool WriteImage(string filename, MemoryStream stream, int count = 0)
        {
            try
            {
                File.WriteAllBytes(filename, stream.ToArray());
                return true;
            }
            catch (Exception)
            {
                if (count > 4)
                {
                    return false;
                }

                Thread.Sleep(1000);
                count++;
                return WriteImage(filename, stream, count);

            }
        }

        /// <summary>
        /// Columns are floor(width / (thumb + 0.02)), so 6 in with 0.8 in thumbs gives floor(7.3) =
        /// 7. The count is forced to 1 when even one cell is wider than the page. Each chunk from
        /// SplitPages becomes an IndexPage with its cells and height.
        /// </summary>
        private  IList<IndexPage> GetImageRects(Size _imageSizeIn, List<ImagePrintSize> images)
        {
            List<IndexPage> pages = new List<IndexPage>();

            var columns = (int)Math.Floor(_widthIn / (_imageSizeIn.Width +2 * marginIn));
            if (columns== 0)
            {
                columns = 1;
            }

            var imageSplits = SplitPages(images, _imageSizeIn, columns);


            foreach (var pageImages in imageSplits)
            {
                var (item1, item2) = GetImageRects1(_imageSizeIn, pageImages);
                IndexPage page = new IndexPage()
                {
                    ImageRects = item1,
                    PageHeightIn = item2
                };
                pages.Add(page);
            }
            return pages;
        }

        /// <summary>
        /// Places one page's cells in layout units and works out its height in inches. Ten images
        /// in 7 columns need 2 rows, so the stretch height is 0.45 + 0.2 + 2 × 0.82 = 2.29 in,
        /// before the 6 in cap.
        /// </summary>
        private  (IList<ImageRect>, double) GetImageRects1(Size _imageSizeIn, List<ImagePrintSize> images)
        {
            var topMargin = _topMarginIn * 96;
            // Half of the 0.02 in cell margin in layout units, 0.96.
            var imageMarginPx = 0.02 * 96 * 0.5;
            var columns = (int)Math.Floor(_widthIn / (_imageSizeIn.Width + 2 * marginIn)); //images pr width

            var rows = (int)Math.Ceiling((double)images.Count / columns); //rows

            double printHtIn;
            if (_fixedPrintHtIn != null)
            {
                printHtIn = _fixedPrintHtIn.Value;
            }
            else
            {
                printHtIn =
                    _topMarginIn + _bottomMarginIn + rows*(_imageSizeIn.Height + 2*marginIn);
            }

            printHtIn = GetMaxPrintHtIn(printHtIn);
            var heightPx = _imageSizeIn.Height * 96;

            IList<ImageRect> imageRects = new List<ImageRect>();
            Size wh = new Size(_imageSizeIn.Width * 96, _imageSizeIn.Height * 96);
            // Centres the grid. With 6 in and 7 cells of 76.8 units, this gives 288 − 7 × 78.72 /
            // 2 = 12.48.
            var leftMarginPx = 96 * _widthIn/2 -
                               (columns*(wh.Width + imageMarginPx*2))/2;
                


            int imageNumber = 0;

            for (var x = 0; x < rows; x++)
            {
                // Rows start below the 43.2-unit header and are 78.72 units apart: 76.8 for the
                // thumbnail plus 1.92 of margin.
                var yPos = topMargin + (x * 2 + 1) * imageMarginPx + x * heightPx;
                for (var y = 0; y < columns; y++)
                {
                    // The last row may be partial; cells stop once the images run out.
                    if (imageNumber <= images.Count - 1)
                    {
                        var image = images[imageNumber++];
                        var xPos = leftMarginPx + imageMarginPx * 2 * (y + 1) + wh.Width * y;
                        var rectOuter = new Rect(new Point(xPos, yPos), wh);
                        imageRects.Add(new ImageRect(rectOuter, image.FileName, image.PrintSize, image.Qty));
                    }
                }
            }

            return (imageRects, printHtIn);
        }

        /// <summary>
        /// Renders each page to its own GUID-named file and labels it "n/total".
        /// </summary>
        private List<(string, double)> SaveIndexPages(IList<IndexPage> indexPages, string labName, string orderNumber,
            string printCount, string folder)
        {
            int pageCount = indexPages.Count;
            int pageNumber = 0;
            List<(string, double)> savedPages = new List<(string, double)>();
            foreach (var page in indexPages)
            {
                var fileName = Path.Combine(folder, $"{Guid.NewGuid()}.jpg");
                SaveIndexPrint(page.ImageRects, page.PageHeightIn, labName, orderNumber ?? "", printCount,
                    $"{++pageNumber}/{pageCount}", fileName);
                // The height is reported in millimetres, including the minimum height applied
                // inside SaveIndexPrint.
                savedPages.Add((fileName, Math.Max(page.PageHeightIn, GetMinPageHtIn()) * 25.4));
            }

            return savedPages;
        }

        /// <summary>
        /// Same minimum heights as the switch in SaveIndexPrint: 3.5 in for D700 and 2 in
        /// otherwise.
        /// </summary>
        private double GetMinPageHtIn()
        {
            return _printerType == PrinterType.D700 ? 3.5 : 2;
        }

        /// <summary>
        /// Page capacity is whole rows under the height ceiling times columns. 6 − 0.65 = 5.35 in
        /// fits floor(5.35 / 0.82) = 6 rows, so 7 columns give 42 images per page. At least one
        /// full row per page is kept.
        /// </summary>
        private List<List<ImagePrintSize>> SplitPages(List<ImagePrintSize> images, Size _imageSizeIn, int columns)
        {
            var docWidth = GetMaxPrintHtIn() -  _topMarginIn - _bottomMarginIn;

            var imageWidth = _imageSizeIn.Height + 2 * marginIn;
            var rows = (int) Math.Floor((double)docWidth / imageWidth) * columns;
            if (rows < columns)
            {
                rows = columns;
            }

            return SplitList<ImagePrintSize>(images, rows).ToList();
        }

        /// <summary>
        /// Yields consecutive chunks with a shorter last one, so 100 items in chunks of 42 give 42,
        /// 42 and 16. An empty list yields nothing, so no pages are saved.
        /// </summary>
        private static IEnumerable<List<T>> SplitList<T>(List<T> locations, int nSize)
        {
            for (int i = 0; i < locations.Count; i += nSize)
            {
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }

        /// <summary>
        /// Raises the page to the printer's minimum height, and sizes text at 5 plus the width in
        /// inches, so a 6 in page gets 11. The header starts right of the logo (logo width + 13) or
        /// at 80 without one. The lab name is black, and the header wraps to the remaining width
        /// with the print count beneath it. The page index goes bottom-left, and each cell gets a
        /// gray border with the thumbnail inset 4 units.
        /// </summary>
        private void SaveIndexPrint(IList<ImageRect> imageRects, double pageHeightIn,string 
            labName, string headerText, string printCount, string indexCount, string fileName)
        {
            double minPageHt = 2;
            switch (_printerType)
            {
                case PrinterType.D700:
                    minPageHt = 3.5;
                    break;
                case PrinterType.D800:
                    minPageHt = 2;
                    break;
                case PrinterType.P3:
                    minPageHt = 2;
                    break;
                default:
                    minPageHt = 2;
                    break;
            }

            if (pageHeightIn < minPageHt)
            {
                pageHeightIn = minPageHt;
            }

            var printSize= new Size(_widthIn * 96, pageHeightIn * 96);
            double emSize = 5 + _widthIn;
            var pageRect = new Rect(printSize);
            var drawingVisual = new DrawingVisual();
            var dc = drawingVisual.RenderOpen();

            dc.DrawRectangle(Brushes.White, null, pageRect);
            double emSize1 = 5;

            double startx = 80;

            var bitmap = GetBitmapImage(_logoFileName, 100);

            if (bitmap != null )
            {
                var wd = 30 * bitmap.PixelWidth / bitmap.PixelHeight;
              dc.DrawImage(bitmap, new Rect(new Point(8, 8), new Size(wd,30)));
                startx = wd + 13;
            }


            Point startPt = new Point(startx, 10);

            FormattedText ft = GetFormattedText(labName, emSize, Brushes.Black);
            dc.DrawText(ft, startPt);
            startPt.Offset(ft.Width + 2, 0);
            FormattedText hd = GetFormattedText(headerText, emSize, Brushes.Blue);
            hd.MaxTextWidth = printSize.Width -startPt.X;
            dc.DrawText(hd, startPt);
            startPt.Offset(0, hd.Height);
            FormattedText pc = GetFormattedText(printCount, emSize, Brushes.Blue);
            dc.DrawText(pc, startPt);

            var ic = new Point(5, printSize.Height-emSize-5);

            startPt.Offset(ft.Width + 2, hd.Height);
            FormattedText idx = GetFormattedText(indexCount, emSize, Brushes.Blue);
            dc.DrawText(idx, ic);
            foreach (var imageSize in imageRects)
            {
                dc.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 0.5), imageSize.Rect);
                var thumbRect = new Rect(new Point(imageSize.Rect.X + 4, imageSize.Rect.Y + 4),
                    new Size(imageSize.Rect.Width - 8, imageSize.Rect.Height - 8));
                DrawThumbnail(dc, thumbRect, emSize1, imageSize.FileName, Path.GetFileName(imageSize.FileName), imageSize.PrintSize, imageSize.Qty, true);
            }

            dc.Close();
            SaveImage(drawingVisual, printSize, Dpi, fileName);
        }

        /// <summary>
        /// Turns null text into an empty string, because the FormattedText constructor rejects
        /// null.
        /// </summary>
        private FormattedText GetFormattedText(string text, double headerEmSize, Brush brush)
        {

            if (string.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }

            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Arial"), headerEmSize, brush);
        }

    }

    /// <summary>
    /// One output page: its cells in layout units and its height in inches, before any minimum
    /// height is applied.
    /// </summary>
    public class IndexPage
    {
        public double PageHeightIn { get; set; }
        public IList<ImageRect> ImageRects { get;  set; } = new List<ImageRect>();

    }
    /// <summary>
    /// One cell: its rectangle in 96-per-inch units, the source file, the print size label and the
    /// quantity.
    /// </summary>
    public class ImageRect
    {
      public readonly string PrintSize;
        public readonly string FileName;
        public readonly int Qty;
        public readonly Rect Rect;
        
        public ImageRect(Rect imageSize, string fileName, string printSize, int qty)
        {
            Rect = imageSize;
            FileName = fileName;
            PrintSize = printSize;
            Qty = qty;
        }

    }
}
