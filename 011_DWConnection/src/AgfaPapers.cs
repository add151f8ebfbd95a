/*
 * Converts between paper widths in millimetres and nominal inch sizes, using fixed tables for
 * known widths. PrepareOrder uses WidthMm to turn product sizes in inches into millimetres.
 */
using System;


namespace DWConnection
{
    public static class AgfaPapers
    {
        /// <summary>
        /// Only the listed millimetre widths are known. Any other value, including 0, returns 0.
        /// </summary>
        public static double WidthInch(int mm)
        {
            switch (mm)
            {
                case 82: return 3.25;
                case 89: return 3.5;
                case 95: return 3.75;
                case 102: return 4;

                case 120: return 4.75;
                case 127: return 5;

                case 152: return 6;
                case 165: return 6.5;

                case 178: return 7;

                case 203: return 8;
                case 210: return 8.25;
                case 216: return 8.5;
                case 254: return 10;

                case 279: return 11;

                case 305: return 12;
            }
            return 0;
        }

        public static int WidthMm(double inch)
        {
            // The inch value is scaled by 100 and truncated, e.g. 3.5 becomes 350 and maps to 89.
            int val = (int) (inch * 100);

            switch (val)
            {
                case 325: return 82;
                case 350: return 89;
                case 375: return 95;
                case 400: return 102;

                case 475: return 120;
                case 500: return 127;

                case 600: return 152;
                case 650: return 165;

                case 700: return 178;

                case 800: return 203;
                case 825: return 210;
                case 850: return 216;
                case 1000: return 254;

                case 1100: return 279;

                case 1200: return 305;
            }
            // Unlisted sizes are computed instead, e.g. 9 inches gives 900 * 0.254 = 228.6,
            // rounded to 229.
            return (int) Math.Round((val*0.254));
        }
    }
}
