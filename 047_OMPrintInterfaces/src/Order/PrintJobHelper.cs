using System.Collections.Generic;
using System.Linq;

namespace OMPrintInterfaces.Order
{
    /// <summary>
    /// Turns jobs with quantities into the sequence of single prints a page output makes.
    /// </summary>
    public static class PrintJobHelper
    {
        /// <summary>
        /// One print per copy. Collated, the copies come in sets (a, b, a, b); else each image's
        /// copies come together (a, a, b, b). invert marks every second print inverted, and
        /// reverse turns the whole sequence round.
        /// </summary>
        public static List<PrintJob> CollatePrintJobList(this IList<PrintJob> printJobs, bool collate, bool invert, bool reverse = false)
        {
            List<PrintJob> prints;
            if (collate)
            {
                prints = new List<PrintJob>();
                var sets = printJobs.Select(p => p.Quantity).DefaultIfEmpty(0).Max();
                for (var set = 1; set <= sets; set++)
                    prints.AddRange(printJobs.Where(p => p.Quantity >= set).Select(SingleCopy));
            }
            else
            {
                prints = ExpandPrintJobList(printJobs).ToList();
            }

            if (reverse)
                prints.Reverse();
            if (invert)
            {
                for (var i = 1; i < prints.Count; i += 2)
                    prints[i].Invert = true;
            }
            return prints;
        }

        /// <summary>
        /// The jobs grouped by quantity: one list for the images printed once, one for those
        /// printed twice, and so on.
        /// </summary>
        public static Dictionary<int, IList<PrintJob>> CollatePrintJobList(IList<PrintJob> printJobs)
        {
            return printJobs.GroupBy(p => p.Quantity).ToDictionary(g => g.Key, g => (IList<PrintJob>)g.ToList());
        }

        /// <summary>
        /// Each job repeated as many times as its quantity, each copy with quantity 1.
        /// </summary>
        public static IList<PrintJob> ExpandPrintJobList(IList<PrintJob> printJobs)
        {
            return printJobs.SelectMany(p => Enumerable.Range(0, p.Quantity).Select(i => SingleCopy(p))).ToList();
        }

        private static PrintJob SingleCopy(PrintJob printJob)
        {
            var copy = printJob.Copy();
            copy.Quantity = 1;
            return copy;
        }
    }
}
