using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Prism.Commands;

namespace EvveBex.Main
{
	public enum SortOrderEnum
	{
		OrderNumber,
		Date
	}

	public enum SortDirectionEnum
	{
		Ascending,
		Descending
	}

	/// <summary>
	/// The sort chosen in the sort window: the property to sort both order lists by
	/// ("OrderNumber" or "OrderDate") and the direction.
	/// </summary>
	public class OrderSort : EventArgs
	{
		public bool IsAscending { get; set; }
		public string SortNameDate { get; set; }
	}

	/// <summary>
	/// View data of the sort window. A changed value is raised at once as SortOrderEvent or
	/// SortDirectionEvent; the window has no apply step.
	/// </summary>
	public class SortViewData : INotifyPropertyChanged
	{
		private SortOrderEnum _sortOrder;
		private SortDirectionEnum _sortDirection;

		public SortViewData()
		{
			CloseCommand = new DelegateCommand(() => CloseEvent?.Invoke(this, EventArgs.Empty));
		}

		public event EventHandler CloseEvent;
		public event EventHandler<SortOrderEnum> SortOrderEvent;
		public event EventHandler<SortDirectionEnum> SortDirectionEvent;
		public event PropertyChangedEventHandler PropertyChanged;

		public ICommand CloseCommand { get; }

		public SortOrderEnum[] SortOrders { get; } = { SortOrderEnum.OrderNumber, SortOrderEnum.Date };

		public SortDirectionEnum[] SortDirections { get; } = { SortDirectionEnum.Ascending, SortDirectionEnum.Descending };

		public SortOrderEnum SortOrder
		{
			get { return _sortOrder; }
			set
			{
				if (value == _sortOrder) return;
				_sortOrder = value;
				OnPropertyChanged();
				SortOrderEvent?.Invoke(this, value);
			}
		}

		public SortDirectionEnum SortDirection
		{
			get { return _sortDirection; }
			set
			{
				if (value == _sortDirection) return;
				_sortDirection = value;
				OnPropertyChanged();
				SortDirectionEvent?.Invoke(this, value);
			}
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
