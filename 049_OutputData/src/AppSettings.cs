using System;
using OMInterfaces.Enums;

namespace OutputData
{
	/// <summary>
	/// The program-wide settings while the program runs. The program's start fills them from its
	/// own settings, the settings screens change them, and on closing the settings dialog the main
	/// window copies them back and saves them.
	/// </summary>
	public static class AppSettings
	{
		public static string AppVersion { get; set; }
		public static string LabName { get; set; }
		public static string LogoUrl { get; set; }

		/// <summary>
		/// The output type letters the user has chosen to set up (see OutDataMvm.MinilabTypes).
		/// </summary>
		public static string MinilabBrand { get; set; }

		public static string DefaultOutput { get; set; }

		/// <summary>
		/// The folder watched for new orders.
		/// </summary>
		public static string RalrenoFolder { get; set; }

		public static bool AdobeCmm { get; set; }
		public static bool AutoPrint { get; set; }
		public static bool AutoPrintAll { get; set; }
		public static bool AutoPrintOnline { get; set; }
		public static bool AutoPrintPrints { get; set; }
		public static bool? AutoPrintBarcode { get; set; }
		public static bool AutoCloseOrders { get; set; }
		public static bool UseCategories { get; set; }
		public static bool UseBusinessName { get; set; }
		public static bool IsExpanded { get; set; }
		public static bool HideNotFulfilled { get; set; }
		public static bool Hide { get; set; }

		/// <summary>
		/// Set from the registration; gates the Pro features (ICC options, index prints).
		/// </summary>
		public static bool IsPro { get; set; }

		/// <summary>
		/// Set by the settings screens when business names or categories were changed, so the
		/// orders are checked again; the main window clears both before opening the dialog.
		/// </summary>
		public static bool BusinessChanged { get; set; }
		public static bool CategoriesChanged { get; set; }

		public static byte CorrectionMode { get; set; }
		public static int LowResWarning { get; set; }
		public static int ShowDays { get; set; }

		/// <summary>
		/// Image sorting bits (SortFile, SortDate, SortNewest, SortReverse).
		/// </summary>
		public static MinilabOption MinilabOption { get; set; }

		public static Guid WebId { get; set; }

		/// <summary>
		/// Whether the outputs page shows the index print, quick server and ICC option boxes.
		/// </summary>
		public static bool IndexprintsVisible { get; set; }
		public static bool QuickServerVisible { get; set; }
		public static bool ShowIcc { get; set; }
	}
}
