using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ReportMonitor.ViewModels
{
    /// <summary>
    /// Base for the report monitor's view models. It raises PropertyChanged to bound views.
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
