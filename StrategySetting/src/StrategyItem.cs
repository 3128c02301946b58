/*
 * Represents one saved order strategy as a bindable row: the constructor parses its stored
 * settings, and change notifications feed the UI. The setters for Name, Qty, PriceType,
 * PositionEffect and EnableSliced each raise PropertyChanged and then persist the whole item
 * through Common.SaveStrategy. Name also renames matching history sections and broadcasts the new
 * name. Price and Greek values raise a second notification for a formatted string twin that is
 * computed on every read. StrategyDetailItem is a simple bindable row of product, symbol and
 * quantity text.
 */
using I4Framework;
using static I4Framework.Define;
using StrategySetting.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace StrategySetting
{
    public class StrategyItem : INotifyPropertyChanged
    {
        private StrategySettingViewModel viewModel;
        /// <summary>
        /// Fields are assigned directly rather than through the setters, so building an item raises
        /// no notifications and writes nothing to the strategy file.
        /// </summary>
        public StrategyItem(StrategySettingViewModel viewModel, string guid, string name, string symbols, string qtys, int setqty, int pricetype, string enablesliced, int positioneffect)
        {
            this.viewModel = viewModel;

            // dataObj starts out pointing at the item itself.
            _dataObj = this;
            _Guid = guid;
            _Name = name;
            string[] arraySymbol = symbols.Split(',');
            string[] arrayQty = qtys.Split(',');

            // Symbols and quantities pair by position, so the map is filled only when both comma
            // lists have the same count. For example, "A,B" with "1" leaves it empty.
            if (arraySymbol.Length == arrayQty.Length)
            {
                for (int i = 0; i < arraySymbol.Length; i++)
                {
                    int qty;
                    // Entries whose quantity is not an integer are skipped, and a repeated symbol
                    // keeps its last quantity. For example, "A,B,A" with "1,x,3" gives only A→3.
                    if (int.TryParse(arrayQty[i], out qty))
                    {
                        dict_SymbolQty[arraySymbol[i]] = qty;
                    }
                }
            }
            _Qty = setqty;
            _PriceType = pricetype;
            // Only the exact text "1" enables slicing, which matches what SaveStrategy writes.
            _EnableSliced = enablesliced == "1" ? true : false;
            _PositionEffect = positioneffect;

            // This is a substring test on the raw symbol list: if any symbol contains "TC.F" or
            // "TC.O", the position-effect choice is enabled for the whole strategy.
            if (symbols.Contains("TC.F")||symbols.Contains("TC.O"))
            {
                _EnablePositionEffect = true;
            }
            else
            {
                _EnablePositionEffect = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets outside code raise a change notification for any property name, including the
        /// computed string properties.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Maps each symbol to its quantity. Built by the constructor; changes to it are not
        /// notified.
        /// </summary>
        public Dictionary<string, int> dict_SymbolQty = new Dictionary<string, int>();

        private string _Guid;
        /// <summary>
        /// Always reads as an empty string, and assigned values are discarded.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {

            }
        }

        public string Guid
        {
            get
            {
                return _Guid;
            }
            // Changing the Guid only raises a notification. Nothing is persisted or renamed.
            set
            {
                if (_Guid == value)
                {
                    return;
                }

                _Guid = value;
                this.Notify("Guid");
            }
        }

        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name == value)
                {
                    return;
                }

                _Name = value;
                this.Notify("Name");
                // The whole item is rewritten into its Guid section, and then each history section
                // prefixed by the Guid receives the new name.
                Common.SaveStrategy(this);
                Common.UpdateHistoryName(this);

                // The broadcast topic embeds the Guid (for example "OrderSetting_ChangeName_abc"
                // for Guid "abc"), so the broadcast is skipped when there is no Guid.
                if (!string.IsNullOrEmpty(this.Guid))
                {
                    I4Framework.Func.SendMessage(this, MessageType.StringDate, _Name, $"OrderSetting_ChangeName_{this.Guid}");
                }
            }
        }

        private int _PriceType;
        public int PriceType
        {
            get
            {
                return _PriceType;
            }
            set
            {
                if (_PriceType == value)
                {
                    return;
                }

                _PriceType = value;
                this.Notify("PriceType");
                // Persists every stored field of the item, not just the price type.
                Common.SaveStrategy(this);
            }
        }

        private int _PositionEffect;
        public int PositionEffect
        {
            get
            {
                return _PositionEffect;
            }
            set
            {
                if (_PositionEffect == value)
                {
                    return;
                }

                _PositionEffect = value;
                this.Notify("PositionEffect");
                Common.SaveStrategy(this);
            }
        }

        /// <summary>
        /// Public backing field that the constructor writes directly. The property setter only
        /// notifies and never saves.
        /// </summary>
        public bool _EnablePositionEffect=true;

        public bool EnablePositionEffect
        {
            get
            {
                return _EnablePositionEffect;
            }
            set
            {
                if (_EnablePositionEffect == value)
                {
                    return;
                }

                _EnablePositionEffect = value;
                this.Notify("EnablePositionEffect");
            }
        }

        /// <summary>
        /// Defaults to 1, but the constructor always replaces it with the stored quantity.
        /// </summary>
        int _Qty = 1;
        public int Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                if (_Qty == value)
                {
                    return;
                }

                _Qty = value;
                // The cap is applied after the equality test. Assigning 12000000 stores 9999999,
                // notifies and saves. Assigning 12000000 again passes the test once more, because
                // 9999999 differs from it, and saves again.
                if (_Qty > 9999999)
                {
                    _Qty = 9999999;
                }
                this.Notify("Qty");
                Common.SaveStrategy(this);
            }
        }

        private Decimal _Delta;
        public Decimal Delta
        {
            get
            {
                return _Delta;
            }
            set
            {
                if (_Delta == value)
                {
                    return;
                }

                _Delta = value;
                this.Notify("Delta");
                // The formatted twin is derived on every read, so it is notified alongside the raw
                // value for bound views to refresh.
                this.Notify("DeltaString");
            }
        }

        private Decimal _Gamma;
        public Decimal Gamma
        {
            get
            {
                return _Gamma;
            }
            set
            {
                if (_Gamma == value)
                {
                    return;
                }

                _Gamma = value;
                this.Notify("Gamma");
                this.Notify("GammaString");

            }
        }

        private Decimal _Theta;
        public Decimal Theta
        {
            get
            {
                return _Theta;
            }
            set
            {
                if (_Theta == value)
                {
                    return;
                }

                _Theta = value;
                this.Notify("Theta");
                this.Notify("ThetaString");
            }
        }

        private Decimal _Vega;
        public Decimal Vega
        {
            get
            {
                return _Vega;
            }
            set
            {
                if (_Vega == value)
                {
                    return;
                }

                _Vega = value;
                this.Notify("Vega");
                this.Notify("VegaString");
            }
        }

        public string DeltaString
        {
            get
            {
                // Formatting goes through the module's static OrderService, which is set in
                // StrategySettingModule.OnInitialized. The setter discards values.
                return StrategySettingModule.OrderService.ConvertToDollarGreeksString(Delta);
            }
            set
            {

            }
        }

        public string GammaString
        {
            get
            {
                return StrategySettingModule.OrderService.ConvertToDollarGreeksString(Gamma);
            }
            set
            {

            }
        }


        public string ThetaString
        {
            get
            {
                return StrategySettingModule.OrderService.ConvertToDollarGreeksString(Theta);
            }
            set
            {

            }
        }

        public string VegaString
        {
            get
            {
                return StrategySettingModule.OrderService.ConvertToDollarGreeksString(Vega);
            }
            set
            {

            }
        }

        private Decimal _Bid;
        public Decimal Bid
        {
            get
            {
                return _Bid;
            }
            set
            {
                if (_Bid == value)
                {
                    return;
                }

                _Bid = value;
                this.Notify("Bid");
                this.Notify("BidString");
            }
        }

        public string BidString
        {
            get
            {
                // long.MinValue marks a missing price and is shown as "-". Any other value,
                // including 0, is shown as its decimal text.
                if (Bid != long.MinValue)
                {
                    return Bid.ToString();
                }

                return "-";
            }
            set
            {

            }
        }

        private Decimal _Ask;
        public Decimal Ask
        {
            get
            {
                return _Ask;
            }
            set
            {
                if (_Ask == value)
                {
                    return;
                }

                _Ask = value;
                this.Notify("Ask");
                this.Notify("AskString");
            }
        }

        public string AskString
        {
            get
            {
                // Uses the same missing-price sentinel as BidString.
                if (Ask != long.MinValue)
                {
                    return Ask.ToString();
                }

                return "-";
            }
            set
            {

            }
        }

        private Decimal _Theory;
        public Decimal Theory
        {
            get
            {
                return _Theory;
            }
            set
            {
                if (_Theory == value)
                {
                    return;
                }

                _Theory = value;
                this.Notify("Theory");
                this.Notify("TheoryString");
            }
        }

        public string TheoryString
        {
            get
            {
                // Uses the same missing-price sentinel as BidString.
                if (Theory != long.MinValue)
                {
                    return Theory.ToString();
                }

                return "-";
            }
            set
            {

            }
        }

        private bool _EnableSliced;
        public bool EnableSliced
        {
            get
            {
                return _EnableSliced;
            }
            set
            {
                if (_EnableSliced == value)
                {
                    return;
                }

                _EnableSliced = value;
                this.Notify("EnableSliced");
                Common.SaveStrategy(this);
            }
        }

        private object _dataObj;
        /// <summary>
        /// The constructor sets this to the item itself.
        /// </summary>
        public object dataObj
        {
            get
            {
                return _dataObj;
            }
            set
            {
                if (_dataObj == value)
                {
                    return;
                }

                _dataObj = value;
                this.Notify("dataObj");
            }
        }

        /// <summary>
        /// Detail rows for the strategy. This stays null until something assigns a collection.
        /// </summary>
        private ObservableCollection<StrategyDetailItem> _strategyDetailItem;
        public ObservableCollection<StrategyDetailItem> strategyDetailItem
        {
            get
            {
                return _strategyDetailItem;
            }
            set
            {
                if (_strategyDetailItem == value)
                {
                    return;
                }

                _strategyDetailItem = value;
                this.Notify("strategyDetailItem");
            }
        }


        /// <summary>
        /// Both visibility flags start collapsed.
        /// </summary>
        private Visibility _DetailVisibility=Visibility.Collapsed;
        public Visibility DetailVisibility
        {
            get
            {
                return _DetailVisibility;
            }
            set
            {
                if (_DetailVisibility == value)
                {
                    return;
                }

                _DetailVisibility = value;
                this.Notify("DetailVisibility");
            }
        }

        private Visibility _ButtonVisibility=Visibility.Collapsed;
        public Visibility ButtonVisibility
        {
            get
            {
                return _ButtonVisibility;
            }
            set
            {
                if (_ButtonVisibility == value)
                {
                    return;
                }

                _ButtonVisibility = value;
                this.Notify("ButtonVisibility");
            }
        }
    }

    /// <summary>
    /// A bindable detail row whose values are all held as display text. Each setter ignores
    /// unchanged values and raises one notification.
    /// </summary>
    public class StrategyDetailItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String strPropertyName = "")
        {
            OnPropertyChanged(new PropertyChangedEventArgs(strPropertyName));
        }
        private string _ProductShowName;//產品名稱
        public string ProductShowName
        {
            get
            {
                return _ProductShowName;
            }
            set
            {
                if (_ProductShowName == value)
                {
                    return;
                }

                _ProductShowName = value;
                this.OnPropertyChanged();
            }
        }

        private string _SymbolName;//商品名稱
        public string SymbolName
        {
            get
            {
                return _SymbolName;
            }
            set
            {
                if (_SymbolName == value)
                {
                    return;
                }

                _SymbolName = value;
                this.OnPropertyChanged();
            }
        }

        private string _Qty;
        public string Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                if (_Qty == value)
                {
                    return;
                }

                _Qty = value;
                this.OnPropertyChanged();
            }
        }
    }
}
