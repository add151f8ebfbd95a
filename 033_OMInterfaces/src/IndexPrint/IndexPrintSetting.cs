using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OMInterfaces.IndexPrint
	{
	/// <summary>
	/// The editable part of an index print layout; each change raises PropertyChanged.
	/// </summary>
	public class IndexPrintBase : INotifyPropertyChanged
		{
		private string _name;
		private string _channel;
		private double? _width;
		private double? _height;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name { get => _name; set => Set(ref _name, value); }

		public string Channel { get => _channel; set => Set(ref _channel, value); }

		public double? Width { get => _width; set => Set(ref _width, value); }

		public double? Height { get => _height; set => Set(ref _height, value); }

		protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
			{
			if (Equals(field, value)) return;
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

	/// <summary>
	/// An index print layout of one output; Id is null until it is saved.
	/// </summary>
	public class IndexPrintSetting : IndexPrintBase
		{
		public Guid? Id { get; set; }

		public Guid MinilabId { get; set; }

		public string MinilabName { get; set; }

		public string MinilabType { get; set; }

		/// <summary>
		/// A snapshot of the editable values.
		/// </summary>
		public IndexPrintBase Copy()
			{
			return new IndexPrintBase { Name = Name, Channel = Channel, Width = Width, Height = Height };
			}
		}
	}
