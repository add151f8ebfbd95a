/*
 * Bindable holder for a single IsActive flag; its setter raises PropertyChanged, named through
 * CallerMemberName, only when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MeldaNia;

public sealed class SelectedOrderJobStatus : INotifyPropertyChanged
{
    private bool _isActive;

    public bool IsActive
    {
        get => _isActive;
        set
        {
            if (value == _isActive) return;
            _isActive = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
