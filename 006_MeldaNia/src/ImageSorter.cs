/*
 * Orders job images for display by either their date sort string or their short file name,
 * ascending or descending, using ordinal comparison so the result does not depend on culture.
 */
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

namespace MeldaNia
{
    public class ImageSorter : IComparer<JobImage>
    {
        private readonly bool _reverse;
        private readonly bool _dateTaken;

        readonly CompareInfo myComp = CompareInfo.GetCompareInfo("en-US");
        readonly CompareOptions myOptions = CompareOptions.Ordinal;

        public ImageSorter(bool reverse, bool dateTaken)
        {
            _reverse = reverse;
            _dateTaken = dateTaken;
        }

        public int Compare(JobImage x, JobImage y)
        {
            // A null on either side compares as equal rather than throwing.
            if (x == null || y == null)
            {
                return 0;
            }

            // Each local holds the other image's value, and both date branches below pass them in
            // swapped order, so date sorting ends up ascending unless reversed, the same as the
            // file-name branches.
            var xDateTaken = y.DateTakenSortString;
            var yDateTaken = x.DateTakenSortString;

            if (_reverse)
            {
                if (_dateTaken)
                {
                    return myComp.Compare(xDateTaken, yDateTaken, myOptions);
                }
                return myComp.Compare(y.Filenameshort, x.Filenameshort, myOptions);
            }

            if (_dateTaken)
            {
                return myComp.Compare(yDateTaken, xDateTaken, myOptions);
            }

            return myComp.Compare(x.Filenameshort, y.Filenameshort, myOptions);
        }
    }
}
