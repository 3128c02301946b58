/*
 * Base for the module's view models: a derived class calls OnPropertyChanged inside a property
 * setter, and the compiler supplies that property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace StrategyPositionModule.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string strPropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
