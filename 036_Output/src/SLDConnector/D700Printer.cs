/*
 * Bindable printer entry: an id and a status text whose setter raises PropertyChanged, with the
 * property name, only when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Output.SLDConnector
{
	public sealed class D700Printer : INotifyPropertyChanged
	{
		public string Id { get; set; }

		private string _status;

		public string Status
		{
			get => _status;
			set
			{
				if (value == _status) return;
				_status = value;
				OnPropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
