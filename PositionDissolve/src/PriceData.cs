/*
 * Provides the row objects for a price-ladder grid bound to PositionDissolveViewModel. PriceData
 * holds one price and its foreground and background brushes, and shows its price as text. That
 * text is taken from the view model's strike_strikePrice_map when the price is a key there, and
 * from the decimal itself otherwise. OptionData keeps parallel collections (data, symbol, long and
 * short quantities, visibility, background, opacity) that callers address by one shared cell
 * index. Each of its setter methods changes one slot and raises PropertyChanged with the
 * collection's name, but only when the stored value actually changes.
 */
using PositionDissolve.ViewModels;
using I4Framework;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace PositionDissolve
{
    public class PriceData : INotifyPropertyChanged
    {
        /// <summary>
        /// Back reference used only by PriceString to look up strike display text.
        /// </summary>
        private PositionDissolveViewModel viewModel;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propName with the calling property's name, so property setters
        /// can call Notify() with no argument.
        /// </summary>
        protected void Notify([CallerMemberName] string propName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        
        public PriceData(decimal price, PositionDissolveViewModel _viewModel)
        {
            // The row refers to itself through dataobj until a caller assigns another object.
            _dataobj = this;
            viewModel = _viewModel;
            _Price = price;
            // The resource is cast with as, so PriceFG starts out null if that resource is not a
            // SolidColorBrush.
            _PriceFG = Func.GetResource("DataGridFG", null) as SolidColorBrush;
            _PriceBG = Brushes.Transparent;
        }

        /// <summary>
        /// Always returns an empty string; assigned values are discarded, so a binding can write to
        /// it without effect.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        object _dataobj;
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }
        SolidColorBrush _PriceFG;
        public SolidColorBrush PriceFG 
        { 
            get { return _PriceFG; }
            set
            {
                // Brushes compare by reference here, so a new brush with the same color still
                // counts as a change and raises a notification.
                if (_PriceFG == value) return;
                _PriceFG = value;
                Notify();
            }
        }
        SolidColorBrush _PriceBG;
        public SolidColorBrush PriceBG
        {
            get { return _PriceBG; }
            set
            {
                if (_PriceBG == value) return;
                _PriceBG = value;
                Notify();
            }
        }
        decimal _Price;
        public decimal Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify();
                // PriceString is derived from Price, so its binding must be told to refresh as
                // well.
                Notify("PriceString");
            }
        }
        public string PriceString
        {
            get
            {
                // A price that is a key in the map shows the mapped string; any other price falls
                // back to its plain decimal text, for example 107.5m shows as 107.5.
                if (viewModel.strike_strikePrice_map.ContainsKey(Price))
                {
                    return viewModel.strike_strikePrice_map[Price];
                }
                return Price.ToString();
            }
            // Writes are ignored because the text is always derived from Price.
            set { }
        }
    }

    /// <summary>
    /// OptionData's collections start empty, so a caller must add an entry to each one before using
    /// the Set methods; their indexers throw ArgumentOutOfRangeException for an index that does not
    /// exist yet.
    /// </summary>
    public class OptionData : INotifyPropertyChanged
    {
        private PositionDissolveViewModel viewModel;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify([CallerMemberName] string propName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        public void DoNotify(string name)
        {
            Notify(name);
        }
        private List<string> _ListSymbol = new List<string>();
        public ObservableCollection<string> Data { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> Symbol { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> LongQty { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> ShortQty { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<Visibility> LongVisibility { get; set; } = new ObservableCollection<Visibility>();
        public ObservableCollection<Visibility> ShortVisibility { get; set; } = new ObservableCollection<Visibility>();
        public ObservableCollection<SolidColorBrush> LongBG { get; set; } = new ObservableCollection<SolidColorBrush>();
        public ObservableCollection<SolidColorBrush> ShortBG { get; set; } = new ObservableCollection<SolidColorBrush>();
        public ObservableCollection<double> LongOpacity { get; set; } = new ObservableCollection<double>();
        public ObservableCollection<double> ShortOpacity { get; set; } = new ObservableCollection<double>();

        public OptionData(decimal price, PositionDissolveViewModel _viewModel)
        {
            _Price = price;
            viewModel = _viewModel;
            _dataobj = this;
        }

        public string RowTitle { get { return ""; } set { } }
        object _dataobj;
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }
        decimal _Price;
        public decimal Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify();
            }
        }
        public List<string> ListSymbol
        {
            get { return _ListSymbol; }
            set
            {
                if (_ListSymbol == value) return;
                _ListSymbol = value;
                Notify();
            }
        }
        /// <summary>
        /// A single static brush shared by every row; SetLongBG and SetShortBG compare against this
        /// same instance, so the reference check stays valid.
        /// </summary>
        static SolidColorBrush brush_selected = Brushes.DarkOrange;
        /// <summary>
        /// Besides the collection's own Replace notification from its indexer, this raises
        /// PropertyChanged named after the collection so whole-collection bindings refresh.
        /// </summary>
        public void SetData(int index, string data)
        {
            if (Data[index] == data) return;
            Data[index] = data;
            Notify("Data");
        }
        public void SetLongQty(int index, string data)
        {
            if (LongQty[index] == data) return;
            LongQty[index] = data;
            Notify("LongQty");
        }
        public void SetShortQty(int index, string data)
        {
            if (ShortQty[index] == data) return;
            ShortQty[index] = data;
            Notify("ShortQty");
        }
        public void SetLongVisibility(int index, Visibility data)
        {
            if (LongVisibility[index] == data) return;
            LongVisibility[index] = data;
            Notify("LongVisibility");
        }        
        public void SetShortVisibility(int index, Visibility data)
        {
            if (ShortVisibility[index] == data) return;
            ShortVisibility[index] = data;
            Notify("ShortVisibility");
        }
        /// <summary>
        /// isChecked picks DarkOrange or Transparent for the slot; calling again with the same flag
        /// does nothing.
        /// </summary>
        public void SetLongBG(int index, bool isChecked)
        {
            if (isChecked)
            {
                if (LongBG[index] == brush_selected) return;
                LongBG[index] = brush_selected;
                Notify("LongBG");
            }
            else
            {
                if (LongBG[index] == Brushes.Transparent) return;
                LongBG[index] = Brushes.Transparent;
                Notify("LongBG");
            }            
        }
        public void SetShortBG(int index, bool isChecked)
        {
            if (isChecked)
            {
                if (ShortBG[index] == brush_selected) return;
                ShortBG[index] = brush_selected;
                Notify("ShortBG");
            }
            else
            {
                if (ShortBG[index] == Brushes.Transparent) return;
                ShortBG[index] = Brushes.Transparent;
                Notify("ShortBG");
            }
        }
        /// <summary>
        /// Enabled cells are fully opaque and disabled ones 0.2; exact double comparison works
        /// because these methods only ever write these two literals. Example: SetLongOpacity(3,
        /// false) on a slot holding 1 stores 0.2 and notifies LongOpacity, and a second identical
        /// call changes nothing.
        /// </summary>
        public void SetLongOpacity(int index, bool isEnable)
        {
            if (isEnable)
            {
                if (LongOpacity[index] != 1)
                {
                    LongOpacity[index] = 1;
                    Notify("LongOpacity");
                }
            }
            else
            {
                if (LongOpacity[index] != 0.2)
                {
                    LongOpacity[index] = 0.2;
                    Notify("LongOpacity");
                }
            }
        }
        /// <summary>
        /// Follows the same rule as SetLongOpacity, applied to the short side.
        /// </summary>
        public void SetShortOpacity(int index, bool isEnable)
        {
            if (isEnable)
            {
                if (ShortOpacity[index] != 1)
                {
                    ShortOpacity[index] = 1;
                    Notify("ShortOpacity");
                }
            }
            else
            {
                if (ShortOpacity[index] != 0.2)
                {
                    ShortOpacity[index] = 0.2;
                    Notify("ShortOpacity");
                }
            }
        }
    }
}
