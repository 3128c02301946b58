using Prism.Mvvm;

namespace FuturesMarketGrid.ViewModels
{
    /// <summary>
    /// Header row of one product class in the grid. The view folds and unfolds the class's rows
    /// (border_month_MouseLeftButtonUp) and sets the font size of every header.
    /// </summary>
    public class GroupItemModel : BindableBase
    {
        private string _GroupName;
        public string GroupName
        {
            get { return _GroupName; }
            set { SetProperty(ref _GroupName, value); }
        }

        private bool _IsExpanded = true;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { SetProperty(ref _IsExpanded, value); }
        }

        private int _FontSize = 13;
        public int FontSize
        {
            get { return _FontSize; }
            set { SetProperty(ref _FontSize, value); }
        }
    }
}
