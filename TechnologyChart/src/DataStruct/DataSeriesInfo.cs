using System.Windows.Media;
using Prism.Mvvm;

namespace TechnologyChart.DataStruct
{
    /// <summary>
    /// The legend line of one data series: its name, the value under the cursor (or the last one)
    /// and the series colour.
    /// </summary>
    public class DataSeriesInfo : BindableBase
    {
        private string name;
        private string value;
        private Color foreground;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string Value
        {
            get => this.value;
            set => SetProperty(ref this.value, value);
        }

        public Color Foreground
        {
            get => foreground;
            set => SetProperty(ref foreground, value);
        }
    }
}
