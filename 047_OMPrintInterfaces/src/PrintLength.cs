using System;
using System.Globalization;

namespace OMPrintInterfaces
{
    /// <summary>
    /// Print lengths on roll paper and page measures.
    /// </summary>
    public static class PrintLength
    {
        public enum Measure
        {
            Inch,
            Mm,
            Pt
        }

        /// <summary>
        /// The length of one print on paper of a given width, in mm.
        /// </summary>
        public class LengthSetting
        {
            public bool IsValid;
            public bool IsShrink;
            public int Length;
        }

        /// <summary>
        /// If one side of the print equals the paper width, the other side is the length. Else the
        /// print is shrunk to the paper width, e.g. 127x178 on 152 paper gives (int)(152*178/127)=213.
        /// </summary>
        public static LengthSetting GetPrintLength(int widthMm, int heightMm, int paperWidthMm)
        {
            var lengthSetting = new LengthSetting();
            if (widthMm <= 0 || heightMm <= 0 || paperWidthMm <= 0)
                return lengthSetting;

            lengthSetting.IsValid = true;
            if (widthMm == paperWidthMm)
                lengthSetting.Length = heightMm;
            else if (heightMm == paperWidthMm)
                lengthSetting.Length = widthMm;
            else
            {
                lengthSetting.IsShrink = true;
                lengthSetting.Length = (int)(paperWidthMm * ((double)Math.Max(widthMm, heightMm) / Math.Min(widthMm, heightMm)));
            }
            return lengthSetting;
        }

        /// <summary>
        /// The unit named in a page size such as "10x8in" or "210x297mm"; inches when none is named.
        /// </summary>
        public static Measure GetMeasure(string pageSize)
        {
            if (pageSize == null)
                return Measure.Inch;
            if (pageSize.Contains("mm"))
                return Measure.Mm;
            if (pageSize.Contains("pt"))
                return Measure.Pt;
            return Measure.Inch;
        }

        /// <summary>
        /// A number in the given unit as inches; 0 when it is not a number.
        /// </summary>
        public static double Inches(string value, Measure measure)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                return 0;
            switch (measure)
            {
                case Measure.Mm:
                    return number / 25.4;
                case Measure.Pt:
                    return number / 72;
                default:
                    return number;
            }
        }
    }
}
