/*
 * Base class for the bindable view models. OnPropertyChanged fills in the caller's member name
 * when no name is given and raises PropertyChanged, doing nothing when no handler is attached.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SpreadQuote.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string strPropertyName = "")
        {
            OnPropertyChanged(new PropertyChangedEventArgs(strPropertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}
