/*
 * Wraps a photo-gift order map and its nested page entries, reading every value from the map again
 * on each access. SpecList pairs the semicolon-separated spec names with the spec values by
 * position. PageOrders wraps each ":page_orders" entry in a PageOrder that also keeps the owning
 * order.
 */
using System;
using System.Collections.Generic;

namespace YamlParse
{
	public class PhotoGiftOrder
	{
		private readonly Dictionary<object, object> _photoGiftOrder;

		public PhotoGiftOrder(Dictionary<object, object> photoGiftOrder)
		{
			_photoGiftOrder = photoGiftOrder;
		}

		public string Name => GetValues.GetValueString(_photoGiftOrder, ":text");
		string SpecNames => GetValues.GetValueString(_photoGiftOrder, ":spec_names");
		string SpecValues => GetValues.GetValueString(_photoGiftOrder, ":spec_values");

		public List<(string name, string value)> SpecList
		{
			get
			{
				var retn = new List<(string name, string value)>();
				// Split keeps empty entries, so "a;;b" gives three names. Pairing stops at the
				// shorter array; for example, names "size;color" with values "A4" yield only
				// (size, A4).
				var names = SpecNames.Split(new char[] { ';' });
				var values = SpecValues.Split(new char[] { ';' });
				var minL = Math.Min(names.Length, values.Length);
				for (int i = 0; i < minL; i++)
				{
					// A blank name skips its pair but still uses up its value slot, so later names
					// stay matched to the right values.
					if (!string.IsNullOrWhiteSpace(names[i]))
					{
						retn.Add((names[i], values[i]));
					}
				}
				return retn;
			}
		}
		public int PageCount => GetValues.GetIntValue(_photoGiftOrder, ":page_count");
		public int ChargeablePages => GetValues.GetIntValue(_photoGiftOrder, ":chargeable_pages");
		public int Quantity => GetValues.GetIntValue(_photoGiftOrder, ":quantity");
		public string Scale => GetValues.GetValueString(_photoGiftOrder, ":scale");
		public string GiftingOrderID => GetValues.GetValueString(_photoGiftOrder, ":gifting_order_id");
		public string PageDisposition => GetValues.GetValueString(_photoGiftOrder, ":page_disposition");
		public string FulfillmentStoreId => GetValues.GetValueString(_photoGiftOrder, ":fulfillment_store_id");
		public string FulfillmentType => GetValues.GetValueString(_photoGiftOrder, ":fulfillment_type");


		private List<object> PageOrdersItems => GetValues.SubValuesList(_photoGiftOrder, ":page_orders");

		public List<PageOrder> PageOrders
		{
			get
			{
				var retn = new List<PageOrder>();
				// When the ":page_orders" list is null, an empty list is returned.
				if (PageOrdersItems == null) return retn;
				// The foreach casts each entry to a dictionary, so an entry of any other type
				// throws InvalidCastException.
				foreach (Dictionary<object, object> item in PageOrdersItems)
				{
					var add2 = new PageOrder(item, this);
					retn.Add(add2);
				}



				return retn;
			}
		}
	}

	public class PageOrder
	{
		private Dictionary<object, object> _pageOrder;
		private PhotoGiftOrder _photoGiftOrder;

		public PageOrder(Dictionary<object, object> pageOrder, PhotoGiftOrder photoGiftOrder)
		{
			_pageOrder = pageOrder;
			_photoGiftOrder = photoGiftOrder;
		}


		public string Text => GetValues.GetValueString(_pageOrder, ":text");
		public int Width => GetValues.GetIntValue(_pageOrder, ":width");
		public int Height => GetValues.GetIntValue(_pageOrder, ":height");
		public string Scale => GetValues.GetValueString(_pageOrder, ":scale");
		public string Id => GetValues.GetValueString(_pageOrder, ":id");
	}
}
