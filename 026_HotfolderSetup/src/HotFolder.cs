/*
 * Holds the hot folder settings of one minilab for data binding and writes each edit to storage.
 * The constructor subscribes to the shared nameSetting event, and a "Z" event for another minilab
 * id loads every stored setting into the fields through SetMinilabSettings. Each setter asks
 * _hotFolderData or _minilab to save the value under MinilabName. It keeps the value only if that
 * call returns true, then raises PropertyChanged either way so bound controls re-read the real
 * value. Setters use whichever MinilabName the last load set, which is null until a load succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using IMinilab = OMInterfaces.MinilabInterfaces.IMinilab;

namespace HotfolderSetup
{
    public class HotFolder : INotifyPropertyChanged
    {
        /// <summary>
        /// Flags values can combine; for example 3 means both Option and FileName.
        /// </summary>
        [Flags]
        private enum Option
        {
            None = 0,
            Option = 1,
            FileName = 2,
        }

        private readonly IHotFolder _hotFolderData;
        /// <summary>
        /// Null means not yet loaded or set; getters turn null into false, except AddCustomer and
        /// AddOrderOptions, which turn it into true.
        /// </summary>
        private bool? _isCompatible;
        private Dictionary<HotFolderOptions.FolderFile, string> _selectItems;
        private Dictionary<HotFolderOptions.FolderFileQty, string> _selectItemsQty;
        private HotFolderOptions.FolderFile _selectedOrderNumber;
        private HotFolderOptions.FolderFile _selectedProduct;
        private HotFolderOptions.FolderFileQty _selectedQuantity;
        private bool? _addCustomer;
        /// <summary>
        /// Crop, TriggerTxt and MaxImageSize are saved through this object rather than
        /// _hotFolderData.
        /// </summary>
        private readonly IMinilab _minilab = new MinilabData();
        private bool _triggerTxt;
        private bool? _addOrderOptions;
        private short? _dpi;
        private bool? _crop;

        public event PropertyChangedEventHandler PropertyChanged;

        public HotFolder()
        {
            _hotFolderData = new HotFolderData();
            // Subscribing here lets the instance load settings whenever any sender publishes a
            // minilab selection.
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Events for any other minilab type are ignored, so the current settings stay as they
            // are.
            if (val.MinilabType != "Z")
            {
                return;
            }
            //Must not do the same minilabid twice
            if (val.MinilabId != MinilabId)
            {
                SetMinilabSettings(val.MinilabId);
            }
        }

        /// <summary>
        /// Returns false and leaves every field unchanged when no settings exist for the id.
        /// </summary>
        private bool SetMinilabSettings(Guid minilabId)
        {
			var allSettings = _hotFolderData.HotFolderAllSettings(minilabId);
			if (allSettings == null)
			{
				return false;
			}
	        // MinilabName must be assigned before AddCustomer, AddOrderOptions and IsCompatible
	        // are set, because those setters save under MinilabName when the value differs.
	        MinilabName = allSettings.MinilabName;
	        MinilabId = minilabId;
	        // Assigning backing fields directly loads these values without writing them back to
	        // storage.
	        _selectedOrderNumber = allSettings.OrderNumber;
	        _selectedProduct = allSettings.Product;
	        _selectedQuantity = allSettings.Quantity;
	        _maxImageSize = allSettings.MaxImageSize;
	        // If the save inside this setter fails, the field keeps the previous minilab's value.
	        AddCustomer = allSettings.AddCustomer;
	        AddOrderOptions = allSettings.AddOrderOptions;
	        IsCompatible = allSettings.AlphaNumeric;
	        _triggerTxt = allSettings.Trigger;
	        _dpi = allSettings.Dpi;
	        _crop = allSettings.Crop;

            // A null property name tells binding clients that every property has changed, so one
            // call refreshes the whole view.
            Notify(null);
            return true;
        }

        private Guid MinilabId { get; set; }
        private string MinilabName { get; set; }

        public bool Crop
        {
            get
            {
                return _crop == true;
            }
            set
            {
                // When _crop is null, comparing with false is not equal, so the first false still
                // calls RemoveOption and stores false.
                if (_crop == value)
                {
                    return;
                }
                if (value)
                {
                    if (_minilab.SetOption(MinilabName, MinilabOption.Hotfolder_enable_trim))
                    {
                        _crop = true;
                    }
                }
                else if (_minilab.RemoveOption(MinilabName, MinilabOption.Hotfolder_enable_trim))
                {
                    _crop = false;
                }
                // Raised even when storage rejected the change, so a checkbox the user toggled
                // snaps back to the stored value.
                Notify("Crop");
            }
        }

        public short? Dpi
        {
            get { return _dpi; }
            set
            {
                if (_dpi == value)
                {
                    return;
                }
                // A null value is passed on to SaveDpi unchanged, so clearing the DPI also goes
                // through storage.
                if (_hotFolderData.SaveDpi(MinilabName, value))
                {
                    _dpi = value;
                }
                Notify("Dpi");
            }
        }

        public bool IsCompatible
        {
            get
            {
                return _isCompatible == true;
            }
            set
            {
                if (_isCompatible == value)
                {
                    return;
                }

                // The boolean is saved under the option key "a"; the other setters use their own
                // single-letter keys.
                if (_hotFolderData.SaveOption(MinilabName, "a", value))
                {
                    _isCompatible = value;
                }
                Notify("IsCompatible");
            }
        }

        public Dictionary<HotFolderOptions.FolderFile, string> SelectItems
        {
            get
            {
                // Built on first read and then reused, so every read returns the same dictionary
                // that maps each choice to its display text.
                if (_selectItems == null)
                {
                    _selectItems = new Dictionary<HotFolderOptions.FolderFile, string>
                                   {
                                       {HotFolderOptions.FolderFile.None, "None"},
                                       {HotFolderOptions.FolderFile.Folder, "Folder"},
                                       {HotFolderOptions.FolderFile.FileName, "Filename"}
                                   };
                }
                return _selectItems;
            }
        }

        public Dictionary<HotFolderOptions.FolderFileQty, string> SelectItemsQty
        {
            get
            {
                if (_selectItemsQty == null)
                {
                    // Same as SelectItems, with one more choice, Multiple, which only the quantity
                    // setting offers.
                    _selectItemsQty = new Dictionary<HotFolderOptions.FolderFileQty, string>
                                   {
                                       {HotFolderOptions.FolderFileQty.None, "None"},
                                       {HotFolderOptions.FolderFileQty.Folder, "Folder"},
                                       {HotFolderOptions.FolderFileQty.FileName, "Filename"},
                                       {HotFolderOptions.FolderFileQty.Multiple, "Multiple"}
                                   };
                }
                return _selectItemsQty;
            }
        }

        public HotFolderOptions.FolderFile SelectedOrderNumber
        {
            get { return _selectedOrderNumber; }
            set
            {
                if (_selectedOrderNumber == value) return;
                // The enum is saved as its byte value.
                if (_hotFolderData.SaveOption(MinilabName, "n", (byte)value))
                {
                    _selectedOrderNumber = value;
                }
                Notify("SelectedOrderNumber");
                // CustomerEnabled is derived from this property, so it is notified too and
                // dependent controls update.
                Notify("CustomerEnabled");
            }
        }

        public HotFolderOptions.FolderFile SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                if (_selectedProduct == value) return;
                if (_hotFolderData.SaveOption(MinilabName, "p", (byte)value))
                {
                    _selectedProduct = value;
                }
                Notify("SelectedProduct");
                // OrderOptionsEnabled depends on SelectedProduct, so its binding is refreshed
                // here.
                Notify("OrderOptionsEnabled");
            }
        }

        public HotFolderOptions.FolderFileQty SelectedQuantity
        {
            get { return _selectedQuantity; }
            set
            {
                if (_selectedQuantity == value) return;
                if (_hotFolderData.SaveOption(MinilabName, "q", (byte)value))
                {
                    _selectedQuantity = value;
                }
                Notify("SelectedQuantity");
            }
        }

        public bool AddCustomer
        {
            get
            {
                // Reading fills a null field with true, so a later set to true then matches and
                // returns without saving.
                if (_addCustomer == null)
                {
                    _addCustomer = true;
                }
                return _addCustomer.Value;
            }
            set
            {
                if (_addCustomer == value)
                {
                    return;
                }
                if (_hotFolderData.SaveOption(MinilabName, "c", value))
                {
                    _addCustomer = value;
                }
                Notify("AddCustomer");
            }
        }

        /// <summary>
        /// Customer data can be added only when the order number comes from a folder or file name.
        /// </summary>
        public bool CustomerEnabled => SelectedOrderNumber != HotFolderOptions.FolderFile.None;

	    public bool TriggerTxt
        {
            get { return _triggerTxt; }
            set
            {
                if (value == _triggerTxt)
                {
                    return;
                }
                // Turning the trigger on adds the option for this minilab and turning it off
                // removes it; the field follows only if that call succeeds.
                if (value)
                {
                    if (_minilab.SetOption(MinilabName, MinilabOption.Trigger_txt_file_for_orders_completed))
                    {
                        _triggerTxt = true;
                    }
                }
                else if (_minilab.RemoveOption(MinilabName, MinilabOption.Trigger_txt_file_for_orders_completed))
                {
                    _triggerTxt = false;
                }
                Notify("TriggerTxt");
            }
        }

        public bool AddOrderOptions
        {
            get
            {
                if (_addOrderOptions == null)
                {
                    // Defaults to true in the same way as AddCustomer.
                    _addOrderOptions = true;
                }
                return _addOrderOptions.Value;
            }
            set
            {
                if (_addOrderOptions == value)
                {
                    return;
                }
                if (_hotFolderData.SaveOption(MinilabName, "o", value))
                {
                    _addOrderOptions = value;
                }
                Notify("AddOrderOptions");
            }
        }

        /// <summary>
        /// True whenever the product source is Folder or FileName.
        /// </summary>
        public bool OrderOptionsEnabled => SelectedProduct != HotFolderOptions.FolderFile.None;

	    private double? _maxImageSize;

        public double? MaxImageSize
        {
            get { return _maxImageSize; }
            set
            {
                if (value == _maxImageSize)
                {
                    return;
                }
                // Null is passed through as well, so clearing the limit also goes through storage.
                if (_minilab.SetMaxFileSize(MinilabName, value))
                {
                    _maxImageSize = value;
                }
                Notify("MaxImageSize");
            }
        }

        private void Notify(string property)
        {
            // With no subscribers the event is null, and this check avoids invoking it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
