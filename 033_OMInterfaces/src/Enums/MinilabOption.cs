/*
 * Bit flags packed into one minilab option value. Each primary name is a distinct power of two, so
 * options combine with a bitwise or and are tested with a mask. Bits 0x800 and 0x20000 have no
 * name.
 */
using System;

namespace OMInterfaces.Enums
	{
	[Flags]
	public enum MinilabOption
		{
		None = 0,
		forceqty = 1,
		invert = 2,
		PageSetting = 4,
		SortFile = 8,
		SortDate = 16,
		SortReverse = 32,
		SplitJobs = 0x40,
		VerifyPrinted = 0x80,
		TriggerTxt = 0x100,
		SortEnable = 0x200,
		Tiff = 0x400,
		AutoCorrectOff = 0x1000,
		AutoCorrectOn = 0x2000,
		BorderlessPrint = 0x4000,
		CropWithFlexbit = 0x8000,
		DuplexPrinter = 0x10000,
		PdfAddRef = 0x40000,
		PdfBarcode = 0x80000,
		PdfBarcodeText = 0x100000,
		PdfShowNumPages = 0x200000,
		QuickServer = 0x400000,
		RelativeOutputPath = 0x800000,
		ReleaseMode = 0x1000000,
		SortNewest = 0x2000000,
		UseOrder = 0x4000000,
		UseSurface = 0x8000000,
		collate = 0x10000000,
		// Names the setup screens and the readers use for the same bits.
		dakispage = PageSetting,
		SortOldest = SortDate,
		ReverseOrder = SortReverse,
		UseOrdering = SortEnable,
		DPOF_VERIFY_PRINTED = VerifyPrinted,
		EnableHotFolderTrigger = TriggerTxt,
		Trigger_txt_file_for_orders_completed = TriggerTxt,
		EnableTIFF = Tiff,
		Hotfolder_enable_trim = CropWithFlexbit,
		MergeFiles = SplitJobs,
		/// <summary>
		/// AllMediaCodes, EnableHotFolderTrigger and Trigger_txt_file_for_orders_completed all
		/// resolve to the TriggerTxt bit, so setting one sets them all.
		/// </summary>
		AllMediaCodes = TriggerTxt,
		}
	}
