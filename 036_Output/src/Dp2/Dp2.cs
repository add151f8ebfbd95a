/*
 * Sends a list of jobs for one order to a DP2 lab. It reads the lab's settings, works out the
 * image destination folder, merges every job's print jobs into one PrintOrder, copies the files
 * with Dp2Print and then calls its Print. Each failing step sets every job's status to Error with
 * its own message through IPrinterStatusManage and returns Error. If no step fails, the jobs end
 * as Printed with "Images copied". A new Dp2Data is created on each call and kept in the dp2Data
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BackPrint2;
using ColorConvert;
using MeldaNia;
using DP2Output;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;
using System.IO;

namespace Output.Dp2
{
    internal class Dp2
    {
        private readonly string _minilabname;
        private readonly ProfileSettings _profileSettings;
        private IDp2 dp2Data;

        public Dp2(string minilabname, ProfileSettings profileSettings)
        {
            _minilabname = minilabname;
            _profileSettings = profileSettings;
        }

        public async Task<SuccessStatus> PrintJobListAsync(List<RalrenoJob> jobs, 
                    string outFolder, 
                    IPrinterStatusManage printerStatusManage, 
                    BackprintInputs backprintInputs)
        {
            // With an empty list, SetJobStatuses receives that same empty list, so no job changes
            // status.
            if (!jobs.Any())
            {
                printerStatusManage.SetJobStatuses(jobs, "Nothing to print", SuccessStatus.Error, _minilabname);
                return SuccessStatus.Error;
            }


            dp2Data = new Dp2Data();
            double? maxFileSize;
            bool logo;
            bool relativePath;
            string rootFolder;
            string destinationfolder;
            string sharedDestinationfolder;

            // A false return from Dp2AllSettings means the lab's settings could not be read, and
            // the out values are not used.
            if (false == dp2Data.Dp2AllSettings(_minilabname, out rootFolder, out destinationfolder, out logo, out maxFileSize, out relativePath, out sharedDestinationfolder))
            {
                printerStatusManage.SetJobStatuses(jobs, "Database error", SuccessStatus.Error, _minilabname);
                return SuccessStatus.Error;
            }
            // A blank destination falls back to rootFolder plus "Images". If Path.Combine throws,
            // for example on a null root, the exception is passed to the status manager as
            // "Invalid folder".
            if (string.IsNullOrWhiteSpace(destinationfolder))
            {
                try
                {
                    destinationfolder = Path.Combine(rootFolder, "Images");
                }
                catch (Exception e)
                {
                    printerStatusManage.SetJobStatuses(jobs, "Invalid folder",e,  _minilabname);
                    return SuccessStatus.Error;

                }
            }
            // The order number always becomes a subfolder, so root "R" with order "12345" gives
            // "R\Images\12345".
            destinationfolder = Path.Combine(destinationfolder, backprintInputs.Ordernumber);

            if (relativePath)
            {
               // The relative form is computed after the order subfolder is appended, so it still
               // ends in the order number.
               destinationfolder = GetRelativePath.RelativePathFrom(destinationfolder, rootFolder);
            }

            // A missing size limit becomes 0 for ImageProcessor, while Dp2Print below still
            // receives the nullable original.
            var maxFileMb = 0d;
            if (maxFileSize.HasValue)
            {
                maxFileMb = maxFileSize.Value;
            }

            IImageProcessor imageProcessor = new ImageProcessor(_profileSettings, maxFileMb);
             var dp2 = new Dp2Print(outFolder, destinationfolder, imageProcessor, logo, maxFileSize,
                relativePath);

             string errmsg = null;
            var printOrder = new PrintOrder
            {
                OrderNumber = backprintInputs.Ordernumber
            };
            // A configured shared folder replaces the customer's name on the order; the same value
            // is later passed to Print.
            if (string.IsNullOrEmpty(sharedDestinationfolder))
            {
                printOrder.CustomerName = backprintInputs.Customername;
            }
            else
            {
                printOrder.CustomerName = sharedDestinationfolder;
            }
           
            // All jobs are merged into one PrintOrder under the same order number, so they are
            // copied and printed together.
            foreach (var ralrenoJob in jobs)
            {
                var printJobs = ConvertRalreno2PrintOrder.GetPrintJobs(ralrenoJob, backprintInputs.Ordernumber);
                printOrder.PrintJobs.AddRange(printJobs);
            }

            if (!printOrder.PrintJobs.Any())
            {
                printerStatusManage.SetJobStatuses(jobs, "No image to print", SuccessStatus.Error, _minilabname);
                return SuccessStatus.Error;
            }

            // Jobs are marked StartPrinting before copying, so a failure below overwrites this
            // status with Error.
            printerStatusManage.SetJobStatuses(jobs, "Copying files...", SuccessStatus.StartPrinting, _minilabname, outFolder);

            Tuple<bool, string> copyOk;
            try
            {
                copyOk =  await dp2.CopyFilesAsync(printOrder);
            }
            catch (Exception e)
            {
                printerStatusManage.SetJobStatuses(jobs, "error " + e.Message, SuccessStatus.Error, _minilabname, outFolder);
                return SuccessStatus.Error;
            }

            // Item1 reports whether the copy succeeded, and Item2 carries the failure message
            // shown on every job.
            if (copyOk.Item1)
            {
                // Without a shared folder, the customer name set on the order above is what Print
                // receives.
                if (string.IsNullOrWhiteSpace(sharedDestinationfolder))
                {
                    sharedDestinationfolder = printOrder.CustomerName;
                }
                var fileInfos = dp2.Print(printOrder, sharedDestinationfolder);
                // A null result from Print skips the per-job updates and falls through to the
                // final "Images copied" Printed status.
                if (fileInfos != null)
                {

                    // Every job gets the same Item2 text as its printing message. A single false
                    // Item1 sets errmsg, which later turns all jobs to Error.
                    foreach (var ralrenoJob in jobs)
                    {
                        ralrenoJob.JobStatusProperty.PrintingMessage = fileInfos.Item2;
                        if (fileInfos.Item1)
                        {
                           printerStatusManage.SetJobStatus(ralrenoJob, "Sent to " + _minilabname, SuccessStatus.Printed, _minilabname,outFolder);
                        }
                        else
                        {
                            printerStatusManage.SetJobStatus(ralrenoJob, fileInfos.Item2, SuccessStatus.Error, _minilabname, outFolder);
                            errmsg = "Error";
                        }
                    }
                }
            }
            else
            {
                printerStatusManage.SetJobStatuses(jobs, copyOk.Item2, SuccessStatus.Error,_minilabname);
                return SuccessStatus.Error;
            }

            // Any per-job print failure replaces the individual messages with a generic "Error"
            // for the whole list.
            if (errmsg != null)
            {
                printerStatusManage.SetJobStatuses(jobs, errmsg, SuccessStatus.Error, _minilabname);
                return SuccessStatus.Error;
            }
            printerStatusManage.SetJobStatuses(jobs,"Images copied", SuccessStatus.Printed , _minilabname, outFolder);

            return SuccessStatus.Printed;
        }
    }
}
