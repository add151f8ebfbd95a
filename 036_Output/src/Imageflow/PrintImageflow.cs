using BackPrint2;
using MeldaNia;
using Converter;
using ImageInterfaces.ColorConvert;
using OMInterfaces.Enums;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using System;
using System.Linq;

namespace Output.Imageflow
{
    /// <summary>
    /// Writes each job of a print item into its own folder: processed JPEGs plus order.xml. When
    /// both succeed, the folder is renamed to the order number.
    /// </summary>
    class PrintImageflow
    {
        #region private members
        private IImageProcessor _imageProcessor;
        #endregion

        #region public events
        public event EventHandler<PrintingSuccess> PrintStatusEvent;
        #endregion

        #region public methods

        /// <summary>
        /// Print the print job
        /// </summary>
        /// <param name="printout"></param>
        /// <param name="backprintInputs"></param>
        /// <param name="imageProcessor"></param>
        /// <returns></returns>
        internal SuccessStatus Print(PrintItem printout, BackprintInputs backprintInputs, IImageProcessor imageProcessor)
        {
            string statusError = null;

            _imageProcessor = imageProcessor;

            var jobNo = 0;

            foreach (var job in printout.JobList)
            {
                // Work happens in a ".i" folder first and is renamed only after order.xml is
                // saved, so an unfinished folder never carries the final order-number name.
                string jobFolder = System.IO.Path.Combine(printout.OutFolder, backprintInputs.Ordernumber + ".i");
                var secFolder = System.IO.Path.Combine(printout.OutFolder, backprintInputs.Ordernumber);


                jobFolder = RegexFileConverter.DuplicateFolder(jobFolder);

                //Create a new directory for the job
                try
                {
                    FileHelper.DirectoryCreate(jobFolder, 3);
                }
                catch (Exception ex)
                {
                    OnStatusEvent("Error ", ex);
                    // A folder that cannot be created stops the whole print item at once. Jobs
                    // already finished stay on disk.
                    return SuccessStatus.Error;
                }

                var printOrder = ConvertRalreno2Order.GetOrder(job);

                if (!printOrder.PrintJobs.Any())
                {
                    OnStatusEvent(SuccessStatus.Error, "No image to print", jobNo);
                    statusError = "No image to print";
                }
                else
                {
                    foreach (var printOrderJob in job.Imagelist)
                    {
                        // Only JPEG images are processed and copied. Other formats keep their
                        // original filename in the order.
                        if (printOrderJob.ImageFormat == FileFormat.Jpg && !printOrderJob.Ignore)
                        {
                            String jobFile = FileHelper.GetUniqueFile(System.IO.Path.Combine(jobFolder, printOrderJob.Filenameshort));

                            var filedata = _imageProcessor.ProcessImage(printOrderJob.ImageFilename, jobFile, printOrderJob.AdjustValues);

                            // The order entry is matched by source path and then points at the
                            // processed file's bare name, which lies next to order.xml. If no
                            // entry matches, FirstOrDefault yields null and this line throws.
                            printOrder.PrintJobs.Where(p => p.ImageFilename == printOrderJob.ImageFilename).FirstOrDefault().ImageFilename = System.IO.Path.GetFileName(filedata.Filename);
                        }
                    }

                    //Save order XML file
                    var imageOrderFile = System.IO.Path.Combine(jobFolder, $"order.xml");

                    try
                    {
                        Printorder2Xml.WriteXmlDocument(printOrder, imageOrderFile);

                        // If the rename fails, RenameDirectory returns null and the job stays in
                        // its ".i" folder, and the job is reported as an error.
                        secFolder = RenameDirectory(jobFolder, secFolder);
                        if (secFolder == null)
                            throw new System.IO.IOException("Could not rename job folder");
                        OnStatusEvent(SuccessStatus.Processed, "Printed");
                    }
                    catch (Exception)
                    {
                        OnStatusEvent(SuccessStatus.Error, "Error");
                        statusError = "Error";
                    }

                    jobNo++;
                }
            }

            // A failed job does not stop later jobs. Any error makes the whole item report Error
            // at the end.
            if (statusError != null)
            {
                OnStatusEvent(SuccessStatus.Error, statusError);
                return SuccessStatus.Error;
            }

            OnStatusEvent( SuccessStatus.Processed, printout.OutFolder);
            return SuccessStatus.Processed;
        }
        #endregion

        #region private methods

        private static string RenameDirectory(string dirName, string finalFolder)
        {
            string finalDirectory = GetUniqueFolder(finalFolder);

            try
            {
                System.IO.Directory.Move(dirName, finalDirectory);
            }
            catch (Exception)
            {
                return null;
            }

            return finalDirectory;
        }

        /// <summary>
        /// Adds _1, _2 and so on until the name is free. For example, with "123" and "123_1"
        /// existing, this returns "123_2". The check and the later move are not atomic.
        /// </summary>
        private static string GetUniqueFolder(string folder, int count = 0)
        {
            string dirName;

            if (count > 0)
                dirName = $"{folder}_{count}";
            else
                dirName = folder;

            if (System.IO.Directory.Exists(dirName))
                return GetUniqueFolder(folder, count: ++count);

            return dirName;
        }



        /// <summary>
        /// The exception variant always reports Error and drops jobItem.
        /// </summary>
        private void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
        {
            var statusEvent = new PrintingSuccess()
            {
                Message = msg,
                Status = SuccessStatus.Error,
                ExceptionError = ex
            };

            PrintStatusEvent?.Invoke(this, statusEvent);
        }

        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            var statusEvent = new PrintingSuccess()
            {
                Message = msg,
                Status = successStatus,
                JobItem = jobItem
            };
            PrintStatusEvent?.Invoke(this, statusEvent);
        }
        #endregion
    }
}
