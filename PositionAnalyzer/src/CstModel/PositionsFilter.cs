using PositionAnalyzer.DataStruct;
using PositionAnalyzer.ViewModels;
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace PositionAnalyzer.CstModel
{
    /// <summary>
    /// The state behind PositionsFilterViewModel: the position and sim rows with their summary row, the analyse checks, the sim page and the display type.
    /// </summary>
    internal class PositionsFilter
    {
        public bool IsLoading { get; set; }
        public bool? IsPositionAllAnalyzeCheck { get; set; }
        public bool? IsSimPositionAllAnalyzeCheck { get; set; }
        public bool IsPopupOpen { get; set; }
        public bool IsAnalyzing { get; set; }
        public int SimPage { get; set; }
        public PositionItemViewModel SumPositionInfo { get; set; }
        public ObservableCollection<BindableBase> PositionItemsSource { get; set; } = new ObservableCollection<BindableBase>();
        public ObservableCollection<BindableBase> SimPositionItemsSource { get; set; } = new ObservableCollection<BindableBase>();
        public DisplayTypeEnum DisplayType { get; set; }
    }
}
