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
		public bool IsSet {
			get {
				// Rotation is not counted, so a rotation-only adjustment reports not set.
				return (Density != 0 || Red != 0 || Green != 0 || Blue != 0 || Contrast != 0);
			}
		}

		/// <summary>
		/// Reset is not copied; the other fields, including Increment, are taken from the source.
		/// </summary>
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
	}
}
