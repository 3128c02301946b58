/*
 * Bindable entry for one chart series, holding a fixed alias and title plus a value string and two
 * brushes that notify the UI when they change. Alias and Title are plain properties, so changing
 * them later raises no notification.
 */
using I4Framework;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Media;

namespace SpreadTechChart.Models
{
    public class SeriesInfoModel : BindableBase
    {
        public string Alias { get; set; }   // ySeries0、ySeries1

        public string Title { get; set; }   // 标题

        private string _value;
        public string Value                 // 值
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);
            }
        }

        private Brush _valueColor;
        public Brush ValueColor
        {
            get { return _valueColor; }
            set
            {
                SetProperty(ref _valueColor, value);
            }
        }

        private Brush _titleColor;
        public Brush TitleColor
        {
            get { return _titleColor; }
            set
            {
                SetProperty(ref _titleColor, value);
            }
        }

        public SeriesInfoModel(string alias, string title = "")
        {
            Alias = alias;
            Title = title;
            // Application.FindResource throws when a key is missing. The white fallback therefore
            // applies only when a resource exists but is not a SolidColorBrush.
            // Application.Current must be non-null, so this constructor needs a running WPF
            // application.
            var whiteBr = Application.Current.FindResource("M2UIControl.MajorFG") as SolidColorBrush;
            var grayBr = Application.Current.FindResource("M2UIControl.SubFG") as SolidColorBrush;
            ValueColor = whiteBr ?? new SolidColorBrush(Colors.White);
            TitleColor = grayBr ?? new SolidColorBrush(Colors.White);
        }
    }
}
