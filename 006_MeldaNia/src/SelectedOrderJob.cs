using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MeldaNia;

/// <summary>
/// What the main window has selected: one order or one job, never both. Selecting one clears the
/// other; setting either again, even to the same item, raises its change so bound details
/// refresh.
/// </summary>
public sealed class SelectedOrderJob : INotifyPropertyChanged
{
    private RalrenoOrder _meldaNiaelected;
    private RalrenoJob _ralrenoJobSelected;
    private bool _outputSelectionEnabled;

    public RalrenoOrder MeldaNiaelected
    {
        get => _meldaNiaelected;
        set
        {
            _meldaNiaelected = value;
            if (value != null && _ralrenoJobSelected != null)
            {
                _ralrenoJobSelected = null;
                OnPropertyChanged(nameof(RalrenoJobSelected));
            }
            OnPropertyChanged();
            UpdateSelectionEnabled();
        }
    }

    public RalrenoJob RalrenoJobSelected
    {
        get => _ralrenoJobSelected;
        set
        {
            _ralrenoJobSelected = value;
            if (value != null && _meldaNiaelected != null)
            {
                _meldaNiaelected = null;
                OnPropertyChanged(nameof(MeldaNiaelected));
            }
            OnPropertyChanged();
            UpdateSelectionEnabled();
        }
    }

    /// <summary>
    /// True while a job is selected that is not printing, so an output can be chosen for it.
    /// </summary>
    public bool OutputSelectionEnabled
    {
        get => _outputSelectionEnabled;
        private set
        {
            if (value == _outputSelectionEnabled) return;
            _outputSelectionEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Raises the change of the selected order and job, so their details and images are read
    /// again.
    /// </summary>
    public void UpdateDetails()
    {
        OnPropertyChanged(nameof(MeldaNiaelected));
        OnPropertyChanged(nameof(RalrenoJobSelected));
    }

    public void UpdateSelectionEnabled()
    {
        OutputSelectionEnabled = _ralrenoJobSelected != null &&
                                 !_ralrenoJobSelected.JobStatusProperty.Status.HasFlag(OrderChannelStatus.Printing);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
