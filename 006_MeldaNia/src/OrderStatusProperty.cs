/*
 * Bindable status of an order: the OrderStatus flags are turned into a display brush, while
 * IsPrinted and IsSelected are plain notified flags. Setting OrderStatus raises a change for Brush
 * only, not for OrderStatus itself. The Brush getter recomputes from the flags on every read and
 * leaves its last result in the public _brush field.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace MeldaNia;

public sealed class OrderStatusProperty: INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private bool _isPrinted;
    /// <summary>
    /// Holds the brush from the most recent Brush read; the getter overwrites it each time and
    /// never reads it back.
    /// </summary>
    public Brush _brush;
    private OrderChannelStatus _orderStatus;
    private bool _isSelected;

    public bool IsPrinted
    {
        get => _isPrinted;
        set
        {
            if (value == _isPrinted) return;
            _isPrinted = value;
            OnPropertyChanged();
        }
    }

    public OrderChannelStatus OrderStatus
    {
        get => _orderStatus;
        set
        {
            if (_orderStatus == value) return;
            _orderStatus = value;
            OnPropertyChanged(nameof(Brush));
        }
    }

    /// <summary>
    /// Priority chain: OrderError first, then NotFulfilled, NoChannel, Printing, AwaitingPrinting,
    /// NoJob, JobError, NotRendered, RenderingError and MissingImages, otherwise black. Example:
    /// NoChannel and Printing set together yield Red, because NoChannel is tested before Printing.
    /// </summary>
    public Brush Brush
    {
        get
        {
            /*This must be the first status check*/
            if (_orderStatus.HasFlag(OrderChannelStatus.OrderError))
            {
                _brush = Brushes.OrangeRed;
                return _brush;
            }
            if ((_orderStatus & OrderChannelStatus.NotFulfilled) == OrderChannelStatus.NotFulfilled)
            {
                _brush = Brushes.DarkKhaki;
            }else if ((_orderStatus & OrderChannelStatus.NoChannel) == OrderChannelStatus.NoChannel)
            {
                _brush = Brushes.Red;
            }
            else if ((_orderStatus & OrderChannelStatus.Printing) == OrderChannelStatus.Printing)
            {
                _brush = Brushes.DarkGray;
            }
            else if ((_orderStatus & OrderChannelStatus.AwaitingPrinting) == OrderChannelStatus.AwaitingPrinting)
            {
                _brush = Brushes.LightSlateGray;
            }
            else if ((_orderStatus & OrderChannelStatus.NoJob) == OrderChannelStatus.NoJob)
            {
                // Unlike the shared Brushes values, this opaque near-black brush (40,40,40) is
                // created anew on every read that reaches this case.
                _brush = new SolidColorBrush(Color.FromArgb(255, 40, 40, 40));
            }
            else if ((_orderStatus & OrderChannelStatus.JobError) == OrderChannelStatus.JobError)
            {
                _brush = Brushes.DarkRed;
            }
            else if ((_orderStatus & OrderChannelStatus.NotRendered) == OrderChannelStatus.NotRendered)
            {
                _brush = Brushes.DarkGoldenrod;
            }
            else if ((_orderStatus & OrderChannelStatus.RenderingError) == OrderChannelStatus.RenderingError)
            {
                _brush = Brushes.DarkGoldenrod;
            }
            else if ((_orderStatus & OrderChannelStatus.MissingImages) == OrderChannelStatus.MissingImages)
            {
                _brush = Brushes.DarkRed;
            }
            else _brush = Brushes.Black;
            return _brush;
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value) return;
            _isSelected = value;
            OnPropertyChanged();
        }

    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

}
