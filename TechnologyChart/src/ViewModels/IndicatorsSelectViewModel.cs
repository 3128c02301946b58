using System.Collections.ObjectModel;
using TechnologyChart.DataStruct;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// Exposes a list of items for binding; nothing is added to it here.
    /// </summary>
    internal class IndicatorsSelectViewModel 
    {
        public ObservableCollection<object> ItemsSource { get; } = new ObservableCollection<object>();

        public IndicatorsSelectViewModel()
        {

        }
    }
}
