namespace OMInterfaces.Enums
	{
	/// <summary>
	/// Values equal MinilabOption.SortFile, SortDate and SortNewest, so a cast between them keeps the meaning.
	/// </summary>
	public enum ImageSortingDate
		{
		None = 0,
		SortFile = 8,
		SortDate = 16,
		SortNewest = 0x2000000,
		SortFileOrder = SortFile,
		SortOldest = SortDate,
		CreationDate = SortDate
		}
	}
