/*
 * Holds per-job printed statuses; the list starts empty, never null.
 */
using System.Collections.Generic;

namespace EvveBex.ProcessYML
{
    public class PrintedStatus
    {
        public List<JobPrintedStatus> JobStatuses { get; set; } = new List<JobPrintedStatus>();
    }


}
