using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OMInterfaces
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the calling property, or for all
    /// properties when the name is null.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
