using ColorConvert;
using MeldaNia;
using FrontLineOutput;
using OMInterfaces;
using OMInterfaces.Enums;
using OMPrintInterfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BackPrint2;
using Converter;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;

namespace Output.Frontline
{
    /// <summary>
    /// Writes images and an order description for a Frontline device, one batch per job, inside one
    /// folder per order.
    /// </summary>
    class PrinterOutFrontline
    {
        private readonly ProfileSettings _profileSettings;
        private Guid? _backprintId;
        private bool? _remove;
        private readonly string _device;
        private string _minilabName;
        private readonly double _maxImageSize;
        private IPrinterStatusManage _printerStatusManage;

        public PrinterOutFrontline(ProfileSettings profileSettings, IPrinterStatusManage printerStatusManage, Guid? backprintId, bool? remove, string minilabName, string device, decimal? maxImageSize)
        {
            _profileSettings = profileSettings;
            // A blank device name falls back to "Ralreno".
            _device = string.IsNullOrWhiteSpace(device) ? "Ralreno" : device;
            _remove = remove;
            _backprintId = backprintId;
            _minilabName = minilabName;
            _printerStatusManage = printerStatusManage;
            if (maxImageSize is not null)
            {
                // If maxImageSize is null, _maxImageSize stays 0.
                _maxImageSize = (double) maxImageSize.Value;
            }
        }
        
        public  SuccessStatus PrintJobList(List<RalrenoJob> jobs, string outFolder, BackprintInputs backprintInputs)
        {
            string folder = Path.Combine(outFolder, backprintInputs.Ordernumber);
            // DuplicateFolder is applied to the path before the folder is created, so a repeated
            // order number can be given another folder.
            folder = folder.DuplicateFolder();
            try
            {
                FileHelper.DirectoryCreate(folder);
                
            }
            catch (IOException ioex)
            {
                _printerStatusManage.SetJobStatuses(jobs, "Cannot create folder", ioex, _minilabName);
                return SuccessStatus.Failed;
            }
            catch ( Exception ex)
            {
                _printerStatusManage.SetJobStatuses(jobs, "Cannot create folder", ex, _minilabName);
                return SuccessStatus.Failed;
            }

            var imageProcessor = new ImageProcessor(_profileSettings, _maxImageSize);
            string bpLine1="";
            string bpLine2="";
            var output = new FrontLineOutput.Output();
            var frontlineOutSettings = new FrontLineOutSettings(backprintInputs.Ordernumber);
            if (_remove is true)
            {
                frontlineOutSettings.RemoveAfterProcess  = "true";
            }
            BackprintText? backprint=null;
            if (_backprintId != null)
            {
                backprint = new BackprintText(_backprintId.Value, backprintInputs);
            }
            // whileCount is the job's 1-based position and is added to file names, e.g. the second
            // job's "IMG_1.jpg" becomes "IMG_1(2).jpg", so the same file name in two jobs cannot
            // collide in the shared folder.
            var whileCount = 0;
            foreach (var job in jobs)
            {
                whileCount++;
                // Create batch top
                FrontLineOutSettings.Batch batch = new FrontLineOutSettings.Batch();
                batch.CustomerId = backprintInputs.Ordernumber;
                batch.Device = _device;
                batch.BatchCode = job.JobChannel.Channel;
                // Create order
                FrontLineOutSettings.Batch.Order order = new FrontLineOutSettings.Batch.Order(job.Name);
                foreach (var printimage in job.Imagelist)
                {
                    // Only JPEG images are copied and listed; images in any other format are left
                    // out of the order without a message.
                    if (printimage.ImageFormat == FileFormat.Jpg && !printimage.Ignore)
                    {
                        // Create unique file name
                        string fileName = $"{Path.GetFileNameWithoutExtension(printimage.Filenameshort)}({whileCount}){Path.GetExtension(printimage.Filenameshort)}";
                        string toFile = FileHelper.GetUniqueFile(Path.Combine(folder, fileName));
                        FileData outputFileData;
                        //Copy file (and color match if requested)
                        try
                        {
                            // Any failure while processing one image fails every job in the list
                            // and stops the run; files copied before it stay in the folder.
                            outputFileData = imageProcessor.ProcessImage(printimage.ImageFilename, toFile, printimage.AdjustValues);
                        }
                        catch (ColorConvertException cex)
                        {
                            _printerStatusManage.SetJobStatuses(jobs, cex.Message, SuccessStatus.Failed, _minilabName);
                            return SuccessStatus.Failed;
                        }
                        catch(Exception ex)
                        {
                            _printerStatusManage.SetJobStatuses( jobs, "Cannot copy file", SuccessStatus.Failed, _minilabName);
                            return SuccessStatus.Failed;
                        }

                        if (outputFileData == null || string.IsNullOrEmpty(outputFileData.Filename))
                        {
                            _printerStatusManage.SetJobStatuses( jobs , "Cannot copy file", SuccessStatus.Failed, _minilabName);
                            return SuccessStatus.Failed;
                        }

                        // Get backprint
                        if (backprint!=null)
                        {
                            var backprintLines = backprint.BackPrintText(job.Name, printimage.Filenameshort, printimage.PhotoDate, job.IsIndex);
                            bpLine1 = backprintLines[0]!;
                            bpLine2 = backprintLines[1]!;
                        }

                        // Create image
                        var imageXML = new FrontLineOutSettings.Batch.Order.Image(Path.GetFileName(outputFileData.Filename),
                            printimage.Quantity.ToString(CultureInfo.InvariantCulture), bpLine1, bpLine2);
                        order.Images.Add(imageXML);
                        // UrlString is set only when the job has at least one JPEG.
                        job.JobStatusProperty.UrlString = folder;
                    }
                }
                batch.Orders.Add(order);
                frontlineOutSettings.Batches.Add(batch);
            }

            // The order is sent once, after all jobs are added; its result sets the status of
            // every job at once.
            if (output.Print(folder, frontlineOutSettings, out string? message))
            {
                _printerStatusManage.SetJobStatuses(jobs, "Sent to Frontline", SuccessStatus.Printed, _minilabName, outFolder);
                return SuccessStatus.Printed;
            }
            else
            {
                _printerStatusManage.SetJobStatuses(jobs, message ?? "", SuccessStatus.Failed, _minilabName);
                return SuccessStatus.Failed;
            }
        }
    }
}
