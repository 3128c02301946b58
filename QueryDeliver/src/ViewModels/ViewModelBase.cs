using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QueryDeliver.ViewModels
{
    /// <summary>
    /// Base of QueryDeliver's view models: raises PropertyChanged for the bound view.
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
