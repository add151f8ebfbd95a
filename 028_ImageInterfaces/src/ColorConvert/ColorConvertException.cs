/*
 * Exception type for colour conversion failures, serializable, with the three standard
 * constructors.
 */
using System;

namespace ImageInterfaces.ColorConvert {
	[Serializable]
	public class ColorConvertException : Exception {
		public ColorConvertException() { }
		public ColorConvertException(string message) : base(message) { }
		public ColorConvertException(string message, Exception inner) : base(message, inner) { }
	}
}
