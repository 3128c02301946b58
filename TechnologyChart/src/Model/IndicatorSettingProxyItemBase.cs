/*
 * Base for the bindable items of the indicator settings view. It derives from Prism's BindableBase
 * and holds a display Name that raises PropertyChanged only when the name actually changes.
 */
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;

namespace TechnologyChart.Model
{
    internal abstract class IndicatorSettingProxyItemBase : BindableBase
    {
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                {
                    return;
                }
                name = value;
                RaisePropertyChanged();
            }
        }

        protected IndicatorSettingProxyItemBase()
        {
        }
    }
}
