namespace ImageInterfaces.ColorConvert {
	/// <summary>
	/// Result codes for image loading, with OK meaning success.
	/// </summary>
	public enum ImageEnum {
		OK, NonImage, PdfImage, Instant, CorruptProfile, Error, Missing, IoError, Ignore, Cancelled
	}
}
