/*
 * Plain data holders for backprint text lines. Each line setting splits a byte budget, Max,
 * between an A part and a B part.
 */
using System.Collections.Generic;
using System.Windows;

namespace OMInterfaces.BackPrint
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
		public byte Line { get; set; }

		public byte LineAValue { get; set; }
		/// <summary>
		/// B takes whatever A leaves of Max: with Max 40 and LineAValue 15, LineBValue is 25.
		/// </summary>
		public byte LineBValue => (byte)(Max - LineAValue); 

		public string LineAText { get; set; }
		public string LineBText { get; set; }

		public byte Max = 40;
		}
	}
