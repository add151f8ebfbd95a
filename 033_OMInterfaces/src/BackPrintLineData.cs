/*
 * Data holders for backprint text: a block groups line settings with custom text, a date format
 * and a type byte. Each line splits a width of Max between its A and B parts.
 */
using System;
using System.Collections.Generic;

namespace OMInterfaces
{
    public class BackPrintLineData1
    {
        public IList<BackprintLineSetting1> LineSettings { get; set; }

        public string Customtext { get; set; }
        public string Dateformat { get; set; }
        public byte Type { get; set; }
    }
    public class BackprintLineSetting1
    {
        public byte Max = 40;
        public byte Line { get; set; }

        public byte LineAValue { get; set; }
        public byte LineBValue
        {
            get
            {
                // B gets whatever A leaves of Max, e.g. Max 40 and LineAValue 15 give 25; an A
                // value above Max makes the unchecked byte cast wrap, so 50 gives 246.
                return (byte)(this.Max - this.LineAValue);
            }
        }

        public string LineAText { get; set; }
        public string LineBText { get; set; }
    }
}
