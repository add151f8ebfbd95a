/*
 * Holds colour and tone adjustment values (density, red, green, blue, contrast) with rotation and
 * flags as event data, and turns them to and from a short text form. AdjustData writes the
 * increment and then each non-zero value as a number with a one-letter suffix, separated by
 * commas. The private string SetValues splits that text and passes each piece to GetValue.
 * ToString gives a shorter form with each value divided by Increment and no separators.
 */
using System;
using System.Text;
using System.Windows.Media.Imaging;

namespace ImageInterfaces {
	public class AdjustValuesEventArgs : EventArgs {

		public bool Reset;
		public bool Hold;
		public byte Increment;

		public sbyte Density;
		public sbyte Red, Green, Blue;
		public sbyte Contrast;

		public Rotation Rotation;

		const char delim = ',';

		public AdjustValuesEventArgs(byte increment) {
			Increment = increment;
		}
		/// <summary>
		/// True when any of the five adjustment values is non-zero; Increment, Hold, Reset and
		/// Rotation do not count.
		/// </summary>
		public bool IsSet {
			get {
				return (Density != 0 || Red != 0 || Green != 0 || Blue != 0 || Contrast != 0);
			}
		}

		private void SetValues(string adjustValuesString) {
			string[] values = adjustValuesString.Split(delim);
			foreach (string value in values) {
				this.GetValue(value);
			}
		}

		/// <summary>
		/// The last character is the field code and the rest is parsed as a signed byte, so text
		/// outside -128 to 127, such as "200Y", or an unknown code changes nothing.
		/// </summary>
		private void GetValue(string value) {
			string n = value.Substring(value.Length - 1, 1);
			sbyte num;
			if (!sbyte.TryParse(value.Substring(0, value.Length - 1), out num))
				return;

			switch (n) {
				case "I":
					// A negative number wraps when cast, so "-1I" sets Increment to 255.
					this.Increment = (byte)num;
					break;
				case "Y":
					this.Blue = num;
					break;
				case "M":
					this.Green = num;
					break;
				case "C":
					this.Red = num;
					break;
				case "D":
					this.Density = num;
					break;
				case "T":
					this.Contrast = num;
					break;
			}
		}

		public void SetValues(AdjustValuesEventArgs adjustValues) {
			this.Red = adjustValues.Red;
			this.Green = adjustValues.Green;
			this.Blue = adjustValues.Blue;
			this.Density = adjustValues.Density;
			this.Contrast = adjustValues.Contrast;
			this.Rotation = adjustValues.Rotation;
			this.Hold = adjustValues.Hold;
			this.Increment = adjustValues.Increment;
		}
		/// <summary>
		/// Integer division truncates, so Blue 7 with Increment 5 gives "1Y"; an Increment of zero
		/// throws DivideByZeroException.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			// note sb might be empty!
			if (Blue != 0) { sb.Append(((int)(Blue / Increment)).ToString() + "Y"); }
			if (Green != 0) { sb.Append(((int)(Green / Increment)).ToString() + "M"); }
			if (Red != 0) { sb.Append(((int)(Red / Increment)).ToString() + "C"); }
			if (Density != 0) { sb.Append(((int)(Density / Increment)).ToString() + "D"); }
			if (Contrast != 0) { sb.Append(((int)(Contrast / Increment)).ToString() + "T"); }
			return sb.ToString();
		}

		/// <summary>
		/// Increment 5, Blue -10 and Contrast 3 give "5I,-10Y,3T", which GetValue reads back piece
		/// by piece.
		/// </summary>
		public string AdjustData() {
			StringBuilder builder = new StringBuilder();
			builder.Append(string.Format("{0}I", Increment));

			if (Blue != 0) {
				builder.Append(delim);
				builder.Append(string.Format("{0}Y", Blue));
			}
			if (Green != 0) {
				builder.Append(delim);
				builder.Append(string.Format("{0}M", Green));
			}
			if (Red != 0) {
				builder.Append(delim);
				builder.Append(string.Format("{0}C", Red));
			}
			if (Density != 0) {
				builder.Append(delim);
				builder.Append(string.Format("{0}D", Density));
			}
			if (Contrast != 0) {
				builder.Append(delim);
				builder.Append(string.Format("{0}T", Contrast));
			}
			return builder.ToString();
		}

		public AdjustValuesEventArgs Copy() {
			return new AdjustValuesEventArgs(this.Increment) {
				Blue = this.Blue,
				Density = this.Density,
				Green = this.Green,
				Hold = this.Hold,
				Red = this.Red,
				Contrast = this.Contrast,
				Reset = this.Reset
			};
		}
	}
}
