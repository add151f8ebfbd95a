/*
 * Copies the images of print jobs into a hot folder whose subfolder and file names are built from
 * order number, customer, product, order options and quantity, as HotFolderOptions directs.
 * PrintJobList groups each job's non-ignored images by quantity and asks GetHotFolderFiles for a
 * target folder and per-image names. These come from GetFolderList and GetFileList and lose detail
 * when a path would pass the 260-character limit. Each image is written by the shared image
 * processor and may be duplicated once per print, and a trigger file may follow each job.
 */
using BackPrint2;
using ColorConvert;
using Converter;
using MeldaNia;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;
using OMInterfaces.Enums;
using OMInterfaces.Extensions;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Output.HotFolder
{
    public sealed class HotFolderCopy
    {
        private readonly IImageProcessor _imageProcessor;
        private readonly HotFolderOptions _hotFolderOptions;

        private readonly string _minilabname;
        /// <summary>
        /// Windows path length limit; a full target path must stay at 259 characters or fewer.
        /// </summary>
        private const int MaxPath = 260;
        /// <summary>
        /// Limit for the folder part alone, 248, which keeps 12 characters free for a file name.
        /// </summary>
        private const int MaxDirectory = MaxPath - 12;

        public event EventHandler<PrintingSuccess>? PrintStatusEvent;
        public HotFolderCopy(string minilabname, ProfileSettings profileSettings, HotFolderOptions hotFolderOptions)
        {
            _minilabname = minilabname;
            // A positive MaxImageSize gives a processor built with that size limit; a missing,
            // zero or negative value uses the processor's constructor without a size.
            _imageProcessor = (hotFolderOptions.MaxImageSize.HasValue && hotFolderOptions.MaxImageSize.Value > 0d) ? new ColorConvert.ImageProcessor(profileSettings, hotFolderOptions.MaxImageSize.Value) : new ColorConvert.ImageProcessor(profileSettings);
            _hotFolderOptions = hotFolderOptions;
        }

        private static string GetTruncate(string input, string response)
        {
            var label = ParseLast(input);
            var file = ParseFirst(response);
            return $"{label}={file}";
        }

        private static string ParseLast(string input)
        {
            if (input.Length <= 12) return input;

            var index = input.LastIndexOf(' ');
            if (index == -1) return input;

            return input.Substring(index);
        }

        private static string ParseFirst(string input)
        {
            if (input.Length <= 12) return input;
            
            var index = input.IndexOf(' ', 12);
            if (index == -1) return input;

            return input.Substring(0, index);
        }

        /// <summary>
        /// Builds the target folder and each image's destination name, then checks their lengths.
        /// The folder ends with a backslash, so the folder length plus the longest name is the full
        /// path length. Example: a 200-character folder and a 60-character longest name give 260,
        /// which is over 259, so detail is dropped in this order: order option keys are replaced by
        /// numbers, then order options are removed, then the customer is removed. If nothing is
        /// left to drop, it returns null.
        /// </summary>
        private HotFolderFiles?       GetHotFolderFiles(string                                outFolder, IList<JobImage> jobImages, HotFolderOptions hotFolderOptions, HotFolderParameters hotFolderParameters, Dictionary<string, string> joborderOptions,
                                                        bool                                reVisit = false)
        {
            var orderOptions = string.Empty;

            // Joins the options as key=value pairs separated by commas, with no trailing comma;
            // for example, Finish: Gloss and Border: No give Finish=Gloss,Border=No.
            if (hotFolderOptions.AddOrderOptions)
            {
                var counter = 0;
                var all     = joborderOptions.Count;
                foreach (var option in joborderOptions)
                {
                    counter++;
                    if (counter < all)
                    {
                        orderOptions += $"{option.Key.Trim()}={option.Value.Trim()},";
                    }
                    else
                    {
                        orderOptions += $"{option.Key.Trim()}={option.Value.Trim()}";
                    }
                }
            }

            var hotFolderFiles = new HotFolderFiles
            {
                jobImagesList = GetFileList(jobImages, hotFolderOptions, hotFolderParameters.backprintInputsOrdernumber, hotFolderParameters.jobName, hotFolderParameters.imgquantity, hotFolderParameters.customerName, orderOptions),
                folder        = GetFolderList(hotFolderOptions, hotFolderParameters.backprintInputsOrdernumber, hotFolderParameters.jobName, hotFolderParameters.imgquantity, hotFolderParameters.customerName, orderOptions)
            };

            hotFolderFiles.folder = Path.Combine(outFolder, hotFolderFiles.folder);

            // Max over the name lengths needs at least one image; PrintJobList passes only
            // non-empty quantity groups.
            if (hotFolderFiles.jobImagesList.Select(p => p.Item2.Length).Max() + hotFolderFiles.folder.Length > MaxPath - 1 || hotFolderFiles.folder.Length > MaxDirectory)
            {
                if (hotFolderOptions.AddOrderOptions)
                {
                    if (reVisit) // when reVisit is false, it will simplify the order options
                    {
                        // Second pass with the simplified options still too long: order options
                        // are switched off on hotFolderOptions and everything is rebuilt.
                        hotFolderOptions.AddOrderOptions = false;
                        return GetHotFolderFiles(outFolder, jobImages, hotFolderOptions, hotFolderParameters, joborderOptions, true);
                    }
                    return GetHotFolderFiles(outFolder, jobImages, hotFolderOptions, hotFolderParameters, SimplifyOptions(joborderOptions), true);
                }

                if (hotFolderOptions.AddCustomer)
                {
                    hotFolderOptions.AddCustomer = false;
                    return GetHotFolderFiles(outFolder, jobImages, hotFolderOptions, hotFolderParameters, joborderOptions);
                }
              
                return null;
            }
            return hotFolderFiles;
        }

        /// <summary>
        /// Keeps the values in enumeration order but replaces the keys with 1, 2, 3 and so on, so
        /// Finish=Gloss,Border=No becomes 1=Gloss,2=No.
        /// </summary>
        private static Dictionary<string, string> SimplifyOptions(Dictionary<string, string> jobOrderOptions)
        {
            var simplifiedOptions = new Dictionary<string, string>();
            var Counter = 0;
            foreach (var option in jobOrderOptions)
            {
                simplifiedOptions.Add($"{++Counter}", option.Value);
            }

            return simplifiedOptions;
        }

        /// <summary>
        /// Result of GetHotFolderFiles: folder is the full target directory ending in a backslash,
        /// and each list entry pairs an image with its destination file name.
        /// </summary>
        private class HotFolderFiles
        {
            public string                             folder;
            public IList<(JobImage, string)> jobImagesList;
        }

        /// <summary>
        /// Per-group inputs for naming; imgquantity is the quantity shared by every image in the
        /// group.
        /// </summary>
        private class HotFolderParameters
        {
            public string backprintInputsOrdernumber;
            public string jobName;
            public int    imgquantity;
            public string customerName;
        }

        /// <summary>
        /// Handles jobs in order. The first failure stops the run and returns Completed, leaving
        /// any files already written in place. jobItem counts jobs and is attached to each status
        /// event.
        /// </summary>
        public async Task<SuccessStatus> PrintJobList(List<RalrenoJob> jobs, string outFolder, BackprintInputs backprintInputs, bool triggerTxt)
        {
            var jobItem    = 0;
            var destfolder = "";
            var imageCount = 0;

            try
            {
                foreach (var job in jobs)
                {
                    var customerName = RegexFileConverter.ValidFilename(backprintInputs.Customername);
                    var imgQty       = job.RalrenoOrder.PrintingOrderOptions.Count;
                    // Images in a job are grouped by Quantity, so each quantity can get its own
                    // folder or name when the quantity is part of it.
                    foreach (var listimages in job.Imagelist.Where(p => !p.Ignore).GroupBy(p => p.Quantity))
                    {
                        var images = listimages.Select(p => p).ToList();

                        var parameter = new HotFolderParameters
                        {
                            customerName              = customerName,
                            backprintInputsOrdernumber = backprintInputs.Ordernumber,
                            imgquantity               = listimages.Key,
                            jobName                   = job.Name
                        };


                        var hotFolderFiles = GetHotFolderFiles(outFolder, images, _hotFolderOptions,  parameter, job.RalrenoOrder.PrintingOrderOptions);

                        var jobImagesList = hotFolderFiles?.jobImagesList;
                        var folder        = hotFolderFiles?.folder;

                        // A null result from GetHotFolderFiles, meaning no shortening fit the
                        // limits, arrives here as an empty folder.
                        if (string.IsNullOrEmpty(folder))
                        {
                            OnStatusEvent(SuccessStatus.Completed, $"Invalid file", jobItem);
                            return SuccessStatus.Completed;
                        }

                        if (!Directory.Exists(folder))
                        {
                            try
                            {
                                // The path returned by DirectoryCreateAsync replaces folder, and
                                // the image paths below are combined with it.
                                folder = await FileHelper.DirectoryCreateAsync(folder);
                            }
                            catch (Exception ex)
                            {
                                OnStatusEvent($"Error creating directory {ex.Message}",
                                              ex, jobItem);
                                return SuccessStatus.Completed;
                            }
                        }

                        try
                        {
                            foreach (var jobImagesListimage in jobImagesList)
                            {
                                var    image    = jobImagesListimage.Item1;
                                var    destfile = jobImagesListimage.Item2;
                                string filename;
                                // A prerendered filename, when present, replaces the generated
                                // name but is still placed inside the generated folder.
                                if (!string.IsNullOrWhiteSpace(image.PrerenderedFilename))
                                {
                                    filename = Path.Combine(folder, image.PrerenderedFilename);
                                    
                                }
                                else
                                {
                                    filename = Path.Combine(folder, destfile);
                                }

                                var   size     = new Size(job.WidthIn, job.HeightIn);
                                // A null result means the processor produced no file. Otherwise
                                // its Filename is the path actually written, which is used for
                                // duplication and for the trigger folder.
                                var ok= _imageProcessor.ProcessImage(image.ImageFilename, filename, image.AdjustValues, size , _hotFolderOptions.Crop,_hotFolderOptions.Dpi);
                                if (ok == null)
                                {
                                    OnStatusEvent(SuccessStatus.Completed, $"Cannot copy file {_minilabname}", jobItem);
                                    return SuccessStatus.Completed;
                                }
                                // destfolder keeps the folder of the last image written, and the
                                // trigger file goes there.
                                destfolder = Path.GetDirectoryName(ok.Filename);
                                  // In Dupe mode the file is expanded into one copy per ordered
                                  // print and the count grows by the quantity; otherwise one file
                                  // counts as one image.
                                  if (_hotFolderOptions.Quantity == HotFolderOptions.FolderFileQty.Dupe)
                                  {
                                      var ok1 = DuplicateFile(ok.Filename, image.Quantity);
                                      if (!ok1)
                                      {
                                          OnStatusEvent(SuccessStatus.Completed, $"Cannot copy file {_minilabname}", jobItem);
                                          return SuccessStatus.Completed;
                                      }

                                      imageCount = imageCount + image.Quantity;
                                  }
                                  else
                                  {
                                      imageCount = imageCount + 1;
                                  }

                            } //Next
                        }
                        catch (FileNotFoundException e)
                        {
                            OnStatusEvent(e.Message ?? "", e, jobItem);
                            return SuccessStatus.Completed;
                        }
                        catch (Exception ex)
                        {
                            OnStatusEvent($"Cannot copy files {ex.Message}",
                                          ex, jobItem);
                            return SuccessStatus.Completed;
                        }
                    } //next listimages

                    // Called once per job, after all its groups are done, with the folder of the
                    // last image written.
                    if (triggerTxt) QuickServer.WriteTriggerTxtFile(destfolder, 5);

                    string message;
                    if (imageCount > 1)
                        message = $"{imageCount} images copied";
                    else
                        message = $"{imageCount} image copied";
                    OnStatusEvent(SuccessStatus.Success, message, jobItem);

                    jobItem++;
                } //Next
            }
            catch (Exception ex)
            {
                OnStatusEvent($"Error {_minilabname}", ex, jobItem);
                return SuccessStatus.Completed;
            }
            return SuccessStatus.Success;
        }

        private static string? GetshortenedPath(string outFolder, string imagePath, int destfileLength)
        
        {
            var length3 = outFolder.Length + imagePath.Length + destfileLength;
            var length2 = outFolder.Length + imagePath.Length;

            if (length2 > MaxDirectory)
            {
                var max2 = MaxDirectory - (length2);

                if (max2 < 1)
                {
                    return null;
                }

                imagePath = imagePath.Substring(0, max2);

                return GetshortenedPath(outFolder, imagePath,destfileLength);
            }

            if (length3 > MaxPath)
            {
                var max = MaxPath - (length3);
                
              

                if (max < 1)
                {
                    return null;
                  
                }

                imagePath = imagePath.Substring(0, max);

                return GetshortenedPath(outFolder, imagePath,destfileLength);
            }

            return Path.Combine(outFolder, imagePath);
        }

        private static IList<(JobImage,string)> GetFileList(IList<JobImage> jobImages, HotFolderOptions hotFolderOptions,
                                                    string backprintInputsOrdernumber, string jobname,
                                                    int    imgquantity, string customerName,
                                                    string orderOptions)
        {
            IList<(JobImage,string)> jobImagesList = new List<(JobImage, string)>();
            foreach (var image in jobImages)
            {
                var destfile = GetHotFolderImage(hotFolderOptions, backprintInputsOrdernumber, jobname, imgquantity, customerName, image.Filenameshort, orderOptions);
                jobImagesList.Add((image, destfile));
            }

            return jobImagesList;
        }

        /// <summary>
        /// Sanitizes the trimmed job name with ValidFilename and returns the destination file name:
        /// the naming parts set to Filename, then the base of the original short name, then its
        /// extension.
        /// </summary>
        public static string GetHotFolderImage(HotFolderOptions hotFolderOptions, string backprintInputsOrdernumber,
                                               string           jobname, int imgquantity, string customerName,
                                               string           imgfilenameshort, string orderOptions)
        {
            var jobName = RegexFileConverter.ValidFilename(jobname.Trim());
            return GetDestFile(hotFolderOptions, backprintInputsOrdernumber, jobName, imgfilenameshort, imgquantity, customerName, orderOptions);
        }

        private static string GetDestFile(HotFolderOptions hotFolderOptions, string backprintInputsOrdernumber, string jobName, string imgfilenameshort, int imgquantity, string customerName,
                                         string orderOptions)
        {
            // For IMG_1.jpg with order number 123 and product 4x6 both set to Filename, the result
            // is 1234x6_IMG_1.jpg.
            var filenameOnly = Path.GetFileNameWithoutExtension(imgfilenameshort);
            var ext = Path.GetExtension(imgfilenameshort);
            return
                $"{GetFileList(hotFolderOptions, filenameOnly, backprintInputsOrdernumber, jobName, imgquantity, customerName, orderOptions)}{ext}";
        }

        /// <summary>
        /// Joins each part set to Folder, each followed by a backslash, in this order: order
        /// number, product, then quantity when Quantity is Qty. With order 123, product 4x6 and qty
        /// 2 this gives 123\4x6\Qty2\. With no parts it returns an empty string, so the images go
        /// straight into outFolder.
        /// </summary>
        public static string GetFolderList(HotFolderOptions hotFolderOptions, string orderNumber, string product,int qty, string customerName,
                                           string orderOptions)
        {
            var options = GetOptions(hotFolderOptions, orderNumber, product, customerName, orderOptions, HotFolderOptions.FolderFile.Folder);

            if (hotFolderOptions.Quantity == HotFolderOptions.FolderFileQty.Qty)
            {
                options.Add(ListEnum.Qty, $"Qty{qty}");
            }
            var format = "";
            foreach (var option in options) format = format + option.Value.Trim() + "\\";
            return format;
        }

        /// <summary>
        /// Dictionary keys that give each naming part its own slot; each key is added at most once
        /// per dictionary, in the order OrderNumber, Product, Qty, File.
        /// </summary>
        private enum ListEnum
        {
            None,
            OrderNumber,
            Customer,
            Product,
            Options,
            Qty,
            File
        }

        /// <summary>
        /// Collects the order number and product parts whose configured place equals option. The
        /// customer goes in parentheses after the order number and the order options after the
        /// product, for example 123(Cust) and 4x6(Finish=Gloss). Both parts pass through
        /// ValidFolderFilename with the AlphaNumeric setting.
        /// </summary>
        private static Dictionary<ListEnum, string> GetOptions(HotFolderOptions hotFolderOptions, string orderNumber,
                                                               string product, string customerName,
                                                               string orderOptions,
                                                               HotFolderOptions.FolderFile option)
        {
            var optsList = new Dictionary<ListEnum, string>();

            if (hotFolderOptions.OrderNumber == option)
            {
                if (hotFolderOptions.AddCustomer && !string.IsNullOrWhiteSpace(customerName))
                {
                    orderNumber += $"({customerName})";
                }

                optsList.Add(ListEnum.OrderNumber, orderNumber.ValidFolderFilename(hotFolderOptions.AlphaNumeric));
            }

            if (hotFolderOptions.Product == option)
            {
                if (hotFolderOptions.AddOrderOptions && !string.IsNullOrWhiteSpace(orderOptions))
                {
                    product += $"({orderOptions})";
                }

                optsList.Add(ListEnum.Product, product.ValidFolderFilename(hotFolderOptions.AlphaNumeric));
            }

            return optsList;
        }

        /// <summary>
        /// Concatenates the filename parts with no separator. The image name gets a leading
        /// underscore only when at least one other part comes before it; with no other parts, the
        /// base name is returned unchanged.
        /// </summary>
        public static string GetFileList(HotFolderOptions hotFolderOptions, string imageFileName, string orderNumber,
                                         string product,                      int    qty, string customerName,
                                         string orderOptions)
        {
            var optsList = GetOptions(hotFolderOptions, orderNumber, product, customerName,orderOptions, HotFolderOptions.FolderFile.Filename);

            if (hotFolderOptions.Quantity == HotFolderOptions.FolderFileQty.File)
            {
                optsList.Add(ListEnum.Qty, $"Qty{qty}");
            }

            if (optsList.Any())
            {
                optsList.Add(ListEnum.File, $"_{imageFileName}");
            }
            else
            {
                optsList.Add(ListEnum.File, imageFileName);
            }

            var fileString = "";
            foreach (var opt in optsList)
            {
                if(opt.Value!=null)
                fileString += opt.Value.Trim();
            }

            return fileString;
        }

        /// <summary>
        /// For a qty of 2 or more, writes qty numbered copies beside the file and then deletes the
        /// original; for example, a.jpg with qty 3 becomes a_1.jpg, a_2.jpg and a_3.jpg. Quantities
        /// below 2 leave the single file as it is and count as success.
        /// </summary>
        private static bool DuplicateFile(string fileName, int qty)
        {
            if (qty < 2) return true;

            var path = Path.GetDirectoryName(fileName);
            var file = Path.GetFileNameWithoutExtension(fileName);
            var ext = Path.GetExtension(fileName);

            // i is passed by ref through the loop so that each copy takes the next number.
            var i = 1;
            for (var x = 0; x < qty; x++)
            {
                var destfile = DuplicateFile(path, file, ext, ref i);

                var ok = CopyFile(fileName, destfile, 5);
                if (!ok) return false;
            }

            DeleteFirstFile(fileName, 5);
            return true;
        }

        /// <summary>
        /// Builds path\file_count.ext and always advances count, so consecutive calls yield _1, _2
        /// and so on; an existing name makes it try again with the next count.
        /// </summary>
        private static string DuplicateFile(string path, string file, string ext, ref int count)
        {
            file = $"{file}_{count}{ext}";
            var destfile = Path.Combine(path, file);

            if (File.Exists(destfile))
            {
                count++;
                return DuplicateFile(path, file, ext, ref count);
            }

            count++;
            return destfile;
        }

        /// <summary>
        /// Deletes any existing destination and then copies, retrying after a 2-second pause when
        /// either step fails; a count of 5 allows five attempts before returning false.
        /// </summary>
        private static bool CopyFile(string source, string dest,
                                     int    count = 5)
        {
            if (count < 1) return false;

            try
            {
                if (File.Exists(dest))
                    File.Delete(dest);
            }
            catch (Exception)
            {
                Thread.Sleep(2000);
                return CopyFile(source, dest, count-=1);
            }

            try
            {
                File.Copy(source, dest);
                return true;
            }
            catch (Exception)
            {
                Thread.Sleep(2000);
                return CopyFile(source, dest, count-=1);
            }
        }

        /// <summary>
        /// Deletes the original after duplication, waiting 5 seconds between tries. With a count of
        /// 5 it tries six times in all and then gives up without reporting, leaving the file in
        /// place.
        /// </summary>
        private static void DeleteFirstFile(string filename,
                                            int    count = 5)
        {
            try
            {
                File.Delete(filename);
            }
            catch (Exception)
            {
                if (count < 1) return;

                count -= 1;
                Thread.Sleep(5000);
                DeleteFirstFile(filename, count);
            }
        }

        /// <summary>
        /// Always reports Completed.
        /// </summary>
        private void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
        {
            // The message and job index travel together with the exception.
            var args = new PrintingSuccess
            {
                Message = msg,
                Status  = SuccessStatus.Completed,
                ExceptionError = ex,
                JobItem = jobItem
            };
            PrintStatusEvent?.Invoke(this, args);
        }

        /// <summary>
        /// The caller chooses the status; no exception is attached.
        /// </summary>
        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            var args = new PrintingSuccess
            {
                Message = msg,
                Status  = successStatus,
                JobItem = jobItem
            };
            PrintStatusEvent?.Invoke(this, args);
        }
    }
}
