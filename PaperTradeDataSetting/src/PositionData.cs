/*
 * Grid row holding one symbol's simulated long and short quantities and average prices, with a
 * product name and tick size looked up from instrument info. Every change to a stored value first
 * asks the owning view to compare the grid with its saved snapshot and then raises
 * PropertyChanged, so the save button follows edits as they happen. Setting a quantity can also
 * fill in a missing average price from the view model's latest-price cache.
 */
using System.Windows;
using PaperTradeDataSetting.ViewModels;
using PaperTradeDataSetting.Views;
using System.ComponentModel;

namespace PaperTradeDataSetting
{
    public class PositionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning view; Notify calls it on every change, so it must be set before any setter runs.
        /// </summary>
        private PaperTradeDataSettingView View;
        private string _Symbol;
        private int _LongQty;
        private int _ShortQty;
        private decimal _LongAvgPrice;
        private decimal _ShortAvgPrice;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// IsDifferent runs before listeners hear of the change. It also runs for each setter call
        /// inside an object initializer, so building a row with values triggers several
        /// comparisons.
        /// </summary>
        protected void Notify(string propName)
        {
            this.View.IsDifferent();

            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;

                _Symbol = value;
                Notify("Symbol");
                // Product and TickSize are derived from Symbol, so bindings to them are refreshed
                // together with it.
                Notify("Product");
                Notify("TickSize");
            }
        }
        /// <summary>
        /// Display name built from the symbol's SetPRIADJ instrument entry; the raw symbol is
        /// returned when that name comes back empty. Assignments are ignored.
        /// </summary>
        public string Product
        {
            get
            {
                string setPRIADJ = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", Symbol);
                string product = TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(Symbol, setPRIADJ);
                if (!string.IsNullOrEmpty(product))
                    return product;

                return Symbol;
            }
            set { }
        }
        public int LongQty
        {
            get
            {
                return _LongQty;
            }
            set
            {
                if (_LongQty == value)
                    return;
                _LongQty = value;
                Notify("LongQty");

                decimal price;//填入最新均價
                // Only runs when the quantity becomes positive and no price has been set yet. For
                // example, LongQty going from 0 to 5, with LongAvgPrice at 0 and a cached price of
                // 101.5, sets LongAvgPrice to 101.5. A price that is already positive is kept.
                if (_LongQty > 0 && LongAvgPrice <= 0 && PaperTradeDataSettingViewModel.dict_symbol_price.TryGetValue(Symbol, out price))
                    LongAvgPrice = price;
            }
        }
        public int ShortQty
        {
            get
            {
                return _ShortQty;
            }
            set
            {
                if (_ShortQty == value)
                    return;
                _ShortQty = value;
                Notify("ShortQty");

                decimal price;//填入最新均價
                // Same rule as LongQty: a positive quantity with no price set takes the cached
                // latest price for the symbol, if one exists.
                if (_ShortQty > 0 && ShortAvgPrice <= 0 && PaperTradeDataSettingViewModel.dict_symbol_price.TryGetValue(Symbol, out price))
                    ShortAvgPrice = price;
            }
        }
        public decimal LongAvgPrice
        {
            get { return _LongAvgPrice; }
            set
            {
                if (_LongAvgPrice == value)
                    return;

                _LongAvgPrice = value;

                // Normalizes any zero to default, so that a parsed 0.00 becomes 0. The text
                // compared in IsDifferent and written by SaveData then reads 0.
                if (_LongAvgPrice - decimal.Zero == 0)
                    _LongAvgPrice = default;

                Notify("LongAvgPrice");
            }
        }
        public decimal ShortAvgPrice
        {
            get { return _ShortAvgPrice; }
            set
            {
                if (_ShortAvgPrice == value)
                    return;

                _ShortAvgPrice = value;

                // Same zero normalization as LongAvgPrice, which keeps the saved-versus-edited
                // string comparison stable.
                if (_ShortAvgPrice - decimal.Zero == 0)
                    _ShortAvgPrice = default;

                Notify("ShortAvgPrice");
            }
        }
        /// <summary>
        /// Parsed from instrument info entry "2" for the symbol. Returns 0 when that text does not
        /// parse and 1 when there is no symbol. Assignments are ignored.
        /// </summary>
        public decimal TickSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Symbol))
                {
                    decimal d;
                    decimal.TryParse(TCoreAPI.Util.GetSingleInstrumentInfo("2", Symbol), out d);
                    return d;
                }
                return 1;
            }
            set { }
        }

        /// <summary>
        /// view must be a PaperTradeDataSettingView or the cast throws. The symbol is written
        /// straight to its field, so construction itself raises no notifications.
        /// </summary>
        public PositionData(DependencyObject view,string symbol)
        {
            this.View = (PaperTradeDataSettingView)view;
            this._Symbol = symbol;
        }
    }
}
