using System.ComponentModel;

namespace TVChart.ViewModels
{
    /// <summary>
    /// Base of the chart's view models (OnPropertyChanged in the setters).
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string strPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
