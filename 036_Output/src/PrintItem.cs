/*
 * Groups one or more RalrenoJobs bound for the same minilab output and carries that lab's name,
 * type, id, output folder, ICC profile settings and index-print choice. A PrintItem is built
 * either from minilab print data or from another PrintItemBase's settings. Its jobs are then held
 * in JobList, converted to PrintOrders on demand, and checked for missing image files.
 * RalrenoJobPrintOrder pairs a single job with its PrintOrder and converts it again on every read.
 */
using MeldaNia;
using ImageInterfaces.IccProfiles;
using Notify;
using OMInterfaces;
using System.Collections.Generic;
using System.Linq;
using OMInterfaces.Enums;
using OMPrintInterfaces.Order;
using System.IO;
using System;

namespace Output
{
    public class PrintItem : PrintItemBase
    {

        public PrintItem()
        {

        }
        /// <summary>
        /// The nullable profile options are applied only when they have a value, so otherwise the
        /// new ProfileSettings keeps its own defaults.
        /// </summary>
        public PrintItem(MinilabPrintData minlilabPrintData, RalrenoJob ralrenoJob)
        {
            MinilabName = ralrenoJob.JobChannel.MinilabName;
            MinilabType = ralrenoJob.JobChannel.MinilabType;
            JobList.Add(ralrenoJob);

            OutFolder = minlilabPrintData.folder;
            MinilabId = minlilabPrintData.MinilabId;

            Profilesettings = new ProfileSettings();

            if (minlilabPrintData.addProfile.HasValue)
            {
                Profilesettings.AddProfile = minlilabPrintData.addProfile.Value;
            }

            if (minlilabPrintData.useIccProfile.HasValue)
            {
                // The stored value is cast straight into ProfileOption, so its numbering has to
                // match that enum.
                Profilesettings.UseIccProfile =(ImageInterfaces.IccProfiles.ProfileOption) minlilabPrintData.useIccProfile.Value;
            }

            Profilesettings.IccProfileUri = minlilabPrintData.iccProfile;
            // A null index setting stays null; any other value is carried over as an
            // OrderIndexEnum.
            IndexEnum = minlilabPrintData.IndexEnum != null
                ? (OrderIndexEnum?)minlilabPrintData.IndexEnum.GetValueOrDefault()
                : null;
        }

        /// <summary>
        /// Takes the lab settings, Options and index choice from another output, and starts JobList
        /// with the given job.
        /// </summary>
        public PrintItem(PrintItemBase copyOutput, RalrenoJob ralrenoJob)
        {
            JobList.Add(ralrenoJob);
            MinilabType = copyOutput.MinilabType;
            MinilabName = copyOutput.MinilabName;
            MinilabId = copyOutput.MinilabId;
            Profilesettings = copyOutput.Profilesettings;
            IsPhotoFactory = copyOutput.IsPhotoFactory;
            OutFolder = copyOutput.OutFolder;
            Options = copyOutput.Options;
            // A missing index choice becomes enum value 0 in IndexPrintEnum.
            if (copyOutput.IndexEnum != null)
            {
                IndexPrintEnum = copyOutput.IndexEnum.Value;
            }
            else
            {
                IndexPrintEnum = 0;
            }

            IndexPrintId = copyOutput.IndexPrintId;
           
        }

        public List<RalrenoJob> JobList { get; set; } = new List<RalrenoJob>();


        public OrderIndexEnum IndexPrintEnum { get; set; }

  

        /// <summary>
        /// Returns null instead of throwing when the index is out of range, e.g. index 2 on a
        /// two-job list.
        /// </summary>
        public RalrenoJob GetRalrenoJob(int index)
        {
            if (index >= 0 && index < JobList.Count)
            {
                return JobList[index];
            }

            return null;

        }

        /// <summary>
        /// Copies only the lab and index settings from the other item; JobList and Options are left
        /// as they are.
        /// </summary>
        public void AddPrintItem(PrintItem copyOutput)
        {
            MinilabType = copyOutput.MinilabType;
            MinilabName = copyOutput.MinilabName;
            MinilabId = copyOutput.MinilabId;
            Profilesettings = copyOutput.Profilesettings;
            IsPhotoFactory = copyOutput.IsPhotoFactory;
            OutFolder = copyOutput.OutFolder;
            IndexPrintEnum = copyOutput.IndexPrintEnum;
            IndexPrintId = copyOutput.IndexPrintId;
        }

        /// <summary>
        /// Produces one PrintOrder per job, in JobList order.
        /// </summary>
        public List<PrintOrder> GetPrintOrders()
        {

            List<PrintOrder> printOrders = new List<PrintOrder>();
            foreach (var job in JobList)
            {
                printOrders.Add(ConvertRalreno2PrintOrder.GetPrintOrder(job));
            }

            return printOrders;
        }

        public bool VerifyImages()
        {
            foreach (RalrenoJob ralrenoJob in JobList)
            {
                //verify images files exists
                if (ralrenoJob.Imagelist.Any(jobImage => !File.Exists(jobImage.ImageFilename)))
                {
                    return false;
                }
            }

            return true;
        }
    }



    public class RalrenoJobPrintOrder
    {
        public RalrenoJob RalrenoJob;

        public PrintOrder PrintOrder
        {
            // Each read converts the job again, so changes to RalrenoJob show on the next read.
            get { return ConvertRalreno2PrintOrder.GetPrintOrder(RalrenoJob); }
        }
    }
}
