using System;

namespace OMInterfaces.Enums
	{
	/// <summary>
	/// Bit flags. SortFile, SortDate and SortReverse share values with the image sorting enums.
	/// </summary>
	[Flags]
	public enum MinilabOption
		{
		None = 0,
		Option1 = 1,
		Option2 = 2,
		PageSetting = 4,
		SortFile = 8,
		SortDate = 16,
		SortReverse = 32,
		SplitJobs = 0x40,
		VerifyPrinted = 0x80,
		TriggerTxt = 0x100,
		SortEnable = 0x200,
		Tiff = 0x400,
		}
	}
