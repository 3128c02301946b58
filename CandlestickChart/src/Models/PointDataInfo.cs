/*
 * Bindable name, value and brush triple whose setters raise PropertyChanged so bound views
 * refresh.
 */
using System.Windows.Media;
using Prism.Mvvm;
namespace CandlestickChart.Models
{
    public class PointDataInfo:BindableBase
    {
        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                // Equal text returns early, so an unchanged Name raises no notification; Value
                // does the same.
                if (_Name == value)
                    return;
                _Name = value;
                RaisePropertyChanged("Name");
            }
        }
        private string _Value;

        public string Value
        {
            get { return _Value; }
            set
            {
                if (_Value == value)
                    return;
                _Value = value;
                RaisePropertyChanged("Value");
            }
        }
        private Brush _Foreground;

        public Brush Foreground
        {
            get { return _Foreground; }
            set
            {
                // Unlike Name and Value, Foreground notifies on every set, even when given the
                // same brush.
                _Foreground = value;
                RaisePropertyChanged("Foreground");
            }
        }
    }
}
