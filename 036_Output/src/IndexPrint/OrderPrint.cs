/*
 * Each call fetches the first stored logo and builds a ColorConvert.IndexPrint sized so the longer
 * print side is the sheet width. FirstOnly and LastOnly produce one ID slip from SaveIdPrint,
 * carrying the order number, customer, first and last file names and page totals. FirstAndLast and
 * AllLast instead pass a list of every image with its print size to SaveIndexPrint. Each file it
 * returns becomes a separate index entry of quantity one. FirstOnly and FirstAndLast put the index
 * ahead of the prints, while LastOnly and AllLast put it after them.
 */
using ColorConvert;
using MeldaNia;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMInterfaces;
using OMInterfaces.IndexPrint;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Output.IndexPrint
{
    /// <summary>
    /// Builds index sheets for an order and places them before or after its prints. The RalrenoJob
    /// overload returns a new job that holds only the index images, and the PrintOrder overloads
    /// insert the index jobs into the order they are given.
    /// </summary>
    static class OrderPrint
    {
        /// <summary>
        /// Asks the index print store for its logos and returns the file name of the first one. It
        /// returns null when none are stored, and that value then goes to IndexPrint as the logo
        /// argument.
        /// </summary>
        private static async Task<string> GetLogoUrl()
        {
            var s = await ((IIndexPrint) new IndexPrintData()).GetLogos();
            if (!s.Any())
                return null;
            return s.First().FileName;
        }

        /// <summary>
        /// Get index print meta style as a RalrenoJob
        /// 
        /// Based off logic from the GetIndexPrint for PrintOrder below.
        /// </summary>
        /// <param name="ralrenoJob"></param>
        /// <param name="orderIndexEnum"></param>
        /// <param name="labName"></param>
        /// <param name="widIn"></param>
        /// <param name="lenIn"></param>
        /// <param name="channel"></param>
        /// <param name="printerType"></param>
        /// <param name="metric"></param>
        /// <returns></returns>
        public static async Task<RalrenoJob> GetIndexPrint(RalrenoJob ralrenoJob, OrderIndexEnum orderIndexEnum, string labName,
            double widIn, double lenIn, string channel, PrinterType printerType, bool metric = false)
        {

            // An empty job yields null rather than an empty index job, so callers must handle a
            // missing result.
            if (!ralrenoJob.Imagelist.Any())
                return null;

            string logoUrl = await GetLogoUrl();

            var outFolder = FileHelper.GetTempPath();
            String firstFilename =  ralrenoJob.Imagelist.First().ImageFilename;
            // pageQty adds up every image quantity and pageCount counts entries. For example,
            // quantities 2, 1 and 3 give pageQty 6 and pageCount 3.
            int pageQty = ralrenoJob.Imagelist.Select(p => p.Quantity).Sum();
            int pageCount = ralrenoJob.Imagelist.Count;

            string lastFilename = null;
            // A single-image job passes null as the last file name, so the slip names only one
            // file.
            if (ralrenoJob.Imagelist.Count > 1)
                lastFilename = ralrenoJob.Imagelist.Last().ImageFilename;

            double width, height;
            // The longer side becomes the sheet width. For example, widIn 4 and lenIn 6 give width
            // 6 and height 4; equal sides give the same values either way.
            if (widIn > lenIn)
            {
                width = widIn;
                height = lenIn;
            }
            else
            {
                height = widIn;
                width = lenIn;
            }
            
            var indexPrint = new ColorConvert.IndexPrint(true, width, logoUrl, printerType, height, 0.8);

            var ralrenoOrder = ralrenoJob.RalrenoOrder;
            // The new job keeps the original sizes unswapped, links back to the source job and its
            // order, and is flagged as an index. Its image list starts out as the new RalrenoJob
            // creates it.
            RalrenoJob indexJob = new RalrenoJob();
            indexJob.OriginalJob = ralrenoJob;
            indexJob.JobChannel.Channel = channel;
            indexJob.WidthIn = widIn;
            indexJob.HeightIn = lenIn;
            indexJob.Name = $"{widIn}x{lenIn}";
            indexJob.RalrenoOrder = ralrenoJob.RalrenoOrder;
            indexJob.IsIndex = true;

            switch (orderIndexEnum)
            {
                case OrderIndexEnum.FirstOnly:
                case OrderIndexEnum.LastOnly:
                    JobImage indexOrderPrint = GetJobImage();
                    // The size text puts HeightIn first, so a job with WidthIn 4 and HeightIn 6 is
                    // labelled "6x4", the reverse of the job name "4x6".
                    string size = $"{indexJob.HeightIn}x{indexJob.WidthIn}";
                    
                    var indexFilename = indexPrint.SaveIdPrint(ralrenoOrder.OrderNumber, size, 
                        ralrenoOrder.Customer.CustomerName,
                        ralrenoJob.Name, pageQty, pageCount, outFolder, firstFilename, lastFilename);
                    
                    indexOrderPrint.ImageFilename = indexFilename;

                    // Front or back placement only changes the outcome if the new job's list
                    // already holds entries.
                    switch (orderIndexEnum)
                    {
                        case OrderIndexEnum.FirstOnly:
                            indexJob.Imagelist.Insert(0, indexOrderPrint);
                            break;
                        case OrderIndexEnum.LastOnly:
                            indexJob.Imagelist.Add(indexOrderPrint);
                            break;
                    }

                    break;
                case OrderIndexEnum.FirstAndLast:
                case OrderIndexEnum.AllLast:
                    var imageList = new List<ImagePrintSize>();

                    // The metric flag changes only the unit suffix and not the numbers, so 4 by 6
                    // becomes "4x6mm" or "4x6in".
                    if (metric)
                    {
                        imageList = ralrenoJob.Imagelist.Select(p => new ImagePrintSize
                        {
                            FileName = p.ImageFilename,
                            PrintSize = $"{indexJob.WidthIn}x{indexJob.HeightIn}mm",
                            Qty = p.Quantity,
                        }).ToList();
                    }
                    else
                    {
                        imageList = ralrenoJob.Imagelist.Select(p => new ImagePrintSize
                        {
                            FileName = p.ImageFilename,
                            PrintSize = $"{indexJob.WidthIn}x{indexJob.HeightIn}in",
                            Qty = p.Quantity,
                        }).ToList();
                    }

                    // The date stamp is the current time in the general short format. The sheets
                    // are written to the folder from a second GetTempPath call, and Item1 of each
                    // returned entry is a file path.
                    var files = indexPrint.SaveIndexPrint(labName, ralrenoJob.RalrenoOrder.Customer.CustomerName,
                        ralrenoJob.RalrenoOrder.OrderNumber,
                        $"{DateTime.Now:g}", pageQty, pageCount, FileHelper.GetTempPath(), imageList);

                    var jobList = new List<JobImage>();
                    foreach (var f1 in files)
                    {
                        JobImage job = new JobImage();
                        job.IsIndex = true;
                        job.Quantity = 1;
                        // The image path keeps only the file name of Item1 and places it under
                        // outFolder, which came from the first temp path call.
                        var destFilename = System.IO.Path.Combine(outFolder, System.IO.Path.GetFileName(f1.Item1));
                        job.ImageFilename = destFilename;
                        jobList.Add(job);
                    }


                    // FirstAndLast inserts all sheets at the front in the order returned, and
                    // AllLast appends them. Any other option value leaves the list as it was, and
                    // the job is returned as built.
                    switch (orderIndexEnum)
                    {
                        case OrderIndexEnum.FirstAndLast:
                            indexJob.Imagelist.InsertRange(0, jobList);
                            break;
                        case OrderIndexEnum.AllLast:
                            indexJob.Imagelist.AddRange(jobList);
                            break;
                    }

                    break;
            }

            return indexJob;
        }

        /// <summary>
        /// Windows filesystem version, returns bool. Puts a index slip in front of order and saves to the order folder.
        /// <param name="printOrder">Image Distributor Database version of an order</param>
        /// <param name="labName"></param>
        /// <param name="printerType"></param>
        /// <returns>bool</returns>
        /// </summary>
        public static async Task<bool> GetIndexPrint(PrintOrder printOrder, string labName, PrinterType printerType)
        {
            // Uses the order's own index option and channel, with a temp path as the output
            // folder.
            string outFolder = FileHelper.GetTempPath();
            return await GetIndexPrint(printOrder, printOrder.IndexEnum, labName, printOrder.Channel, outFolder, printerType);
        }


        /// <summary>
        /// Windows filesystem version, returns bool. Puts a index slip in front of order and saves to the order folder.
        /// </summary>
        /// <param name="printOrder">Image Distributor Database version of an order</param>
        /// <param name="orderIndexEnum"></param>
        /// <param name="labName"></param>
        /// <param name="channel"></param>
        /// <param name="printerType"></param>
        /// <param name="metric"></param>
        /// <returns>bool</returns>
        public static async Task<bool> GetIndexPrint(PrintOrder printOrder, OrderIndexEnum orderIndexEnum, string labName, string channel, PrinterType printerType, bool metric = false)
        {
            // Forwards to the overload that takes a folder, using a temp path as the output
            // folder.
            string outFolder = FileHelper.GetTempPath();
            return await GetIndexPrint(printOrder, orderIndexEnum, labName, channel, outFolder, printerType);
        }

        /// <summary>
        /// Windows filesystem version, returns bool. Puts a index slip in front of order and saves to the order folder.
        /// </summary>
        /// <param name="printOrder">Image Distributor Database version of an order</param>
        /// <param name="orderIndexEnum"></param>
        /// <param name="labName"></param>
        /// <param name="channel"></param>
        /// <param name="outFolder"></param>
        /// <param name="printerType"></param>
        /// <returns>bool</returns>
        public static async Task<bool> GetIndexPrint(PrintOrder printOrder, OrderIndexEnum orderIndexEnum, string labName, string channel, string outFolder, PrinterType printerType)
        {
            // An order with no prints returns false and is left unchanged. The None option returns
            // true and adds no index.
            if (!printOrder.PrintJobs.Any())
                return false;

            if (orderIndexEnum == OrderIndexEnum.None)
                return true;

            string logoUrl = await GetLogoUrl();

            double width = printOrder.WidthIn;
            double height = printOrder.HeightIn;

            String firstFilename = printOrder.PrintJobs.First().ImageFilename;
            // Totals are taken before any index entry is inserted, so index pages never count
            // toward pageQty or pageCount.
            int pageQty = printOrder.PrintJobs.Select(p => p.Quantity).Sum();
            int pageCount = printOrder.PrintJobs.Count;

            string lastFilename = null;
            if (printOrder.PrintJobs.Count > 1)
                lastFilename = printOrder.PrintJobs.Last().ImageFilename;

            double w, h;
            // As in the RalrenoJob overload, the longer side becomes w so the sheet is laid out
            // landscape.
            if (width > height)
            {
                w = width;
                h = height;
            }
            else
            {
                h = width;
                w = height;
            }

            var indexPrint = new ColorConvert.IndexPrint(true, w, logoUrl, printerType, h, 0.8);

            switch (orderIndexEnum)
            {
                case OrderIndexEnum.FirstOnly:
                case OrderIndexEnum.LastOnly:
                    // The slip file is both source and destination of the new entry, and it
                    // carries the channel so it prints with the rest of the order.
                    PrintJob indexOrderPrint = GetIdJob();
                    var size = new Size(height, width);
                    // As in the RalrenoJob overload, the label reads height by width, e.g. "6x4"
                    // for WidthIn 4 and HeightIn 6. Printsize is passed where that overload passes
                    // the job name.
                    string s = $"{printOrder.HeightIn}x{printOrder.WidthIn}";
                        
                    var indexFilename = indexPrint.SaveIdPrint(
                        printOrder.OrderNumber, s,
                        printOrder.CustomerName,
                        printOrder.Printsize, pageQty, pageCount, outFolder, firstFilename, lastFilename);

                    indexOrderPrint.DestFilename = indexFilename;
                    indexOrderPrint.ImageFilename = indexFilename;
                    indexOrderPrint.Channel = channel;

                    switch (orderIndexEnum)
                    {
                        case OrderIndexEnum.FirstOnly:
                            printOrder.PrintJobs.Insert(0, indexOrderPrint);
                            break;
                        case OrderIndexEnum.LastOnly:
                            printOrder.PrintJobs.Add(indexOrderPrint);
                            break;
                    }

                    break;
                case OrderIndexEnum.FirstAndLast:
                case OrderIndexEnum.AllLast:
                    // Unlike the RalrenoJob overload, this list always uses the inch suffix.
                    var imageList = printOrder.PrintJobs.Select(p => new ImagePrintSize
                    {
                        FileName = p.ImageFilename,
                        PrintSize = $"{printOrder.WidthIn}x{printOrder.HeightIn}in",
                        Qty = p.Quantity,
                    }).ToList();

                    var files = indexPrint.SaveIndexPrint(labName, printOrder.CustomerName, printOrder.OrderNumber,
                        $"{DateTime.Now:g}", pageQty, pageCount, outFolder, imageList);

                    var jobList = new List<PrintJob>();
                    foreach (var f1 in files)
                    {
                        // Each sheet becomes one copy fitted with FitAndEven and a 2 mm border.
                        // Its source is the path SaveIndexPrint returned, and its destination is
                        // that file name under outFolder.
                        PrintJob job = new PrintJob();
                        job.IsIndex = true;
                        job.FitFill = PageFill.FitAndEven;
                        job.Channel = channel;
                        job.Quantity = 1;
                        job.BorderMm = 2;
                        var destFilename = System.IO.Path.Combine(outFolder, System.IO.Path.GetFileName(f1.Item1));
                        job.ImageFilename = f1.Item1;
                        job.DestFilename = destFilename;
                        jobList.Add(job);
                    }


                    // Both placements edit printOrder.PrintJobs in place, which is the result the
                    // caller sees. The return value only says whether an index could be
                    // considered.
                    switch (orderIndexEnum)
                    {
                        case OrderIndexEnum.FirstAndLast:
                            printOrder.PrintJobs.InsertRange(0, jobList);
                            break;
                        case OrderIndexEnum.AllLast:
                            printOrder.PrintJobs.AddRange(jobList);
                            break;
                    }

                    break;
            }

            return true;
        }


        /// <summary>
        /// PrintJob for an Index
        /// </summary>
        /// <returns></returns>
        private static PrintJob GetIdJob()
        {
            // Starts with a blank destination, which the ID slip branch fills in with the saved
            // file name.
            return new PrintJob()
            {
                Quantity = 1,
                DestFilename = "",
                IsIndex = true
            };
        }

        private static JobImage GetIdJobImage()
        {
            // Same defaults as GetIdJob, built as a JobImage.
            return new JobImage()
            {
                Quantity = 1,
                DestFilename = "",
                IsIndex = true
            };
        }

        private static JobImage GetJobImage()
        {
            // Only the quantity is set. In the RalrenoJob path the containing job is flagged as an
            // index, not this image.
            return new JobImage()
            {
                Quantity = 1,
            };
        }
    }
}
