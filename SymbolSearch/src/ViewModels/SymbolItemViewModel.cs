/*
 * Holds the five strings of one list entry as bindable properties. Each setter goes through
 * Prism's SetProperty, which stores the value and raises PropertyChanged only when it differs from
 * the stored one, so a bound list refreshes only on a real change.
 */
using Prism.Mvvm;

namespace SymbolSearch.ViewModels
{
    /// <summary>
    /// One entry of the extend popup's month items and symbol list, and of the history list.
    /// </summary>
    public class SymbolItemViewModel : BindableBase
    {
        /// <summary>
        /// Set these only through the properties: writing a field directly raises no change notice,
        /// so a bound view keeps showing the old text.
        /// </summary>
        private string _Name;
        private string _Symbol;
        private string _SymbolName;
        private string _ShortName;
        private string _TradeSymbol;

        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { SetProperty(ref _Symbol, value); }
        }

        public string SymbolName
        {
            get { return _SymbolName; }
            set { SetProperty(ref _SymbolName, value); }
        }

        public string ShortName
        {
            get { return _ShortName; }
            set { SetProperty(ref _ShortName, value); }
        }

        public string TradeSymbol
        {
            get { return _TradeSymbol; }
            set { SetProperty(ref _TradeSymbol, value); }
        }
    }
}
