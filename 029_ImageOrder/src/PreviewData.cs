/*
 * Holds the display and order state of one thumbnail for WPF binding, and most setters raise
 * PropertyChanged through Notify only when the value actually changes. Quantity and QuantityString
 * are kept in step, and either one sets IsPrint to whether the count is nonzero. Border and
 * ImageBorder are computed brushes with no field of their own, so the LowRes, Transformation and
 * Crop setters announce them by name. Changing IsChecked also raises imageSelected with the new
 * state, and IsEnlarged switches Width and Height between two fixed sizes.
 */
namespace ImageOrder
{
	using System.ComponentModel;
	using System.Windows.Input;
	using System.Windows.Media;

	public class PreviewData : INotifyPropertyChanged
	{

		public event ImageSelected imageSelected;

		private string _quantityString;
		private int _quantity;
		private bool _isChecked;
		/// <summary>
		/// Default frame colour, which Border returns when the image is neither low resolution nor
		/// transformed.
		/// </summary>
		private Brush _border = new SolidColorBrush(Color.FromArgb(255, 87, 87, 87));
		private string _transformation;
		private string _tooltip;
		private bool _crop;
		private bool _isPrint;
		/// <summary>
		/// Width and Height start at the same size that IsEnlarged restores when set to false.
		/// </summary>
		private int _width = 164;
		private int _height = 180;
		private Cursor _thisCursor = Cursors.Wait;
		private bool _isEnlarged;
		private bool _adjustEnabled;
		private string _corrections;
		private bool _lowRes;

		public PreviewData()
		{
			// The item starts enabled; IsEnabled is an auto property and raises no notification
			// when changed later.
			this.IsEnabled = true;
		}

		protected virtual void OnImageSelected(bool selected)
		{
			SelectedEventArgs e = new SelectedEventArgs { IsSelected = selected };
			// With no subscribers the null-conditional call raises nothing.
			this.imageSelected?.Invoke(this, e);
		}

		/// <summary>
		/// Allow or deny Adjustment
		/// </summary>
		public bool AdjustEnabled
		{
			get
			{
				return this._adjustEnabled;
			}

			set
			{
				if (this._adjustEnabled != value)
				{
					this._adjustEnabled = value;
					this.Notify("AdjustEnabled");
				}
			}
		}


		/// <summary>
		/// Image Size for individual images
		/// </summary>
		public bool IsEnlarged
		{
			get
			{
				return this._isEnlarged;
			}

			set
			{
				// Writes the fields directly instead of going through Width and Height, so both
				// notifications fire on every assignment, even when the size stays the same.
				this._isEnlarged = value;
				if (this._isEnlarged)
				{
					this._width = 250;
					this._height = 300;
				}
				else
				{
					this._width = 164;
					this._height = 180;
				}

				this.Notify("Width");
				this.Notify("Height");


			}
		}

		public int Width
		{
			get
			{
				return this._width;
			}

			set
			{
				if (this._width != value)
				{
					this._width = value;
					this.Notify("Width");
				}

			}

		}

		public int Height
		{
			get
			{
				return this._height;
			}

			set
			{
				if (this._height != value)
				{
					this._height = value;
					this.Notify("Height");
				}

			}

		}

		/// <summary>
		/// Thumbnail Cursor
		/// </summary>
		public Cursor ThisCursor
		{
			get
			{
				return this._thisCursor;
			}
			set
			{
				// There is no equality check, so every assignment raises a notification.
				this._thisCursor = value;
				this.Notify("ThisCursor");
			}
		}


		/// <summary>
		/// Local PrintDialog check
		/// </summary>
		public bool IsPrint
		{
			get
			{
				return this._isPrint;
			}

			set
			{
				if (this._isPrint != value)
				{
					this._isPrint = value;
					this.Notify("IsPrint");
					this.Notify("AdjustEnabled");
				}
			}
		}

		public string Tooltip
		{
			get
			{
				return this._tooltip;
			}
			set
			{
				this._tooltip = value;
				this.Notify("Tooltip");
			}
		}

		/// <summary>
		/// List of adjustments for this image
		/// </summary>
		public string Corrections
		{
			get
			{
				return this._corrections;
			}
			set
			{
				if (this._corrections != value)
				{
					this._corrections = value;
					this.Notify("Corrections");
				}
			}
		}

		public string QuantityString
		{
			get
			{
				return this._quantityString;
			}
			set
			{
				if (this._quantityString != value)
				{
					// Unparseable text is rejected, so the count and the previous text stay in place.
					int parsed;
					// For example, "5" gives a count of 5 and IsPrint true, and "0" gives a count
					// of 0 and IsPrint false.
					if (int.TryParse(value, out parsed))
					{
						this._quantityString = value;
						if (this._quantity != parsed)
						{
							this._quantity = parsed;
							this.Notify("Quantity");
						}

						this.IsPrint = this._quantity != 0;
					}

					// Raised even for rejected text, so a binding that re-reads the value gets the
					// previous valid string back.
					this.Notify("QuantityString");
				}
			}
		}

		public int Quantity
		{
			get
			{
				return this._quantity;
			}

			set
			{
				if (this._quantity != value)
				{
					this._quantity = value;
					// The round trip through QuantityString parses back to the same count, so it
					// does not notify Quantity again but does update IsPrint.
					this.QuantityString = string.Format("{0}", this._quantity);
					this.Notify("Quantity");
				}

				// Runs even when the value is unchanged, so IsPrint is reasserted on every
				// assignment.
				if (this._quantity == 0)
				{
					this.IsPrint = false;
				}
				else
				{
					this.IsPrint = true;
				}
			}
		}

		public bool IsEnabled { get; set; }

		public bool IsChecked
		{
			get
			{
				return this._isChecked;
			}

			set
			{
				if (this._isChecked != value)
				{
					this._isChecked = value;
					this.Notify("IsChecked");

					// Raised only on a real change, after the IsChecked notification.
					this.OnImageSelected(value);
				}
			}
		}

		public bool ProfileError { get; set; }

		/// <summary>
		/// Border on image if Crop is true
		/// </summary>
		public bool Crop
		{
			get
			{
				return this._crop;
			}

			set
			{
				if (this._crop != value)
				{
					this._crop = value;
					this.Notify("Crop");
					// ImageBorder is computed from Crop, so bindings to it must be told to refresh
					// here.
					this.Notify("ImageBorder");
					this.Notify("Border");
				}
			}
		}


		public string Transformation
		{
			get
			{
				return this._transformation;
			}

			set
			{
				if (this._transformation != value)
				{
					this._transformation = value;
					this.Notify("Transformation");
					this.Notify("Border");
				}
			}
		}


		public bool LowRes
		{
			get
			{
				return this._lowRes;
			}

			set
			{
				if (this._lowRes != value)
				{
					this._lowRes = value;
					this.Notify("Border");
				}
			}
		}



		/// <summary>
		/// Display thumbnail border as quality indicator
		/// </summary>
		public Brush Border
		{
			get
			{
				// LowRes takes priority: a low-resolution image shows red even if it has a
				// transformation.
				if (this.LowRes)
				{
					return new SolidColorBrush(Colors.Red);
				}
				else if (string.IsNullOrWhiteSpace(this.Transformation))
				{
					return this._border;
				}
				else
				{
					return new SolidColorBrush(Color.FromArgb(255, 255, 87, 87));
				}
			}
		}
		/// <summary>
		/// Display Image Border for crop
		/// </summary>
		public Brush ImageBorder
		{
			get
			{
				if (!this.Crop)
				{
					// An alpha of 0 makes this brush fully transparent, so no crop frame is
					// visible.
					return new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
				}
				else
				{
					return new SolidColorBrush(Color.FromArgb(255, 255, 255, 87));
				}
			}
		}



		public event PropertyChangedEventHandler PropertyChanged;


		private void Notify(string property)
		{
			// Copying the handler to a local keeps an unsubscribe between the check and the call
			// from leaving it null.
			PropertyChangedEventHandler notify = this.PropertyChanged;
			notify?.Invoke(this, new PropertyChangedEventArgs(property));
		}

	}

}
