/*
 * Writes each job of an order to its own PDF file in an output folder and reports progress and
 * results through PrintStatusEvent. PrintJobList loads the minilab's PDF settings, works out the
 * destination folder (optionally a per-order subfolder), converts each job into a print order,
 * checks its image files, builds a unique file name and hands the collated pages to PdfManage. A
 * dictionary keyed by PdfOrder lets one local progress handler map PdfManage progress back to a
 * job index. ParsePageSize turns a channel string, either a size name or "WxH" with units plus an
 * optional ":margin", into page dimensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BackPrint2;
using Converter;
using MeldaNia;
using ImageInterfaces.ColorConvert;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;
using PdfWrite;

namespace Output.Pdf
{
    public class PdfCopy
    {
        private const string Tempfolder = @"IPSTEMP";
        private readonly IImageProcessor _imageProcessor;
        private readonly string _minilabname;
        private List<RalrenoJob> _jobs;

        /// <summary>
        /// Carries both per-page progress and final per-job results; JobItem holds the zero-based
        /// index of the job being written.
        /// </summary>
        public event EventHandler<PrintingSuccess> PrintStatusEvent;

        public PdfCopy(String minilabname, IImageProcessor imageProcessor)
        {
            _minilabname = minilabname;
            _imageProcessor = imageProcessor;
        }

        /// <summary>
        /// Returns Failed at once on a missing folder, a missing image file or an exception,
        /// leaving any PDFs already written in place; a job that yields zero pages is reported but
        /// the loop goes on.
        /// </summary>
        public async Task<SuccessStatus> PrintJobList(List<RalrenoJob> jobs, string outFolder, BackprintInputs backprintInputs)
        {
            var usepages = false;
            var usefolders = false;
            _jobs = jobs;
            var settings = await ((IPdfData)new PdfData()).PdfAllSettings(_minilabname);
            // Nullable settings fall back to false when unset.
            if (settings.Usepages != null)
                usepages = settings.Usepages.Value;
            if (settings.Usefolders != null)
                usefolders = settings.Usefolders.Value;

            string copyfolder;
            if (usefolders)
                copyfolder = GetFolder(outFolder, backprintInputs.Customername, backprintInputs.Ordernumber, usefolders);
            else copyfolder = GetFolder(outFolder);

            if (copyfolder == null)
                return SuccessStatus.Failed;


            // Maps each job's PdfOrder to its job index so the progress handler can tag events;
            // progress for an order not in the map is dropped.
            Dictionary<PdfOrder, int> dakisjobPdf = new Dictionary<PdfOrder, int>();

            void PdfManageOnprogress(PdfProgressArgs pdfProgress)
            {
                if (!dakisjobPdf.ContainsKey(pdfProgress.PdfOrder))
                    return;
                var jobItem = dakisjobPdf[pdfProgress.PdfOrder];
                OnStatusEvent(SuccessStatus.Printing, $"{pdfProgress.CurrentPage}/{pdfProgress.TotalPages} {pdfProgress.Message}", jobItem);
            }

            int pages = 0;
            bool allPrinted = true;
            int jobind = 0;
            foreach (var ralrenoJob in jobs)
            {
                var printOrder = ConvertRalreno2PrintOrder.GetPrintOrder(ralrenoJob);
                // Taken before UseQuantityOne resets quantities, so the file name can still show
                // the largest ordered quantity.
                var maxquantity = printOrder.PrintJobs.Select(p => p.Quantity).Max();
                int itemCount=0;
                foreach (var printJob in printOrder.PrintJobs)
                {
                    itemCount++;
                    if (settings.Options.HasFlag(PdfOption.UseQuantityOne))
                        printJob.Quantity = 1;
                    // itemCount starts at 1, so the 2nd, 4th, 6th... items are inverted.
                    if (settings.Options.HasFlag(PdfOption.InvertOnEveryOther) && (itemCount )%2==0)
                        printJob.Invert = true;
                    if (printJob.ImageFilename==null || !File.Exists(printJob.ImageFilename))
                    {
                        OnStatusEvent(SuccessStatus.Failed, "Missing file" +printJob.ImageFilename);
                        return SuccessStatus.Failed;
                    }
                }
              
                string pdfName;
                // Example: order 123, customer Ann, job Gloss, 4x6 and a largest quantity of 3
                // give "123(Ann)Gloss_4x6_(3)". Without UseQuantityOne an underscore separates the
                // customer and job name.
                if (settings.Options.HasFlag(PdfOption.UseQuantityOne))
                {
                    if (maxquantity > 1)
                        pdfName = $"{backprintInputs.Ordernumber}({backprintInputs.Customername}){ralrenoJob.Name}_{ralrenoJob.WidthIn}x{ralrenoJob.HeightIn}_({maxquantity})";
                    else
                        pdfName = $"{backprintInputs.Ordernumber}({backprintInputs.Customername}){ralrenoJob.Name}_{ralrenoJob.WidthIn}x{ralrenoJob.HeightIn}";
                }
                else
                    pdfName = $"{backprintInputs.Ordernumber}({backprintInputs.Customername})_{ralrenoJob.Name}_{ralrenoJob.WidthIn}x{ralrenoJob.HeightIn}";


                // The whole name is cleaned as a file name before the extension is added.
                var destinationFile = RegexFileConverter.ValidFilename(pdfName) + ".pdf";
                destinationFile = Path.Combine(copyfolder, destinationFile);
                // An existing file is never overwritten; a unique name is chosen instead.
                if (File.Exists(destinationFile))
                {
                    destinationFile = FileHelper.GetUniqueFile(destinationFile);
                }

                var pdfOrder = PdfPress.PdfPressCopy.GetPdfOrder(printOrder.PrintJobs.CollatePrintJobList(
                    settings.Options.HasFlag(PdfOption.EliminateQuantityOnId), settings.Options.HasFlag(PdfOption.InvertOnEveryOther)), backprintInputs.Ordernumber);
                dakisjobPdf.Add(pdfOrder, jobind);

                // A new PdfManage is made per job; the handler is removed in finally so it is
                // detached even when PrintDocument throws.
                var pdfManage = new PdfManage(_imageProcessor, Units.Inches, 300);
                pdfManage.progress += PdfManageOnprogress;
                try
                {
                    // Page size precedence: the parsed channel string when usepages is set, then
                    // the print order's own size under UsePageSize, otherwise PdfManage's
                    // defaults.
                    if (usepages)
                    {
                        var pagesize = ParsePageSize.ParsePageString(printOrder.Channel);
                        pages = pdfManage.PrintDocument(pdfOrder, destinationFile, pagesize.Width, pagesize.Height,
                            pagesize.Margin);
                    }
                    else
                    {
                        if (settings.Options.HasFlag(PdfOption.UsePageSize))
                            pages = pdfManage.PrintDocument(pdfOrder, destinationFile, printOrder.WidthIn,
                                printOrder.HeightIn);
                        else
                            pages = pdfManage.PrintDocument(pdfOrder, destinationFile);
                    }

                    // pages is overwritten per job, so only allPrinted records failures of earlier
                    // jobs for the final check.
                    if (pages > 0)
                    {
                        OnStatusEvent(SuccessStatus.Printed, $"Copied {pages} to folder", jobind);
                    }
                    else
                    {
                        allPrinted = false;
                        OnStatusEvent(SuccessStatus.Failed, "Failed Copy to folder");
                    }

                    jobind++;
                }
                catch (Exception e)
                {
                    // Any exception stops the remaining jobs.
                    OnStatusEvent("Pdf Error", e);
                    return SuccessStatus.Failed;
                }
                finally
                {
                    pdfManage.progress -= PdfManageOnprogress;
                }
            }

            // Every job must have produced pages for the overall result to be Printed.
            if (pages > 0 && allPrinted)
                return SuccessStatus.Printed;
            return SuccessStatus.Failed;
        }


        /// <summary>
        /// With usefolders the files go to a subfolder named "order(customer)", passed through
        /// DuplicateFolder with "_" before it is created; null tells the caller to fail.
        /// </summary>
        private string GetFolder(string orderfolder, string customerName, string orderNumber, bool usefolders)
        {
            if (!Directory.Exists(orderfolder))
            {
                OnStatusEvent(SuccessStatus.Failed, "Missing output folder " + orderfolder);
                return null;
            }


            var validCustomername = RegexFileConverter.ValidFilename(customerName);

            string copyPath;
            //subdir with orderno and custname
            if (usefolders)
            {
                copyPath = Path.Combine(orderfolder, orderNumber + "(" + validCustomername + ")");
                copyPath = RegexFileConverter.DuplicateFolder(copyPath, copyPath, "_");
                try
                {
                    FileHelper.DirectoryCreate(copyPath, 3);
                }
                catch (Exception e)
                {
                    OnStatusEvent("Missing output folder " + orderfolder, e);
                    return null;
                }
            }
            else copyPath = orderfolder;

            return copyPath;
        }

        /// <summary>
        /// Only checks that the folder exists; nothing is created here.
        /// </summary>
        private string GetFolder(string orderfolder)
        {
            if (!Directory.Exists(orderfolder))
            {
                OnStatusEvent(SuccessStatus.Failed, "Missing output folder " + orderfolder);
                return null;
            }

            return orderfolder;
        }


        /// <summary>
        /// Always reports Failed and attaches the exception.
        /// </summary>
        void OnStatusEvent(string msg, Exception ex, int? jobItem=null)
        {
            var status = new PrintingSuccess
            {
                Message = msg,
                Status = SuccessStatus.Failed,
                ExceptionError = ex
            };
            PrintStatusEvent?.Invoke(this, status);
        }

        void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem=null)
        {
            var status = new PrintingSuccess
            {
                Message = msg,
                Status = successStatus,
                JobItem =jobItem
                
            };
            PrintStatusEvent?.Invoke(this, status);
        }

    }

    public class ParsePageSize
    {
        private const char FormatDivider = ':';

        /// <summary>
        /// Matching is case-sensitive and unknown text gives Undefined. Enum.TryParse also takes
        /// numeric strings, so "5" yields A4.
        /// </summary>
        public static PageSize ParseSize(string pagesizeString)
        {
            if (!Enum.TryParse(pagesizeString, false, out PageSize pagesize))
                return PageSize.Undefined;
            return pagesize;

        }


        /// <summary>
        /// Example "10x8in:0.25in": the split gives "10x8in" and "0.25in", GetSize strips the unit
        /// to "10x8", width comes from the second number (8) and height from the first (10), and
        /// the margin text becomes "0.25".
        /// </summary>
        public static PdfPageSize ParsePageString(string pagesizeString)
        {
            PdfPageSize pdfPageSize = new PdfPageSize();
            var pagemeasure = PrintLength.GetMeasure(pagesizeString);
            string[] strings = pagesizeString.Split(FormatDivider);
            // A lowercase 'x' marks explicit dimensions unless the text is a known size name.
            // Anything else is treated as a named size such as "A4".
            if (strings[0].Contains("x") && ParseSize(strings[0]) == PageSize.Undefined)
            {
                var size = GetSize(strings[0]);
                if (size != "")
                {
                    var dims = size.Split('x');
                    // Only exactly two parts are used; otherwise Width and Height stay 0.
                    if (dims.GetUpperBound(0) == 1)
                    {
                        pdfPageSize.Width = PrintLength.Inches(dims[1], pagemeasure);
                        pdfPageSize.Height = PrintLength.Inches(dims[0], pagemeasure);
                    }
                }
            }
            else
                pdfPageSize = GetPdfPageSize(ParseSize(strings[0]));

            // Without a ":" part the margin stays 0.
            if (strings.Length > 1)
            {
                var m = GetSize(strings[1]);
                pdfPageSize.Margin = PrintLength.Inches(m, pagemeasure);
            }

            return pdfPageSize;
        }


        /// <summary>
        /// Only A4, A3 and Letter have sizes here, all with width larger than height; other names
        /// and Undefined get 8.5 by 11 with Defined left Undefined.
        /// </summary>
        static PdfPageSize GetPdfPageSize(PageSize defined)
        {
            switch (defined)
            {
                case PageSize.A4:
                    return new PdfPageSize
                    {
                        Height = 8.27d, Width = 11.69d, Defined = PageSize.A4
                    };
                case PageSize.A3:
                    return new PdfPageSize
                    {
                        Height = 11.69d, Width = 16.54, Defined = PageSize.A3
                    };
                case PageSize.Letter:
                    return new PdfPageSize
                    {
                        Height = 8.50d, Width = 11, Defined = PageSize.Letter
                    };
                default:
                    return new PdfPageSize
                    {
                        Height = 8.50d, Width = 11d
                    };
            }
        }

        /// <summary>
        /// Units are checked in the order mm, in, pt, and the text before the first match is kept,
        /// so "210 mm" gives "210"; text without a unit is only trimmed.
        /// </summary>
        static string GetSize(string pagesizeString)
        {
            string unit = "";
            if (pagesizeString.Contains("mm"))
                unit = "mm";
            else if (pagesizeString.Contains("in"))
                unit = "in";
            else if (pagesizeString.Contains("pt"))
                unit = "pt";

            string ret;
            if (unit == "")
                ret = pagesizeString.Trim();
            else
                ret = FindSize(pagesizeString, unit);

            return ret;

            // Everything from the first occurrence of the unit onward is cut off.
            string FindSize(string pagesize, string ln)
            {
                return pagesize.Substring(0, pagesize.IndexOf(ln, StringComparison.Ordinal)).Trim();
            }
        }

        /// <summary>
        /// The numbers matter because ParseSize accepts numeric strings: ISO sizes count up from 1,
        /// the ANSI group from 100, and Folio restarts at 120.
        /// </summary>
        public enum PageSize
        {
            Undefined=0,
            //ISO
            A0 = 1,
            A1,
            A2,
            A3,
            A4,
            A5,
            RA0,
            RA1,
            RA2,
            RA3,
            RA4,
            RA5,
            B0,
            B1,
            B2,
            B3,
            B4,
            B5,

            //ANSI
            Quarto=100,
            Foolscap,
            Executive,
            GovernmentLetter,
            Letter,
            Legal,
            Ledger,
            Tabloid,
            Post,
            Crown,
            LargePost,
            Demy,
            Medium,
            Royal,
            Elephant,
            DoubleDemy,
            QuadDemy,
            STMT,
            Folio = 120,
            Statement,
            Size10x14,
        }


        /// <summary>
        /// Width, Height and Margin come from PrintLength.Inches or from the fixed table in
        /// GetPdfPageSize; a default value has Defined set to Undefined.
        /// </summary>
        public struct PdfPageSize
        {
            public PageSize Defined;
            public double Width;
            public double Height;
            public double Margin;
        }
    }
}
