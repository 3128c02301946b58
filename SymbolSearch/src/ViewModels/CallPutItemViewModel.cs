using Prism.Mvvm;

namespace SymbolSearch.ViewModels
{
    /// <summary>
    /// The Call / Put chip of the extend popup: Header is the view's Tag, IsSelected marks the side of
    /// the selected option symbol.
    /// </summary>
    public class CallPutItemViewModel : BindableBase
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
