using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ImageInterfaces.ColorConvert;
using MeldaNia;
using Microsoft.Win32;
using OMInterfaces;

namespace EvveBex.UserControls
{
	/// <summary>
	/// One image of the selected job in the main window. AddImages makes it on the UI thread and
	/// then sets ImageType, MessageText and Tooltip and calls LoadImage from worker threads, so
	/// these are plain notifying properties (bindings carry the change to the UI thread) and the
	/// decoded picture is frozen.
	/// </summary>
	public partial class UcThumbnail : UserControl, INotifyPropertyChanged
	{
		private const int DecodeWidth = 150;

		private readonly IViewImage _viewImage;
		private readonly int _lowRes;
		private readonly Size _jobSize;
		private JobImage _jobImage;
		private ImageEnum _imageType;
		private string _messageText;
		private string _tooltip;
		private ImageSource _image;
		private bool _isLowRes;

		/// <param name="viewImage">decodes the picture</param>
		/// <param name="sort">the image's place in the job, for ordering the thumbnails</param>
		/// <param name="lowRes">the ppi below which the image is flagged for the job's print size</param>
		/// <param name="jobSize">the job's print size in inches</param>
		public UcThumbnail(IViewImage viewImage, int sort, int lowRes, Size jobSize)
		{
			InitializeComponent();
			_viewImage = viewImage;
			Sort = sort;
			_lowRes = lowRes;
			_jobSize = jobSize;
			DataContext = this;
		}

		public enum ClickOptionsEnum
		{
			Find,
			Ignore
		}

		/// <summary>
		/// Find: NewFileName is the file the user located for OldFileName. Ignore: Option is the
		/// new Ignore state; both names are the image's.
		/// </summary>
		public class ClickEventArgs : EventArgs
		{
			public string NewFileName { get; set; }
			public string OldFileName { get; set; }
			public ClickOptionsEnum ClickOptions { get; set; }
			public bool Option { get; set; }
		}

		public event EventHandler<ClickEventArgs> menuClicked;
		public event PropertyChangedEventHandler PropertyChanged;

		public int Sort { get; }

		public JobImage JobImage
		{
			get { return _jobImage; }
			set
			{
				_jobImage = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsIgnored));
			}
		}

		public bool IsIgnored => _jobImage != null && _jobImage.Ignore;

		/// <summary>
		/// Setting Instant shows the kiosk-print picture, since an instant print has no file to
		/// load.
		/// </summary>
		public ImageEnum ImageType
		{
			get { return _imageType; }
			set
			{
				_imageType = value;
				OnPropertyChanged();
				if (value == ImageEnum.Instant)
				{
					Dispatcher.InvokeAsync(() =>
					{
						Image = _viewImage.GetViewImageInstant(_jobImage?.PhotoFilename ?? string.Empty);
					});
				}
			}
		}

		public string MessageText
		{
			get { return _messageText; }
			set
			{
				if (value == _messageText) return;
				_messageText = value;
				OnPropertyChanged();
			}
		}

		public string Tooltip
		{
			get { return _tooltip; }
			set
			{
				if (value == _tooltip) return;
				_tooltip = value;
				OnPropertyChanged();
			}
		}

		public ImageSource Image
		{
			get { return _image; }
			private set
			{
				_image = value;
				OnPropertyChanged();
			}
		}

		public bool IsLowRes
		{
			get { return _isLowRes; }
			private set
			{
				if (value == _isLowRes) return;
				_isLowRes = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Loads the image's picture. True when it shows, false when the file is not a readable
		/// image (the caller marks it broken), null when there is nothing to decide: cancelled, an
		/// instant print or a PDF, a missing or locked file.
		/// </summary>
		public bool? LoadImage(CancellationToken token)
		{
			var jobImage = _jobImage;
			OnPropertyChanged(nameof(IsIgnored));
			if (jobImage == null || token.IsCancellationRequested)
			{
				return null;
			}

			if (_imageType == ImageEnum.Instant || _imageType == ImageEnum.NoImageSize)
			{
				return null;
			}

			var bitmap = _viewImage.GetViewImage(jobImage.ImageFilename, DecodeWidth, token, out var error);
			if (token.IsCancellationRequested)
			{
				return null;
			}

			ImageType = error;
			switch (error)
			{
				case ImageEnum.Good:
				case ImageEnum.ImageColorError:
					Image = bitmap;
					MessageText = jobImage.Filenameshort;
					Tooltip = jobImage.Filenameshort + jobImage.Transformations + LowResMessage(jobImage);
					return true;
				case ImageEnum.NotFound:
					Image = null;
					MessageText = jobImage.PhotoFilename ?? jobImage.Filenameshort;
					Tooltip = "Missing file " + jobImage.ImageFilename;
					return null;
				case ImageEnum.Locked:
					Image = null;
					MessageText = jobImage.Filenameshort;
					Tooltip = "The file is in use " + jobImage.ImageFilename;
					return null;
				default:
					Image = null;
					MessageText = jobImage.Filenameshort;
					Tooltip = "Invalid image " + jobImage.ImageFilename;
					return false;
			}
		}

		private string LowResMessage(JobImage jobImage)
		{
			IsLowRes = StaticLists.IsLowRes(_jobSize.Height, _jobSize.Width, jobImage.PixelHeight, jobImage.PixelWidth,
				_lowRes, out var message);
			return message ?? string.Empty;
		}

		private void MenuFind_Click(object sender, RoutedEventArgs e)
		{
			var jobImage = _jobImage;
			if (jobImage == null)
			{
				return;
			}

			var dialog = new OpenFileDialog
			{
				Title = "Find " + jobImage.PhotoFilename,
				Filter = "Images|*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.pdf|All files|*.*"
			};
			var folder = Path.GetDirectoryName(jobImage.ImageFilename ?? string.Empty);
			if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
			{
				dialog.InitialDirectory = folder;
			}

			if (dialog.ShowDialog(Window.GetWindow(this)) == true)
			{
				menuClicked?.Invoke(this, new ClickEventArgs
				{
					NewFileName = dialog.FileName,
					OldFileName = jobImage.PhotoFilename,
					ClickOptions = ClickOptionsEnum.Find
				});
			}
		}

		private void MenuIgnore_Click(object sender, RoutedEventArgs e)
		{
			var jobImage = _jobImage;
			if (jobImage == null)
			{
				return;
			}

			menuClicked?.Invoke(this, new ClickEventArgs
			{
				NewFileName = jobImage.PhotoFilename,
				OldFileName = jobImage.PhotoFilename,
				ClickOptions = ClickOptionsEnum.Ignore,
				Option = !jobImage.Ignore
			});
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
