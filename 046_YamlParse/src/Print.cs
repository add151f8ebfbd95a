/*
 * Wraps one print entry of a Photo and keeps a reference to that Photo. Format id, size, quantity,
 * fulfillment fields and unit price are read from the map on each access, and the text is decoded
 * from UTF-8.
 */
using System.Collections.Generic;
using System.Windows;

namespace YamlParse
{

	public class Print
	{
		public readonly Photo Photo;
		private readonly Dictionary<object, object> _print;



		/// <summary>
		/// A dynamic-typed dictionary is the same runtime type as Dictionary&lt;object, object&gt;,
		/// so the map is stored without conversion.
		/// </summary>
		public Print(Dictionary<dynamic, dynamic> print, Photo photo)
		{
			_print = print;
			this.Photo = photo;

		}

		public string PrintFormatId => GetValues.GetValueString(_print, ":print_format_id");
		public double PrintHeight => GetValues.GetDoubleValue(_print, ":print_height");
		public double PrintWidth => GetValues.GetDoubleValue(_print, ":print_width");
		public int Quantity => GetValues.GetIntValue(_print, ":quantity");
		public string FullfillmentType => GetValues.GetValueString(_print, ":fulfillment_type");
		public string FullfillmentStoreId => GetValues.GetValueString(_print, ":fulfillment_store_id");
		public string UnitPrice => GetValues.GetValueString(_print, ":unit_price");
		public string Text => Decode.DecodeFromUtf8(GetValues.GetValueString(_print, ":text"));


		/// <summary>
		/// Reads x, y, width and height from the ":crop" sub-map (keys without a colon) and returns
		/// null when that sub-map is null. WPF Size throws on a negative width or height.
		/// </summary>
		Rect? CropRect()
		{
			var value = GetValues.SubValues(_print, ":crop");
			if (value != null)
			{
				var x = GetValues.GetDoubleValue(value, "x");
				var y = GetValues.GetDoubleValue(value, "y");
				var width = GetValues.GetDoubleValue(value, "width");
				var height = GetValues.GetDoubleValue(value, "height");
				return new Rect(new Point(x, y), new Size(width, height));
			}
			return null;
		}

	}
}
