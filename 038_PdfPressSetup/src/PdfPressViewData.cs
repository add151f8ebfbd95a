/*
 * Holds one minilab's PdfPress output settings for data binding and writes every edit straight to
 * storage through the IPdfPressData object. Nothing is loaded until a shared output-name event
 * names a type "B" minilab. SetMinilabSettings then reads the stored row, the backprint list and
 * the hot-folder names into the backing fields and raises a change for every property. Each setter
 * saves first and updates its field only when the save succeeds, then raises PropertyChanged so a
 * bound control shows the kept value again. Bleed and margin are decimals in the selected unit and
 * are converted when the unit changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace PdfPressSetup
{
	public class PdfPressViewData : INotifyPropertyChanged
	{
		private IHotFolder _hotFolderData;
		private readonly IPdfPressData pdfPressData;
		private PdfPressStoredData _pdfPressStoredData;
		private string _secUser;
		private string _secOwner;
		private bool? _folders;
		private bool? _cropBox;
		private string _selectedUnit;
		private decimal? _bleed;
		private bool? _imageIncludesBleed;
		private decimal? _margin;
		private bool? _cropMarks;
		private bool? _collate;
		private List<BackprintSetting> _backprints;
		private Guid? _selectedBackPrint;
		private KeyValuePair<Guid, string>? _selectedHotFolderName;
		private bool _isEdgePrintEnabled;
		private bool _isBleedEnabled;

		/// <summary>
		/// Ignores events for other minilab types and for the minilab already loaded, so repeated
		/// announcements of the same name do not reload the settings.
		/// </summary>
		private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
		{
			if (val.MinilabType != "B")
				return;
			if (val.Name == MinilabName)
				return;
			await SetMinilabSettings(val.Name);
		}

		/// <summary>
		/// Starts in millimetres with a zero margin, and MinilabName stays null until the first
		/// matching event; the static event keeps a reference to this instance through the handler.
		/// </summary>
		public PdfPressViewData()
		{
			pdfPressData = new PdfPressData();
			_selectedUnit = "mm";
			_margin = 0;
			_hotFolderData = new HotFolderData();
			OutputNameShare.nameSetting += OutputNameShare_nameSetting;
		}

		/// <summary>
		/// When no stored data exists for the name, the fields and MinilabName keep their previous
		/// values, yet all bindings are still refreshed; the result is true whenever any minilab
		/// name is set, including an earlier one.
		/// </summary>
		private async Task<bool> SetMinilabSettings(string minilabName)
		{
			_pdfPressStoredData = pdfPressData.PdfPressAllSettings(minilabName);
			if (_pdfPressStoredData != null)
			{
				// Stored Bleed and Slug are cast to decimal, and null stays null so the formatted
				// text comes out empty.
				_bleed = _pdfPressStoredData.Bleed == null ? (decimal?) null : (decimal) _pdfPressStoredData.Bleed;
				_margin = _pdfPressStoredData.Slug == null ? (decimal?) null : (decimal) _pdfPressStoredData.Slug;
				_selectedUnit = _pdfPressStoredData.Unit;
				_imageIncludesBleed = _pdfPressStoredData.AddBleed;
				_cropMarks = _pdfPressStoredData.CropMarks;
				_cropBox = _pdfPressStoredData.CropBox;
				_folders = _pdfPressStoredData.Folders;
				_secOwner = _pdfPressStoredData.SecurityOwner;
				_secUser = _pdfPressStoredData.SecurityUser;
				_selectedBackPrint = _pdfPressStoredData.SelectedBackprintId;
				_collate = _pdfPressStoredData.Collate;
				var hotFolderMinilabId = _pdfPressStoredData.HotFolderMinilabId;
				MinilabName = minilabName;
				_backprints = await ((IBackprintsSetData) new BackPrints()).GetBackprints();
				HotFolderNames = _hotFolderData.HotFolderDictionary();
				// An empty or missing id means no selection; if no key matches, FirstOrDefault
				// yields a pair with an empty Guid and null name rather than null.
				if (hotFolderMinilabId == Guid.Empty || hotFolderMinilabId == null)
					_selectedHotFolderName = null;
				else
				{
					_selectedHotFolderName = HotFolderNames.FirstOrDefault(p => p.Key == hotFolderMinilabId);
				}
			}

			// A null property name tells WPF bindings that every property on this object changed.
			Notify(null);
			return MinilabName != null;
		}

		private string MinilabName{ get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		private void Notify(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		/// <summary>
		/// Reloads the names only after a minilab has been loaded, and leaves the current selection
		/// as it was.
		/// </summary>
		public void UpdateHotFolders()
		{
			if (MinilabName == null)
				return;
			HotFolderNames = _hotFolderData.HotFolderDictionary();
			Notify("HotFolderNames");
		}

		/// <summary>
		/// Each read returns a new array of the three unit codes that CheckUnits and ConvertUnit
		/// handle.
		/// </summary>
		public string[] Units
		{
			get { return new[] {"mm", "in", "pt"}; }
		}

		/// <summary>
		/// Bleed and margin are converted from the old unit, so _selectedUnit must change only
		/// after both conversions; the converted values are stored with the new unit. If the save
		/// fails, nothing changes and the notify puts the UI back.
		/// </summary>
		public string SelectedUnit
		{
			get { return _selectedUnit; }
			set
			{
				if (value != _selectedUnit)
				{
					// The unit is saved first; if that fails, neither value is converted and the
					// notification below returns the selector to the old unit.
					if (pdfPressData.SaveOption(MinilabName, "Unit", value))
					{
						if (_bleed != null)
						{
							// _selectedUnit still holds the old unit here, so it is the source: 3
							// mm switched to "in" gives 3 × 0.03937… = 0.11811…, shown as "0.118".
							_bleed = ConvertUnit(_selectedUnit, value, (decimal) _bleed);
							pdfPressData.SaveOption(MinilabName, "Bleed", _bleed);
						}
						Notify("Bleed");
						if (_margin != null)
						{
							_margin = ConvertUnit(_selectedUnit, value, (decimal) _margin);
							pdfPressData.SaveOption(MinilabName, "SlugT", _margin);
						}
						Notify("Margin");
						_selectedUnit = value;
					}

					Notify("SelectedUnit");
				}
			}
		}

		/// <summary>
		/// Rejects negatives and caps by unit: up to 100 for "mm" or "pt", up to 10 for anything
		/// else, so 12 passes in millimetres but fails in inches.
		/// </summary>
		private static bool CheckUnits(string selectedUnit, decimal val)
		{
			if (val < 0)
				return false;

			switch (selectedUnit)
			{
				case "mm":
					if (val > 100) return false;
					break;
				case "pt":
					if (val > 100) return false;
					break;
				default: //"in"
					if (val > 10) return false;
					break;
			}

			return true;
		}

		/// <summary>
		/// Negative input becomes 0; for example 10 mm to pt gives 10 × 2.83464567 = 28.3464567,
		/// and 1 in to mm gives 254 / 10 = 25.4; an unlisted source unit returns the value
		/// unchanged.
		/// </summary>
		private static decimal ConvertUnit(string fromUnit, string toUnit, decimal val)
		{
			if (val < 0)
				return 0;

			switch (fromUnit)
			{
				case "mm" when toUnit == "pt":
					return val * 283464567M / 100000000M;
				case "mm":
					return val * 0.0393700787401575M;
				case "pt" when toUnit == "mm":
					return (val * 352777778M) / 1000000000M;
				case "pt":
					return val * 0.0138888889M;
				case "in" when toUnit == "mm":
					return (val * 254M) / 10M;
				case "in":
					return val * 72M;
				default:
					return val;
			}
		}

		public string Bleed
		{
			get { return $"{_bleed:0.###}"; }
			set
			{
				// Text that does not parse or is out of range clears _bleed without saving, while
				// a failed save keeps the previous value; either way the notify below makes the
				// box show the field.
				if (decimal.TryParse(value, out var val) && CheckUnits(SelectedUnit, val))
				{
					if (pdfPressData.SaveOption(MinilabName, "Bleed", val))
					{
						_bleed = val;
					}
				}
				else
				{
					_bleed = null;
				}

				//If no bleed but Image Includes Bleed is ticked, untick it
				if (!_bleed.HasValue || _bleed.Value == 0)
				{
					// Going through the property saves AddBleed as false when it was set, so the
					// stored flag is cleared along with the bleed.
					ImageIncludesBleed = false;
					Notify("ImageIncludesBleed");
				}

				Notify("Bleed");
				Notify("IsBleedEnabled");
			}
		}

		public bool ImageIncludesBleed
		{
			// A null or never-loaded stored value reads as false.
			get { return _imageIncludesBleed == true; }
			set
			{
				// No notification is raised here; the Bleed setter raises it itself after calling
				// this.
				if (_imageIncludesBleed != value)
				{
					if (pdfPressData.SaveOption(MinilabName, "AddBleed", value))
					{
						_imageIncludesBleed = value;
					}
				}
			}
		}

		public string Margin
		{
			get { return $"{_margin:0.###}"; }
			set
			{
				// Follows the Bleed rules but saves under "SlugT", and no other option is cleared
				// when the margin is empty or zero.
				if (decimal.TryParse(value, out var val) && CheckUnits(SelectedUnit, val))
				{
					if (pdfPressData.SaveOption(MinilabName, "SlugT", val))
					{
						_margin = val;
					}
				}
				else
				{
					_margin = null;
				}

				Notify("Margin");
				Notify("IsEdgePrintEnabled");
			}
		}

		public bool CropMarks
		{
			get { return _cropMarks == true; }
			set
			{
				// The notification is raised even when the save fails, so the bound check box
				// returns to the stored state.
				if (value != _cropMarks)
				{
					if (pdfPressData.SaveOption(MinilabName, "CropMarks", value))
					{
						_cropMarks = value;
					}

					Notify("CropMarks");
				}
			}
		}

		public bool CropBox
		{
			get { return _cropBox == true; }
			set
			{
				if (value != _cropBox)
				{
					if (pdfPressData.SaveOption(MinilabName, "CropBox", value))
					{
						_cropBox = value;
					}

					Notify("CropBox");
				}
			}
		}

		public bool Collate
		{
			get { return _collate == true; }
			set
			{
				if (value != _collate)
				{
					if (pdfPressData.SaveOption(MinilabName, "Collate", value))
					{
						_collate = value;
					}

					Notify("Collate");
				}
			}
		}

		public List<BackprintSetting> Backprints
		{
			get { return _backprints; }
			set
			{
				_backprints = value;
				Notify("Backprints");
			}
		}

		public Guid? SelectedBackPrintID
		{
			get { return _selectedBackPrint; }
			set
			{
				// The field changes only on a successful save, and the notify resyncs the bound
				// selector either way.
				if (value != _selectedBackPrint)
				{
					if (pdfPressData.SaveOption(MinilabName, "BackPrintId", value))
					{
						_selectedBackPrint = value;
					}

					Notify("SelectedBackPrintID");
				}
			}
		}

		public Dictionary<Guid, string> HotFolderNames { get; set; }

		public KeyValuePair<Guid, string>? SelectedHotFolderName
		{
			get { return _selectedHotFolderName; }
			set
			{
				// Equals compares presence and the key/value pair, so re-selecting the same folder
				// does nothing; a null selection is neither saved nor stored, and the notify
				// restores the previous choice.
				if (value.Equals(_selectedHotFolderName))
					return;
				if (value != null)
				{
					if (pdfPressData.SaveOption(MinilabName, "HotFolderName", value))
					{
						_selectedHotFolderName = value;
					}
				}

				Notify("SelectedHotFolderName");
			}
		}

		public class Backprint
		{
			public int ID { get; set; }
			public string Name { get; set; }

			public Backprint(int id, string name)
			{
				ID = id;
				Name = name;
			}
		}

		public bool IsEdgePrintEnabled
		{
			get
			{
				// The getter derives the flag from the margin on each read, replacing whatever the
				// setter stored; a null margin compares as false.
				if (_margin > 0)
					_isEdgePrintEnabled = true;
				else
				{
					_isEdgePrintEnabled = false;
				}

				return _isEdgePrintEnabled;
			}
			set
			{
				if (value != _isEdgePrintEnabled)
				{
					_isEdgePrintEnabled = value;
					Notify("IsEdgePrintEnabled");
				}
			}
		}

		public bool IsBleedEnabled
		{
			get
			{
				// Likewise for bleed: 0.5 gives true, while 0 or null gives false.
				if (_bleed > 0)
				{
					_isBleedEnabled = true;
				}
				else
				{
					_isBleedEnabled = false;
				}

				return _isBleedEnabled;
			}
			set
			{
				if (value != _isBleedEnabled)
				{
					_isBleedEnabled = value;
					Notify("IsBleedEnabled");
				}
			}
		}
	}
}
