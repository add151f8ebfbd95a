namespace ImageInterfaces.ColorConvert {
	/// <summary>
	/// Result codes for image loading, with Good meaning success.
	/// </summary>
	public enum ImageEnum {
		Good, NoImage, PdfImage, Instant, ImageColorError, Error, NotFound, Locked, Ignore, Cancelled, Invalid, NoImageSize, Busy
	}
}
