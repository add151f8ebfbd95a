using System;

namespace OMInterfaces.BackPrint
	{
	/// <summary>
	/// One stored backprint: its name, the two text lines and which of them are printed.
	/// </summary>
	public class BackprintSetting
		{
		public BackprintSetting(bool isChanged)
			{
			IsChanged = isChanged;
			}

		public bool IsChanged { get; set; }

		public Guid Id { get; set; }

		public string Name { get; set; }

		public bool Line1Enabled { get; set; }

		public bool Line2Enabled { get; set; }

		public byte Line1Value { get; set; }

		public byte Line2Value { get; set; }

		public string Line1AString { get; set; }

		public string Line1BString { get; set; }

		public string Line2AString { get; set; }

		public string Line2BString { get; set; }

		public string DateFormat { get; set; }

		public string CustomText { get; set; }
		}
	}
