using System.ComponentModel;
using System.Runtime.CompilerServices;
using OMInterfaces.Enums;

namespace OutputData
{
	/// <summary>
	/// View data of the main settings page. Every property reads and writes OutputData.AppSettings,
	/// so the values are shared with the rest of the program; TriggerUpdate refreshes the bindings
	/// after AppSettings was changed elsewhere.
	/// </summary>
	public class MainSettingsViewData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Tells every binding to read its value again.
		/// </summary>
		public void TriggerUpdate()
		{
			OnPropertyChanged(null);
		}

		/// <summary>
		/// Lets the user pick the order folder; a cancelled dialog leaves it as it was.
		/// </summary>
		public void SetRalrenoFolder()
		{
			using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
			{
				dialog.Description = "Select the order folder";
				dialog.ShowNewFolderButton = false;
				dialog.SelectedPath = RalrenoFolder ?? string.Empty;
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					RalrenoFolder = dialog.SelectedPath;
			}
		}

		public string RalrenoFolder
		{
			get => AppSettings.RalrenoFolder;
			set
			{
				if (value == AppSettings.RalrenoFolder) return;
				AppSettings.RalrenoFolder = value;
				OnPropertyChanged();
			}
		}

		public string LabName
		{
			get => AppSettings.LabName;
			set
			{
				if (value == AppSettings.LabName) return;
				AppSettings.LabName = value;
				OnPropertyChanged();
			}
		}

		public string LogoUrl
		{
			get => AppSettings.LogoUrl;
			set
			{
				if (value == AppSettings.LogoUrl) return;
				AppSettings.LogoUrl = value;
				OnPropertyChanged();
			}
		}

		public string DefaultOutput
		{
			get => AppSettings.DefaultOutput;
			set
			{
				if (value == AppSettings.DefaultOutput) return;
				AppSettings.DefaultOutput = value;
				OnPropertyChanged();
			}
		}

		public bool AutoPrint
		{
			get => AppSettings.AutoPrint;
			set
			{
				if (value == AppSettings.AutoPrint) return;
				AppSettings.AutoPrint = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Auto print every new order, not only the kinds chosen below.
		/// </summary>
		public bool AutoPrintAll
		{
			get => AppSettings.AutoPrintAll;
			set
			{
				if (value == AppSettings.AutoPrintAll) return;
				AppSettings.AutoPrintAll = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(AutoPrintSelected));
			}
		}

		/// <summary>
		/// The other choice of AutoPrintAll (auto print selected kinds of orders only).
		/// </summary>
		public bool AutoPrintSelected
		{
			get => !AutoPrintAll;
			set => AutoPrintAll = !value;
		}

		public bool AutoPrintPrints
		{
			get => AppSettings.AutoPrintPrints;
			set
			{
				if (value == AppSettings.AutoPrintPrints) return;
				AppSettings.AutoPrintPrints = value;
				OnPropertyChanged();
			}
		}

		public bool AutoPrintOnline
		{
			get => AppSettings.AutoPrintOnline;
			set
			{
				if (value == AppSettings.AutoPrintOnline) return;
				AppSettings.AutoPrintOnline = value;
				OnPropertyChanged();
			}
		}

		public bool? AutoPrintBarcode
		{
			get => AppSettings.AutoPrintBarcode;
			set
			{
				if (value == AppSettings.AutoPrintBarcode) return;
				AppSettings.AutoPrintBarcode = value;
				OnPropertyChanged();
			}
		}

		public bool AutoCloseOrders
		{
			get => AppSettings.AutoCloseOrders;
			set
			{
				if (value == AppSettings.AutoCloseOrders) return;
				AppSettings.AutoCloseOrders = value;
				OnPropertyChanged();
			}
		}

		public bool UseCategories
		{
			get => AppSettings.UseCategories;
			set
			{
				if (value == AppSettings.UseCategories) return;
				AppSettings.UseCategories = value;
				OnPropertyChanged();
			}
		}

		public bool UseBusinessName
		{
			get => AppSettings.UseBusinessName;
			set
			{
				if (value == AppSettings.UseBusinessName) return;
				AppSettings.UseBusinessName = value;
				OnPropertyChanged();
			}
		}

		public bool IsExpanded
		{
			get => AppSettings.IsExpanded;
			set
			{
				if (value == AppSettings.IsExpanded) return;
				AppSettings.IsExpanded = value;
				OnPropertyChanged();
			}
		}

		public bool HideNotFulfilled
		{
			get => AppSettings.HideNotFulfilled;
			set
			{
				if (value == AppSettings.HideNotFulfilled) return;
				AppSettings.HideNotFulfilled = value;
				OnPropertyChanged();
			}
		}

		public bool Hide
		{
			get => AppSettings.Hide;
			set
			{
				if (value == AppSettings.Hide) return;
				AppSettings.Hide = value;
				OnPropertyChanged();
			}
		}

		public bool AdobeCmm
		{
			get => AppSettings.AdobeCmm;
			set
			{
				if (value == AppSettings.AdobeCmm) return;
				AppSettings.AdobeCmm = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// How many days of order folders are loaded.
		/// </summary>
		public int ShowDays
		{
			get => AppSettings.ShowDays;
			set
			{
				if (value == AppSettings.ShowDays) return;
				AppSettings.ShowDays = value;
				OnPropertyChanged();
			}
		}

		public int LowResWarning
		{
			get => AppSettings.LowResWarning;
			set
			{
				if (value == AppSettings.LowResWarning) return;
				AppSettings.LowResWarning = value;
				OnPropertyChanged();
			}
		}

		public byte CorrectionMode
		{
			get => AppSettings.CorrectionMode;
			set
			{
				if (value == AppSettings.CorrectionMode) return;
				AppSettings.CorrectionMode = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The sort key part of AppSettings.MinilabOption (file name, date taken, newest); the
		/// enum values are the option bits.
		/// </summary>
		public ImageSortingDate SortingDate
		{
			get => (ImageSortingDate)(AppSettings.MinilabOption & SortKeyBits);
			set
			{
				if (value == SortingDate) return;
				AppSettings.MinilabOption = (AppSettings.MinilabOption & ~SortKeyBits) | ((MinilabOption)value & SortKeyBits);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The direction part of AppSettings.MinilabOption (the SortReverse bit).
		/// </summary>
		public ImageSortingDirection SortingDirection
		{
			get => (ImageSortingDirection)(AppSettings.MinilabOption & MinilabOption.SortReverse);
			set
			{
				if (value == SortingDirection) return;
				AppSettings.MinilabOption = (AppSettings.MinilabOption & ~MinilabOption.SortReverse) | ((MinilabOption)value & MinilabOption.SortReverse);
				OnPropertyChanged();
			}
		}

		private const MinilabOption SortKeyBits = MinilabOption.SortFile | MinilabOption.SortDate | MinilabOption.SortNewest;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
