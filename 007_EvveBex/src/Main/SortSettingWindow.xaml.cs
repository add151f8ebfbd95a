/*
 * A WPF window for choosing the order sort field (order number or date) and direction, which
 * reports every change to subscribers through OrderSortEvent as an OrderSort. The constructor
 * keeps the starting choice and takes the SortViewData instance from the window resources. The
 * Loaded handler copies that choice into the view data first and subscribes to its events
 * afterwards. Any events the view data raises for those starting values therefore reach no handler
 * here.
 */
using System;
using System.Windows;
using MeldaNia;

// ReSharper disable InvertIf

namespace EvveBex.Main
{
    public partial class SortSettingWindow
    {
        /// <summary>
        /// View data declared in the window's XAML resources under the key "SortViewData". The `as`
        /// cast gives null when the resource has another type.
        /// </summary>
        private SortViewData _sortViewData;

        private string _sortName;

        private bool _isAscending;

        public event EventHandler<OrderSort> OrderSortEvent;

        public SortSettingWindow(string sortName, bool isAscending)
        {
            InitializeComponent();
            _sortViewData = Resources["SortViewData"] as SortViewData;
            _sortName = sortName;
            _isAscending = isAscending;
        }

        /// <summary>
        /// Builds the OrderSort from the view data's current field and direction rather than from
        /// e, so a field change also reports the direction already chosen.
        /// </summary>
        private void _sortViewData_SortOrderEvent(object sender, SortOrderEnum e)
        {
            string sortNameDate = "OrderNumber";

            if (_sortViewData.SortOrder == SortOrderEnum.Date)
            {
                sortNameDate = "OrderDate";
            }

            OnOrderSortEvent
            (
                new OrderSort
                {
                    IsAscending = _sortViewData.SortDirection == SortDirectionEnum.Ascending,
                    SortNameDate = sortNameDate
                }
            );
        }

        /// <summary>
        /// The direction comes from e, and the field comes from the view data's current SortOrder,
        /// so each event carries a complete sort.
        /// </summary>
        private void _sortViewData_SortDirectionEvent(object sender, SortDirectionEnum e)
        {
            OnOrderSortEvent
            (
                new OrderSort
                {
                    IsAscending = e == SortDirectionEnum.Ascending,
                    SortNameDate = _sortViewData.SortOrder == SortOrderEnum.Date ? "OrderDate" : "OrderNumber"
                }
            );
        }

        private void _sortViewData_CloseEvent(object sender, EventArgs e)
        {
            Close();
        }

        protected virtual void OnOrderSortEvent(OrderSort e)
        {
            OrderSortEvent?.Invoke(this, e);
        }

        private void SortSettingWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only the exact string "OrderNumber" selects OrderNumber. Every other name, null
            // included, selects Date.
            _sortViewData.SortOrder = (_sortName == "OrderNumber" ? SortOrderEnum.OrderNumber : SortOrderEnum.Date);
            _sortViewData.SortDirection = _isAscending ? SortDirectionEnum.Ascending : SortDirectionEnum.Descending;
            _sortViewData.CloseEvent += _sortViewData_CloseEvent;
            _sortViewData.SortDirectionEvent += _sortViewData_SortDirectionEvent;
            _sortViewData.SortOrderEvent += _sortViewData_SortOrderEvent;
        }
    }
}
