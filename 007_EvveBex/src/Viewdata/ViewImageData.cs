using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using ColorAdjustment;
using EvveBex.ProcessYML;
using ImageOrder;
using MeldaNia;
using OMInterfaces;

namespace EvveBex.Viewdata
{
	/// <summary>
	/// View data of the preview window (WindowViewImage): the jobs shown (copies of the order's
	/// jobs), their image tiles, and the colour adjustments made, one per file name.
	/// </summary>
	public class ViewImageData : INotifyPropertyChanged
	{
		private List<XmlData.AdjustData> _adjusts = new List<XmlData.AdjustData>();
		private RalrenoJob _selectedRalrenoJob;
		private bool _isRegistered;
		private bool _checkEnabled;
		private bool _printEnabled;
		private bool _convertsRgb;
		private bool _isAdjust;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised to close the preview window (after its job was given another output).
		/// </summary>
		public event EventHandler<bool> CloseEvent;

		public List<RalrenoJob> SelectedJobs { get; } = new List<RalrenoJob>();

		public List<UserControlimage> userControlimages { get; } = new List<UserControlimage>();

		public string OrderPath { get; set; }

		/// <summary>
		/// True when the order has at most one job.
		/// </summary>
		public bool UniqueJob { get; set; }

		/// <summary>
		/// True when the images shown are the order's original or transformed photos rather than
		/// the job's images.
		/// </summary>
		public bool IsOriginalFiles { get; set; }

		/// <summary>
		/// The adjustments read from the order's metadata and made in the preview. Never null: an
		/// order without a saved adjustment file reads as no adjustments.
		/// </summary>
		public List<XmlData.AdjustData> Adjusts
		{
			get { return _adjusts; }
			set
			{
				_adjusts = value ?? new List<XmlData.AdjustData>();
				CheckAdjusts();
			}
		}

		public RalrenoJob SelectedRalrenoJob
		{
			get { return _selectedRalrenoJob; }
			set
			{
				if (Equals(value, _selectedRalrenoJob)) return;
				_selectedRalrenoJob = value;
				OnPropertyChanged();
			}
		}

		public bool IsRegistered
		{
			get { return _isRegistered; }
			set
			{
				if (value == _isRegistered) return;
				_isRegistered = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Set once the images are loaded, so the "All" box can act on them.
		/// </summary>
		public bool CheckEnabled
		{
			get { return _checkEnabled; }
			set
			{
				if (value == _checkEnabled) return;
				_checkEnabled = value;
				OnPropertyChanged();
			}
		}

		public bool PrintEnabled
		{
			get { return _printEnabled; }
			set
			{
				if (value == _printEnabled) return;
				_printEnabled = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Apply corrections also converts the images to sRGB.
		/// </summary>
		public bool ConvertsRgb
		{
			get { return _convertsRgb; }
			set
			{
				if (value == _convertsRgb) return;
				_convertsRgb = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// True while there are adjustments not yet applied to the files.
		/// </summary>
		public bool IsAdjust
		{
			get { return _isAdjust; }
			private set
			{
				if (value == _isAdjust) return;
				_isAdjust = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Printing needs a registered program and at least one image ticked for print.
		/// </summary>
		public void CheckPrintEnabled()
		{
			PrintEnabled = IsRegistered && userControlimages.Any(p => p.Print);
		}

		public void CheckAdjusts()
		{
			IsAdjust = _adjusts.Any();
		}

		/// <summary>
		/// Gives the job the output chosen in SelectOutput. The preview shows a copy of the job, so
		/// the output is assigned to the order's own job, and the preview, which now shows the old
		/// output, is closed.
		/// </summary>
		public async void ChangeOutput(ChannelEventArgs channelEventArgs)
		{
			var job = SelectedRalrenoJob;
			if (job == null || channelEventArgs == null)
			{
				return;
			}

			try
			{
				await ProcessOrder.AddJobPrintChannelAsync(job.OriginalJob ?? job, channelEventArgs.MlName,
					channelEventArgs.MlType, channelEventArgs.Channel, channelEventArgs.Option,
					channelEventArgs.indexprintId, channelEventArgs.indexPrintName, channelEventArgs.Width,
					channelEventArgs.Height);
				CloseEvent?.Invoke(this, true);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Hands the preview's adjustments to the job's images (matched by file name), so they are
		/// printed with them; an image without an adjustment is printed as it is.
		/// </summary>
		public void UpdateAdjustValues(RalrenoJob ralrenoJob, List<XmlData.AdjustData> adjusts)
		{
			if (ralrenoJob == null)
			{
				return;
			}

			foreach (var jobImage in ralrenoJob.Imagelist)
			{
				var fileName = Path.GetFileName(jobImage.ImageFilename);
				jobImage.AdjustValues = adjusts?.FirstOrDefault(p => p.filename == fileName)?.AdjustValues;
			}
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
