/*
 * Prints a list of image print jobs to a Windows printer queue through WPF. WinPrint.Print
 * resolves the queue and print ticket from a device mode, checks the product size against the
 * media size, and picks the resolution. It then reorders the jobs through PrintJobHelper and hands
 * an ImagePaginator to PrintDialog.PrintDocument. The paginator renders one page per job through
 * IWinProcessor and reuses the previous visual when consecutive jobs repeat the same file and
 * invert flag. It raises progress events that WinPrint relays with a page/total suffix. Helper
 * supplies the placeholder error visual and rectangle geometry, and XmlReader walks a ticket's
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using ImageInterfaces.ColorConvert;
using OMPrintInterfaces.Order;
using WinPrinter;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace WinPrinterOutput
{
    /// <summary>
    /// Maps each PrintJob to exactly one printed page, with the page index equal to the job index.
    /// </summary>
    internal class ImagePaginator : DocumentPaginator, IDisposable
    {
        readonly IWinProcessor _imageProcessor;

        /// <summary>
        /// Cache key and result for the most recently rendered page; a hit needs both the file name
        /// and the invert flag to match.
        /// </summary>
        private struct LastImage
        {
            public string FileName;
            public bool invert;
            public DrawingVisual LastVisual;
        }

        /// <summary>
        /// Static, but cleared by each new paginator, so a job only reuses visuals it rendered itself.
        /// </summary>
        static LastImage _lastImage;
        public delegate void Progress(object sender, PrintEventArgs printEventArgs);

        public event Progress progress;
        readonly List<PrintJob> _printJobsList;
        /// <summary>
        /// Fixed at construction from the job list count, so the list must not change size while
        /// printing.
        /// </summary>
        readonly int _pageCount;
        private readonly bool _debug;
        private int _dpi;
        private Size _productSizePx;
        private Size _productSize96;
        /// <summary>
        /// Printer imageable area in WPF units of 1/96 inch, as passed in by WinPrint.Print.
        /// </summary>
        private Rect _pageRectPx96;
        private Size _pageSizePx;
        private readonly Rect _pageSizeRectPx;

        /// <summary>
        /// Incremented only when a visual is actually rendered, not on cache hits, and passed to
        /// GetVisual1 as the running count.
        /// </summary>
        private int _pageCounter;
        private bool _pageCounterEnabled;
        /// <summary>
        /// Kept so the previous page is disposed when the next one is requested or when the
        /// paginator is disposed.
        /// </summary>
        private DocumentPage lastPage;

        /// <summary>
        /// Derives pixel sizes from dpi; for example, a 768-unit-wide imageable area at 300 dpi
        /// gives 2400 px, and a 4-inch product gives 1200 px and 384 units.
        /// </summary>
        public ImagePaginator(IWinProcessor imageProcessor, List<PrintJob> printJobs, double widthIn, double heightIn, int dpi, Rect pageRect96, bool pageCounterEnabled, bool debug)
        {
            _dpi = dpi;
            _imageProcessor = imageProcessor;
            _printJobsList = printJobs;
            _pageCount = _printJobsList.Count;
            // Resets the static cache so that no visual from a previous paginator is matched.
            _lastImage.FileName = null;
            _lastImage.LastVisual = null;
            _pageSizePx = new Size((pageRect96.Width * dpi) / 96, (pageRect96.Height * dpi) / 96);
            _pageRectPx96 = pageRect96;
            _debug = debug;
            _productSizePx = new Size(widthIn * dpi, heightIn * dpi);
            _productSize96 = new Size(widthIn * 96, heightIn * 96);
            _pageCounterEnabled = pageCounterEnabled;
        }

        /// <summary>
        /// Called by the print pipeline for each page index from 0 to PageCount - 1; returns a page
        /// built from a rendered, cached or placeholder visual.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            // Only one rendered page is held at a time; the previous one is released before the
            // next is built.
            lastPage?.Dispose();
            DrawingVisual drawingVisual;
            PrintJob printJob = _printJobsList[pageNumber];

            // A non-blank file name that does not exist produces an error event and a placeholder
            // page; a blank name skips this check and prints a blank page.
            if (!String.IsNullOrWhiteSpace(printJob.ImageFilename) && !File.Exists(printJob.ImageFilename))
            {
                progress?.Invoke(this, new PrintEventArgs
                {
                    Message = "Image file missing",
                    TotalPages = PageCount,
                    Page = pageNumber + 1,
                    IsError = true
                });
                drawingVisual = Helper.GetVisual(_pageRectPx96);
                var missingPage = new DocumentPage(drawingVisual, _productSizePx, _pageSizeRectPx, _pageSizeRectPx);
                lastPage = missingPage;
                return missingPage;
            }

            try
            {
                // Consecutive jobs for the same image with the same invert flag, such as
                // uncollated copies, reuse the visual without rendering it again.
                if (_lastImage.LastVisual != null && _lastImage.FileName == printJob.ImageFilename && _lastImage.invert == printJob.Invert)
                {
                    drawingVisual = _lastImage.LastVisual;
                }
                else
                {
                    if (_pageCounterEnabled)
                        _pageCounter++;

                    if (String.IsNullOrWhiteSpace(printJob.ImageFilename))
                    {
                        // The dpi is narrowed to short for the processor call.
                        drawingVisual = _imageProcessor.GetBlankBitmapSource(_pageRectPx96, (short)_dpi);
                    }
                    else
                    {
                        drawingVisual = _imageProcessor.GetVisual1(printJob.ImageFilename, 
                                                                       printJob.AdjustValues,
                                                                       _pageRectPx96,
                                                                       _pageSizePx,
                                                                       _productSize96,
                                                                       _productSizePx,
                                                                       printJob.Invert,
                                                                       _pageCounter);
                        
                    }
                }

                var msg = string.Empty;

                // A null result is reported as an error, but the job still prints the placeholder
                // text so the page count stays intact.
                if (drawingVisual == null)
                {
                    progress?.Invoke(this, new PrintEventArgs
                    {
                        Message = $"Cannot retrieve Image {msg}",
                        TotalPages = PageCount,
                        Page = pageNumber + 1,
                        IsError = true
                    });

                    drawingVisual = Helper.GetVisual(_pageRectPx96);
                }
                else
                {
                    progress?.Invoke(this, new PrintEventArgs
                    {
                        TotalPages = PageCount,
                        Page = pageNumber + 1,
                        IsError = false,
                        Message = msg
                    });
                }

                var page = new DocumentPage(drawingVisual);
                // Whatever visual was used, including a placeholder, becomes the cache entry for
                // the next job with the same file and invert flag.
                _lastImage.LastVisual = drawingVisual;
                _lastImage.invert = _printJobsList[pageNumber].Invert;
                _lastImage.FileName = _printJobsList[pageNumber].ImageFilename;
                lastPage = page;
                return page;
            }
            catch (System.Runtime.InteropServices.COMException c)
            {
                ErrorMessage(pageNumber, "COM Error", c);
            }
            catch (OutOfMemoryException x)
            {
                ErrorMessage(pageNumber, "Out of memory error", x);
            }
            catch (ArgumentNullException x)
            {
                ErrorMessage(pageNumber, "Invalid arg error", x);
            }
            catch (PrintSystemException x)
            {
                ErrorMessage(pageNumber, "Print Error", x);
            }
            catch (Exception ex)
            {
                ErrorMessage(pageNumber, "Error", ex);
            }

            return DocumentPage.Missing;
        }

        /// <summary>
        /// Always throws; for example, pageNumber 4 with "COM Error" becomes "Page 5 COM Error",
        /// with the original exception kept as the inner exception.
        /// </summary>
        private void ErrorMessage(int page, string msg, Exception ex)
        {
            throw new Exception($"Page {page + 1} {msg}", ex);
        }

        /// <summary>
        /// The count is known up front from the job list, so the pipeline never has to wait for
        /// pagination.
        /// </summary>
        public override bool IsPageCountValid => true;

        public int Columns => 1;

        public int Rows => 1;

        public override int PageCount => _pageCount;

        /// <summary>
        /// Reported in device pixels at the job dpi rather than 1/96-inch units; the setter
        /// overwrites the product pixel size.
        /// </summary>
        public override Size PageSize
        {
            get => _productSizePx;
            set => _productSizePx = value;
        }

        public override IDocumentPaginatorSource Source => null;

        /// <summary>
        /// Disposes the last page, then forces a full garbage collection and blocks until pending
        /// finalizers have run.
        /// </summary>
        public void Dispose()
        {
            lastPage?.Dispose();
            GC.Collect(GC.MaxGeneration);
            GC.WaitForPendingFinalizers();
        }
    }

    [Serializable]
    public class WinPrintException : Exception
    {
        public WinPrintException() { }
        public WinPrintException(string message) : base(message) { }
        public WinPrintException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Entry point for a print run; it raises progress with messages suffixed by page/total for the
    /// current job list.
    /// </summary>
    public sealed class WinPrint
    {
        private int _totalPages;
        public event EventHandler<PrintEventArgs> progress;
        private readonly IWinProcessor _imageProcessor;
        private bool _pageCounter;
        /// <summary>
        /// Set only by ReportError and never cleared, so it stays true for later Print calls on the
        /// same instance.
        /// </summary>
        bool isError;

        public WinPrint(IWinProcessor imageProcessor, bool pageCounter)
        {
            _imageProcessor = imageProcessor;
            _pageCounter = pageCounter;
        }

        /// <summary>
        /// Any exception while enumerating printer names is treated as the printer not existing.
        /// </summary>
        public static bool PrinterExists(string name)
        {
            try
            {
                if (DevMode.GetPrinterNames().Contains(name))
                    return true;
            }
            catch (System.Exception)
            {
                return false;
            }

            return false;
        }

        
        /// <summary>
        /// Returns false with a reason for an empty list, a missing media size or a user cancel. It
        /// throws WinPrintException for a missing queue, a missing imageable area, an empty list
        /// after reordering, or any failure while printing.
        /// </summary>
        public (bool, string) Print(string pageName,
            string selectedPrinter,
            byte[] devModeItem,
            int schema,
            double widthIn,
            double heightIn,
            List<PrintJob> printJobs,
            bool collate, bool invert, bool debug)
        {
            if (!printJobs.Any())
                return (false, "Nothing to print");

            // The document name is capped at 50 characters before it is passed to the queue.
            if (pageName.Length > 50)
                pageName = pageName.Substring(0, 50);

            PrintQueue printQueue = DevMode.GetPrintQueue(selectedPrinter);

            if (printQueue == null)
                throw new WinPrintException("Printer not found");

            printQueue.Refresh();
            // Builds the ticket from the raw device mode bytes for this printer and schema.
            PrintTicket printTicket = DevMode.GetPrintTicket(devModeItem, selectedPrinter, schema);

            // CompareSizes reads both dimensions with .Value, so both must be present before it is
            // called.
            if (!printTicket.PageMediaSize.Height.HasValue || !printTicket.PageMediaSize.Width.HasValue)
            {
                return (false, "Invalid page size");
            }

            var pageCapabilities = printQueue.GetPrintCapabilities(printTicket);

            if (pageCapabilities.PageImageableArea == null)
                throw new WinPrintException("Invalid page setup");

            // Imageable origin and extent, in 1/96 inch, which the paginator uses to place and
            // size every visual.
            var pageRect = new Rect(pageCapabilities.PageImageableArea.OriginWidth,
                pageCapabilities.PageImageableArea.OriginHeight,
                pageCapabilities.PageImageableArea.ExtentWidth,
                pageCapabilities.PageImageableArea.ExtentHeight);

            var collation = collate ? Collation.Collated : Collation.Uncollated;

            //Compare sizes
            if (!CompareSizes(printTicket, widthIn, heightIn))
                return (false, "Printing cancelled");

            int pageResolutionDpi;

            // Takes the ticket's horizontal resolution; for example, a 600 x 600 ticket gives 600,
            // and a missing resolution falls back to 300.
            if (printTicket.PageMediaSize.Width.HasValue && printTicket.PageResolution != null)
            {
                pageResolutionDpi = printTicket.PageResolution.X ?? 300;
            }
            else
            {
                pageResolutionDpi = 300;
            }

            var docPageOrder = printTicket.PageOrder;
            
            try
            {
                // Reorders or expands the list for collation, invert and a reverse page order. Any
                // exception is swallowed and the incoming list is printed as it was.
                printJobs = PrintJobHelper.CollatePrintJobList(printJobs, collation == Collation.Collated,
                    invert,
                    docPageOrder == PageOrder.Reverse);
            }
            catch (Exception)
            {
                //Ignore
            }

            if (printJobs.Count == 0)
                throw new WinPrintException("Nothing to print");
            // Total used by dp_progress to build the page/total suffix.
            _totalPages = printJobs.Count;

            var printDialog = new PrintDialog
            {
                PrintTicket = printTicket,
                PrintQueue = printQueue,
                
                
            };
        
            ImagePaginator paginator = null;

            try
            {
                paginator = new ImagePaginator(_imageProcessor, printJobs, widthIn, heightIn, pageResolutionDpi, pageRect, _pageCounter, debug);
                paginator.progress += dp_progress;
                // GetPage runs from within this call, so progress events arrive before it returns.
                printDialog.PrintDocument(paginator, pageName);
                paginator.progress -= dp_progress;
            }
            catch (Exception ex)
            {
                // The message already carries the page number from ErrorMessage; the inner
                // exception is attached to the error event.
                ReportError(ex.Message, ex.InnerException);
                throw new WinPrintException("Error encountered", ex);
            }
            finally
            {
                // The queue and paginator are released whether printing succeeded or threw.
                printDialog.PrintQueue.Dispose();
                paginator?.Dispose();
            }

            // Both branches report true; only the message depends on whether an error was
            // recorded.
            if (!isError)
                return (true, $"Printed {_totalPages} pages");
            else
                return (true, $"Error on {selectedPrinter}");
        }


        /// <summary>
        /// Media sizes in the ticket are in 1/96 inch; for example, 816 x 1056 becomes 8.5 x 11
        /// inches.
        /// </summary>
        private static bool CompareSizes(PrintTicket printTicket, double widthIn, double heightIn)
        {
            double printerSizeH = printTicket.PageMediaSize.Height.Value;
            double printerSizeW = printTicket.PageMediaSize.Width.Value;

            double printerSizeHIN = printerSizeH / 96;
            double printerSizeWIN = printerSizeW / 96;
            return CompareSizes(new Size(printerSizeWIN, printerSizeHIN), new Size(widthIn, heightIn));
        }

        /// <summary>
        /// Compares orientation-free by pairing short sides and long sides. It asks the user only
        /// when the product exceeds the page by more than 0.1 inch on either side. For example, 9 x
        /// 11 on 8.5 x 11 prompts, but 4 x 6 does not. Cancel is the default, and anything but OK
        /// returns false.
        /// </summary>
        private static bool CompareSizes(Size pageSize, Size ralrenoSize)
        {
            var effWidePage = Math.Max(pageSize.Width, pageSize.Height);
            var effWideRalreno = Math.Max(ralrenoSize.Width, ralrenoSize.Height);
            var effPage = Math.Min(pageSize.Width, pageSize.Height);
            var effRalreno = Math.Min(ralrenoSize.Width, ralrenoSize.Height);

            if ((effWideRalreno - effWidePage > 0.1) ||
                (effRalreno - effPage > 0.1))
            {
                if (MessageBox.Show($"Ralreno format size {effRalreno} x {effWideRalreno} exceeds printer page size {effPage:F2} x {effWidePage:F2} does not match {Environment.NewLine} Continue?", "Page size mismatch",
                    MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) != MessageBoxResult.OK)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Relays paginator events to WinPrint subscribers with the job total appended.
        /// </summary>
        private void dp_progress(object sender, PrintEventArgs printEventArgs)
        {
            OnProgress(printEventArgs, _totalPages);
        }


        void ReportError(string message, Exception ex)
        {
            isError = true;
            OnProgress(new PrintEventArgs()
            {
                ExceptionError = ex,
                IsError = true,
                Message = message,
                Page = 0,
                TotalPages = 0
            });
        }

        /// <summary>
        /// Changes the passed args in place; for example, "Image file missing" on page 3 of 10
        /// becomes "Image file missing 3/10".
        /// </summary>
        void OnProgress(PrintEventArgs printEventArgs, int totalPages)
        {
            printEventArgs.Message = $"{printEventArgs.Message} {printEventArgs.Page}/{totalPages}";
            progress?.Invoke(this, printEventArgs);
        }

        /// <summary>
        /// Forwards the args unchanged, so error reports carry no page suffix.
        /// </summary>
        void OnProgress(PrintEventArgs winPrintEventArgs)
        {
            progress?.Invoke(this, winPrintEventArgs);
        }
    }

    public static class Helper
    {
        /// <summary>
        /// Scales uniformly: fit takes the smaller ratio and fill the larger. For example, a 200 x
        /// 100 image in a 400 x 400 box gives 400 x 200 when fitting and 800 x 400 when filling. A
        /// zero image dimension leaves its ratio at 0, and the resulting sizes are truncated to
        /// whole units.
        /// </summary>
        public static Rect FitFilltoBound(Size image, Size boundingBox, bool fit)
        {
            double dy = 0;
            double dx = 0;

            if (image.Width != 0d)
                dx = (double)boundingBox.Width / image.Width;

            if (image.Height != 0d)
                dy = (double)boundingBox.Height / image.Height;

            {
                double d;
                if (fit)
                    d = Math.Min(dx, dy);
                else
                    d = Math.Max(dx, dy);

                Size size = new Size((int)(image.Width * d), (int)(image.Height * d));

                return new Rect(new Point(size.Width - image.Width, size.Height - size.Height), size);
            }
        }

        /// <summary>
        /// Placeholder visual with 20-unit Arial error text drawn at the imageable origin, so it
        /// lands inside the printable area.
        /// </summary>
        internal static DrawingVisual GetVisual(Rect pageSizeImageable)
        {
            var drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            
            var formattedText = new FormattedText
                ("IMAGE ERROR " +
                 "PLEASE CHECK",
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Arial"),
                    20,
                    Brushes.Black, 1
                    );

            drawingContext.DrawText(formattedText, new Point()
            {
                X = pageSizeImageable.X,
                Y = pageSizeImageable.Y
            });

            // Closing the context commits the drawing; until then the visual has no content.
            drawingContext.Close();
            return drawingVisual;
        }

        /// <summary>
        /// Swaps width and height only when the shape disagrees with the requested orientation; a
        /// square is never rotated.
        /// </summary>
        private static Size RotateSize(bool isLandscape, Size prodSize, out bool rotated)
        {
            rotated = false;

            if ((isLandscape && prodSize.Height <= prodSize.Width) 
                || (!isLandscape && prodSize.Width <= prodSize.Height))
            {
                return prodSize;
            }

            rotated = true;
            return new Size(prodSize.Height, prodSize.Width);
        }

        /// <summary>
        /// Fill covers the product rect and may overflow; otherwise the image fits inside it, and
        /// both are centred. For example, in a 400 x 200 rect an image of aspect 1 fills to 400 x
        /// 400 at y - 100, or fits to 200 x 200 at x + 100.
        /// </summary>
        private static Rect FillImageInProductRect(double aspectImage, Rect prodRect, bool fill = true)
        {
            var aspectProd = prodRect.Width / prodRect.Height;
            if (fill)
            {
                if (aspectProd > aspectImage)
                {
                    return GetRectbyWidth(prodRect, aspectImage);
                }
                else
                {
                    return GetRectbyHeight(prodRect, aspectImage);
                }
            }
            else
            {
                if (aspectProd > aspectImage)
                {
                    return GetRectbyHeight(prodRect, aspectImage);
                }
                else
                {
                    return GetRectbyWidth(prodRect, aspectImage);
                }
            }
        }

        /// <summary>
        /// Matches the product height and centres horizontally; the x offset is negative when the
        /// image is wider.
        /// </summary>
        private static Rect GetRectbyHeight(Rect prodRect, double aspectImage)
        {
            Rect rectFill = new Rect();
            rectFill.Height = prodRect.Height;
            rectFill.Width = rectFill.Height * aspectImage;
            rectFill.X = prodRect.X + (prodRect.Width - rectFill.Width) / 2;
            rectFill.Y = prodRect.Y;
            return rectFill;
        }

        /// <summary>
        /// Matches the product width and centres vertically; the y offset is negative when the
        /// image is taller.
        /// </summary>
        private static Rect GetRectbyWidth(Rect prodRect, double aspectImage)
        {
            Rect rectFill = new Rect();
            rectFill.Width = prodRect.Width;
            rectFill.Height = rectFill.Width / aspectImage;
            rectFill.X = prodRect.X;
            rectFill.Y = prodRect.Y + (prodRect.Height - rectFill.Height) / 2;

            return rectFill;
        }

        /// <summary>
        /// Centres the product in the page; a product larger than the page gets negative offsets.
        /// </summary>
        private static Rect FitProdInPage(Size prodSize, Rect pageSize)
        {
            return new Rect(prodSize)
            {
                Location = new Point()
                {
                    Y = (pageSize.Y) + ((pageSize.Height - prodSize.Height) / 2),
                    X = pageSize.X + ((pageSize.Width - prodSize.Width) / 2)
                }
            };
        }

        #region DrawTest

        /// <summary>
        /// Crop marks are drawn before the image, so the image paints over any overlap.
        /// </summary>
        private static DrawingVisual DrawImage(BitmapFrame bi, Rect rect, Rect? rectCrop = null)
        {
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();
            if (rectCrop.HasValue)
            {
                DrawCropMarks(ref dc, rectCrop.Value);
            }

            dc.DrawImage(bi, rect);
            dc.Close();
            return dv;
        }

        /// <summary>
        /// At each corner, draws two gray lines along the extended edges, from 5 to 20 units out
        /// and offset 1 unit from the rect.
        /// </summary>
        private static void DrawCropMarks(ref DrawingContext dc, Rect rect)
        {
            var a1 = new Point(rect.X - 1, rect.Y - 1 - 5);
            var b1 = new Point(rect.X - 1 - 5, rect.Y - 1);

            var d1 = new Point(rect.X - 1, rect.Y - 1 - 20);
            var e1 = new Point(rect.X - 1 - 20, rect.Y - 1);

            var a2 = new Point(rect.X + rect.Width + 1, rect.Y - 1 - 5);
            var b2 = new Point(rect.X + rect.Width + 1 + 5, rect.Y - 1);

            var d2 = new Point(rect.X + rect.Width + 1, rect.Y - 1 - 20);
            var e2 = new Point(rect.X + rect.Width + 1 + 20, rect.Y - 1);

            var a3 = new Point(rect.X + rect.Width + 1, rect.Y + rect.Height + 1 + 5);
            var b3 = new Point(rect.X + rect.Width + 1 + 5, rect.Y + rect.Height + 1);

            var d3 = new Point(rect.X + rect.Width + 1, rect.Y + rect.Height + 1 + 20);
            var e3 = new Point(rect.X + rect.Width + 1 + 20, rect.Y + rect.Height + 1);

            var a4 = new Point(rect.X - 1, rect.Y + rect.Height + 1 + 5);
            var b4 = new Point(rect.X - 1 - 5, rect.Y + rect.Height + 1);

            var d4 = new Point(rect.X - 1, rect.Y + rect.Height + 1 + 20);
            var e4 = new Point(rect.X - 1 - 20, rect.Y + rect.Height + 1);

            var p1 =
                new Pen(
                    Brushes.Gray
                    , 1);

            var p2 =
                new Pen(
                    Brushes.Red
                    , 0.8);

            dc.DrawLine(p1, a1, d1);
            dc.DrawLine(p1, b1, e1);

            dc.DrawLine(p1, a2, d2);
            dc.DrawLine(p1, b2, e2);

            dc.DrawLine(p1, a3, d3);
            dc.DrawLine(p1, b3, e3);

            dc.DrawLine(p1, a4, d4);
            dc.DrawLine(p1, b4, e4);
        }
        
#endregion

        /// <summary>
        /// Size is a struct, so this swaps a copy and the caller's value is unchanged.
        /// </summary>
        internal static Size RotateSize(Size prodSize)
        {
            double temp;
            temp = prodSize.Height;
            prodSize.Height = prodSize.Width;
            prodSize.Width = temp;
            return prodSize;
        }




    }
    internal class XmlReader
    {
        /// <summary>
        /// Loads the ticket's top-level XML elements, picks out the ParameterInit elements and
        /// their name attributes, and gathers each element's Option children; nothing is returned
        /// or changed.
        /// </summary>
        public static void ReadXml(PrintTicket printTicket)
        {
            var psf =
                (System.Xml.Linq.XNamespace)
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";

            var psk =
                (System.Xml.Linq.XNamespace)
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";
            var ss =printTicket.GetXmlStream();
            var feature =
                System.Xml.Linq.XElement.Load(ss)
                    .Elements()
                    .Select(c => c)
                    .ToList();

            var features = feature.Where(p => p.Name == psf + "ParameterInit")
                .ToList();

            var m =
                features.Attributes("name").ToArray();
            foreach (var el in feature)
            {
                var options = el.Elements(psf + "Option")
                    .Select(p => p)
                    .ToList();
               
            }
        }
    }
}
