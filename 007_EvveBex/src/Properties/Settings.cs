/*
 * Each property reads and writes one value of the ApplicationSettingsBase store through the string
 * indexer, keyed by the property's own name and cast back to the property's type; until a value is
 * stored, the DefaultSettingValue text, converted to that type, is returned. Everyone shares the
 * single Default instance. FillAppSettings pushes a subset of these values into the static
 * OutputData.AppSettings, so it must run before anything reads AppSettings; DSettings calls it in
 * its constructor, before InitializeComponent. Changed values stay in memory until Save is called
 * on the instance.
 */
using System.Configuration;
using OMInterfaces.Enums;
using OutputData;

namespace EvveBex.Properties
{
	/// <summary>
	/// The program's user settings (user.config under the user's local application data), read and
	/// written as Settings.Default.X. Every setting is user-scoped.
	/// </summary>
	public sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized makes property access on this instance lock, and returns that same
		/// instance, so the cast back to Settings holds; the static readonly field is created once
		/// and never replaced.
		/// </summary>
		private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

		/// <summary>
		/// Every caller gets the same shared instance, so a value set in one place is seen
		/// everywhere.
		/// </summary>
		public static Settings Default => DefaultInstance;

		/// <summary>
		/// Copies the settings into OutputData.AppSettings, which the settings screens show and
		/// change; MainWindow copies them back when the settings dialog closes. AppVersion, WebId and
		/// IsPro are not settings: the main window and the activation set them.
		/// </summary>
		public void FillAppSettings()
		{
			// Only these values are copied. The folder, CD, language, window placement, sort and
			// activation settings stay here alone.
			AppSettings.LabName = LabName;
			AppSettings.LogoUrl = LogoUrl;
			AppSettings.MinilabBrand = MinilabBrand;
			AppSettings.DefaultOutput = DefaultOutput;
			AppSettings.RalrenoFolder = RalrenoFolder;
			// The name changes case on the way across: AdobeCMM here, AdobeCmm in AppSettings.
			AppSettings.AdobeCmm = AdobeCMM;
			AppSettings.AutoPrint = AutoPrint;
			AppSettings.AutoPrintAll = AutoPrintAll;
			AppSettings.AutoPrintOnline = AutoPrintOnline;
			AppSettings.AutoPrintPrints = AutoPrintPrints;
			// The byte becomes a flag: 0 gives false, and any other value, such as 1 or 255, gives
			// true.
			AppSettings.AutoPrintBarcode = AutoprintBarcode > 0;
			AppSettings.AutoCloseOrders = AutoCloseOrders;
			AppSettings.UseCategories = UseCategories;
			AppSettings.UseBusinessName = UseBusinessName;
			AppSettings.IsExpanded = IsExpanded;
			AppSettings.HideNotFulfilled = HideNotFulfilled;
			AppSettings.Hide = Hide;
			// The stored step (3 by default) goes across under the name CorrectionMode.
			AppSettings.CorrectionMode = CorrIncrement;
			AppSettings.LowResWarning = LowResWarning;
			AppSettings.ShowDays = ShowDays;
			// Casting an int to an enum never throws, so any stored number becomes a
			// MinilabOption; the default 0 gives the enum's zero value.
			AppSettings.MinilabOption = (MinilabOption)SortImages;
		}

		/// <summary>
		/// Settings.Upgrade() runs while this is true (MainWindow.UpgradeProperties).
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool FirstRun
		{
			// The key must match the setting's name exactly, because the base indexer looks
			// settings up by that name. The cast unboxes, so it must name the exact stored type.
			get => (bool)this["FirstRun"];
			set => this["FirstRun"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string MainWindowPlacement
		{
			get => (string)this["MainWindowPlacement"];
			set => this["MainWindowPlacement"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string PreviewWindowPlacement
		{
			get => (string)this["PreviewWindowPlacement"];
			set => this["PreviewWindowPlacement"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string UserName
		{
			get => (string)this["UserName"];
			set => this["UserName"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string Key
		{
			get => (string)this["Key"];
			set => this["Key"] = value;
		}

		/// <summary>
		/// Parsed with Guid.TryParse; empty until a web activation gives one.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string WebGuid
		{
			get => (string)this["WebGuid"];
			set => this["WebGuid"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool UserUsed
		{
			get => (bool)this["UserUsed"];
			set => this["UserUsed"] = value;
		}

		/// <summary>
		/// MinValue or MaxValue means no expiry.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("0001-01-01T00:00:00")]
		public System.DateTime Expiry
		{
			// The default 0001-01-01T00:00:00 equals DateTime.MinValue, so a fresh install reads
			// as having no expiry.
			get => (System.DateTime)this["Expiry"];
			set => this["Expiry"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("0001-01-01T00:00:00")]
		public System.DateTime LastDate
		{
			// Like Expiry, this starts at DateTime.MinValue until a date is written.
			get => (System.DateTime)this["LastDate"];
			set => this["LastDate"] = value;
		}

		/// <summary>
		/// The activation option (0 Standard, 1 Pro); written to the settings backup.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int Type
		{
			// Stored as an int, so the setter accepts values other than 0 and 1 as well.
			get => (int)this["Type"];
			set => this["Type"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string LabName
		{
			get => (string)this["LabName"];
			set => this["LabName"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string LogoUrl
		{
			get => (string)this["LogoUrl"];
			set => this["LogoUrl"] = value;
		}

		/// <summary>
		/// The output type letters chosen in the settings (OutDataMvm.MinilabTypes).
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string MinilabBrand
		{
			get => (string)this["MinilabBrand"];
			set => this["MinilabBrand"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string DefaultOutput
		{
			get => (string)this["DefaultOutput"];
			set => this["DefaultOutput"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string YMLLanguage
		{
			get => (string)this["YMLLanguage"];
			set => this["YMLLanguage"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string JobImageFolder
		{
			get => (string)this["JobImageFolder"];
			set => this["JobImageFolder"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string PicProTempFolder
		{
			get => (string)this["PicProTempFolder"];
			set => this["PicProTempFolder"] = value;
		}

		/// <summary>
		/// The watched order folder.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string RalrenoFolder
		{
			get => (string)this["RalrenoFolder"];
			set => this["RalrenoFolder"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string BackupFolder
		{
			get => (string)this["BackupFolder"];
			set => this["BackupFolder"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string CdFolder
		{
			get => (string)this["CdFolder"];
			set => this["CdFolder"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string CdImgBurnPath
		{
			get => (string)this["CdImgBurnPath"];
			set => this["CdImgBurnPath"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string CdWriter
		{
			get => (string)this["CdWriter"];
			set => this["CdWriter"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool CdUseImgBurn
		{
			get => (bool)this["CdUseImgBurn"];
			set => this["CdUseImgBurn"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool CdEject
		{
			// This is the only CD setting whose default is true; the others start false or empty.
			get => (bool)this["CdEject"];
			set => this["CdEject"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool AdobeCMM
		{
			get => (bool)this["AdobeCMM"];
			set => this["AdobeCMM"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool AutoPrint
		{
			get => (bool)this["AutoPrint"];
			set => this["AutoPrint"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool AutoPrintAll
		{
			get => (bool)this["AutoPrintAll"];
			set => this["AutoPrintAll"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool AutoPrintPrints
		{
			get => (bool)this["AutoPrintPrints"];
			set => this["AutoPrintPrints"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool AutoPrintOnline
		{
			get => (bool)this["AutoPrintOnline"];
			set => this["AutoPrintOnline"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool AutoCloseOrders
		{
			get => (bool)this["AutoCloseOrders"];
			set => this["AutoCloseOrders"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool UseCategories
		{
			get => (bool)this["UseCategories"];
			set => this["UseCategories"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool UseBusinessName
		{
			get => (bool)this["UseBusinessName"];
			set => this["UseBusinessName"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool IsExpanded
		{
			get => (bool)this["IsExpanded"];
			set => this["IsExpanded"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool HideNotFulfilled
		{
			get => (bool)this["HideNotFulfilled"];
			set => this["HideNotFulfilled"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool Hide
		{
			get => (bool)this["Hide"];
			set => this["Hide"] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool SortOrdersAscending
		{
			// Its default of False means a fresh install does not sort ascending.
			get => (bool)this["SortOrdersAscending"];
			set => this["SortOrdersAscending"] = value;
		}

		/// <summary>
		/// 0 no, otherwise print the order found by a barcode on Enter.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public byte AutoprintBarcode
		{
			// The value is stored as a byte, so the getter casts to byte; casting to int here
			// would fail at unboxing. The default text "0" is converted to a byte.
			get => (byte)this["AutoprintBarcode"];
			set => this["AutoprintBarcode"] = value;
		}

		/// <summary>
		/// The colour correction step: 3, 6 or 9 (ImageInterfaces.CorrectionMode).
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("3")]
		public byte CorrIncrement
		{
			// Like AutoprintBarcode, this is unboxed as a byte; the default of 3 is one of the
			// three allowed steps.
			get => (byte)this["CorrIncrement"];
			set => this["CorrIncrement"] = value;
		}

		/// <summary>
		/// Images below this many ppi for their print size are flagged.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("150")]
		public int LowResWarning
		{
			// With the default of 150, an image printed at 6 inches needs at least 900 pixels on
			// that side to pass.
			get => (int)this["LowResWarning"];
			set => this["LowResWarning"] = value;
		}

		/// <summary>
		/// Days of order folders loaded; must be above 0.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("7")]
		public int ShowDays
		{
			// The default of 7 meets the above-0 rule. The setter stores whatever int it is given.
			get => (int)this["ShowDays"];
			set => this["ShowDays"] = value;
		}

		/// <summary>
		/// The image sorting bits, (int)OMInterfaces.Enums.MinilabOption.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int SortImages
		{
			get => (int)this["SortImages"];
			// The default 0 has no sorting bits set.
			set => this["SortImages"] = value;
		}

		/// <summary>
		/// "OrderNumber", any other value sorts by "OrderDate".
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("OrderNumber")]
		public string SortOrdersName
		{
			// The default names the order number, so a fresh install sorts by it.
			get => (string)this["SortOrdersName"];
			set => this["SortOrdersName"] = value;
		}
	}
}
