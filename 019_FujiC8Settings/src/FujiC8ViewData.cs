/*
 * Keeps the editable settings of one minilab for a settings view and writes each change straight
 * to storage. The constructor subscribes to OutputNameShare. When a type "F" minilab other than
 * the current one is announced, SetMinilabSettings loads all of its settings at once into the
 * backing fields and raises a change for every property. Each setter stores only a changed value
 * through the data layer, keeps it only if the store reports success, and notifies either way.
 * MinilabName and MinilabId must be set by that load before the setters can address a minilab.
 */
using OMInterfaces;
using OMInterfaces.Channels;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FujiC8Settings
{
	public class FujiC8ViewData :  INotifyPropertyChanged
	{
		readonly IFujiC8 _fujiC8Data;

		readonly IMinilab minilabDb=new MinilabData();

		Guid MinilabId;

		public FujiC8ViewData()
		{
			_fujiC8Data = new FujiC8Data();
			OutputNameShare.nameSetting += OutputNameShare_nameSetting;
		}

		void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
		{
			// Skipping the current name avoids reloading the minilab already shown.
			if(val.MinilabType == "F" && val.Name != MinilabName)
			{
				this.SetMinilabSettings(val.Name, val.MinilabId);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void Notify(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		void SetMinilabSettings(string minilabName, Guid minilabId)
		{
			string device;
			byte backprint;
			byte fitFill;
			decimal? maxImageSize;
			// The out arguments write straight into _SelectedBackprint, _Device and _Dsc_chk, so
			// those fields change even when the call returns false. The casts and the new name and
			// id are applied only on success.
			if (_fujiC8Data.FujiC8AllSettings(minilabName, out _SelectedBackprint, out _Device,out _Dsc_chk, out backprint, out fitFill, out device, out maxImageSize))
			{
				_Backprint = (C8Backprint)backprint;
				_maxImageSize = (double?)maxImageSize;
				_FitFill = (PageFill)fitFill;
				MinilabName = minilabName;
				MinilabId=minilabId;
			}
			TriggerUpdate();
		}

		public void TriggerUpdate()
		{
            // A null property name tells bindings that every property changed.
            this.Notify(null);
		}

		public string[] C8FitFills => new string[] { "NO RESIZE", "FILLIN", "FITIN" };

		public Dictionary<string, bool> C8BackPrints => new Dictionary<string, bool> { {"FREE",true },{ "FILE", false }, { "NONE",false } };

		string MinilabName { get; set; }

		string _Device;
		public string Device
		{
			get
			{
				// Each read fetches the device again once a minilab name is known; otherwise the
				// last cached value is returned.
				if (!String.IsNullOrEmpty(MinilabName))
				{
					_Device = _fujiC8Data.GetDevice(MinilabName);
				}
				return _Device;
			}
			set
			{
				if (_fujiC8Data.SetDevice(MinilabName, value))
				{
					_Device = value;
				}
			}
		}

		Guid? _SelectedBackprint;

		public Guid? SelectedBackprint
		{
			get => _SelectedBackprint;
			set
			{
				// Guid.Empty is treated as no backprint, so both are stored as null.
				if(value == Guid.Empty)
				{
					value = null;
				}
				if(_SelectedBackprint != value)
				{
					if(_fujiC8Data.SetBackprint(MinilabId,value))
					{
						_SelectedBackprint = value;
					}
					// Notifying even after a refused store lets the view read back the value still
					// held.
					this.Notify("SelectedBackprint");
				}
			}
		}

		bool? _Dsc_chk;
		public bool Dsc_chk
		{
			// Null counts as unchecked. Because null differs from false, setting false before any
			// load still reaches SetDSCChk.
			get => _Dsc_chk==true;
			set
			{
				if (_Dsc_chk != value)
				{
					if (_fujiC8Data.SetDSCChk(MinilabName, value))
					{
						_Dsc_chk = value;
					}
					this.Notify("Dsc_chk");
				}
			}
		}

		PageFill _FitFill;

		public PageFill FitFill
		{
			get => _FitFill;
			set
			{
				if (_FitFill != value)
				{
					if (_fujiC8Data.SetC8FitFill(MinilabName, value))
					{
						_FitFill = value;
					}
					this.Notify("FitFill");
				}
			}
		}

		C8Backprint _Backprint;

		public byte Backprint
		{
			get => (byte)_Backprint;
			set
			{
				if((byte)_Backprint != value)
				{
					// Byte 0 maps to FREE, 1 to FILE, and any other value to NONE, as C8Backprint
					// numbers them.
					if (_fujiC8Data.SetC8Backprint(MinilabName, value == 1 ? C8Backprint.FILE : (value == 0 ? C8Backprint.FREE : C8Backprint.NONE)))
					{
						_Backprint = (C8Backprint)value;
					}
					Notify("Backprint");
				}
			}
		}

		public int ChannelCount
        {
            get
            {
				// With no minilab selected this yields 0; otherwise a new ChannelsData is queried
				// on every read.
				if (MinilabName == null)
					return 0;
				IChannnel channelsData=new ChannelsData();
				return channelsData.ChannelCount(MinilabName);
            }
        }

		double? _maxImageSize;
		public double? MaxImageSize
		{
			get => _maxImageSize;
			set
			{
				if (value == _maxImageSize)
					return;
				// Unlike the other settings, the size is stored through minilabDb rather than
				// _fujiC8Data.
				if (minilabDb.SetMaxFileSize(this.MinilabName, value))
				{
					_maxImageSize = value;
				}
				Notify(nameof(this.MaxImageSize));
			}
		}

	}
}
