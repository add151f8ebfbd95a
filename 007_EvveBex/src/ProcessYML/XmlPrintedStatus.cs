/*
 * Keeps each order's printed result in metadata/print_complete, an XML PrintedStatus holding one
 * JobPrintedStatus entry per job name. XmlPrint only writes and reads that file, and
 * XmlPrintedStatus maps its entries onto jobs and back. The readers copy each job's entry onto the
 * job and, for an order, set MeldaNiatatus.IsPrinted from whether every job is Printed; order
 * loading calls GetPrintedAsync1, and SetOrderStatus turns that flag into Ready or New. The
 * writers load the current file, merge the given jobs into it and write it whole again, retrying
 * while the file is busy. Orders of the instant channel are answered without touching the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Threading.Tasks;

using MeldaNia;
using OMPrintInterfaces;


namespace EvveBex.ProcessYML
{
    public static class XmlPrint
    {
        public static bool WritePrintedStatus(PrintedStatus printOrder, string fileName)
        {
            // Mapping the empty prefix to the empty namespace keeps the serializer from adding the
            // xsi and xsd namespace declarations to the root element.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            XmlSerializer xs = new XmlSerializer(typeof(PrintedStatus));

            // FileMode.Create replaces any existing file, so the whole status is rewritten on each
            // call; an exception here reaches the caller, which is how SetXmlPrinted knows to
            // retry.
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                xs.Serialize(fs, printOrder, ns);
                fs.Close();
            }
            return true;
        }

        public static async Task<PrintedStatus> LoadPrintOrderAsync(string file)
        {
            if (!File.Exists(file))
                return null;
            XmlSerializer formatter = new XmlSerializer(typeof(PrintedStatus));
            FileStream aFile = null;
            try
            {
                using (aFile = new FileStream(file, FileMode.Open))
                {
                    // A file under 100 bytes is read as no status, the same result as a missing or
                    // unreadable file, and LoadPrintOrderRetryAsync then tries again while the
                    // file exists.
                    if (aFile.Length < 100L)
                        return null;
                    byte[] buffer = new byte[aFile.Length];
                    await aFile.ReadAsync(buffer, 0, (int)aFile.Length);
                    MemoryStream memoryStream = new MemoryStream(buffer);

                    return (PrintedStatus)formatter.Deserialize(memoryStream);
                };
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer reports XML that does not match PrintedStatus as
                // InvalidOperationException; like any other failure it gives null here, never an
                // exception.
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                aFile?.Close();
            }
        }

     }

    public static class XmlPrintedStatus
    {
        const string Printcomplete = "print_complete";

        /// <summary>
        /// Returns the print_complete file's lines as they stand when it exists; this reads the
        /// file as plain lines, not as XML.
        /// </summary>
        public static bool GetPrinted(string folder, out string[] paths)
        {
            FileInfo printedfile = new FileInfo(Path.Combine(folder, "metadata") + "\\" + Printcomplete);
            if (printedfile.Exists)
            {
                paths = File.ReadAllLines(printedfile.FullName);
                return true;
            }
            paths = null;
            return false;
        }
        /// <summary>
        /// For one job: an instant-channel order leaves the job untouched, no file marks it
        /// NotPrinted, and otherwise the job takes its entry from the file; an unreadable file or a
        /// job without an entry keeps its current values.
        /// </summary>
        public static async Task GetPrintedAsync(RalrenoJob job)
        {
            if (job.RalrenoOrder.Channel.ToLower() == "instant")
            {
                return;
            }
            string metapath = Path.Combine(job.RalrenoOrder.Path, @"metadata", Printcomplete);
            if (!File.Exists(metapath))
            {
                job.JobStatusProperty.PrintedSuccess = SuccessStatus.NotPrinted;
            }
            else
                await GetXmlPrintedStatus(job, metapath);
        }

        /// <summary>
        /// Only tests whether the file is there, without reading it: an instant order counts as
        /// printed, any other as printed once print_complete exists, whatever its entries say.
        /// </summary>
        public static bool GetPrintedBool(RalrenoOrder ralrenoOrder)
        {
            if (ralrenoOrder == null)
                return false;
            if (ralrenoOrder.Channel.ToLower() == "instant")
                return true;
            string metapath = Path.Combine(ralrenoOrder.Path, @"metadata", Printcomplete);
            return File.Exists(metapath);
        }
        /// <summary>
        /// Sets the order's IsPrinted: true for the instant channel; without the file every job
        /// becomes NotPrinted and the order not printed; with it GetXmlPrintedStatus1 decides.
        /// </summary>
        public static async Task GetPrintedAsync1(RalrenoOrder ralrenoOrder)
        {
            if (ralrenoOrder == null)
                return;
            if (ralrenoOrder.Channel.ToLower() == "instant")
            {
                ralrenoOrder.MeldaNiatatus.IsPrinted = true;
                return;
            }
            string metapath = Path.Combine(ralrenoOrder.Path, @"metadata", Printcomplete);
            if (!File.Exists(metapath))
            {
                foreach (var jobRalreno in ralrenoOrder.JobsinOrder)
                {
                    jobRalreno.JobStatusProperty.PrintedSuccess = SuccessStatus.NotPrinted;
                }
                ralrenoOrder.MeldaNiatatus.IsPrinted = false;
            }
            else
                await GetXmlPrintedStatus1(ralrenoOrder, metapath);
        }
        /// <summary>
        /// Returns the printed result instead of storing it in IsPrinted; the file's entries are
        /// still copied onto the jobs. Without the file all jobs become NotPrinted and the result
        /// is false.
        /// </summary>
        public static async Task<bool> GetPrintedAsync(RalrenoOrder ralrenoOrder)
        {
            if (ralrenoOrder == null) 
                return false;
            if (ralrenoOrder.Channel.ToLower() == "instant")
                return true;
            string metapath = Path.Combine(ralrenoOrder.Path, @"metadata", Printcomplete);
            bool filePrinted = File.Exists(metapath);
            bool isprinted = false;
            if (!filePrinted)
            {
                foreach (var jobRalreno in ralrenoOrder.JobsinOrder)
                {
                    jobRalreno.JobStatusProperty.PrintedSuccess = SuccessStatus.NotPrinted;
                }
            }
            else
                isprinted = await GetXmlPrintedStatus(ralrenoOrder, metapath);

            return isprinted;
        }

        /// <summary>
        /// For every order in the bag in turn: without the file its jobs become NotPrinted and the
        /// order not printed; otherwise IsPrinted is whether all its jobs are Printed after their
        /// entries are copied.
        /// </summary>
        public static async Task GetPrintedAsync(ConcurrentBag<RalrenoOrder> meldaNia)
        {
            foreach (var ralrenoOrder in meldaNia)
            {
                if (ralrenoOrder.Channel.ToLower() == "instant")
                {
                    ralrenoOrder.MeldaNiatatus.IsPrinted = false;
                    continue;
                }
                string metapath = Path.Combine(ralrenoOrder.Path, @"metadata", Printcomplete);
                if (!File.Exists(metapath))
                {
                    foreach (var jobRalreno in ralrenoOrder.JobsinOrder)
                    {
                        jobRalreno.JobStatusProperty.PrintedSuccess = SuccessStatus.NotPrinted;
                    }
                    ralrenoOrder.MeldaNiatatus.IsPrinted = false;
                }
                else
                    ralrenoOrder.MeldaNiatatus.IsPrinted = await GetXmlPrintedStatus(ralrenoOrder, metapath);
            }
        }
        /// <summary>
        /// Same steps as the bag overload, for a list.
        /// </summary>
        public static async Task GetPrintedAsync(IList<RalrenoOrder> meldaNia)
        {
            foreach (var ralrenoOrder in meldaNia)
            {
                if (ralrenoOrder.Channel.ToLower() == "instant")
                {
                    ralrenoOrder.MeldaNiatatus.IsPrinted = false;
                    continue;
                }
                string metapath = Path.Combine(ralrenoOrder.Path, @"metadata", Printcomplete);
                if (!File.Exists(metapath))
                {
                    foreach (var jobRalreno in ralrenoOrder.JobsinOrder)
                    {
                        jobRalreno.JobStatusProperty.PrintedSuccess = SuccessStatus.NotPrinted;
                    }
                    ralrenoOrder.MeldaNiatatus.IsPrinted = false;
                }
                else
                    ralrenoOrder.MeldaNiatatus.IsPrinted = await GetXmlPrintedStatus(ralrenoOrder, metapath);
            }
        }

        /// <summary>
        /// Read-modify-write of the whole order: the current file is loaded with retries, every
        /// job's present status is merged in by name, and the file is written again.
        /// </summary>
        public static async Task<bool> SetXmlPrintedAsync(RalrenoOrder ralrenoOrder)
        {
            string miscfile = Path.Combine(ralrenoOrder.Path, @"metadata", Printcomplete);
            PrintedStatus printedStatus = await SetXmlPrintedStatusAsync(ralrenoOrder, miscfile);

            return SetXmlPrinted(miscfile, printedStatus);
        }
        /// <summary>
        /// The same for a single job; the entries of the order's other jobs stay as the file held
        /// them.
        /// </summary>
        public static async Task<bool> SetXmlPrintedAsync(string folder, RalrenoJob job)
        {
            string miscfile = Path.Combine(folder, @"metadata", Printcomplete);
            PrintedStatus printedStatus = await SetXmlPrintedStatusAsync(job, miscfile);

            return SetXmlPrinted(miscfile, printedStatus);
        }

        static async Task<PrintedStatus> SetXmlPrintedStatusAsync(RalrenoOrder ralrenoOrder, string path)
        {
            // A missing file, or one still unreadable after retries, starts a new status, and the
            // entries it held are lost on the next write.
            PrintedStatus printedStatus = await LoadPrintOrderRetryAsync(path);
            if (printedStatus == null)
                printedStatus = new PrintedStatus();
            foreach (var ralrenoJob in ralrenoOrder.JobsinOrder)
                AddJobStatus(printedStatus, ralrenoJob);
            return printedStatus;
        }

        static async Task GetXmlPrintedStatus(RalrenoJob job, string metapath)
        {
            var printedStatus = await XmlPrint.LoadPrintOrderAsync(metapath).ConfigureAwait(false);
            // An unreadable file leaves the job as it was.
            if (printedStatus == null)
                return;
            GetJobStatus(printedStatus, job);
        }

        static async Task<bool> GetXmlPrintedStatus(RalrenoOrder ralrenoOrder, string metapath)
        {
            var printedStatus = await XmlPrint.LoadPrintOrderAsync(metapath).ConfigureAwait(false);
            if (printedStatus == null)
                return true;
            foreach (var job in ralrenoOrder.JobsinOrder)
                GetJobStatus(printedStatus, job);
            // Jobs with no matching entry keep their current PrintedSuccess, so they count only if
            // they were already Printed.
            return ralrenoOrder.JobsinOrder.All(p => p.JobStatusProperty.PrintedSuccess == SuccessStatus.Printed);
        }
        static async Task GetXmlPrintedStatus1(RalrenoOrder ralrenoOrder, string metapath) 
        {
            // All() is true on an empty sequence, so an order without jobs would otherwise count
            // as printed.
            if (!ralrenoOrder.JobsinOrder.Any())
            {
                ralrenoOrder.MeldaNiatatus.IsPrinted = false;
                return;
            }
            var printedStatus = await XmlPrint.LoadPrintOrderAsync(metapath).ConfigureAwait(false);
            if (printedStatus == null)
            {
                ralrenoOrder.MeldaNiatatus.IsPrinted = false;
                return;
            }
            foreach (var job in ralrenoOrder.JobsinOrder)
                GetJobStatus(printedStatus, job);
            ralrenoOrder.MeldaNiatatus.IsPrinted = ralrenoOrder.JobsinOrder.All(p => p.JobStatusProperty.PrintedSuccess == SuccessStatus.Printed);
        }

        static bool GetOrderIsPrinted(RalrenoOrder ralrenoOrder, PrintedStatus printedStatus)
        {
            return  ralrenoOrder.JobsinOrder.All(p => p.JobStatusProperty.PrintedSuccess == SuccessStatus.Printed);
        }

        /// <summary>
        /// With count 6 the file is read once, then up to six more times 500 ms apart while the
        /// result is null and the file still exists: at most seven reads over about three seconds.
        /// A file that disappears ends the retries at once with null.
        /// </summary>
        private static async Task<PrintedStatus> LoadPrintOrderRetryAsync(string path, int count = 6)
        {
            PrintedStatus printedStatus = await XmlPrint.LoadPrintOrderAsync(path);
            while (printedStatus == null && count-- > 0 && File.Exists(path))
            {
                await Task.Delay(500);
                printedStatus = await XmlPrint.LoadPrintOrderAsync(path);
            }
            return printedStatus;
        }

        static async Task<PrintedStatus> SetXmlPrintedStatusAsync(RalrenoJob job, string path)
        {
            PrintedStatus printedStatus = await LoadPrintOrderRetryAsync(path);
            if (printedStatus == null)
                printedStatus = new PrintedStatus();
            AddJobStatus(printedStatus, job);
            return printedStatus;
        }

  
        /// <summary>
        /// Entries are matched by job name, first match; a job without one gets a new entry
        /// appended. Two jobs with the same name share one entry, and the later job's values win.
        /// </summary>
        static void AddJobStatus(PrintedStatus printedStatus, RalrenoJob job)
        {
            var jobPrintedStatus = printedStatus.JobStatuses.Where(p => p.JobName == job.Name).FirstOrDefault();
            if (jobPrintedStatus == null)
            {
                jobPrintedStatus = new JobPrintedStatus();
                jobPrintedStatus.JobName = job.Name;
                printedStatus.JobStatuses.Add(jobPrintedStatus);
            }
            // Every field is overwritten with the job's present values, so a job written while
            // NotPrinted replaces an earlier Printed entry.
            jobPrintedStatus.Datetime = job.JobStatusProperty.PrintedDatetime;
            jobPrintedStatus.PrinterName = job.JobChannel.MinilabName;
            jobPrintedStatus.Success = job.JobStatusProperty.PrintedSuccess;
            jobPrintedStatus.Message = job.JobStatusProperty.PrintingMessage;
            jobPrintedStatus.UrlString = job.JobStatusProperty.UrlString;
        }

        /// <summary>
        /// The reverse of AddJobStatus: the entry's values replace the job's, including the job
        /// channel's minilab name, which becomes the printer name stored in the file. A job without
        /// an entry is left as it is.
        /// </summary>
        static void GetJobStatus(PrintedStatus printedStatus, RalrenoJob job)
        {
            var jobPrintedStatus = printedStatus.JobStatuses.Where(p => p.JobName == job.Name).FirstOrDefault();
            if (jobPrintedStatus == null)
                return;
            job.JobStatusProperty.PrintedSuccess = jobPrintedStatus.Success;
            job.JobStatusProperty.PrintedDatetime = jobPrintedStatus.Datetime;
            job.JobChannel.MinilabName = jobPrintedStatus.PrinterName;
            job.JobStatusProperty.PrintingMessage = jobPrintedStatus.Message;
            job.JobStatusProperty.UrlString = jobPrintedStatus.UrlString;
        }

        /// <summary>
        /// Same copy as the job overload, for all jobs of the order; jobs without an entry keep
        /// their values.
        /// </summary>
        static void GetJobStatus(PrintedStatus printedStatus, RalrenoOrder ralrenoOrder)
        {
            foreach (var job in ralrenoOrder.JobsinOrder)
            {
                var jobPrintedStatus = printedStatus.JobStatuses.Where(p => p.JobName == job.Name).FirstOrDefault();
                if (jobPrintedStatus != null)
                {
                    job.JobStatusProperty.PrintedSuccess = jobPrintedStatus.Success;
                    job.JobStatusProperty.PrintedDatetime = jobPrintedStatus.Datetime;
                    job.JobChannel.MinilabName = jobPrintedStatus.PrinterName;
                    job.JobStatusProperty.PrintingMessage = jobPrintedStatus.Message;
                    job.JobStatusProperty.UrlString = jobPrintedStatus.UrlString;
                }
            }
        }

        /// <summary>
        /// An IOException waits 500 ms and retries with count one lower; any other exception gives
        /// false at once. From count 6 the attempts run at 6, 5, down to 0, seven writes in all,
        /// and the call with -1 returns false.
        /// </summary>
        static bool SetXmlPrinted(string miscfile, PrintedStatus printedStatus, int count
            = 6)
        {
            if (count < 0)
                return false;
            try
            {
                XmlPrint.WritePrintedStatus(printedStatus, miscfile);
            }
            catch (IOException e)
            {
                System.Threading.Thread.Sleep(500);
                return SetXmlPrinted( miscfile,  printedStatus,  count -= 1);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }
    }
}
