namespace OMInterfaces.Enums
	{
	/// <summary>
	/// Values equal MinilabOption.SortFile and SortDate, so a cast between them keeps the meaning.
	/// </summary>
	public enum ImageSortingDate
		{
		None = 0,
		SortFile = 8,
		SortDate = 16
		}
	}
