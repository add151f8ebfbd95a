/*
 * Shows one image from a list of files in a window where colour adjustments and quarter-turn
 * rotations are applied live, and reports them to the host through events. The host creates the
 * window with the file list, then calls LoadImage for each file to show. LoadImage keeps an
 * unadjusted originalImage plus a WriteableBitmap that ColorAdjust redraws whenever the
 * ucColorAdjust control or a paste supplies new values. Back and Next disable the window and raise
 * nextClicked, and the window stays disabled until the host answers with another LoadImage call.
 * Copied values live in a static field, so any window of this type in the process can paste them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using ColorAdjustment;
using ColorConvert;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using OMInterfaces;
using OMInterfaces.WindowPlacement;

namespace ImageAdjust
{
	/// <summary>
	/// Interaction logic for AdjustPopUp.xaml
	/// </summary>
	public partial class AdjustPopUp : Window
	{
		/// <summary>
		/// Bound view model taken from the window resources; the image, message, navigation buttons
		/// and paste indicator are all driven through it.
		/// </summary>
		private ViewData viewData;

		/// <summary>
		/// Unadjusted bitmap, already turned to the current rotation; it is the source passed to
		/// ColorAdjust.Adjust on each adjustment.
		/// </summary>
		private BitmapSource originalImage;
		/// <summary>
		/// Displayed bitmap that ColorAdjust writes into; it is rotated in step with originalImage
		/// so both keep the same orientation.
		/// </summary>
		private WriteableBitmap workingImage;
		private string _fileNameFull;
		/// <summary>
		/// Position of the shown file in PopupFiles, used for navigation, the title and the arrow
		/// states.
		/// </summary>
		private int _currentIndex;
		private List<PopupFile> PopupFiles;
		/// <summary>
		/// Static, so values copied with Ctrl+C in one window can be pasted in another window of
		/// this type.
		/// </summary>
		private static AdjustValuesEventArgs _copiedEventArgs;
		private IViewImage _viewImage;
		/// <summary>
		/// Quarter-turn state of the displayed image, advanced by RotateImage and written back into
		/// the current adjust values.
		/// </summary>
		private Rotation _rotation;
		private AdjustValuesEventArgs _adjustEventArgs;
		public AdjustValuesEventArgs PasteValues { get; set; }

		private AdjustValuesEventArgs _adjustEventArgs1
		{
			get { return _adjustEventArgs; }
			set { _adjustEventArgs = value; }
		}

		private static AdjustValuesEventArgs CopiedEventArgs
		{
			get { return _copiedEventArgs; }
			set { _copiedEventArgs = value; }
		}

		/// <summary>
		/// Looks up the ViewData resource only after InitializeComponent, which is what loads the
		/// resources; nothing is shown until LoadImage is called.
		/// </summary>
		public AdjustPopUp(List<PopupFile> popupFiles, IViewImage viewImage, byte increment)
		{
			InitializeComponent();
			_viewImage = viewImage;
			PopupFiles = popupFiles;
			viewData = this.Resources["ViewData"] as ViewData;

			viewData.Increment = increment;
		}

		/// <summary>
		/// Restores the saved size and position here because the native window handle that
		/// SetPlacement needs exists from this point; any failure leaves the default placement.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			try
			{
				var finalValue = Properties.Settings.Default.WindowPlacement;
				if (!string.IsNullOrEmpty(finalValue))
				{
					WindowPlacement.SetPlacement(this, finalValue);
				}
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Called by the host for the first file and again after every nextClicked. A null
		/// adjustEventArgs starts from fresh values built from increment, and that same object then
		/// receives later edits. An unknown name makes the index lookup fall back to 0, and
		/// PopupFiles[_currentIndex] relies on each Index being equal to the file's position in the
		/// list.
		/// </summary>
		public void LoadImage(string fileName, AdjustValuesEventArgs adjustEventArgs, string message, byte increment)
		{
			_fileNameFull = fileName;
			_currentIndex = PopupFiles.Where(p => p.Filename == fileName).Select(p => p.Index).FirstOrDefault();
			SetNavigate();

			if (!string.IsNullOrEmpty(fileName))
			{
				originalImage = GetImage(fileName);
			}
			if (!string.IsNullOrEmpty(message))
			{
				viewData.Message = "Edited by customer: " + Environment.NewLine + message;
			}
			else
			{
				viewData.Message = null;
			}
			_adjustEventArgs = adjustEventArgs;
			if (_adjustEventArgs != null)
			{
				UcColorAdjust.AdjustValues = _adjustEventArgs;
			}
			else
			{
				UcColorAdjust.AdjustValues = new AdjustValuesEventArgs(increment);
				_adjustEventArgs = UcColorAdjust.AdjustValues;
			}

			Title = Path.GetFileName(_fileNameFull) + " (" + PopupFiles[_currentIndex].Format + ")";

			// An empty name clears the image and shows an error message instead of building the
			// bitmaps.
			if (!string.IsNullOrEmpty(fileName))
			{
				if (_adjustEventArgs != null && originalImage != null)
				{
					SetupImages(_adjustEventArgs.Rotation);
				}
			}
			else
			{
				viewData.Image = null;
				viewData.Message = "Invalid image";
			}
			// Re-enables the window that Back or Next disabled while it waited for the host.
			this.IsEnabled = true;
		}

		/// <summary>
		/// The working copy is taken before the original is turned, and then each is turned
		/// separately, so both end up with the same orientation before the stored adjustments are
		/// reapplied.
		/// </summary>
		private void SetupImages(Rotation rotation)
		{
			if (originalImage == null)
				return;

			_rotation = rotation;
			workingImage = new WriteableBitmap(originalImage);
			if (rotation != Rotation.Rotate0)
			{
				originalImage = ImageRotate.RotateBitmap(originalImage, rotation);
				workingImage = new WriteableBitmap(ImageRotate.RotateBitmap(workingImage,rotation));
			}

			viewData.Image = workingImage;
			AdjustTheColor(_adjustEventArgs);
		}

		/// <summary>
		/// Each click on the image turns both bitmaps another 90 degrees and advances the stored
		/// rotation, e.g. Rotate270 wraps to Rotate0, so four clicks return to the start.
		/// </summary>
		private void RotateImage()
		{
			if (originalImage == null)
				return;
			originalImage = ImageRotate.RotateBitmap(originalImage, 90d);
			workingImage = new WriteableBitmap(ImageRotate.RotateBitmap(workingImage, 90d));
			viewData.Image = workingImage;

			switch (_rotation)
			{
				case Rotation.Rotate0:
					_rotation = Rotation.Rotate90;
					break;
				case Rotation.Rotate90:
					_rotation = Rotation.Rotate180;
					break;
				case Rotation.Rotate180:
					_rotation = Rotation.Rotate270;
					break;
				case Rotation.Rotate270:
					_rotation = Rotation.Rotate0;
					break;
			}

			// Storing the rotation in the current values object makes it part of what later
			// adjustColor events pass to the host.
			_adjustEventArgs.Rotation = _rotation;
		}

		public delegate void AdjustColor(object sender, AdjustPopupEventArgs eventArgs);

		public class AdjustPopupEventArgs
		{
			public string Filename;
			public AdjustValuesEventArgs AdjustArgs;
		}

		public event AdjustColor adjustColor;

		/// <summary>
		/// Returns null for a missing file; otherwise the host's IViewImage loads it with a size
		/// argument of 1200 and a token that is never cancelled, and the reported image kind is
		/// discarded.
		/// </summary>
		private BitmapSource GetImage(string fileName)
		{
			var imageEnum = new ImageEnum();
			if (!File.Exists(fileName))
			{
				return null;
			}

			return _viewImage.GetViewImage(fileName, 1200, new System.Threading.CancellationToken(), out imageEnum);
		}

		/// <summary>
		/// Runs when the colour control reports new values and for pastes: it stores them, redraws,
		/// then tells the host which file the values belong to.
		/// </summary>
		private void ucColorAdjust_adjust(object sender, AdjustValuesEventArgs eventArgs)
		{
			_adjustEventArgs = eventArgs;

			AdjustTheColor(_adjustEventArgs);
			var popupEventArgs = new AdjustPopupEventArgs
			{
				AdjustArgs = eventArgs,
				Filename = _fileNameFull
			};
			adjustColor?.Invoke(this, popupEventArgs);
		}

		/// <summary>
		/// Does nothing until an image is loaded. workingImage is passed by ref, so Adjust may
		/// replace it, and originalImage is passed as the source.
		/// </summary>
		private void AdjustTheColor(AdjustValuesEventArgs eventArgs)
		{
			if (originalImage == null)
				return;
			if (eventArgs == null)
				return;
			ColorAdjust.Adjust(ref workingImage, originalImage, _adjustEventArgs);
		}

		/// <summary>
		/// Captures the window placement into settings before closing; the Closing handler then
		/// writes the settings to disk.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var placement = WindowPlacement.GetPlacement(this);
				Properties.Settings.Default.WindowPlacement = placement;
			}
			catch
			{
			}

			Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (PopupFiles.Count == 1)
			{
				viewData.ForwardEnabled = false;
				viewData.BackEnabled = false;
			}

			Activate();
			this.Focus();
		}

		/// <summary>
		/// Runs on every close path, so the settings are saved and adjustClosed fires whichever way
		/// the window is closed.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Properties.Settings.Default.Save();
			adjustClosed?.Invoke(this);
		}

		public delegate void AdjustClosed(object sender);
		public event AdjustClosed adjustClosed;

		public class NextClickedEventArgs : EventArgs
		{
			public string PopupFile;
		}

		public delegate void NextClicked(object sender, NextClickedEventArgs eventArgs);

		public event NextClicked nextClicked;

		public class PopupFile
		{
			public int Index;
			public string Filename;
			public string Format;
		}

		/// <summary>
		/// Ctrl+C keeps a copy of the current values and shows the paste indicator, and Ctrl+V
		/// applies a copy of them as if the control had reported a change. Q, PageDown and Left go
		/// back, and W, PageUp and Right go forward. Numeric keypad keys are forwarded to the
		/// control's SetColor, each with its own ColorPress value.
		/// </summary>
		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.C && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
			{
				CopiedEventArgs = _adjustEventArgs?.Copy();
				viewData.IsPastData = Visibility.Visible;
				return;
			}

			if (e.Key == System.Windows.Input.Key.V && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
			{

				if (CopiedEventArgs == null)
					return;
				var pasted = CopiedEventArgs.Copy();
				UcColorAdjust.AdjustValues = pasted;
				ucColorAdjust_adjust(this, pasted);
				return;
			}

			if (e.Key == System.Windows.Input.Key.Q || e.Key == System.Windows.Input.Key.Next ||
				e.Key == System.Windows.Input.Key.Left)
			{
				Back();
				return;
			}

			if (e.Key == System.Windows.Input.Key.W || e.Key == System.Windows.Input.Key.Prior ||
				e.Key == System.Windows.Input.Key.Right)
			{
				Next();
				return;
			}
			switch (e.Key)
			{
				case System.Windows.Input.Key.NumPad7:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.c);
					break;
				case System.Windows.Input.Key.NumPad8:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.p);
					break;
				case System.Windows.Input.Key.NumPad9:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.m);
					break;
				case System.Windows.Input.Key.NumPad4:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.mm);
					break;
				case System.Windows.Input.Key.NumPad5:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.pp);
					break;
				case System.Windows.Input.Key.NumPad6:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.mc);
					break;
				case System.Windows.Input.Key.NumPad1:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.pm);
					break;
				case System.Windows.Input.Key.NumPad3:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.mp);
					break;
				case System.Windows.Input.Key.NumPad0:
					UcColorAdjust.SetColor(ColorAdjustment.ucColorAdjust.ColorPress.pc);
					break;
				case System.Windows.Input.Key.NumPad2:
					break;

			}
		}

		/// <summary>
		/// Sets the arrow states from the index. With three files, index 0 allows only forward,
		/// index 2 only back, and index 1 both; a single file disables both arrows.
		/// </summary>
		private void SetNavigate()
		{
			if (PopupFiles.Count == 1)
			{
				viewData.ForwardEnabled = false;
				viewData.BackEnabled = false;
				return;
			}

			if (_currentIndex < 1)
			{
				viewData.BackEnabled = false;
				viewData.ForwardEnabled = true;
				return;
			}
			if (_currentIndex > PopupFiles.Count - 2)
			{
				viewData.ForwardEnabled = false;
				viewData.BackEnabled = true;
				return;
			}

			viewData.ForwardEnabled = true;
			viewData.BackEnabled = true;
		}

		private void ButtonBack_Click(object sender, RoutedEventArgs e)
		{
			Back();
		}

		private void ButtonForward_Click(object sender, RoutedEventArgs e)
		{
			Next();
		}

		/// <summary>
		/// Steps the index before raising nextClicked so that the host receives the file to load;
		/// the window stays disabled until LoadImage runs.
		/// </summary>
		private void Back()
		{
			if (_currentIndex < 1)
				return;
			IsEnabled = false;
			_currentIndex--;
			var popupFile = PopupFiles[_currentIndex];
			nextClicked?.Invoke(this, new NextClickedEventArgs { PopupFile = popupFile.Filename });
		}

		/// <summary>
		/// Mirror of Back; it stops at the last file so the index never exceeds Count - 1.
		/// </summary>
		private void Next()
		{
			if (_currentIndex > PopupFiles.Count - 2)
				return;
			IsEnabled = false;
			_currentIndex++;

			nextClicked?.Invoke(this, new NextClickedEventArgs { PopupFile = PopupFiles[_currentIndex].Filename });
		}

		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			RotateImage();
		}

		/// <summary>
		/// Same path as Ctrl+V; it pastes the result of Copy rather than the stored object.
		/// </summary>
		private void ButtonPaste_Click(object sender, RoutedEventArgs e)
		{
			if (CopiedEventArgs == null)
				return;
			var pasted = CopiedEventArgs.Copy();
			UcColorAdjust.AdjustValues = pasted;
			ucColorAdjust_adjust(this, pasted);
		}

		/// <summary>
		/// Shows the full message text, such as the customer note set in LoadImage, in a dialog.
		/// </summary>
		private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
		{
			MessageBox.Show(viewData.Message, "Image settings", MessageBoxButton.OK, MessageBoxImage.Information);
		}

	}
}
