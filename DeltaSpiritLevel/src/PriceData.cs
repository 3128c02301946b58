/*
 * Represents one strike row of a call/put grid: the strike price, the call and put symbols at that
 * strike, a check box for each side, and the brushes for the price cell. Ticking or clearing
 * either box sends the matching symbol and its new state to the owning view model through
 * SetCallPutCheck. PriceString looks the strike up in the view model's strike_strikePrice_map and
 * otherwise falls back to the number's own text.
 */
using DeltaSpiritLevel.ViewModels;
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace DeltaSpiritLevel
{
    public class PriceData : INotifyPropertyChanged
    {
        /// <summary>
        /// Must be set before either check box changes or PriceString is read, since both call into
        /// it.
        /// </summary>
        private DeltaSpiritLevelViewModel viewModel;
        private PriceData _dataObj;
        private Visibility _RowVisibility;
        private bool _IsChecked_Call;
        private bool _IsChecked_Put;
        private decimal _Price = 0;
        private SolidColorBrush _PriceBG;
        private SolidColorBrush _PriceFG;
        #region protected method

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Public Method

        #endregion

        #region public property
        public PriceData(DeltaSpiritLevelViewModel viewModel)
        {
            _dataObj = this;
            this.viewModel = viewModel;
            // Both brushes come from resources by key. If the resource is not a SolidColorBrush,
            // the as cast leaves the field null.
            _PriceFG = Func.GetResource("OptionTrader.Foreground") as SolidColorBrush;
            _PriceBG = Func.GetResource("OptionTrader.DataGrid.Price.Background") as SolidColorBrush;
            
        }
        public PriceData dataObj
        {
            get { return _dataObj; }
            set
            {
                if (_dataObj == value) return;
                _dataObj = value;
                Notify("dataObj");
            }
        }
        public String RowTitle
        {
            get
            {
                return null;
            }
            set // not in use, however IReport requires it
            {
            }
        }
        public Visibility RowVisibility
        {
            get { return _RowVisibility; }
            set
            {
                if (_RowVisibility == value) return;
                _RowVisibility = value;
                Notify("RowVisibility");
            }
        }
        public bool IsChecked_Call
        {
            get { return _IsChecked_Call; }
            set
            {
                if (_IsChecked_Call == value) return;
                _IsChecked_Call = value;
                Notify("IsChecked_Call");
                // The call passes whatever Symbol_Call holds at that moment, including null if it
                // was never set.
                viewModel.SetCallPutCheck(Symbol_Call, _IsChecked_Call);
            }
        }
        public bool IsChecked_Put
        {
            get { return _IsChecked_Put; }
            set
            {
                if (_IsChecked_Put == value) return;
                _IsChecked_Put = value;
                Notify("IsChecked_Put");
                // Same as the call side, but with Symbol_Put, so each box reports only its own
                // symbol.
                viewModel.SetCallPutCheck(Symbol_Put, _IsChecked_Put);
            }
        }
        /// <summary>
        /// Plain auto-properties, so changing them raises no notification.
        /// </summary>
        public String Symbol_Call { get; set; }
        public String Symbol_Put { get; set; }
        public decimal Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }
        public String PriceString
        {
            get
            {
                // The map is keyed by the decimal strike. On a hit the mapped text is returned.
                // Otherwise decimal.ToString gives the price in the current culture, keeping its
                // scale, so 100.50 shows as 100.50.
                if (viewModel.strike_strikePrice_map.ContainsKey(Price))
                    return viewModel.strike_strikePrice_map[Price];
                return Price.ToString();
            }
            set
            {
            }
        }
        public SolidColorBrush PriceBG
        {
            get { return _PriceBG; }
            set
            {
                // Compared by reference, so assigning a different brush object with the same color
                // still notifies.
                if (_PriceBG == value) return;
                _PriceBG = value;
                Notify("PriceBG");
            }
        }
        public SolidColorBrush PriceFG
        {
            get { return _PriceFG; }
            set
            {
                if (_PriceFG == value) return;
                _PriceFG = value;
                Notify("PriceFG");
            }
        }
        #endregion
    }
}
