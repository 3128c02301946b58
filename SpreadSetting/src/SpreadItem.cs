/*
 * Holds one bindable spread row: the constructor rebuilds its legs and settings from saved comma
 * lists, and property setters then feed it live prices, greeks, status, position and order
 * settings. Each setter that stores a value returns early when the value is unchanged, so
 * PropertyChanged fires only on real changes. Text properties that are computed from other values,
 * such as the greek strings, StatusString, ActiveString, SlicedString and OrderType, are raised by
 * the setters of the values they read. The persisting setters notify first and then call
 * Common.SaveSpread with the whole item. The view model passed in is reached only when
 * RongDuanSymbol changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using I4Framework;

namespace SpreadSetting
{
    /// <summary>
    /// Bindable row for one spread: its legs and quantities, order settings, live prices and option
    /// greeks. Only Name, PriceType, PositionEffect, Qty and EnableSliced write back to the
    /// settings file when changed.
    /// </summary>
    public class SpreadItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Held only so the RongDuanSymbol setter can reach its view. Nothing else in this class
        /// reads it, so a null view model fails only when that setter runs.
        /// </summary>
        private ViewModels.SpreadSettingViewModel viewModel;
        public event PropertyChangedEventHandler PropertyChanged;        
        /// <summary>
        /// Public entry for outside code to raise PropertyChanged for any property name. This is
        /// needed, for example, after changing dict_SymbolQty or list_symbol, since neither raises
        /// anything on its own.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }
        protected void Notify(string propName)
        {
            // With no subscribers the event is null, and the call is skipped.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Maps leg symbol to leg quantity. The key order is the order saved to the file.
        /// </summary>
        public Dictionary<string, int> dict_SymbolQty = new Dictionary<string, int>();
        private string _Guid;
        private string _SpreadSymbol;
        private string _RongDuanSymbol;
        private string _Formula;
        private string _Name;
        private int _PriceType;
        private int _PositionEffect;

        /// <summary>
        /// Public field whose initial true is always overwritten by the constructor. Writing the
        /// field directly bypasses the notification that the EnablePositionEffect property raises.
        /// </summary>
        public bool _EnablePositionEffect = true;
        private int _Qty = 1;
        /// <summary>
        /// Each price is held as a raw long and a separate display string. Nothing in this class
        /// derives one from the other, so an updater that changes a price must also set its string.
        /// </summary>
        private long _TradingPrice;
        private string _TradingPriceString;
        private long _Mid;
        private string _MidString;
        private long _Bid;
        private string _BidString;
        private long _Ask;
        private string _AskString;
        private int _BidVolume;
        private int _AskVolume;
        /// <summary>
        /// long.MinValue marks a greek as not yet received. The matching string property then shows
        /// "-".
        /// </summary>
        private long _Delta = long.MinValue;
        private long _Gamma = long.MinValue;
        private long _Theta = long.MinValue;
        private long _Vega = long.MinValue;
        /// <summary>
        /// Theory has no string counterpart and is not scaled or formatted here.
        /// </summary>
        private long _Theory;
        private bool _EnableSliced;
        private object _dataObj;
        /// <summary>
        /// Rebuilds a spread from its saved fields. symbols and qtys are the comma lists written by
        /// SaveSpread.
        /// </summary>
        public SpreadItem(ViewModels.SpreadSettingViewModel viewModel, string guid, string spreadsymbol, string name, string symbols, string qtys,
            int setqty, int pricetype, string enablesliced, int positioneffect)
        {
            this.viewModel = viewModel;
            // The item starts as its own data object.
            _dataObj = this;
            // All fields are assigned directly, so construction raises no PropertyChanged and
            // calls no Common.SaveSpread.
            _Guid = guid;
            _SpreadSymbol = spreadsymbol;
            _Name = name;
            // Both lists must be non-null, since Split is called on them directly. For example,
            // symbols "X,Y" with qtys "2,-1" loads X as 2 and Y as -1, while qtys "2,z" loads only
            // X.
            string[] ss = symbols.Split(',');
            string[] qs = qtys.Split(',');
            // If the two lists differ in length, no legs are loaded at all. A quantity that does
            // not parse as int drops only that leg, and a repeated symbol keeps its last quantity.
            // Empty lists each split to one empty item, which fails to parse, so no legs are
            // added.
            if (ss.Length == qs.Length)
            {
                for (int i = 0; i < ss.Length; i++)
                {
                    int result;
                    if (int.TryParse(qs[i], out result))
                    {
                        dict_SymbolQty[ss[i]] = result;
                    }
                }
            }
            // Assigned to the field, so the 9999999 cap in the Qty setter is not applied to a
            // loaded value.
            _Qty = setqty;
            _PriceType = pricetype;
            // Only the exact string "1" enables slicing.
            _EnableSliced = (enablesliced == "1" ? true : false);
            _PositionEffect = positioneffect;
            // Position effect applies when any leg contains TC.F or TC.O. The check is a substring
            // test on the whole comma list.
            if(symbols.Contains("TC.F") || symbols.Contains("TC.O"))
            {
                _EnablePositionEffect = true;
            }
            else
            {
                _EnablePositionEffect = false;
            }
        }
        /// <summary>
        /// Always empty, and the setter discards input, giving a bindable column with no content.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public string Guid
        {
            get { return _Guid; }
            set
            {
                // Same compare-then-store pattern as every storing setter here. Guid is not passed
                // to SaveSpread on change.
                if (_Guid == value) return;
                _Guid = value;
                Notify("Guid");
            }
        }
        public string SpreadSymbol
        {
            get { return _SpreadSymbol; }
            set
            {
                if (_SpreadSymbol == value) return;
                _SpreadSymbol = value;
                Notify("SpreadSymbol");
            }
        }
        public string RongDuanSymbol
        {
            get { return _RongDuanSymbol; }
            set
            {
                if (_RongDuanSymbol == value) return;
                _RongDuanSymbol = value;
                Notify("RongDuanSymbol");
                // Needs viewModel and its view to be set. A change here restarts the tradable-time
                // check.
                this.viewModel.view.StartCheckTradableTime();
            }
        }
        public string Formula
        {
            get { return _Formula; }
            set
            {
                if (_Formula == value) return;
                _Formula = value;
                Notify("Formula");
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                // The field is assigned before SaveSpread is called. SaveSpread receives the whole
                // item, so it sees the new value.
                if (_Name == value) return;
                _Name = value;
                Notify("Name");
                // Saved on every change, like PriceType, PositionEffect, Qty and EnableSliced.
                Common.SaveSpread(this);
            }
        }
        public int PriceType
        {
            get { return _PriceType; }
            set
            {
                if (_PriceType == value) return;
                _PriceType = value;
                Notify("PriceType");
                Common.SaveSpread(this);
            }
        }
        public int PositionEffect
        {
            get { return _PositionEffect; }
            set
            {
                if (_PositionEffect == value) return;
                _PositionEffect = value;
                Notify("PositionEffect");
                Common.SaveSpread(this);
            }
        }
        /// <summary>
        /// Set by the constructor from the leg symbols but not recomputed later by this class when
        /// legs or symbols change.
        /// </summary>
        public bool EnablePositionEffect
        {
            get { return _EnablePositionEffect; }
            set
            {
                if (_EnablePositionEffect == value) return;
                _EnablePositionEffect = value;
                Notify("EnablePositionEffect");
            }
        }
        public int Qty
        {
            get { return _Qty; }
            set
            {
                // The comparison uses the stored value before capping. For example, with 9999999
                // stored, setting 12000000 passes the check, is capped back to 9999999, and still
                // notifies and saves.
                if (_Qty == value) return;
                _Qty = value;

                // Values above 9999999 are held at 9999999 in the field.
                if(_Qty>9999999)
                {
                    _Qty = 9999999;
                }
                // Raised after capping, so a bound editor reads back 9999999 rather than the
                // larger value typed.
                Notify("Qty");
                Common.SaveSpread(this);
            }
        }
        public long TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                if (_TradingPrice == value) return;
                _TradingPrice = value;
                Notify("TradingPrice");
            }
        }
        public string TradingPriceString
        {
            get { return _TradingPriceString; }
            set
            {
                if (_TradingPriceString == value) return;
                _TradingPriceString = value;
                Notify("TradingPriceString");
            }
        }
        public long Mid
        {
            get { return _Mid; }
            set
            {
                if (_Mid == value) return;
                _Mid = value;
                Notify("Mid");
            }
        }
        public string MidString
        {
            get { return _MidString; }
            set
            {
                if (_MidString == value) return;
                _MidString = value;
                Notify("MidString");
            }
        }
        public long Bid
        {
            get { return _Bid; }
            set
            {
                if (_Bid == value) return;
                _Bid = value;
                Notify("Bid");
            }
        }
        public string BidString
        {
            get { return _BidString; }
            set
            {
                if (_BidString == value) return;
                _BidString = value;
                Notify("BidString");
            }
        }
        public long Ask
        {
            get { return _Ask; }
            set
            {
                if (_Ask == value) return;
                _Ask = value;
                Notify("Ask");
            }
        }
        public string AskString
        {
            get { return _AskString; }
            set
            {
                if (_AskString == value) return;
                _AskString = value;
                Notify("AskString");
            }
        }
        /// <summary>
        /// Volumes are plain ints with no display string, unlike the prices.
        /// </summary>
        public int BidVolume
        {
            get { return _BidVolume; }
            set
            {
                if (_BidVolume == value) return;
                _BidVolume = value;
                Notify("BidVolume");
            }
        }
        public int AskVolume
        {
            get { return _AskVolume; }
            set
            {
                if (_AskVolume == value) return;
                _AskVolume = value;
                Notify("AskVolume");
            }
        }
        public long Delta
        {
            get { return _Delta; }
            set
            {
                if (_Delta == value) return;
                _Delta = value;
                Notify("Delta");
                // Each greek setter also raises its string property, because the text is derived
                // from the raw value.
                Notify("DeltaString");
            }
        }
        public long Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma == value) return;
                _Gamma = value;
                Notify("Gamma");
                Notify("GammaString");
            }
        }
        public long Theta
        {
            get { return _Theta; }
            set
            {
                if (_Theta == value) return;
                _Theta = value;
                Notify("Theta");
                Notify("ThetaString");
            }
        }
        public long Vega
        {
            get { return _Vega; }
            set
            {
                if (_Vega == value) return;
                _Vega = value;
                Notify("Vega");
                Notify("VegaString");
            }
        }
        public string DeltaString
        {
            get
            {
                // long.MinValue is the only sentinel. Every other value, including zero and
                // negatives, is scaled and formatted; for example, -12345678901 becomes
                // -1.2345678901.
                if (_Delta != long.MinValue)
                {
                    try
                    {
                        // The raw value is scaled down by 10^10, so 25000000000 becomes 2.5 before
                        // formatting. Any formatting error shows "-".
                        decimal d = (decimal)_Delta / 10000000000;
                        return SpreadSettingModule.OrderService.ConvertToDollarGreeksString(d);
                    }
                    catch
                    {
                        return "-";
                    }
                }
                return "-";
            }
            // The setter discards the value; the text is always computed from _Delta.
            set { }
        }
        public string GammaString
        {
            get
            {
                if (_Gamma != long.MinValue)
                {
                    try
                    {
                        // Same 10^10 scale and "-" fallback as DeltaString.
                        decimal d = (decimal)_Gamma / 10000000000;
                        return SpreadSettingModule.OrderService.ConvertToDollarGreeksString(d);
                    }
                    catch
                    {
                        return "-";
                    }
                }
                return "-";
            }
            // The setter discards input, as in DeltaString. The text follows _Gamma only.
            set { }
        }
        public string ThetaString
        {
            get
            {
                if (_Theta != long.MinValue)
                {
                    try
                    {
                        // Same scaling and fallback as the other greeks. A greek not yet received
                        // stays at long.MinValue and skips the division entirely.
                        decimal d = (decimal)_Theta / 10000000000;
                        return SpreadSettingModule.OrderService.ConvertToDollarGreeksString(d);
                    }
                    catch
                    {
                        return "-";
                    }
                }
                return "-";
            }
            set { }
        }
        public string VegaString
        {
            get
            {
                if (_Vega != long.MinValue)
                {
                    try
                    {
                        decimal d = (decimal)_Vega / 10000000000;
                        return SpreadSettingModule.OrderService.ConvertToDollarGreeksString(d);
                    }
                    catch
                    {
                        return "-";
                    }
                }
                return "-";
            }
            set { }
        }
        /// <summary>
        /// Stored raw with no sentinel, so the initial value is 0 rather than a "not received"
        /// mark.
        /// </summary>
        public long Theory
        {
            get { return _Theory; }
            set
            {
                if (_Theory == value) return;
                _Theory = value;
                Notify("Theory");
            }
        }
        public bool EnableSliced
        {
            get { return _EnableSliced; }
            set
            {
                if (_EnableSliced == value) return;
                _EnableSliced = value;
                Notify("EnableSliced");
                // SlicedString depends on this flag, so it is raised here too.
                Notify("SlicedString");
                Common.SaveSpread(this);
            }
        }
        /// <summary>
        /// Compared by reference, so only a different object instance raises a notification.
        /// Setting the item itself back when it is already the data object does nothing.
        /// </summary>
        public object dataObj
        {
            get { return _dataObj; }
            set
            {
                if (_dataObj == value) return;
                _dataObj = value;
                Notify("dataObj");
            }
        }
        /// <summary>
        /// Null until assigned. The setter compares references, so reassigning the same collection
        /// raises nothing; items added or removed are reported by the ObservableCollection itself,
        /// not here.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SpreadDetailItem> _spreadDetailItem;
        public System.Collections.ObjectModel.ObservableCollection<SpreadDetailItem> spreadDetailItem
        {
            get { return _spreadDetailItem; }
            set
            {
                if (_spreadDetailItem == value) return;
                _spreadDetailItem = value;
                Notify("spreadDetailItem");
            }
        }
        /// <summary>
        /// Both visibilities start Collapsed, so details and buttons stay hidden until something
        /// sets them.
        /// </summary>
        private System.Windows.Visibility _DetailVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility DetailVisibility
        {
            get { return _DetailVisibility; }
            set
            {
                if (_DetailVisibility == value) return;
                _DetailVisibility = value;
                Notify("DetailVisibility");
            }
        }
        private System.Windows.Visibility _ButtonVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility ButtonVisibility
        {
            get { return _ButtonVisibility; }
            set
            {
                if (_ButtonVisibility == value) return;
                _ButtonVisibility = value;
                Notify("ButtonVisibility");
            }
        }

        /// <summary>
        /// -1 means no status yet, and StatusString is then empty.
        /// </summary>
        private int _Status = -1;
        public int Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value) return;
                _Status = value;
                Notify("Status");
                // StatusString reads Status, so it is raised along with it.
                Notify("StatusString");
            }
        }
        public string StatusString
        {
            get
            {
                // 0 and 1 map to off and on, and 2 maps to its own label. Any other value,
                // including the initial -1, gives an empty string.
                if (Status == 0) { return "off"; }
                else if (Status == 1) { return "on"; }
                else if (Status == 2) { return "熔断"; }else
                return ""; }
            // The setter discards input, because the label comes only from Status.
            set
            { }
        }
        /// <summary>
        /// PositionQty and PositionProfit raise only their own names. PositionProfitString is a
        /// separate value the updater must set itself.
        /// </summary>
        private int _PositionQty;
        public int PositionQty
        {
            get { return _PositionQty; }
            set
            {
                if (_PositionQty == value)
                    return;
                _PositionQty = value;
                Notify("PositionQty");
            }
        }
        private decimal _PositionProfit;
        public decimal PositionProfit
        {
            get { return _PositionProfit; }
            set
            {
                // Decimal equality is numeric, so assigning 1.00 over a stored 1.0 counts as
                // unchanged and raises nothing.
                if (_PositionProfit == value)
                    return;
                _PositionProfit = value;
                Notify("PositionProfit");
            }
        }
        /// <summary>
        /// Starts empty rather than null, unlike most other string fields here.
        /// </summary>
        private string _PositionProfitString = "";
        public string PositionProfitString
        {
            get { return _PositionProfitString; }
            set { if (_PositionProfitString == value) return;
                _PositionProfitString = value;
                Notify("PositionProfitString");
            }
        }

        /// <summary>
        /// Stays -1 until set, which matches no branch in OrderType and adds no text.
        /// </summary>
        private int _FirstContractOrderTypeIndex = -1;
        public int FirstContractOrderTypeIndex
        {
            get { return _FirstContractOrderTypeIndex; }
            set { if (_FirstContractOrderTypeIndex == value) return;
                _FirstContractOrderTypeIndex = value;
                Notify("FirstContractOrderTypeIndex");
                // OrderType reads this index, so its text is refreshed too. Active and
                // NotFirstContractOrderTypeIndex do the same.
                Notify("OrderType");
            }
        }
        private int _NotFirstContractOrderTypeIndex = -1;
        public int NotFirstContractOrderTypeIndex
        {
            get { return _NotFirstContractOrderTypeIndex; }
            set
            {
                if (_NotFirstContractOrderTypeIndex == value) return;
                _NotFirstContractOrderTypeIndex = value;
                Notify("NotFirstContractOrderTypeIndex");
                Notify("OrderType");
            }
        }

        /// <summary>
        /// Built from two parts. The first contract's index gives the Proactive resource for 0 or 1
        /// and the Passive resource for 2 to 4. The other contracts' index gives Active for 0 and
        /// Conservative for 2. Other values add nothing. Active equal to 0 always yields Passive
        /// followed by Active.
        /// </summary>
        public string OrderType
        {
            get
            {
                // Worked cases: with Active 3, FirstContractOrderTypeIndex 0 and
                // NotFirstContractOrderTypeIndex 2, the result is Proactive then Conservative.
                // With both indices at -1 and Active not 0, the result is empty.
                string result = "";
                // Active 0 ignores both indices completely, whatever they hold.
                if (Active == 0)
                {
                    result += I4Framework.Func.GetResource("SpreadSetting.Spread.Passive", "被动");
                    result += I4Framework.Func.GetResource("SpreadSetting.Spread.Active", "积极");
                }
                else
                {
                    if (FirstContractOrderTypeIndex == 0 || FirstContractOrderTypeIndex == 1)
                    {
                        result += I4Framework.Func.GetResource("SpreadSetting.Spread.Proactive", "主动");
                    }
                    else if (FirstContractOrderTypeIndex == 2 || FirstContractOrderTypeIndex == 3 || FirstContractOrderTypeIndex == 4)
                    {
                        result += I4Framework.Func.GetResource("SpreadSetting.Spread.Passive", "被动");
                    }
                    // The two index checks are independent, so either part can appear alone. A
                    // value of 1 here adds no text.
                    if (NotFirstContractOrderTypeIndex == 0)
                    {
                        result += I4Framework.Func.GetResource("SpreadSetting.Spread.Active", "积极");
                    }
                    else if (NotFirstContractOrderTypeIndex == 2)
                    {
                        result += I4Framework.Func.GetResource("SpreadSetting.Spread.Conservative", "保守");
                    }
                }
                return result;
            }
            // The setter discards input, because the text is always rebuilt from Active and the
            // two indices.
            set { }
        }

        /// <summary>
        /// Index into ActiveStringArray. Changing it refreshes ActiveString and OrderType.
        /// </summary>
        private int _Active = -1;
        public int Active
        {
            get { return _Active; }
            set
            {
                if (_Active == value) return;
                _Active = value;
                Notify("Active");
                Notify("ActiveString");
                Notify("OrderType");
            }
        }
        /// <summary>
        /// Static initializers run in textual order, so strFirst is set before ActiveStringArray
        /// below uses it; if moved after, the letters would get no suffix, since concatenating a
        /// null string adds nothing. Both are resolved once when the type is initialized, not on
        /// each read.
        /// </summary>
        private static string strFirst = I4Framework.Func.GetResource("SpreadSetting.Spread.First", "优先").ToString();
        /// <summary>
        /// Index 0 is the "All" resource, and 1 to 5 are the letters A to E followed by the "First"
        /// resource. A non-negative Active must stay within 0 to 5.
        /// </summary>
        public static string[] ActiveStringArray = new string[] { I4Framework.Func.GetResource("SpreadSetting.Spread.All", "全部同时").ToString(), "A"+ strFirst, "B" + strFirst, "C" + strFirst, "D" + strFirst, "E" + strFirst };
        public string ActiveString
        {
            get {
                // A negative Active, including the initial -1, shows nothing.
                if (Active >= 0)
                {
                    // An Active of 6 or more would index past the six entries.
                    return ActiveStringArray[Active];
                }
                else
                    return ""; }
            set { }
        }

        public string SlicedString
        {
            get
            {
                if (EnableSliced)
                {
                    // Unlike ActiveStringArray, this text is looked up again on every read.
                    // EnableSliced raises SlicedString, so the view refreshes it when the flag
                    // flips.
                    return I4Framework.Func.GetResource("SpreadSetting.Spread.IsSliced.Enable", "是").ToString();
                }
                else
                {
                    return I4Framework.Func.GetResource("SpreadSetting.Spread.IsSliced.Disable", "否").ToString();
                }
            }
            set { }
        }
        /// <summary>
        /// Stays -1 until set.
        /// </summary>
        private int _ChaseTick = -1;
        /// <summary>
        /// Only stored and raised here; nothing in this class reads it.
        /// </summary>
        public int ChaseTick
        {
            get { return _ChaseTick; }
            set
            {
                if (_ChaseTick == value) return;
                _ChaseTick = value;
                Notify("ChaseTick");
            }
        }
        /// <summary>
        /// Public list with no notification of its own. Changes reach bindings only through other
        /// properties or DoNotify.
        /// </summary>
        public List<string> list_symbol = new List<string>();
        private string _SymbolNames;
        private string _Accounts;
        /// <summary>
        /// Stays -1 until set.
        /// </summary>
        private int _Digit = -1;
        /// <summary>
        /// SymbolNames and Accounts are null until set. Neither is derived here from list_symbol or
        /// dict_SymbolQty.
        /// </summary>
        public string SymbolNames
        {
            get { return _SymbolNames; }
            set
            {
                if (_SymbolNames == value) return;
                _SymbolNames = value;
                Notify("SymbolNames");
            }
        }
        public string Accounts
        {
            get { return _Accounts; }
            set
            {
                if (_Accounts == value) return;
                _Accounts = value;
                Notify("Accounts");
            }
        }
        public int Digit
        {
            get { return _Digit; }
            set
            {
                if (_Digit == value) return;
                _Digit = value;
                Notify("Digit");
            }
        }
    }
}
