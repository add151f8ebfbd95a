namespace OMInterfaces.Enums
	{
	public enum FileFormat
		{
		/// <summary>
		/// Missing is 0, so an unset FileFormat reads as Missing.
		/// </summary>
		Missing = 0,
		Invalid = 1,
		Image = 2,
		Pdf = 3,
		Ai = 4,
		Other = 5,
		Broken = 6,
		// The names the outputs read the formats by: Image is a JPEG, Other any other image file.
		Normal = Image,
		Jpg = Image,
		Jpeg = Image,
		Tiff = Other,
		}
	}
