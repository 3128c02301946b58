using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QueryHoldLimit.ViewModels
{
    /// <summary>
    /// Base of this module's view models: raises PropertyChanged for the bound view.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string strPropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
