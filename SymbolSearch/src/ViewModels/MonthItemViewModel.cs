using Prism.Mvvm;

namespace SymbolSearch.ViewModels
{
    /// <summary>
    /// A month chip of the extend popup: Header is the month without its century (the view sets it),
    /// IsSelected marks the month of the selected symbol.
    /// </summary>
    public class MonthItemViewModel : BindableBase
    {
        private string _Header;
        private bool _IsSelected;

        public string Header
        {
            get { return _Header; }
            set { SetProperty(ref _Header, value); }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }
    }
}
