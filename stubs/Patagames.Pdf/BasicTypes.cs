// Stand-in for the Pdfium.Net SDK object types (Patagames.Pdf.Net.BasicTypes: PdfTypeBase,
// PdfTypeDictionary, PdfTypeArray, PdfTypeNumber, PdfTypeName, PdfTypeString, PdfTypeStream,
// PdfTypeIndirect). Each wraps the PDFsharp object it stands for; keys are given without the
// leading slash, as in the SDK.
using System.Collections.Generic;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf.Net.BasicTypes
{
	public class PdfTypeBase
	{
		internal PdfItem Item;

		internal PdfTypeBase(PdfItem item)
		{
			Item = item;
		}

		/// <summary>
		/// References are followed, so a caller gets the object itself, as from the SDK's indexers.
		/// </summary>
		internal static PdfTypeBase Wrap(PdfItem item, PdfDictionary parent = null, string key = null)
		{
			switch (item)
			{
				case null:
					return null;
				case PdfReference reference:
					return Wrap(reference.Value, parent, key);
				case PdfRectangle rect:
					return new PdfTypeArray(new PdfArray(null, new PdfReal(rect.X1), new PdfReal(rect.Y1),
						new PdfReal(rect.X2), new PdfReal(rect.Y2)));
				case PdfDictionary dictionary when dictionary.Stream != null:
					return new PdfTypeStream(dictionary);
				case PdfDictionary dictionary:
					return new PdfTypeDictionary(dictionary);
				case PdfArray array:
					return new PdfTypeArray(array);
				case PdfString _:
					return new PdfTypeString(item, parent, key);
				case PdfName _:
					return new PdfTypeName(item);
				case PdfInteger _:
				case PdfLongInteger _:
				case PdfReal _:
				case PdfIntegerObject _:
				case PdfRealObject _:
					return new PdfTypeNumber(item);
				default:
					return new PdfTypeBase(item);
			}
		}

		internal static string Key(string key) => key.StartsWith("/") ? key : "/" + key;
	}

	public class PdfTypeDictionary : PdfTypeBase
	{
		internal PdfDictionary Dictionary => (PdfDictionary)Item;

		internal PdfTypeDictionary(PdfDictionary dictionary) : base(dictionary)
		{
		}

		public static PdfTypeDictionary Create() => new PdfTypeDictionary(new PdfDictionary());

		/// <summary>
		/// Null when the key is missing.
		/// </summary>
		public PdfTypeBase this[string key]
		{
			get => Wrap(Dictionary.Elements[Key(key)], Dictionary, Key(key));
			set => Dictionary.Elements[Key(key)] = value.Item;
		}

		/// <summary>
		/// An entry already under the key is replaced.
		/// </summary>
		public void Add(string key, PdfTypeBase value) => this[key] = value;

		public bool ContainsKey(string key) => Dictionary.Elements.ContainsKey(Key(key));
	}

	public class PdfTypeArray : PdfTypeBase
	{
		internal PdfArray Array => (PdfArray)Item;

		internal PdfTypeArray(PdfArray array) : base(array)
		{
		}

		public static PdfTypeArray Create() => new PdfTypeArray(new PdfArray());

		public PdfTypeBase this[int index] => Wrap(Array.Elements[index]);

		public void Add(PdfTypeBase value) => Array.Elements.Add(value.Item);
	}

	public class PdfTypeNumber : PdfTypeBase
	{
		internal PdfTypeNumber(PdfItem item) : base(item)
		{
		}

		public static PdfTypeNumber Create(int value) => new PdfTypeNumber(new PdfInteger(value));

		public float FloatValue
		{
			get
			{
				switch (Item)
				{
					case PdfInteger i: return i.Value;
					case PdfLongInteger l: return l.Value;
					case PdfReal r: return (float)r.Value;
					case PdfIntegerObject io: return io.Value;
					case PdfRealObject ro: return (float)ro.Value;
					default: return 0;
				}
			}
		}
	}

	public class PdfTypeName : PdfTypeBase
	{
		internal PdfTypeName(PdfItem item) : base(item)
		{
		}

		public static PdfTypeName Create(string value) => new PdfTypeName(new PdfName(Key(value)));
	}

	/// <summary>
	/// A string read from a dictionary writes a new value back into that dictionary.
	/// </summary>
	public class PdfTypeString : PdfTypeBase
	{
		private readonly PdfDictionary _parent;
		private readonly string _key;

		internal PdfTypeString(PdfItem item, PdfDictionary parent, string key) : base(item)
		{
			_parent = parent;
			_key = key;
		}

		public string AnsiString
		{
			get => ((PdfString)Item).Value;
			set
			{
				Item = new PdfString(value);
				if (_parent != null)
					_parent.Elements[_key] = Item;
			}
		}
	}

	public class PdfTypeStream : PdfTypeBase
	{
		internal PdfTypeStream(PdfDictionary dictionary) : base(dictionary)
		{
		}

		public static PdfTypeStream Create() => new PdfTypeStream(new PdfDictionary());

		public PdfTypeDictionary Dictionary => new PdfTypeDictionary((PdfDictionary)Item);

		/// <summary>
		/// The bytes are written into the stream as given, with no filter added.
		/// </summary>
		public void SetContent(byte[] content, bool isRaw = false)
		{
			var dictionary = (PdfDictionary)Item;
			if (dictionary.Stream == null)
				dictionary.CreateStream(content);
			else
				dictionary.Stream.Value = content;
		}
	}

	public class PdfTypeIndirect : PdfTypeBase
	{
		internal PdfTypeIndirect(PdfReference reference) : base(reference)
		{
		}

		/// <summary>
		/// A reference to object number objectNumber of the list's document.
		/// </summary>
		public static PdfTypeIndirect Create(PdfIndirectList list, int objectNumber)
			=> new PdfTypeIndirect(list.GetObject(objectNumber).Reference);
	}
}
