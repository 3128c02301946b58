/*
 * Models one bindable row of an option strategy ticket: a combined strategy row, a leg, an
 * order-box row, or a new-ticket spread row linked to its legs through dataobj2 and
 * dataobj_spread. Setters notify through Notify and then cascade. Side, quantity, holding and
 * greek changes recompute the totals over Common.orderDatas into StrategyOrder.sodata, and price,
 * side, strike and call/put changes send framework messages that delete or resend working orders.
 * SetShowPrice derives LimitPrice from OrderType2 and the quotes, and OrderType changes pick a
 * time in force from the matrices that GetOrderTypeMatrix loads. The constructor writes fields
 * directly, so no cascade runs until the first setter call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace OptionTrader
{
    /// <summary>
    /// OrderData.cs
    /// </summary>
    public class OrderData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the LimitPrice setter on every real change, before the binding notification.
        /// Whether any handler is attached also changes the test the Side setter uses to decide
        /// whether the current limit price survives a side change, so subscribing alters behaviour
        /// as well as observing it.
        /// </summary>
        public event PriceChanged_InsEventHandler PriceChanged_Ins;

        /// <summary>
        /// The handler takes no arguments, so a listener has to read LimitPrice, or anything else
        /// it needs, from the row it subscribed to.
        /// </summary>
        public delegate void PriceChanged_InsEventHandler();

        /// <summary>
        /// Raised only through Notify. The property name travels as a plain string, so it must
        /// match the bound property's name exactly, and nothing checks it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string pe = I4Framework.Func.GetResource("OptionTrader.k0309", "").ToString();

        private string tif = I4Framework.Func.GetResource("OptionTrader.k0308", "").ToString();

        /// <summary>
        /// Steers message routing. Order-box rows send the _OrderBox variants of the description
        /// and price-column messages. They also skip the leg flipping and the order deletion that
        /// the Side setter performs for grid rows. The setter raises no notification.
        /// </summary>
        private bool _IsOrderBox;

        /// <summary>
        /// Taken from Common.order_uid in the constructor. Clone copies it, so a clone and its
        /// source report the same Uid.
        /// </summary>
        private long _Uid;

        private string _Symbol;

        private string _Name;

        private string _SecurityName;

        /// <summary>
        /// Read both through I4Framework.Define.SIDE.Buy and Sell and through the literals 1 and 2
        /// in Volume, SideString, the covered position-effect getters and the combined-row flip.
        /// The two ways of naming a side must therefore stay in step.
        /// </summary>
        private int _Side;

        /// <summary>
        /// Display price for the row. SetShowPrice copies LimitPrice into it as its last step,
        /// including an empty value.
        /// </summary>
        private string _Price;

        private string _AvgPrice;

        private string _LimitPrice;

        private string _StopPrice;

        /// <summary>
        /// Quantity of the new order. The existing holding is kept apart in _Position. Each greek
        /// getter adds the two, and only this part is negated for a sell.
        /// </summary>
        private int _Qty;

        /// <summary>
        /// Selected index of the position-effect choices. The covered position-effect getters write
        /// 0 over index 3 or 4 when that choice is hidden for the current side.
        /// </summary>
        private int _PositionIndex;

        private int _QtyMax;

        private int _QtyMin;

        private int _QtyIncrement;

        /// <summary>
        /// Quantity sent with the order. The constructor may take it from setQty, and after that
        /// every change through the Qty setter overwrites it with the new Qty.
        /// </summary>
        private int _OrderQty;

        /// <summary>
        /// Starts at 4 in the constructor. The setter only stores the value and notifies.
        /// </summary>
        private int _PositionEffect;

        /// <summary>
        /// Time-in-force code as the OrderType setter assigns it: 1 ROD, 2 IOC, 3 FOK and 7 GIS. It
        /// starts at 1 in the constructor.
        /// </summary>
        private int _TimeInForce;

        /// <summary>
        /// Numeric order type that equals the Tag text of the matching OrderTypeList item, for
        /// example 1 MARKET, 2 LIMIT and 22 5LVLMKT. Tags 10 and 11 belong to the HIT and JOIN
        /// items that GetOrderTypeMatrix appends, and 15 and 699 only arise from OrderType2.
        /// </summary>
        private int _OrderType;

        /// <summary>
        /// Starts at -1, which selects no combo item. ChangeOrderType resets it to 0 in one case,
        /// and nothing here keeps it in line with OrderType.
        /// </summary>
        private int _OrderTypeIndex;

        /// <summary>
        /// Serves only as the change guard of the IndexCallPut setter. The IndexCallPut getter
        /// derives its result from _CallPut and does not return this field.
        /// </summary>
        private int _IndexCallPut;

        /// <summary>
        /// Serves as the change guard of the IndexStrategy setter. The getter recomputes the index
        /// from StrategyNo with the same table the constructor uses.
        /// </summary>
        private int _IndexStrategy;

        /// <summary>
        /// Holds "C", "P" or an empty string. Empty marks the underlying itself, which makes Type 0
        /// and makes DDelta treat delta as 1.
        /// </summary>
        private string _CallPut;

        private string _EndDate;

        private string _Bid;

        private string _Ask;

        private string _TradingPrice;

        private string _Theory;

        private string _Mid;

        private string _UpperLimitPrice;

        private string _LowerLimitPrice;

        private int _Position;

        private int _Position2;

        private string _IV;

        private string _HV20;

        private string _BIV;

        private string _SIV;

        private string _PIV;

        /// <summary>
        /// Numeric greek used for the money-scaled figures (DDelta, PctDGamma, DTheta and DVega).
        /// The string fields further down feed the per-unit Show greeks, so each greek is held
        /// twice.
        /// </summary>
        private decimal _Ori_Delta;

        private decimal _Ori_Gamma;

        private decimal _Ori_Theta;

        private decimal _Ori_Vega;

        /// <summary>
        /// Greek as display text. ShowDelta parses it. Text that does not parse shows as "-" and
        /// adds 0 to the per-unit totals.
        /// </summary>
        private string _Delta;

        private string _Gamma;

        private string _Theta;

        private string _Vega;

        /// <summary>
        /// Quote sizes. Volume shows the ask size when Side is 1 and the bid size for any other
        /// side.
        /// </summary>
        private int _AskVolume;

        private int _BidVolume;

        /// <summary>
        /// Last fallback for a manually priced order in SetShowPrice, used when neither the quote
        /// nor the last trade parses as a number.
        /// </summary>
        private string _ReferencePrice;

        private string _Margin;

        private string _GreeksType = "";

        private bool _IsExpand;

        /// <summary>
        /// Ties a combined row to its legs. The Side, IsAnalysis and strike setters find partner
        /// rows by comparing Group across Common.orderDatas.
        /// </summary>
        private int _Group;

        /// <summary>
        /// True for a leg row and false for a combined strategy row. Combined rows report zero
        /// dollar greeks, empty Show greeks, empty IV and HV20, and a strategy label as their name.
        /// </summary>
        private bool _IsDetail;

        private string _StrategyNo;

        /// <summary>
        /// Set to true at the end of the constructor. SetShowPrice turns it off in the
        /// market-derived modes, and turns it on again in modes 4 and 5 on a forced update.
        /// </summary>
        private bool _PriceLock;

        private bool _EnableIceberg;

        /// <summary>
        /// The Qty setter only turns this on, once the new quantity reaches 2. It does not turn it
        /// off again when the quantity drops.
        /// </summary>
        private bool _CanUseIceberg;

        private int _DiscloseQtyType;

        /// <summary>
        /// 0 for the underlying and 1 for an option. The constructor decides it once from CallPut,
        /// and later CallPut changes do not update it.
        /// </summary>
        private int _Type;

        /// <summary>
        /// -1 means OrderType2 has not been set yet. The OrderType2 setter treats its first
        /// assignment as setup because of this value, and SetShowPrice derives no price for -1
        /// because none of its cases match.
        /// </summary>
        private int _OrderType2 = -1;

        /// <summary>
        /// Strike as display text, which may end with one of the Common.SetPRIADJ suffixes.
        /// GetStrikePrice maps it back to a number, and ChangeSymbol strips the suffix when it
        /// rebuilds the symbol.
        /// </summary>
        private string _StrikePrice_SetPRIADJ = "";

        /// <summary>
        /// Written from the first row of the linked list when dataobj2 is set. On that first row it
        /// is in turn written by the strike setter of the row that holds the list.
        /// </summary>
        private string _StrikePrice_SetPRIADJ2 = "";

        /// <summary>
        /// The A and B strikes only decide the combined row's label in CallPutString, depending on
        /// whether both are set and whether they are equal.
        /// </summary>
        private string _StrikePrice_SetPRIADJ_A = "";

        private string _StrikePrice_SetPRIADJ_B = "";

        private DateTime _AddTime;

        /// <summary>
        /// Rows with this flag set count toward the strategy totals in UpdateGreeksTotal. The
        /// constructor includes every new row.
        /// </summary>
        private bool _IsAnalysis;

        private bool _EnablePrice;

        private bool _EnableCallPut;

        private bool _EnableStrikePrice;

        private bool _EnableStrategy;

        /// <summary>
        /// Selected position combo item. It is stored and notified without side effects.
        /// </summary>
        private ComboBoxItem _PositionCBItem;

        /// <summary>
        /// Starts Collapsed. SetShowPrice hides the box in the market-derived modes and shows it in
        /// modes 4 and 5 on a forced update.
        /// </summary>
        private Visibility _LimitPriceVisibility;

        /// <summary>
        /// Collapsed for symbols that contain "TC.S.". In the new ticket the getter ignores this
        /// field.
        /// </summary>
        private Visibility _PositionEffectVisibility;

        private Visibility _CallPutVisibility;

        private Visibility _NameVisibility;

        private Visibility _StrategyVisibility;

        private Visibility _RODVisibility;

        private Visibility _IOCVisibility;

        private Visibility _FOKVisibility;

        private Visibility _GISVisibility;

        private Visibility _ExpanderVisibility;

        private Visibility _DeleteButtonVisibility;

        private Visibility _PriceVisibility;

        private Visibility _OrderTypeVisibility;

        private Visibility _TimeInForceVisibility;

        private Visibility _PriceLockVisibility;

        private Visibility _StopPriceVisibility;

        private Visibility _OrderTypeVisibility_MARKET;

        private Visibility _OrderTypeVisibility_LIMIT;

        private Visibility _OrderTypeVisibility_STOP;

        private Visibility _OrderTypeVisibility_STOPLIMIT;

        private Visibility _OrderTypeVisibility_BST;

        private Visibility _OrderTypeVisibility_BSTL;

        private Visibility _OrderTypeVisibility_5LVLMKT;

        private Visibility _OrderTypeVisibility_5LVLMTL;

        private Visibility _OrderTypeVisibility_MTL;

        private Visibility _OrderType2Visibility_MID;

        private Visibility _OrderType2Visibility_HIT;

        private Visibility _OrderType2Visibility_JOIN;

        /// <summary>
        /// Marks the spread row of the new ticket. A spread row skips the OrderType side effects
        /// and pushes its OrderType2 to its legs. In the new ticket it is also the only row that
        /// shows the price, iceberg, order-type, time-in-force and position-effect controls.
        /// </summary>
        private bool _IsSpread;

        private ImageSource _Images;

        /// <summary>
        /// When this is false, ChainOpacity dims the chain image to 0.4.
        /// </summary>
        private bool _EnableIcebergChain = true;

        /// <summary>
        /// Iceberg disclosed quantity and the bounds of its spinner, all starting at 1. The
        /// constructor raises the minimum to 100 for symbols containing "TC.S.", and the Qty setter
        /// keeps the maximum equal to the new quantity.
        /// </summary>
        private int _DiscloseQty = 1;

        private int _DiscloseQtyIncrement = 1;

        private int _DiscloseQtyMin = 1;

        private int _DiscloseQtyMax = 1;

        /// <summary>
        /// Starts true. When Common.scenarioType is 1, the constructor turns it off together with
        /// call/put and strategy editing.
        /// </summary>
        private bool _EnableBuySell = true;

        /// <summary>
        /// Label text for the call and put choices. The constructor picks it from the symbol
        /// prefix.
        /// </summary>
        private string _Pstring;

        private string _Cstring;

        /// <summary>
        /// Numeric strikes copied from Common.list_price. They are index-aligned with
        /// _PriceList_SetPRIADJ, which holds each strike's display text.
        /// </summary>
        private List<decimal> _PriceList;

        private List<string> _PriceList_SetPRIADJ;

        /// <summary>
        /// Starts null. The IsAnalysis setter resets it to null on every shared row.
        /// </summary>
        private List<decimal> _GreeksList = null;

        private List<decimal> _PictureGreeksList;

        /// <summary>
        /// Maps an uppercase order-type key such as "LIMIT" to the trade API's time-in-force text
        /// for it. FilterTimeInForceByOrderType looks for "ROD", "IOC", "FOK" and "GIS" as
        /// substrings of each value.
        /// </summary>
        public Dictionary<string, string> OrderTypeMatrix = new Dictionary<string, string>();

        /// <summary>
        /// Filled from the second trade API reply, requested with 1 as the last argument. It is
        /// consulted when the regular map lacks a key, alone for the internal types 300 and 400,
        /// and through its LIMIT entry for HIT and JOIN.
        /// </summary>
        public Dictionary<string, string> OrderTypeMatrixSynthetic = new Dictionary<string, string>();

        /// <summary>
        /// Holds ComboBoxItems whose Tag is the numeric OrderType code as text. GetOrderTypeMatrix
        /// rebuilds it in place, and a clone shares the same collection.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _OrderTypeList = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// While this is false, the Qty setter neither rescales the other rows nor sends delete and
        /// resend messages. Callers clear it around a write to another row's Qty and set it back
        /// afterwards.
        /// </summary>
        public bool ReSendOrder = true;

        /// <summary>
        /// When false, a side change clears StopPrice, and clears LimitPrice whenever the price is
        /// re-derived. A manual price edit under OrderType2 4 then no longer resends the order.
        /// </summary>
        public bool EnableOrderType2 = true;

        /// <summary>
        /// Enable flag for the OrderType2 combo. It is stored and notified only.
        /// </summary>
        private bool _EnableOrderType2ComboBox = true;

        private bool needSetLimitPrice_Bid = false;

        private bool needSetLimitPrice_Ask = false;

        /// <summary>
        /// Opaque link set by callers. This class only stores it.
        /// </summary>
        private object _dataobj;

        /// <summary>
        /// Expected to be a List&lt;OrderData&gt; with at least one row. The TimeInForce, Bid, Ask
        /// and strike setters read its first row, and a spread row pushes its OrderType2 to every
        /// row in it.
        /// </summary>
        private object _dataobj2;

        /// <summary>
        /// Expected to hold the spread OrderData whenever dataobj2 is set. The Bid and Ask setters
        /// write the combined quote into it.
        /// </summary>
        private object _dataobj_spread;

        /// <summary>
        /// Public, so that one row can refresh another row's bindings, as the strike setter does
        /// for its combined row.
        /// </summary>
        public void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// This is a shallow copy. The clone shares the lists, OrderTypeList, the dataobj links and
        /// the event handlers, and it keeps the same Uid.
        /// </summary>
        public OrderData Clone()
        {
            // MemberwiseClone copies value fields such as Qty, Side and the visibilities, so later
            // writes to those on the clone stay local to the clone.
            return (OrderData)base.MemberwiseClone();
        }

        /// <summary>
        /// The constructor fills every field directly rather than through the setters, so
        /// construction sends no notifications, broker messages or greek totals. The only exception
        /// is GetOrderTypeMatrix at the end.
        /// </summary>
        public OrderData(string symbol, string name, string securityname, int side, string price, string avgprice, decimal strikeprice, string strikePriceSetPRIADJ, string callput, string enddate, string iv, string biv, string siv, string delta, string gamma, string theta, string vega, string bid, string ask, string tradingprice, int bidvolume, int askvolume, int position, string referenceprice, bool isdetail, string strategyno, string hv20, string piv, int setQty = 0)
        {
            // Loads the chain icon from a theme-dependent file, using the dark variant when
            // Common.strAppExtendedResources is "Dark".
            this._Images = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/" + ((Common.strAppExtendedResources == "Dark") ? "chain_dark.png" : "chain.png"), System.Drawing.Imaging.ImageFormat.Png, true);
            this._Symbol = symbol;
            this._Name = name;
            this._SecurityName = securityname;
            this._Side = side;
            this._AvgPrice = avgprice;
            // Defaults are position effect 4, order type 1 (MARKET), time in force 1 and no
            // selected combo item. OrderType2 stays at -1, so no price has been derived yet.
            this._PositionEffect = 4;
            this._OrderType = 1;
            this._OrderTypeIndex = -1;
            this._TimeInForce = 1;
            this._StrikePrice_SetPRIADJ = strikePriceSetPRIADJ;
            this._CallPut = callput;
            this._EndDate = enddate;
            this._IV = iv;
            this._BIV = biv;
            this._SIV = siv;
            this._PIV = piv;
            this._Delta = delta;
            this._Gamma = gamma;
            this._Theta = theta;
            this._Vega = vega;
            this._Bid = bid;
            this._Ask = ask;
            this._TradingPrice = tradingprice;
            this._BidVolume = bidvolume;
            this._AskVolume = askvolume;
            // The price box starts disabled and collapsed. Only SetShowPrice opens it later.
            this._EnablePrice = false;
            this._LimitPriceVisibility = Visibility.Collapsed;
            this._Position = position;
            this._ReferencePrice = referenceprice;
            this._IsExpand = false;
            this._IsDetail = isdetail;
            this._StrategyNo = strategyno;
            this._HV20 = hv20;
            // SSE and SZSE options use their own call and put labels. Pstring is given the call
            // text and Cstring the put text.
            if (symbol.StartsWith("TC.O.SSE.") || symbol.StartsWith("TC.O.SZSE."))
            {
                this.Pstring = I4Framework.Func.GetResource("OptionTrader.k032411", "认购期权").ToString();
                this.Cstring = I4Framework.Func.GetResource("OptionTrader.k032421", "认沽期权").ToString();
            }
            else
            {
                this.Pstring = I4Framework.Func.GetResource("OptionTrader.k03241", "看涨期权").ToString();
                this.Cstring = I4Framework.Func.GetResource("OptionTrader.k03242", "看跌期权").ToString();
            }
            // Symbols containing "TC.S." hide the position-effect choice and disclose at least 100
            // units in an iceberg order.
            if (symbol.Contains("TC.S."))
            {
                this._PositionEffectVisibility = Visibility.Collapsed;
                this._DiscloseQtyMin = 100;
            }
            else
            {
                this._PositionEffectVisibility = Visibility.Visible;
                this._DiscloseQtyMin = 1;
            }
            // The ".C." and ".P." markers in the symbol override the callput argument. With
            // neither marker and an empty callput, the row is treated as the underlying (Type 0).
            if (this._Symbol.Contains(".C."))
            {
                this._CallPut = "C";
            }
            else if (this._Symbol.Contains(".P."))
            {
                this._CallPut = "P";
            }
            if (this._CallPut == "")
            {
                this._Type = 0;
            }
            else
            {
                this._Type = 1;
                if (this._CallPut == "C")
                {
                    this._IndexCallPut = 0;
                }
                else if (this._CallPut == "P")
                {
                    this._IndexCallPut = 1;
                }
            }
            // Uids come from a shared post-incremented counter, so each new row gets the next
            // number.
            this._Uid = Common.order_uid++;
            // New rows count toward the strategy totals from the start.
            this._IsAnalysis = true;
            // Scenario type 1 locks the side, the call/put choice and the strategy on every new
            // row.
            if (Common.scenarioType == 1)
            {
                this._EnableBuySell = false;
                this._EnableCallPut = false;
                this._EnableStrategy = false;
            }
            else
            {
                this._EnableBuySell = true;
                this._EnableCallPut = true;
                this._EnableStrategy = true;
            }
            // Each row gets its own lists. Later changes to Common.list_price do not reach rows
            // that already exist.
            this._PriceList = new List<decimal>();
            this._PriceList_SetPRIADJ = new List<string>();
            // Every price in Common.list_price must have a key in strike_strikePrice_map, or the
            // indexer throws. The two lists stay index-aligned.
            foreach (decimal item in Common.list_price)
            {
                this._PriceList.Add(item);
                string str = Common.strike_strikePrice_map[item];
                this._PriceList_SetPRIADJ.Add(str);
            }
            // A row that holds a position has its strike and call/put locked and starts at
            // quantity 0, so it represents the existing holding. New stock rows start at one
            // 100-share lot.
            if (this._Position != 0)
            {
                this._EnableStrikePrice = false;
                this._EnableCallPut = false;
                this._Qty = 0;
                this._QtyMin = 0;
                this._QtyIncrement = 1;
            }
            else
            {
                this._EnableStrikePrice = true;
                if (this._Symbol.StartsWith("TC.S."))
                {
                    this._Qty = 100;
                    this._QtyMin = this._Qty;
                    this._QtyIncrement = this._Qty;
                }
                else
                {
                    this._Qty = 1;
                    this._QtyMin = 1;
                    this._QtyIncrement = 1;
                }
            }
            if (this._QtyIncrement == 0)
            {
                this._QtyIncrement = 1;
            }
            // setQty 0 means no override, and the order quantity then follows the default Qty.
            if (setQty == 0)
            {
                this._OrderQty = _Qty;
            }
            else
            {
                // For example, a new stock row with no holding has Qty 100. With setQty 0,
                // OrderQty is also 100. With setQty 300, OrderQty is 300 while Qty stays at 100
                // until the Qty setter next runs.
                this._OrderQty = setQty;
            }
            // This StrategyNo-to-index order must match the IndexStrategy getter and setter, and
            // the strategy combo's item order. Unknown numbers map to 0.
            switch (this._StrategyNo)
            {
                case "1":
                    this._IndexStrategy = 0;
                    break;
                case "2":
                    this._IndexStrategy = 1;
                    break;
                case "5":
                    this._IndexStrategy = 2;
                    break;
                case "11":
                    this._IndexStrategy = 3;
                    break;
                case "7":
                    this._IndexStrategy = 4;
                    break;
                case "9":
                    this._IndexStrategy = 5;
                    break;
                case "3":
                    this._IndexStrategy = 6;
                    break;
                case "4":
                    this._IndexStrategy = 7;
                    break;
                case "12":
                    this._IndexStrategy = 8;
                    break;
                case "6":
                    this._IndexStrategy = 9;
                    break;
                case "10":
                    this._IndexStrategy = 10;
                    break;
                case "8":
                    this._IndexStrategy = 11;
                    break;
                default:
                    this._IndexStrategy = 0;
                    break;
            }
            // Leg rows hide the strategy column. An option leg shows call/put, and an underlying
            // leg (empty CallPut) shows its name instead. Combined rows show the strategy and the
            // name.
            if (this._IsDetail)
            {
                this._StrategyVisibility = Visibility.Collapsed;
                if (this._CallPut == "")
                {
                    this._CallPutVisibility = Visibility.Collapsed;
                    this._NameVisibility = Visibility.Visible;
                }
                else
                {
                    this._CallPutVisibility = Visibility.Visible;
                    this._NameVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                this._StrategyVisibility = Visibility.Visible;
                this._CallPutVisibility = Visibility.Collapsed;
                this._NameVisibility = Visibility.Visible;
            }

            // AddTime is shifted by the server offset so that rows sort by server time.
            this._AddTime = DateTime.Now.AddSeconds((double)Common.diff_servertime);
            // ROD, IOC and FOK start visible. GIS is not set here, so it keeps the enum default,
            // which is Visible.
            this._RODVisibility = Visibility.Visible;
            this._IOCVisibility = Visibility.Visible;
            this._FOKVisibility = Visibility.Visible;
            // Combined rows show the expander and hide the per-leg price, order-type and
            // time-in-force cells, and leg rows do the opposite. Hidden keeps the cell's space,
            // while Collapsed removes it.
            if (!this._IsDetail)
            {
                this._ExpanderVisibility = Visibility.Visible;
                this._PriceVisibility = Visibility.Hidden;
                this._OrderTypeVisibility = Visibility.Hidden;
                this._TimeInForceVisibility = Visibility.Hidden;
            }
            else
            {
                this._ExpanderVisibility = Visibility.Collapsed;
                this._PriceVisibility = Visibility.Visible;
                this._OrderTypeVisibility = Visibility.Visible;
                this._TimeInForceVisibility = Visibility.Visible;
            }
            // OrderType was just set to 1, so every new row takes the Hidden branch here.
            if (this._OrderType == 3 || this._OrderType == 4 || this._OrderType == 300 || this._OrderType == 400)
            {
                this._StopPriceVisibility = Visibility.Visible;
            }
            else
            {
                this._StopPriceVisibility = Visibility.Hidden;
            }
            this._DeleteButtonVisibility = Visibility.Visible;
            // GetOrderTypeMatrix runs before PriceLock is set. The matrix needs Symbol, which is
            // already assigned.
            GetOrderTypeMatrix();
            this._PriceLock = true;
        }

        /// <summary>
        /// This rebuilds an option symbol from its dot-separated parts after the strike or call/put
        /// changes. Only symbols with more than 6 parts are rebuilt. Parts 0 to 4 are kept, and
        /// part 5 becomes CallPut while part 6 becomes the strike without any SetPRIADJ suffix. If
        /// the result differs from Symbol, the old and new symbols are broadcast so that
        /// subscriptions can switch.
        /// </summary>
        private void ChangeSymbol()
        {
            // For example, the seven-part symbol P0.P1.P2.P3.P4.C.100, with CallPut set to "P",
            // strike text "105" and a part 2 other than SSE or SZSE, is rebuilt as
            // P0.P1.P2.P3.P4.P.105.
            string[] symbolArray = this.Symbol.Split('.');
            //If symbol is synthetic!
            if (symbolArray.Length > 6)
            {
                string newSymbol = "";
                // The strike comes from the display text, not from GetStrikePrice, so any suffix
                // has to be removed by hand below.
                string strikePrice = StrikePrice_SetPRIADJ;
                string market = "";
                if (symbolArray.Length > 2)
                {
                    market = symbolArray[2];
                }

                // Suffixes are only removed from the end of the strike text. An empty suffix is
                // skipped, because every string ends with "".
                foreach (var tmp in Common.SetPRIADJ)
                {
                    if (!string.IsNullOrEmpty(tmp) && strikePrice.EndsWith(tmp))
                    {
                        strikePrice = strikePrice.Replace(tmp, "");
                    }
                }

                newSymbol = symbolArray[0] + "." + symbolArray[1] + "." + symbolArray[2] + "." + symbolArray[3] + "." + symbolArray[4] + "." + CallPut + "." + strikePrice;
                // For SSE and SZSE, the suffix is also stripped from part 3, and it is appended
                // back only when the strike carries it. Each loop pass overwrites newSymbol, so
                // the result reflects the last SetPRIADJ entry.
                if (market == "SSE" || market == "SZSE") //SSE's underlying symbol is diff, do additional check.
                {
                    // An empty entry in Common.SetPRIADJ takes the second branch here, because
                    // every string ends with "".
                    foreach (var tmp in Common.SetPRIADJ)
                    {
                        if (!StrikePrice_SetPRIADJ.EndsWith(tmp))
                        {
                            newSymbol = symbolArray[0] + "." + symbolArray[1] + "." + symbolArray[2] + "." + symbolArray[3].Replace(tmp, "") + "." + symbolArray[4] + "." + CallPut + "." + strikePrice;
                        }
                        else
                        {
                            newSymbol = symbolArray[0] + "." + symbolArray[1] + "." + symbolArray[2] + "." + symbolArray[3].Replace(tmp, "") + tmp + "." + symbolArray[4] + "." + CallPut + "." + strikePrice;
                        }
                    }
                }

                if (this.Symbol != newSymbol)
                {
                    // The old symbol is captured before Symbol is overwritten, because the message
                    // needs both values.
                    string[] Param = new string[] { this.Symbol, newSymbol };
                    this.Symbol = newSymbol;
                    // Param carries the old symbol first and the new symbol second.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, Param, "OptionTrader_ChangeSubSymbol");
                }
            }
        }

        /// <summary>
        /// This finds the numeric strike whose display text equals StrikePrice_SetPRIADJ. It
        /// returns 0 when there is no match, and also when the map throws.
        /// </summary>
        public decimal GetStrikePrice()
        {
            decimal r = 0;
            try
            {
                // The scan returns the first key, in the map's enumeration order, whose text
                // matches. Two strikes that share one text therefore resolve to whichever comes
                // first.
                foreach (decimal key in Common.strike_strikePrice_map.Keys)
                {
                    if (Common.strike_strikePrice_map[key] == StrikePrice_SetPRIADJ)
                    {
                        r = key;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return r;
        }

        /// <summary>
        /// This maps each OrderType2 choice to an order type: 0 → 15, 1 → 10 (HIT), 2 → 11 (JOIN),
        /// 3 → 699, 4 → 2 (LIMIT). Any other value leaves OrderType unchanged.
        /// </summary>
        public void ChangeOrderTypeByOrderType2()
        {
            try
            {
                // OrderType only reacts to a real change. If the mapped type is already current,
                // the price reset and the time-in-force selection do not run again.
                if (OrderType2 == 0)
                {
                    ChangeOrderType(15);
                }
                else if (OrderType2 == 1)
                {
                    ChangeOrderType(10);
                }
                else if (OrderType2 == 2)
                {
                    ChangeOrderType(11);
                }
                else if (OrderType2 == 3)
                {
                    ChangeOrderType(699);
                }
                else if (OrderType2 == 4)
                {
                    ChangeOrderType(2);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sets the order type through the OrderType setter, so the price reset, time-in-force
        /// selection and price-column message all run. An exception is logged, and whatever the
        /// setter had already done stays in place.
        /// </summary>
        public void ChangeOrderType(int orderType)
        {
            try
            {
                // Codes above 100 (300, 400, 699) are internal order types and are not entries of
                // the broker list, so they are applied directly.
                if (orderType > 100)
                {
                    OrderType = orderType;
                }
                else
                {
                    // With an empty list, for example before GetOrderTypeMatrix has filled it, the
                    // code is applied as given.
                    if (OrderTypeList.Count == 0)
                    {
                        OrderType = orderType;
                    }
                    else
                    {
                        // When the current type is LIMIT and the broker list offers 5LVLMKT (tag
                        // 22), the combo index is reset to 0 before the type changes.
                        if (OrderType == 2 && OrderTypeList.Any(x => x.Tag.ToString() == "22"))
                        {
                            OrderTypeIndex = 0;
                            OrderType = orderType;
                        }
                        else
                        {
                            OrderType = orderType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// This rebuilds both order-type maps and OrderTypeList from the trade API. Each reply is
        /// expected to be uppercased text of the form "KEY:VALUE;KEY:VALUE". Blank segments are
        /// skipped. A segment with no ':' throws IndexOutOfRangeException, which is caught below
        /// and leaves the lists partly filled. When an account group is used, a key repeated across
        /// accounts keeps the value from the last account.
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            try
            {
                // An empty Symbol leaves both maps and the list untouched.
                if (this.Symbol != "")
                {
                    OrderTypeMatrix.Clear();
                    OrderTypeMatrixSynthetic.Clear();

                    // With no trade account, the maps stay cleared while OrderTypeList keeps its
                    // previous items.
                    if (Common.m_trade_account == null)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[GetOrderTypeMatrix] account is null" });
                        return;
                    }

                    string broker_acc = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[GetOrderTypeMatrix] broker_acc=" + broker_acc });

                    if (AccountSelector.accountGroupDetail.ContainsKey(broker_acc))
                    {
                        foreach (string ba in AccountSelector.accountGroupDetail[broker_acc])
                        {
                            // Group entries are split on '-' into broker ID and account. An entry
                            // with no '-' throws, and the exception is caught below.
                            string m_brokerID = ba.Split('-')[0];
                            string m_account = ba.Split('-')[1];

                            // The last argument selects the reply. 0 fills OrderTypeMatrix and 1
                            // fills OrderTypeMatrixSynthetic.
                            string value = AccountSelector.TradeAPI.GetOrderTypeMatrix(m_brokerID, m_account, this.Symbol, 0).ToUpper();
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[GetOrderTypeMatrix] 1 BrokerID=" + m_brokerID + " Account=" + m_account + " Symbol=" + this.Symbol + " return=" + value });

                            value = value.ToUpper();
                            foreach (string tmp in value.Split(';'))
                            {
                                if (tmp.Trim() != "")
                                {
                                    string[] map = tmp.Split(':');
                                    // For example, the reply "LIMIT:ROD,IOC;MARKET:IOC;" gives
                                    // LIMIT → "ROD,IOC" and MARKET → "IOC", and the empty segment
                                    // after the last ';' is skipped. Only the text between the
                                    // first and second ':' is kept as the value.
                                    OrderTypeMatrix[map[0]] = map[1];
                                }
                            }

                            string orderTypeMatrix = AccountSelector.TradeAPI.GetOrderTypeMatrix(m_brokerID, m_account, this.Symbol, 1).ToUpper();
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[GetOrderTypeMatrixSynthetic] 1 BrokerID=" + m_brokerID + " Account=" + m_account + " Symbol=" + this.Symbol + " return=" + orderTypeMatrix });

                            orderTypeMatrix = orderTypeMatrix.ToUpper();
                            foreach (string tmp in orderTypeMatrix.Split(';'))
                            {
                                if (tmp.Trim() != "")
                                {
                                    string[] map = tmp.Split(':');
                                    OrderTypeMatrixSynthetic[map[0]] = map[1];
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without an account group, only the current trade account is queried.
                        string value = AccountSelector.TradeAPI.GetOrderTypeMatrix(Common.m_trade_account.BrokerID, Common.m_trade_account.Account, this.Symbol, 0).ToUpper();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[GetOrderTypeMatrix] 2 BrokerID=" + Common.m_trade_account.BrokerID + " Account=" + Common.m_trade_account.Account + " Symbol=" + this.Symbol + " return=" + value });

                        foreach (string tmp in value.Split(';'))
                        {
                            if (tmp.Trim() != "")
                            {
                                string[] map = tmp.Split(':');
                                OrderTypeMatrix[map[0]] = map[1];
                            }
                        }

                        string orderTypeMatrix = AccountSelector.TradeAPI.GetOrderTypeMatrix(Common.m_trade_account.BrokerID, Common.m_trade_account.Account, this.Symbol, 1).ToUpper();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[GetOrderTypeMatrixSynthetic] 2 BrokerID=" + Common.m_trade_account.BrokerID + " Account=" + Common.m_trade_account.Account + " Symbol=" + this.Symbol + " return=" + orderTypeMatrix });

                        foreach (string tmp in orderTypeMatrix.Split(';'))
                        {
                            if (tmp.Trim() != "")
                            {
                                string[] map = tmp.Split(':');
                                OrderTypeMatrixSynthetic[map[0]] = map[1];
                            }
                        }
                    }

                    // The list is cleared only after both maps are filled. A reply that throws
                    // above therefore leaves the previous items in place.
                    OrderTypeList.Clear();
                    foreach (string tmp in OrderTypeMatrix.Keys)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        // Matrix keys become combo tags holding the numeric OrderType codes.
                        // Unknown keys are skipped by the continue. Items follow the dictionary's
                        // key order, not a fixed order.
                        switch (tmp)
                        {
                            case "MARKET":
                                item.Tag = "1";
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100802", tmp).ToString();
                                break;
                            case "LIMIT":
                                item.Tag = "2";
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100803", tmp).ToString();
                                break;
                            case "STOP":
                                item.Tag = "3";
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100804", tmp).ToString();
                                break;
                            case "STPLMT":
                                item.Tag = "4";
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100805", tmp).ToString();
                                break;
                            case "TSTOP":
                                item.Tag = "5";
                                item.Content = I4Framework.Func.GetResource("NewOrderBox.k06.5", tmp).ToString();
                                break;
                            case "TSTPLMT":
                                item.Tag = "6";
                                item.Content = I4Framework.Func.GetResource("NewOrderBox.k06.6", tmp).ToString();
                                break;
                            case "MIT":
                                item.Tag = "7";
                                item.Content = I4Framework.Func.GetResource("NewOrderBox.k06.7", tmp).ToString();
                                break;
                            case "LIT":
                                item.Tag = "8";
                                item.Content = I4Framework.Func.GetResource("NewOrderBox.k06.8", tmp).ToString();
                                break;
                            case "TLMT":
                                item.Tag = "9";
                                item.Content = I4Framework.Func.GetResource("NewOrderBox.k06.9", tmp).ToString();
                                break;
                            case "BST":
                                item.Tag = "20";//0x14
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100808", "BST").ToString();
                                break;
                            case "BSTL":
                                item.Tag = "21";//0x15
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100809", "BSTL").ToString();
                                break;
                            case "5LVLMKT":
                                item.Tag = "22";//0x16
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100810", "5LVLMKT").ToString();
                                break;
                            case "5LVLMTL":
                                item.Tag = "23";//0x17
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100811", "5LVLMTL").ToString();
                                break;
                            case "MTL":
                                item.Tag = "24";//0x18
                                item.Content = I4Framework.Func.GetResource("OptionTrader.k100812", "MTL").ToString();
                                break;
                            default:
                                continue;
                        }

                        OrderTypeList.Add(item);
                    }

                    // TAIFEX 成交狀況建議價格
                    ComboBoxItem extraItem = null;
                    // Four items are appended after the broker's types, whatever the matrices
                    // hold: tags 10 and 11, and tags 300 and 400, which reuse the STOP and STPLMT
                    // labels. Each of the four is drawn in red.
                    extraItem = new ComboBoxItem();
                    extraItem.Tag = "10";
                    extraItem.Content = I4Framework.Func.GetResource("OptionTrader.k100813", "HIT").ToString();
                    extraItem.Foreground = Brushes.Red;
                    OrderTypeList.Add(extraItem);

                    extraItem = new ComboBoxItem();
                    extraItem.Tag = "11";
                    extraItem.Content = I4Framework.Func.GetResource("OptionTrader.k100814", "JOIN").ToString();
                    extraItem.Foreground = Brushes.Red;
                    OrderTypeList.Add(extraItem);

                    extraItem = new ComboBoxItem();
                    extraItem.Tag = "300";
                    extraItem.Content = I4Framework.Func.GetResource("OptionTrader.k100804", "STOP").ToString();
                    extraItem.Foreground = Brushes.Red;
                    OrderTypeList.Add(extraItem);

                    extraItem = new ComboBoxItem();
                    extraItem.Tag = "400";
                    extraItem.Content = I4Framework.Func.GetResource("OptionTrader.k100805", "STPLMT").ToString();
                    extraItem.Foreground = Brushes.Red;
                    OrderTypeList.Add(extraItem);

                    // The collection instance is unchanged, so this notification only asks
                    // bindings on the property to read it again.
                    Notify("OrderTypeList");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 探討 TAIFEX 成交狀況建議價格
        /// </summary>
        /// <param name="Symbol"></param>
        /// <param name="Bid"></param>
        /// <param name="Ask"></param>
        /// <param name="TradingPrice"></param>
        /// <returns></returns>
        private string CalcMidPrice(string Symbol, string Bid, string Ask, string TradingPrice)
        {
            //若無法計算成交均價，表示此metric在此時不存在 顯示為 –
            string mPrice = "-";

            try
            {
                // A quote that does not parse stays 0, so an empty bid or ask pulls the mid toward
                // 0.
                decimal trading_p = 0, bid_p = 0, ask_p = 0, midPrice = 0;
                decimal.TryParse(TradingPrice, out trading_p);
                decimal.TryParse(Bid, out bid_p);
                decimal.TryParse(Ask, out ask_p);
                //成交均價=（買最優價+賣最優價）/2  
                midPrice = (bid_p + ask_p) / 2; 

                // 首先先取得tick，用於後續考慮狀況使用
                decimal ticksize = 0;
                // GetInstrumentInfo supplies the tick size as text. When it does not parse,
                // ticksize stays 0, and the decimal division below throws DivideByZeroException.
                // The catch logs it, and the method returns "-".
                string stringTick = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
                if (decimal.TryParse(stringTick, out ticksize))
                {
                    decimal.TryParse(stringTick, out ticksize);
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "TickSize error!! symbol=" + Symbol });
                }                
                //（1）計算成交均價大致相當在第幾tick
                int tick_multiples_mid = (int)(midPrice / ticksize);
                int tick_multiples_bid = (int)(bid_p / ticksize);
                // tick數差
                decimal w = 0, x = 0;
                // Both tick counts truncate toward zero. For example, bid 10, ask 10.5 and tick
                // 0.05 give a mid of 10.25, 205 ticks for the mid and 200 for the bid, so
                // tick_difference starts at 5.
                int tick_difference = tick_multiples_mid - tick_multiples_bid;
                int times = 0; // 每次投影失敗即加一
                // At most 10 projections are tried. The loop also stops once w moves past the ask.
                do
                {
                    // Each pass compares two neighbouring prices against the mid. GetPriceByTick
                    // supplies them from bid_p at tick_difference and at tick_difference + 1.
                    times = times + 1;
                    w = TCoreAPI.Util.GetPriceByTick(Symbol, bid_p, tick_difference);
                    x = TCoreAPI.Util.GetPriceByTick(Symbol, bid_p, tick_difference + 1);
                    //（2）.1	（買）成交均價剛好在此tick
                    if (w == midPrice)
                    {
                        // An exact hit on either price returns the mid itself.
                        mPrice = midPrice.ToString();
                        break;
                    }
                    if (x == midPrice)
                    {
                        mPrice = midPrice.ToString();
                        break;
                    }
                    else
                    {

                        //（2）.2 （買）成交均價在買~下一個tick間， 故判斷為買
                        if (w > midPrice)
                        {
                            // When the projected tick overshoots the mid, the choice is between
                            // the bid and w, and whichever lies nearer the last trade wins. On an
                            // equal distance the bid is used.
                            decimal bidting_bid = Math.Abs(bid_p - trading_p), w_bid = Math.Abs(w - trading_p);
                            if (bidting_bid > w_bid)
                            {
                                mPrice = w.ToString();
                                break;
                            }
                            else
                            {
                                mPrice = bid_p.ToString();
                                break;
                            }
                        }
                        //（2）.3 （買）成交均價在賣~下一個tick間， 故判斷為賣
                        if (x < midPrice)
                        {

                            // When the next tick still falls below the mid, the choice is between
                            // the ask and x, and the one nearer the last trade wins. On an equal
                            // distance the ask is used.
                            decimal bidting_ask = Math.Abs(ask_p - trading_p), x_ask = Math.Abs(x - trading_p);
                            if (bidting_ask > x_ask)
                            {
                                mPrice = x.ToString();
                                break;
                            }
                            else
                            {
                                mPrice = ask_p.ToString();
                                break;
                            }
                        }
                        // When the mid lies strictly between two ticks, the tick nearer the last
                        // trade wins. On an equal distance the lower tick w is used.
                        if (w < midPrice && x > midPrice)
                        {
                            decimal bidting_w = Math.Abs(w - trading_p), bidting_x = Math.Abs(x - trading_p);
                            // For example, w 10.2, x 10.3 and a last trade of 10.28 give distances
                            // of 0.08 and 0.02, so x is returned.
                            if (bidting_w > bidting_x)
                            {
                                mPrice = x.ToString();
                                break;
                            }
                            else
                            {
                                mPrice = w.ToString();
                                break;
                            }
                        }
                    }
                    // No case applied in this pass, so the pair moves up one tick for the next
                    // pass.
                    tick_difference++;
                } while (w <= ask_p && times < 10);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            // "-" is returned when no pass settles on a price or when a step throws.
            return mPrice;
        }

        /// <summary>
        /// 設定顯示價格
        /// </summary>
        /// <param name="forceUpdatePrice"></param>
        /// <param name="ChangeUI"></param>
        public void SetShowPrice(bool forceUpdatePrice, bool ChangeUI = true)
        {
            try
            {
                // Mode 0 takes Mid. Mode 1 buys at Ask and sells at Bid, and mode 2 buys at Bid
                // and sells at Ask. Modes 3 and 6 take the last trade, and modes 4 and 5 keep a
                // manual price. Any other value, including the initial -1, leaves LimitPrice as it
                // is.
                switch (this.OrderType2)
                {
                    case 0:
                        this.LimitPrice = this.Mid;
                        break;
                    case 1:
                        // A side that is neither Buy nor Sell leaves the price unchanged.
                        if (this.Side == I4Framework.Define.SIDE.Buy)
                        {
                            this.LimitPrice = this.Ask;
                        }
                        else
                        {
                            if (this.Side == I4Framework.Define.SIDE.Sell)
                            {
                                this.LimitPrice = this.Bid;
                            }
                        }
                        break;
                    case 2:
                        if (this.Side == I4Framework.Define.SIDE.Buy)
                        {
                            this.LimitPrice = this.Bid;
                        }
                        else
                        {
                            if (this.Side == I4Framework.Define.SIDE.Sell)
                            {
                                this.LimitPrice = this.Ask;
                            }
                        }
                        break;
                    case 3:
                    case 6:
                        this.LimitPrice = this.TradingPrice;
                        break;
                    case 4:
                    case 5:
                        // Modes 4 and 5 seed a price only on a forced call with an empty box. For
                        // example, a buy with Ask "" and TradingPrice "12.5" tries Ask, fails to
                        // parse it and settles on 12.5. If the trade price also fails,
                        // ReferencePrice is used without a further check. Each attempt passes
                        // through the LimitPrice setter.
                        if (forceUpdatePrice && string.IsNullOrEmpty(this.LimitPrice))
                        {
                            if (Side == I4Framework.Define.SIDE.Buy)
                            {
                                this.LimitPrice = this.Ask;
                            }
                            else if (Side == I4Framework.Define.SIDE.Sell)
                            {
                                this.LimitPrice = this.Bid;
                            }
                            decimal result = 0;
                            if (!decimal.TryParse(this.LimitPrice, out result))
                            {
                                this.LimitPrice = this.TradingPrice;
                                if (!decimal.TryParse(this.LimitPrice, out result))
                                {
                                    this.LimitPrice = this.ReferencePrice;
                                }
                            }
                        }
                        break;
                }
                // In the market-derived modes, the price box is hidden and unlocked. The manual
                // modes show and lock it only on a forced update, so ordinary quote ticks do not
                // change the layout.
                if (ChangeUI)
                {
                    switch (this.OrderType2)
                    {
                        case 0:
                            this.EnablePrice = false;
                            this.LimitPriceVisibility = Visibility.Hidden;
                            this.PriceLockVisibility = Visibility.Collapsed;
                            this.PriceLock = false;
                            this.StopPriceVisibility = Visibility.Hidden;
                            break;
                        case 1:
                            this.EnablePrice = false;
                            this.LimitPriceVisibility = Visibility.Hidden;
                            this.PriceLockVisibility = Visibility.Collapsed;
                            this.PriceLock = false;
                            this.StopPriceVisibility = Visibility.Hidden;
                            break;
                        case 2:
                            this.EnablePrice = false;
                            this.LimitPriceVisibility = Visibility.Hidden;
                            this.PriceLockVisibility = Visibility.Collapsed;
                            this.PriceLock = false;
                            this.StopPriceVisibility = Visibility.Hidden;
                            break;
                        case 3:
                        case 6:
                            this.EnablePrice = false;
                            this.LimitPriceVisibility = Visibility.Hidden;
                            this.PriceLockVisibility = Visibility.Collapsed;
                            this.PriceLock = false;
                            this.StopPriceVisibility = Visibility.Hidden;
                            break;
                        case 4:
                        case 5:
                            if (forceUpdatePrice)
                            {
                                this.EnablePrice = true;
                                this.LimitPriceVisibility = Visibility.Visible;
                                this.PriceLockVisibility = Visibility.Visible;
                                this.PriceLock = true;
                                this.StopPriceVisibility = Visibility.Hidden;
                            }
                            break;
                    }
                }

                // Price mirrors LimitPrice at the end, including when it is empty.
                this.Price = this.LimitPrice;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// This recomputes the strategy totals over every shared row with IsAnalysis set. Combined
        /// rows add nothing, because their D* values are 0 and their Show* strings are empty and
        /// parse to 0. Greeks column type "1" sums the dollar greeks. Any other column type sums
        /// the per-unit display strings, and strings that do not parse count as 0.
        /// </summary>
        private void UpdateGreeksTotal()
        {
            try
            {
                decimal delta = 0, gamma = 0, theta = 0, vega = 0;
                // Rows of every group in Common.orderDatas are summed, not only the rows of this
                // row's group.
                foreach (OrderData orderData in Common.orderDatas)
                {
                    if (orderData.IsAnalysis)
                    {
                        if (StrategyOrder.m_greeksColumnType == "1")
                        {
                            delta = delta + orderData.DDelta;
                            gamma = gamma + orderData.PctDGamma;
                            theta = theta + orderData.DTheta;
                            vega = vega + orderData.DVega;
                        }
                        else
                        {
                            decimal showDelta = 0, showGamma = 0, showTheta = 0, showVega = 0;
                            decimal.TryParse(orderData.ShowDelta, out showDelta);
                            decimal.TryParse(orderData.ShowGamma, out showGamma);
                            decimal.TryParse(orderData.ShowTheta, out showTheta);
                            decimal.TryParse(orderData.ShowVega, out showVega);

                            delta += showDelta;
                            gamma += showGamma;
                            theta += showTheta;
                            vega += showVega;
                        }
                    }
                }

                if (StrategyOrder.m_greeksColumnType == "1")
                {
                    // The formatting of the dollar totals matches DDeltaString and the related
                    // properties, so the totals read like the rows.
                    if (Common.ShortDollarGreeks == "1")
                    {
                        StrategyOrder.sodata.Delta = Common.GetShortDollarGreeksString(delta);
                        StrategyOrder.sodata.Gamma = Common.GetShortDollarGreeksString(gamma);
                        StrategyOrder.sodata.Theta = Common.GetShortDollarGreeksString(theta);
                        StrategyOrder.sodata.Vega = Common.GetShortDollarGreeksString(vega);
                    }
                    else if (Common.MarginIsInteger == "0")
                    {
                        StrategyOrder.sodata.Delta = string.Format("{0:N2}", Math.Round(delta, 2, MidpointRounding.AwayFromZero));
                        StrategyOrder.sodata.Gamma = string.Format("{0:N2}", Math.Round(gamma, 2, MidpointRounding.AwayFromZero));
                        StrategyOrder.sodata.Theta = string.Format("{0:N2}", Math.Round(theta, 2, MidpointRounding.AwayFromZero));
                        StrategyOrder.sodata.Vega = string.Format("{0:N2}", Math.Round(vega, 2, MidpointRounding.AwayFromZero));
                    }
                    else
                    {
                        StrategyOrder.sodata.Delta = string.Format("{0:N0}", delta);
                        StrategyOrder.sodata.Gamma = string.Format("{0:N0}", gamma);
                        StrategyOrder.sodata.Theta = string.Format("{0:N0}", theta);
                        StrategyOrder.sodata.Vega = string.Format("{0:N0}", vega);
                    }
                }
                else
                {
                    // Normalize is applied to delta and gamma. Theta and vega are rounded away
                    // from zero to Common.frac_Theta and Common.frac_Vega decimal places.
                    StrategyOrder.sodata.Delta = TCoreAPI.Util.Normalize(delta).ToString();
                    StrategyOrder.sodata.Gamma = TCoreAPI.Util.Normalize(gamma).ToString();
                    StrategyOrder.sodata.Theta = string.Format("{0:F" + Common.frac_Theta.ToString() + "}", Math.Round(theta, Common.frac_Theta, MidpointRounding.AwayFromZero));
                    StrategyOrder.sodata.Vega = string.Format("{0:F" + Common.frac_Vega.ToString() + "}", Math.Round(vega, Common.frac_Vega, MidpointRounding.AwayFromZero));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region Property
        /// <summary>
        /// The position-effect visibilities are notified because each of them reads IsSpread in the
        /// new ticket.
        /// </summary>
        public bool IsSpread
        {
            get
            {
                return this._IsSpread;
            }
            set
            {
                if (this._IsSpread != value)
                {
                    this._IsSpread = value;
                    Notify("IsSpread");
                    Notify("AutoPositionEffectVisibility");
                    Notify("Auto2PositionEffectVisibility");
                    Notify("Auto3PositionEffectVisibility");
                    Notify("OpenPositionEffectVisibility");
                    Notify("ClosePositionEffectVisibility");
                    Notify("RolledPositionEffectVisibility");
                    Notify("DayTradeOpenPositionEffectVisibility");
                }
            }
        }

        public string Pstring
        {
            get
            {
                return this._Pstring;
            }
            set
            {
                if (this._Pstring != value)
                {
                    this._Pstring = value;
                    Notify("Pstring");
                }
            }
        }

        public string Cstring
        {
            get
            {
                return this._Cstring;
            }
            set
            {
                if (this._Cstring != value)
                {
                    this._Cstring = value;
                    Notify("Cstring");
                }
            }
        }

        public string GreeksType
        {
            get
            {
                return this._GreeksType;
            }
            set
            {
                if (this._GreeksType != value)
                {
                    this._GreeksType = value;
                    Notify("GreeksType");
                }
            }
        }

        /// <summary>
        /// The change check compares references, so changing items inside the same list raises no
        /// notification.
        /// </summary>
        public List<decimal> GreeksList
        {
            get
            {
                return this._GreeksList;
            }
            set
            {
                if (this._GreeksList != value)
                {
                    this._GreeksList = value;
                    Notify("GreeksList");
                }
            }
        }

        public List<decimal> PictureGreeksList
        {
            get
            {
                return this._PictureGreeksList;
            }
            set
            {
                if (this._PictureGreeksList != value)
                {
                    this._PictureGreeksList = value;
                    Notify("PictureGreeksList");
                }
            }
        }

        /// <summary>
        /// Replacing the collection notifies here, while adding or removing items is reported by
        /// the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ComboBoxItem> OrderTypeList
        {
            get
            {
                return this._OrderTypeList;
            }
            set
            {
                if (this._OrderTypeList != value)
                {
                    this._OrderTypeList = value;
                    Notify("OrderTypeList");
                }
            }
        }

        /// <summary>
        /// Always reads as empty, and writes are discarded.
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

        /// <summary>
        /// Stored without a notification. It only decides which messages the setters send.
        /// </summary>
        public bool IsOrderBox
        {
            get
            {
                return this._IsOrderBox;
            }
            set
            {
                if (this._IsOrderBox != value)
                {
                    this._IsOrderBox = value;
                }
            }
        }

        /// <summary>
        /// Stored without a notification.
        /// </summary>
        public long Uid
        {
            get
            {
                return this._Uid;
            }
            set
            {
                if (this._Uid != value)
                {
                    this._Uid = value;
                }
            }
        }

        /// <summary>
        /// The covered position-effect getters may write this property while they are being read,
        /// which sends the order-box message from inside a binding read.
        /// </summary>
        public int PositionIndex
        {
            get
            {
                return this._PositionIndex;
            }
            set
            {
                if (this._PositionIndex != value)
                {
                    this._PositionIndex = value;
                    Notify("PositionIndex");
                    // A position-effect change asks the order box to refresh its description text.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_SetOrderBoxDescriptionText_OrderBox");
                }
            }
        }

        public ComboBoxItem PositionCBItem
        {
            get
            {
                return this._PositionCBItem;
            }
            set
            {
                if (this._PositionCBItem != value)
                {
                    this._PositionCBItem = value;
                    Notify("PositionCBItem");
                }
            }
        }

        /// <summary>
        /// A symbol change notifies PointValue and the position-effect visibilities, which are
        /// computed from the symbol. ChangeSymbol writes it when the strike or the call/put
        /// changes.
        /// </summary>
        public string Symbol
        {
            get
            {
                return this._Symbol;
            }
            set
            {
                if (this._Symbol != value)
                {
                    this._Symbol = value;
                    Notify("Symbol");
                    Notify("PointValue");
                    Notify("AutoPositionEffectVisibility");
                    Notify("Auto2PositionEffectVisibility");
                    Notify("Auto3PositionEffectVisibility");
                    Notify("OpenPositionEffectVisibility");
                    Notify("ClosePositionEffectVisibility");
                    Notify("RolledPositionEffectVisibility");
                    Notify("DayTradeOpenPositionEffectVisibility");
                }
            }
        }

        public string Name
        {
            get
            {
                // Combined rows show the strategy label instead of the stored name.
                if (this.IsDetail)
                {
                    return this._Name;
                }
                return CallPutString;
            }
            set
            {
                if (this._Name != value)
                {
                    this._Name = value;
                    Notify("Name");
                }
            }
        }

        public string SecurityName
        {
            get
            {
                return this._SecurityName;
            }
            set
            {
                if (this._SecurityName != value)
                {
                    this._SecurityName = value;
                    Notify("SecurityName");
                }
            }
        }

        /// <summary>
        /// Every name notified below is a value computed from Side. After the notifications, the
        /// totals, the price handling and the partner updates run in that order.
        /// </summary>
        public int Side
        {
            get
            {
                return this._Side;
            }
            set
            {
                if (this._Side != value)
                {
                    this._Side = value;
                    Notify("Side");
                    Notify("SideString");
                    Notify("Volume");
                    Notify("DDelta");
                    Notify("PctDGamma");
                    Notify("DTheta");
                    Notify("DVega");
                    Notify("DDeltaString");
                    Notify("PctDGammaString");
                    Notify("DThetaString");
                    Notify("DVegaString");
                    Notify("ShowDelta");
                    Notify("ShowGamma");
                    Notify("ShowTheta");
                    Notify("ShowVega");
                    Notify("OpenCorverdsPositionEffectVisibility");
                    Notify("CloseCorverdsPositionEffectVisibility");
                    // The strategy totals are refreshed before any price handling, so they reflect
                    // the new sign of this leg.
                    UpdateGreeksTotal();

                    // With OrderType2 disabled, a side change also clears the stop price.
                    if (!EnableOrderType2)
                    {
                        this.StopPrice = "";
                    }
                    // The rule for keeping the limit price depends on whether a PriceChanged_Ins
                    // handler is attached. Without a handler, the price is kept when OrderType2 is
                    // 4. With a handler, it is kept when OrderType is 2 (LIMIT). In every other
                    // case the price is re-derived for the new side.
                    if (!(PriceChanged_Ins == null ? OrderType2 == 4 : OrderType == 2))
                    {
                        if (!EnableOrderType2)
                        {
                            this.LimitPrice = "";
                        }
                        // For example, under OrderType2 1 with a handler attached and OrderType
                        // 15, the price is re-derived, and a buy turned sell moves it from Ask to
                        // Bid.
                        this.SetShowPrice(false, true);
                    }

                    if (!IsOrderBox)
                    {
                        // On a combined row, a side change flips every detail leg in the same
                        // group. Each flipped leg then runs this setter with its own leg logic.
                        if (!IsDetail)//Synthetic
                        {
                            foreach (OrderData data in Common.orderDatas)
                            {
                                if (data.Group == this.Group && data.IsDetail)
                                {
                                    if (data.Side == I4Framework.Define.SIDE.Buy)
                                    {
                                        // A buy leg becomes 2, and a leg with any other side
                                        // becomes 1.
                                        data.Side = 2;
                                    }
                                    else
                                    {
                                        data.Side = 1;
                                    }
                                }
                            }
                        }
                        else//Legs
                        {
                            // On a leg row, working orders are deleted first. They are resent only
                            // when Common.flag_RendSendOrder is set.
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_DeleteAllOrder");
                            if (Common.flag_RendSendOrder)
                            {
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ReSendOrder");
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_SetOrderBoxDescriptionText");
                            }
                        }
                    }
                    else
                    {
                        // Order-box rows only refresh their description text on a side change.
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_SetOrderBoxDescriptionText_OrderBox");
                    }
                }
            }
        }

        public string Price
        {
            get
            {
                return this._Price;
            }
            set
            {
                if (this._Price != value)
                {
                    this._Price = value;
                    Notify("Price");
                }
            }
        }

        public string AvgPrice
        {
            get
            {
                return this._AvgPrice;
            }
            set
            {
                if (this._AvgPrice != value)
                {
                    this._AvgPrice = value;
                    Notify("AvgPrice");
                }
            }
        }

        /// <summary>
        /// Writes come from the user, from SetShowPrice, and as "" from the Side, OrderType,
        /// OrderType2, Bid and Ask setters. Strings compare by value, so writing the same text
        /// again raises nothing.
        /// </summary>
        public string LimitPrice
        {
            get
            {
                return this._LimitPrice;
            }
            set
            {
                // isOld is false when the previous limit price was null or empty. A first fill
                // from empty therefore only notifies, and does not trigger a resend or a strategy
                // recalculation.
                bool isOld = true;
                if (string.IsNullOrEmpty(this._LimitPrice))
                {
                    isOld = false;
                }

                if (this._LimitPrice != value)
                {
                    this._LimitPrice = value;

                    // PriceChanged_Ins fires on every real change, including a change to "", and
                    // it fires before the binding notification.
                    if (PriceChanged_Ins != null)
                    {
                        PriceChanged_Ins();
                    }

                    Notify("LimitPrice");

                    if (isOld)
                    {
                        // Only under OrderType2 4 does a manual price edit resend the working
                        // order. The analysis, margin and cost messages follow for every type.
                        if (EnableOrderType2 && OrderType2 == 4)
                        {
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ReSendOrder");
                        }
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_CalcStrategyAnalysys");
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_UpdatePointAndMargin");
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_CalcCost");
                    }
                }
            }
        }

        /// <summary>
        /// Cleared by every OrderType change on a non-spread row, and by side changes while
        /// OrderType2 is disabled.
        /// </summary>
        public string StopPrice
        {
            get
            {
                return this._StopPrice;
            }
            set
            {
                if (this._StopPrice != value)
                {
                    this._StopPrice = value;
                    Notify("StopPrice");
                }
            }
        }

        /// <summary>
        /// A quantity change cascades in this order: iceberg flags and bounds, optional rescaling
        /// of the other rows, greek notifications and totals, OrderQty, and finally order deletion
        /// and resend.
        /// </summary>
        public int Qty
        {
            get
            {
                return this._Qty;
            }
            set
            {
                if (this._Qty != value)
                {
                    // Stock symbols (TC.S.) trade in lots of 100, so the iceberg threshold is
                    // checked at 200. The else-if still enables iceberg for any value of 2 or
                    // more. _CanUseIceberg is written directly, so no CanUseIceberg change
                    // notification is raised here.
                    if (Symbol.StartsWith("TC.S.") && value >= 200)
                    {
                        this._CanUseIceberg = true;
                    }
                    else if (value >= 2)
                    {
                        this._CanUseIceberg = true;
                    }

                    // DiscloseQtyMax receives the new quantity before _Qty is assigned further
                    // down.
                    this.DiscloseQtyMax = value;

                    // Linked quantity scaling only applies in the classic ticket (newOrderType 0)
                    // under scenario type 1, and only when this row is one of the shared
                    // Common.orderDatas rows.
                    if (ReSendOrder && Common.newOrderType == 0 && Common.scenarioType == 1)
                    {
                        if (Common.orderDatas.Contains(this))
                        {
                            foreach (OrderData data in Common.orderDatas)
                            {
                                if (data != this)
                                {
                                    // Turned off so that the other row's Qty setter neither
                                    // rescales the remaining rows nor sends its own delete and
                                    // resend messages. Those remaining rows include this one,
                                    // whose _Qty is not yet updated.
                                    data.ReSendOrder = false;
                                    // The quantity is scaled by the ratio of lot increments so
                                    // every leg keeps the same weight. For example, with this
                                    // leg's increment at 1, the other leg's at 100 and a new value
                                    // of 3, the other leg gets 100 / 1 * 3 = 300. The int cast
                                    // truncates toward zero, so an increment of 1 against 100 with
                                    // a value of 150 gives 1.
                                    int result = (int)((decimal)data.QtyIncrement / (decimal)this.QtyIncrement * (decimal)value);//加權
                                    data.Qty = result;
                                    data.ReSendOrder = true;
                                }
                            }
                        }
                    }
                    // _Qty is assigned only now, after the other rows were scaled from the
                    // incoming value.
                    this._Qty = value;
                    Notify("Qty");
                    Notify("DDelta");
                    Notify("PctDGamma");
                    Notify("DTheta");
                    Notify("DVega");
                    Notify("DDeltaString");
                    Notify("PctDGammaString");
                    Notify("DThetaString");
                    Notify("DVegaString");
                    Notify("ShowDelta");
                    Notify("ShowGamma");
                    Notify("ShowTheta");
                    Notify("ShowVega");
                    UpdateGreeksTotal();
                    // OrderQty follows Qty after the greeks are recalculated, so the ticket always
                    // submits the quantity that was just shown.
                    this.OrderQty = this._Qty;
                    // Resend messages are suppressed while ReSendOrder is false, which is the case
                    // while another leg is rescaling this one.
                    if (ReSendOrder)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_DeleteAllOrder");
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ReSendOrder");
                    }
                }
            }
        }

        /// <summary>
        /// Upper bound of the quantity spinner. It is stored and notified only.
        /// </summary>
        public int QtyMax
        {
            get
            {
                return this._QtyMax;
            }
            set
            {
                if (this._QtyMax != value)
                {
                    this._QtyMax = value;
                    Notify("QtyMax");
                }
            }
        }

        /// <summary>
        /// Lower bound that the constructor sets: 0 for rows holding a position, 100 for new stock
        /// rows, and 1 otherwise.
        /// </summary>
        public int QtyMin
        {
            get
            {
                return this._QtyMin;
            }
            set
            {
                if (this._QtyMin != value)
                {
                    this._QtyMin = value;
                    Notify("QtyMin");
                }
            }
        }

        /// <summary>
        /// Step of the quantity spinner. It must stay nonzero on rows in Common.orderDatas, because
        /// another row's Qty setter divides by it. The strike setter may replace it with a rounded
        /// point value.
        /// </summary>
        public int QtyIncrement
        {
            get
            {
                return this._QtyIncrement;
            }
            set
            {
                if (this._QtyIncrement != value)
                {
                    this._QtyIncrement = value;
                    Notify("QtyIncrement");
                }
            }
        }

        /// <summary>
        /// Not linked back to Qty, so writing OrderQty directly leaves Qty unchanged.
        /// </summary>
        public int OrderQty
        {
            get
            {
                return this._OrderQty;
            }
            set
            {
                if (this._OrderQty != value)
                {
                    this._OrderQty = value;
                    Notify("OrderQty");
                }
            }
        }

        public int PositionEffect
        {
            get
            {
                return this._PositionEffect;
            }
            set
            {
                if (this._PositionEffect != value)
                {
                    this._PositionEffect = value;
                    Notify("PositionEffect");
                }
            }
        }

        /// <summary>
        /// Codes are as the OrderType setter chooses them. The new-ticket link below needs dataobj2
        /// to hold at least one row.
        /// </summary>
        public int TimeInForce
        {
            get
            {
                return this._TimeInForce;
            }
            set
            {
                if (this._TimeInForce != value)
                {
                    this._TimeInForce = value;
                    Notify("TimeInForce");

                    // In the new ticket, the first linked leg follows this row's time in force.
                    if (Common.newOrderType == 1 && this.dataobj2 != null)
                    {
                        (this.dataobj2 as List<OrderData>)[0].TimeInForce = this._TimeInForce;
                    }
                }
            }
        }

        /// <summary>
        /// This shows or hides each time-in-force option by checking whether the matrix value
        /// contains "ROD", "IOC", "FOK" or "GIS" as a substring. The regular matrix is checked
        /// first, then the synthetic matrix when alsoCheckSynthetic is set. onlyCheckSyntheticOnly
        /// checks only the synthetic matrix. If no entry matches, the current visibilities are left
        /// untouched.
        /// </summary>
        public void FilterTimeInForceByOrderType(string orderType, bool alsoCheckSynthetic = true, bool onlyCheckSyntheticOnly = false)
        {
            // There are three paths: synthetic only, regular then synthetic, and regular alone
            // when alsoCheckSynthetic is false. A matched value sets all four flags. For example,
            // "ROD,IOC" shows ROD and IOC and collapses FOK and GIS.
            if (onlyCheckSyntheticOnly)
            {
                if (this.OrderTypeMatrixSynthetic != null && this.OrderTypeMatrixSynthetic.ContainsKey(orderType))
                {
                    string value = this.OrderTypeMatrixSynthetic[orderType];
                    if (value.Contains("ROD"))
                    {
                        RODVisibility = Visibility.Visible;
                    }
                    else
                    {
                        RODVisibility = Visibility.Collapsed;
                    }
                    if (value.Contains("IOC"))
                    {
                        IOCVisibility = Visibility.Visible;
                    }
                    else
                    {
                        IOCVisibility = Visibility.Collapsed;
                    }
                    if (value.Contains("FOK"))
                    {
                        FOKVisibility = Visibility.Visible;
                    }
                    else
                    {
                        FOKVisibility = Visibility.Collapsed;
                    }
                    if (value.Contains("GIS"))
                    {
                        GISVisibility = Visibility.Visible;
                    }
                    else
                    {
                        GISVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // HIT and JOIN have no matrix key, so they borrow the synthetic LIMIT entry.
                    // That key must exist, or the indexer throws KeyNotFoundException, because
                    // this method has no try block.
                    if (orderType == "JOIN" || orderType == "HIT")// TAIFEX 成交狀況建議價格
                    {
                        string value = this.OrderTypeMatrixSynthetic["LIMIT"];
                        if (value.Contains("ROD"))
                        {
                            RODVisibility = Visibility.Visible;
                        }
                        else
                        {
                            RODVisibility = Visibility.Collapsed;
                        }
                        if (value.Contains("IOC"))
                        {
                            IOCVisibility = Visibility.Visible;
                        }
                        else
                        {
                            IOCVisibility = Visibility.Collapsed;
                        }
                        if (value.Contains("FOK"))
                        {
                            FOKVisibility = Visibility.Visible;
                        }
                        else
                        {
                            FOKVisibility = Visibility.Collapsed;
                        }
                        if (value.Contains("GIS"))
                        {
                            GISVisibility = Visibility.Visible;
                        }
                        else
                        {
                            GISVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            else
            {
                // The regular map is checked first, so a key present in both maps takes the
                // regular value on this path.
                if (this.OrderTypeMatrix != null && this.OrderTypeMatrix.ContainsKey(orderType))
                {
                    string value = this.OrderTypeMatrix[orderType];
                    if (value.Contains("ROD"))
                    {
                        RODVisibility = Visibility.Visible;
                    }
                    else
                    {
                        RODVisibility = Visibility.Collapsed;
                    }
                    if (value.Contains("IOC"))
                    {
                        IOCVisibility = Visibility.Visible;
                    }
                    else
                    {
                        IOCVisibility = Visibility.Collapsed;
                    }
                    if (value.Contains("FOK"))
                    {
                        FOKVisibility = Visibility.Visible;
                    }
                    else
                    {
                        FOKVisibility = Visibility.Collapsed;
                    }
                    if (value.Contains("GIS"))
                    {
                        GISVisibility = Visibility.Visible;
                    }
                    else
                    {
                        GISVisibility = Visibility.Collapsed;
                    }
                }
                else if (alsoCheckSynthetic)
                {
                    // Synthetic fallback for keys that the regular map lacks.
                    if (this.OrderTypeMatrixSynthetic != null && this.OrderTypeMatrixSynthetic.ContainsKey(orderType))
                    {
                        string value = this.OrderTypeMatrixSynthetic[orderType];
                        if (value.Contains("ROD"))
                        {
                            RODVisibility = Visibility.Visible;
                        }
                        else
                        {
                            RODVisibility = Visibility.Collapsed;
                        }
                        if (value.Contains("IOC"))
                        {
                            IOCVisibility = Visibility.Visible;
                        }
                        else
                        {
                            IOCVisibility = Visibility.Collapsed;
                        }
                        if (value.Contains("FOK"))
                        {
                            FOKVisibility = Visibility.Visible;
                        }
                        else
                        {
                            FOKVisibility = Visibility.Collapsed;
                        }
                        if (value.Contains("GIS"))
                        {
                            GISVisibility = Visibility.Visible;
                        }
                        else
                        {
                            GISVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        if (orderType == "JOIN" || orderType == "HIT")// TAIFEX 成交狀況建議價格
                        {
                            string value = this.OrderTypeMatrixSynthetic["LIMIT"];
                            if (value.Contains("ROD"))
                            {
                                RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                RODVisibility = Visibility.Collapsed;
                            }
                            if (value.Contains("IOC"))
                            {
                                IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                IOCVisibility = Visibility.Collapsed;
                            }
                            if (value.Contains("FOK"))
                            {
                                FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                FOKVisibility = Visibility.Collapsed;
                            }
                            if (value.Contains("GIS"))
                            {
                                GISVisibility = Visibility.Visible;
                            }
                            else
                            {
                                GISVisibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index into OrderTypeList, kept independently of OrderType. ChangeOrderType resets it to
        /// 0 in one case.
        /// </summary>
        public int OrderTypeIndex
        {
            get
            {
                return this._OrderTypeIndex;
            }
            set
            {
                if (this._OrderTypeIndex != value)
                {
                    this._OrderTypeIndex = value;
                    Notify("OrderTypeIndex");
                }
            }
        }

        /// <summary>
        /// A type change clears both prices, re-derives the shown price, picks a time in force and
        /// toggles the price column. With empty matrices, ROD, IOC and FOK stay collapsed, and
        /// TimeInForce becomes 7 if GIS is still visible, or stays -1 otherwise.
        /// </summary>
        public int OrderType
        {
            get
            {
                return this._OrderType;
            }
            set
            {
                if (this._OrderType != value)
                {
                    this._OrderType = value;
                    Notify("OrderType");

                    // A spread row only records and notifies the type. It skips the price reset,
                    // the time-in-force selection and the column message.
                    if (this.IsSpread)
                    {
                        return;
                    }
                    // Both clears go through the setters. A previously non-empty limit price
                    // therefore also sends the analysis, margin and cost messages.
                    this.LimitPrice = "";
                    this.StopPrice = "";
                    // The forced call lets modes 4 and 5 reseed the now-empty price from the
                    // quotes.
                    this.SetShowPrice(true, true);

                    // GIS is not collapsed here, so its visibility persists from the previous type
                    // until FilterTimeInForceByOrderType sets it again.
                    this.RODVisibility = Visibility.Collapsed;
                    this.IOCVisibility = Visibility.Collapsed;
                    this.FOKVisibility = Visibility.Collapsed;

                    // -1 clears the selection, so that TimeInForce always raises a change when a
                    // valid value is picked below. If no time-in-force is offered, it stays at -1.
                    TimeInForce = -1;

                    // The preferred time in force depends on the order type. Market-like types
                    // (MARKET, STOP, BST, 5LVLMKT) try IOC first. The other types try ROD first.
                    // The fallback order is then ROD/IOC, FOK, GIS, and the codes used are ROD=1,
                    // IOC=2, FOK=3, GIS=7.
                    if (this._OrderType == 1)//MARKET
                    {
                        // For example, with MARKET mapped to "IOC,FOK", IOC is visible and 2 is
                        // picked. With "ROD" alone, 1 is picked.
                        FilterTimeInForceByOrderType("MARKET");

                        if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 2)//LIMIT
                    {
                        FilterTimeInForceByOrderType("LIMIT");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 3 || this._OrderType == 300)//STOP
                    {
                        if (this._OrderType == 3)
                        {
                            // The false argument skips the synthetic matrix, so plain STOP uses
                            // only the broker's single-leg entry.
                            FilterTimeInForceByOrderType("STOP", false);

                            if (this.IOCVisibility == Visibility.Visible)
                            {
                                this.TimeInForce = 2;
                            }
                            else if (this.RODVisibility == Visibility.Visible)
                            {
                                this.TimeInForce = 1;
                            }
                            else if (this.FOKVisibility == Visibility.Visible)
                            {
                                this.TimeInForce = 3;
                            }
                            else if (this.GISVisibility == Visibility.Visible)
                            {
                                this.TimeInForce = 7;
                            }
                        }
                        else
                        {
                            //Legacy 
                            FilterTimeInForceByOrderType("STOP", true, true);

                            // The legacy STOP type 300 sets 1 whatever the synthetic entry lists.
                            this.TimeInForce = 1;
                        }
                    }
                    else if (this._OrderType == 4 || this._OrderType == 400)//STPLMT
                    {
                        if (this._OrderType == 4)
                        {
                            FilterTimeInForceByOrderType("STPLMT", false);

                            if (this.RODVisibility == Visibility.Visible)
                            {
                                this.TimeInForce = 1;
                            }
                            else if (this.IOCVisibility == Visibility.Visible)
                            {
                                this.TimeInForce = 2;
                            }
                            else if (this.FOKVisibility == Visibility.Visible)
                            {
                                this.TimeInForce = 3;
                            }
                            else if (this.GISVisibility == Visibility.Visible)
                            {
                                this.TimeInForce = 7;
                            }
                        }
                        else
                        {
                            //Legacy 
                            FilterTimeInForceByOrderType("STPLMT", true, true);

                            // The same rule applies to the legacy STPLMT type 400.
                            this.TimeInForce = 1;
                        }
                    }
                    else if (this._OrderType == 7)//MIT
                    {
                        FilterTimeInForceByOrderType("MIT");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 8)//LIT
                    {
                        FilterTimeInForceByOrderType("LIT");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 10)//HIT, TAIFEX 成交狀況建議價格
                    {
                        // Unless one of the maps holds a HIT key, HIT reaches the synthetic LIMIT
                        // entry through the fallback in FilterTimeInForceByOrderType, and JOIN
                        // does the same below.
                        FilterTimeInForceByOrderType("HIT");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 11)//JOIN, TAIFEX 成交狀況建議價格
                    {
                        FilterTimeInForceByOrderType("JOIN");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 15)//TAIFEX 成交狀況
                    {
                        // Type 15 and type 699 have no matrix entry of their own, so they take
                        // their time-in-force choices from LIMIT.
                        FilterTimeInForceByOrderType("LIMIT");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 20)//BST
                    {
                        FilterTimeInForceByOrderType("BST");

                        if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 21)//BSTL
                    {
                        FilterTimeInForceByOrderType("BSTL");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 22)//5LVLMKT
                    {
                        FilterTimeInForceByOrderType("5LVLMKT");

                        if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 23)//5LVLMTL
                    {
                        FilterTimeInForceByOrderType("5LVLMTL");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 24)//MTL
                    {
                        FilterTimeInForceByOrderType("MTL");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }
                    else if (this._OrderType == 699)
                    {
                        FilterTimeInForceByOrderType("LIMIT");

                        if (this.RODVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 1;
                        }
                        else if (this.IOCVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 2;
                        }
                        else if (this.FOKVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 3;
                        }
                        else if (this.GISVisibility == Visibility.Visible)
                        {
                            this.TimeInForce = 7;
                        }
                    }

                    // Order boxes and strategy grids listen on separate messages, so the price
                    // column is toggled only in the view that owns this row.
                    if (this.IsOrderBox)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ShowHidePriceColumn_OrderBox");
                    }
                    else
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ShowHidePriceColumn");
                    }
                }
            }
        }

        /// <summary>
        /// Selects the price derivation in SetShowPrice and, through ChangeOrderTypeByOrderType2,
        /// the order type.
        /// </summary>
        public int OrderType2
        {
            get
            {
                return this._OrderType2;
            }
            set
            {
                if (this._OrderType2 != value)
                {
                    // -1 is the initial value of _OrderType2. The first assignment is treated as
                    // setup: it performs no leg resend.
                    bool isOld = true;
                    if (this._OrderType2 == -1)
                    {
                        isOld = false;
                    }
                    this._OrderType2 = value;
                    Notify("OrderType2");
                    // LimitPrice is cleared before the order type changes. SetShowPrice then
                    // refills it for the new mode, and its forceUpdatePrice flag lets modes 4 and
                    // 5 seed the price from the quotes.
                    this.LimitPrice = "";
                    // When the mapped type differs from the current one, the OrderType setter also
                    // clears the price and runs SetShowPrice itself. SetShowPrice can therefore
                    // run twice in a single change.
                    this.ChangeOrderTypeByOrderType2();
                    this.SetShowPrice(true, true);

                    // In the new ticket, a spread row pushes its OrderType2 to every linked leg.
                    // The legs are not spreads, so they do not push it further.
                    if (Common.newOrderType == 1 && this.dataobj2 != null && this.IsSpread)
                    {
                        List<OrderData> orderDatas = this.dataobj2 as List<OrderData>;
                        foreach (OrderData tmp in orderDatas)
                        {
                            // Each leg then runs this setter in turn, with its own price reset and
                            // order-type change.
                            tmp.OrderType2 = OrderType2;
                        }
                    }

                    if (isOld && this.IsDetail)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ReSendOrder");
                    }
                }
            }
        }

        /// <summary>
        /// A strike change mirrors the strike to the linked row, notifies, deletes orders, arms the
        /// price reset, resends, rebuilds the symbol, and rescales the other legs when the contract
        /// size changed.
        /// </summary>
        public string StrikePrice_SetPRIADJ
        {
            get
            {
                return this._StrikePrice_SetPRIADJ;
            }
            set
            {
                if (this._StrikePrice_SetPRIADJ != value)
                {
                    this._StrikePrice_SetPRIADJ = value;
                    // The first row of the linked list mirrors this strike into its
                    // StrikePrice_SetPRIADJ2. The list must be non-empty and of type
                    // List<OrderData>.
                    if (this._dataobj2 != null)
                    {
                        (this._dataobj2 as List<OrderData>)[0].StrikePrice_SetPRIADJ2 = value;
                    }
                    Notify("StrikePrice_SetPRIADJ");

                    // Only the first combined (non-detail) row of the same group is told to
                    // refresh, because the loop breaks after one match.
                    foreach (OrderData data in Common.orderDatas)
                    {
                        if (data.Group == this.Group && !data.IsDetail)
                        {
                            data.Notify("StrikePrice_SetPRIADJ");
                            break;
                        }
                    }

                    // The point value is read before ChangeSymbol replaces Symbol, and again after
                    // it, so that a contract-size change can be detected.
                    decimal beforePointValue = 0, afterPonintValue = 0;
                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PointValue, out beforePointValue);

                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_DeleteAllOrder");
                    // Both flags make the next Bid and Ask updates clear LimitPrice once. The
                    // price is then refilled from the new instrument's quotes rather than the old
                    // strike's price.
                    needSetLimitPrice_Bid = true;
                    needSetLimitPrice_Ask = true;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ReSendOrder");
                    // ChangeSymbol runs after the resend request, and it rebuilds Symbol from
                    // CallPut and this strike.
                    ChangeSymbol();

                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PointValue, out afterPonintValue);
                    
                    // The rescale only runs when adjusted strikes exist (SetPRIADJ is non-empty)
                    // and the new symbol's point value differs from the old one.
                    if (Common.SetPRIADJ.Count > 0 && beforePointValue != afterPonintValue)
                    {
                        // Point values are rounded up to the next multiple of 100 before the ratio
                        // is taken. For example, 150 becomes 200, while 200 and 1000 stay as they
                        // are. Truncation toward zero in the cast happens first.
                        int beforeValue = (int)beforePointValue, afterValue = (int)afterPonintValue;
                        if (beforeValue % 100 != 0)
                        {
                            beforeValue = (beforeValue / 100 + 1) * 100;
                        }
                        if (afterValue % 100 != 0)
                        {
                            afterValue = (afterValue / 100 + 1) * 100;
                        }

                        //Adjust the other legs' QTY to the new point value
                        if (Common.newOrderType == 0)
                        {
                            if (Common.scenarioType == 1)
                            {
                                // Quantity rescaling on a point-value change is limited to these
                                // scenario selections of scenario type 1 in the classic ticket.
                                if (Common.scenarioSelect == "203" || Common.scenarioSelect == "205" || Common.scenarioSelect == "208" || Common.scenarioSelect == "210")
                                {
                                    if (Common.orderDatas.Contains(this))
                                    {
                                        foreach (OrderData data in Common.orderDatas)
                                        {
                                            if (data != this)
                                            {
                                                // ReSendOrder is off here so the Qty setter on the
                                                // other leg does not rescale the remaining legs or
                                                // send resend messages. The notifications below are
                                                // raised explicitly instead.
                                                data.ReSendOrder = false;
                                                // This is integer arithmetic, and it multiplies
                                                // before dividing to limit truncation. For example,
                                                // with afterValue 1000, Qty 300 and beforeValue 200,
                                                // the result is 1000 * 300 / 200 = 1500.
                                                var result = afterValue * data.Qty / beforeValue;
                                                // With ReSendOrder off, that setter still updates
                                                // the iceberg bounds, greeks and OrderQty, but sends
                                                // no messages.
                                                data.Qty = result;
                                                // The increment becomes the new rounded point value,
                                                // so the other leg's spinner steps in units matching
                                                // the adjusted contract.
                                                data.QtyIncrement = afterValue;
                                                data.ReSendOrder = true;

                                                data.Notify("Qty");
                                                data.Notify("DDelta");
                                                data.Notify("PctDGamma");
                                                data.Notify("DTheta");
                                                data.Notify("DVega");
                                                data.Notify("DDeltaString");
                                                data.Notify("PctDGammaString");
                                                data.Notify("DThetaString");
                                                data.Notify("DVegaString");
                                                data.Notify("ShowDelta");
                                                data.Notify("ShowGamma");
                                                data.Notify("ShowTheta");
                                                data.Notify("ShowVega");
                                                data.UpdateGreeksTotal();
                                                data.OrderQty = data.Qty;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On the first row of a linked list, this holds the strike written by the strike setter of
        /// the row that links to it. The linking row copies the value back when its dataobj2 is
        /// set.
        /// </summary>
        public string StrikePrice_SetPRIADJ2
        {
            get
            {
                return this._StrikePrice_SetPRIADJ2;
            }
            set
            {
                if (this._StrikePrice_SetPRIADJ2 != value)
                {
                    this._StrikePrice_SetPRIADJ2 = value;
                    Notify("StrikePrice_SetPRIADJ2");
                }
            }
        }

        public string StrikePrice_SetPRIADJ_A
        {
            get
            {
                return this._StrikePrice_SetPRIADJ_A;
            }
            set
            {
                if (this._StrikePrice_SetPRIADJ_A != value)
                {
                    this._StrikePrice_SetPRIADJ_A = value;
                    Notify("StrikePrice_SetPRIADJ_A");
                }
            }
        }

        public string StrikePrice_SetPRIADJ_B
        {
            get
            {
                return this._StrikePrice_SetPRIADJ_B;
            }
            set
            {
                if (this._StrikePrice_SetPRIADJ_B != value)
                {
                    this._StrikePrice_SetPRIADJ_B = value;
                    Notify("StrikePrice_SetPRIADJ_B");
                }
            }
        }

        /// <summary>
        /// IndexCallPut is notified because its getter reads this value. Setting CallPut alone does
        /// not rebuild the symbol, while the IndexCallPut setter does.
        /// </summary>
        public string CallPut
        {
            get
            {
                return this._CallPut;
            }
            set
            {
                if (this._CallPut != value)
                {
                    this._CallPut = value;
                    Notify("CallPut");
                    Notify("CallPutString");
                    Notify("IndexCallPut");
                }
            }
        }

        /// <summary>
        /// The check is a prefix test on "TC.S" without a trailing dot.
        /// </summary>
        public string EndDate
        {
            get
            {
                // Stocks (TC.S) have no expiry, so the date shows empty.
                if (this.Symbol.StartsWith("TC.S"))
                {
                    return "";
                }
                return this._EndDate;
            }
            set
            {
                if (this._EndDate != value)
                {
                    this._EndDate = value;
                    Notify("EndDate");
                }
            }
        }

        public string Bid
        {
            get
            {
                return this._Bid;
            }
            set
            {
                if (this._Bid != value)
                {
                    this._Bid = value;
                    Notify("Bid");
                    // The flag is consumed on the first bid after a strike or call/put change. The
                    // price is cleared once, so that SetShowPrice refills it from the new quote.
                    if (needSetLimitPrice_Bid)
                    {
                        needSetLimitPrice_Bid = false;
                        this.LimitPrice = "";
                    }
                    // A non-forced call refreshes the price in modes 0 to 3 and 6, and leaves a
                    // manual price in modes 4 and 5 untouched.
                    this.SetShowPrice(false, true);

                    if (Common.newOrderType == 1 && this.dataobj2 != null)
                    {
                        OrderData tmp = (this.dataobj2 as List<OrderData>)[0];
                        OrderData spread = this.dataobj_spread as OrderData;
                        decimal now_Bid = 0, firstLegBid = 0;
                        decimal.TryParse(this.Bid, out now_Bid);
                        decimal.TryParse(tmp.Bid, out firstLegBid);
                        // The spread bid is the sum of the leg bids when both legs share a side,
                        // and the absolute difference otherwise. For example, 1.2 and 0.8 give 2.0
                        // for the same side and 0.4 for opposite sides. dataobj_spread must be set
                        // whenever dataobj2 is.
                        if (this.Side == tmp.Side)
                        {
                            spread.Bid = (now_Bid + firstLegBid).ToString();
                        }
                        else
                        {
                            spread.Bid = Math.Abs(now_Bid - firstLegBid).ToString();
                        }
                    }
                }
            }
        }

        public string Ask
        {
            get
            {
                return this._Ask;
            }
            set
            {
                if (this._Ask != value)
                {
                    this._Ask = value;
                    Notify("Ask");

                    if (needSetLimitPrice_Ask)
                    {
                        needSetLimitPrice_Ask = false;
                        this.LimitPrice = "";
                    }

                    this.SetShowPrice(false, true);

                    if (Common.newOrderType == 1 && this.dataobj2 != null)
                    {
                        OrderData tmp = (this.dataobj2 as List<OrderData>)[0];
                        OrderData spread = this.dataobj_spread as OrderData;
                        decimal now_Ask = 0, firstLegAsk = 0;
                        decimal.TryParse(this.Ask, out now_Ask);
                        decimal.TryParse(tmp.Ask, out firstLegAsk);
                        // The spread ask follows the same rule as the bid: a sum for the same
                        // side, and an absolute difference otherwise.
                        if (this.Side == tmp.Side)
                        {
                            spread.Ask = (now_Ask + firstLegAsk).ToString();
                        }
                        else
                        {
                            spread.Ask = Math.Abs(now_Ask - firstLegAsk).ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new last price is not pushed into LimitPrice here. Modes 3 and 6 pick it up at the
        /// next SetShowPrice call, such as a Bid or Ask change.
        /// </summary>
        public string TradingPrice
        {
            get
            {
                return this._TradingPrice;
            }
            set
            {
                if (this._TradingPrice != value)
                {
                    this._TradingPrice = value;
                    Notify("TradingPrice");
                }
            }
        }

        public string Theory
        {
            get
            {
                return this._Theory;
            }
            set
            {
                if (this._Theory != value)
                {
                    this._Theory = value;
                    Notify("Theory");
                }
            }
        }

        /// <summary>
        /// The same applies to the mid used by mode 0.
        /// </summary>
        public string Mid
        {
            get
            {
                return this._Mid;
            }
            set
            {
                if (this._Mid != value)
                {
                    this._Mid = value;
                    Notify("Mid");
                }
            }
        }

        public string UpperLimitPrice
        {
            get
            {
                return this._UpperLimitPrice;
            }
            set
            {
                if (this._UpperLimitPrice != value)
                {
                    this._UpperLimitPrice = value;
                    Notify("UpperLimitPrice");
                }
            }
        }

        public string LowerLimitPrice
        {
            get
            {
                return this._LowerLimitPrice;
            }
            set
            {
                if (this._LowerLimitPrice != value)
                {
                    this._LowerLimitPrice = value;
                    Notify("LowerLimitPrice");
                }
            }
        }

        /// <summary>
        /// A holding change recomputes the row's greeks and the totals, then deletes and resends
        /// working orders on any row type.
        /// </summary>
        public int Position
        {
            get
            {
                return this._Position;
            }
            set
            {
                if (this._Position != value)
                {
                    this._Position = value;
                    Notify("PositionString");
                    Notify("DDelta");
                    Notify("PctDGamma");
                    Notify("DTheta");
                    Notify("DVega");
                    Notify("DDeltaString");
                    Notify("PctDGammaString");
                    Notify("DThetaString");
                    Notify("DVegaString");
                    Notify("ShowDelta");
                    Notify("ShowGamma");
                    Notify("ShowTheta");
                    Notify("ShowVega");
                    UpdateGreeksTotal();
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_DeleteAllOrder");
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ReSendOrder");
                }
            }
        }

        /// <summary>
        /// Second holding figure, shown only through PositionString2.
        /// </summary>
        public int Position2
        {
            get
            {
                return this._Position2;
            }
            set
            {
                if (this._Position2 != value)
                {
                    this._Position2 = value;
                    Notify("PositionString2");
                }
            }
        }

        public string ReferencePrice
        {
            get
            {
                return this._ReferencePrice;
            }
            set
            {
                if (this._ReferencePrice != value)
                {
                    this._ReferencePrice = value;
                    Notify("ReferencePrice");
                }
            }
        }

        public string Margin
        {
            get
            {
                return this._Margin;
            }
            set
            {
                if (this._Margin != value)
                {
                    this._Margin = value;
                    Notify("Margin");
                }
            }
        }

        public bool IsExpand
        {
            get
            {
                return this._IsExpand;
            }
            set
            {
                if (this._IsExpand != value)
                {
                    this._IsExpand = value;
                    Notify("IsExpand");
                    // Expanding or collapsing a row asks the grid to reapply its filter, so that
                    // the legs show or hide.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_SetFilter");
                }
            }
        }

        public int Group
        {
            get
            {
                return this._Group;
            }
            set
            {
                if (this._Group != value)
                {
                    this._Group = value;
                    Notify("Group");
                }
            }
        }

        public bool IsDetail
        {
            get
            {
                return this._IsDetail;
            }
            set
            {
                if (this._IsDetail != value)
                {
                    this._IsDetail = value;
                    Notify("IsDetail");
                }
            }
        }

        public string StrategyNo
        {
            get
            {
                return this._StrategyNo;
            }
            set
            {
                if (this._StrategyNo != value)
                {
                    this._StrategyNo = value;
                    Notify("StrategyNo");
                }
            }
        }

        public bool PriceLock
        {
            get
            {
                return this._PriceLock;
            }
            set
            {
                if (this._PriceLock != value)
                {
                    this._PriceLock = value;
                    Notify("PriceLock");
                }
            }
        }

        public ImageSource Images
        {
            get
            {
                return this._Images;
            }
            set
            {
                if (this._Images != value)
                {
                    this._Images = value;
                    Notify("Images");
                }
            }
        }

        /// <summary>
        /// Computed from EnableIcebergChain. The setter discards writes.
        /// </summary>
        public double ChainOpacity
        {
            get
            {
                // The chain icon is dimmed to 40% opacity when the iceberg chain is disabled.
                if (!EnableIcebergChain)
                {
                    return 0.4;
                }
                return 1;
            }
            set
            {
            }
        }

        public bool EnableIcebergChain
        {
            get
            {
                return this._EnableIcebergChain;
            }
            set
            {
                if (this._EnableIcebergChain != value)
                {
                    this._EnableIcebergChain = value;
                    Notify("EnableIcebergChain");
                    Notify("ChainOpacity");
                }
            }
        }

        public bool EnableIceberg
        {
            get
            {
                return this._EnableIceberg;
            }
            set
            {
                if (this._EnableIceberg != value)
                {
                    this._EnableIceberg = value;
                    Notify("EnableIceberg");
                }
            }
        }

        public bool CanUseIceberg
        {
            get
            {
                return this._CanUseIceberg;
            }
            set
            {
                if (this._CanUseIceberg != value)
                {
                    this._CanUseIceberg = value;
                    Notify("CanUseIceberg");
                }
            }
        }

        public int DiscloseQtyIncrement
        {
            get
            {
                return this._DiscloseQtyIncrement;
            }
            set
            {
                if (this._DiscloseQtyIncrement != value)
                {
                    this._DiscloseQtyIncrement = value;
                    Notify("DiscloseQtyIncrement");
                }
            }
        }

        public int DiscloseQtyMin
        {
            get
            {
                return this._DiscloseQtyMin;
            }
            set
            {
                if (this._DiscloseQtyMin != value)
                {
                    this._DiscloseQtyMin = value;
                    Notify("DiscloseQtyMin");
                }
            }
        }

        /// <summary>
        /// The Qty setter keeps this equal to the new quantity.
        /// </summary>
        public int DiscloseQtyMax
        {
            get
            {
                return this._DiscloseQtyMax;
            }
            set
            {
                if (this._DiscloseQtyMax != value)
                {
                    this._DiscloseQtyMax = value;
                    Notify("DiscloseQtyMax");
                }
            }
        }

        public int DiscloseQty
        {
            get
            {
                return this._DiscloseQty;
            }
            set
            {
                if (this._DiscloseQty != value)
                {
                    this._DiscloseQty = value;
                    Notify("DiscloseQty");
                }
            }
        }

        public int DiscloseQtyType
        {
            get
            {
                return this._DiscloseQtyType;
            }
            set
            {
                if (this._DiscloseQtyType != value)
                {
                    this._DiscloseQtyType = value;
                    Notify("DiscloseQtyType");
                }
            }
        }

        /// <summary>
        /// A zero holding shows as empty text. The setter discards writes.
        /// </summary>
        public string PositionString
        {
            get
            {
                if (this._Position == 0)
                {
                    return "";
                }
                else
                {
                    return this._Position.ToString();
                }
            }
            set
            {
            }
        }

        public string PositionString2
        {
            get
            {
                if (this._Position2 == 0)
                {
                    return "";
                }
                else
                {
                    return this._Position2.ToString();
                }
            }
            set
            {
            }
        }

        public string IV
        {
            get
            {
                // Combined rows show no IV or HV20, because these are per-leg values.
                if (!this.IsDetail)
                {
                    return "";
                }
                return this._IV;
            }
            set
            {
                if (this._IV != value)
                {
                    this._IV = value;
                    Notify("IV");
                }
            }
        }

        public string HV20
        {
            get
            {
                if (!this.IsDetail)
                {
                    return "";
                }
                return this._HV20;
            }
            set
            {
                if (this._HV20 != value)
                {
                    this._HV20 = value;
                    Notify("HV20");
                }
            }
        }

        public string BIV
        {
            get
            {
                return this._BIV;
            }
            set
            {
                if (this._BIV != value)
                {
                    this._BIV = value;
                    Notify("BIV");
                }
            }
        }

        public string SIV
        {
            get
            {
                return this._SIV;
            }
            set
            {
                if (this._SIV != value)
                {
                    this._SIV = value;
                    Notify("SIV");
                }
            }
        }

        public string PIV
        {
            get
            {
                return this._PIV;
            }
            set
            {
                if (this._PIV != value)
                {
                    this._PIV = value;
                    Notify("PIV");
                }
            }
        }

        /// <summary>
        /// Each greek change updates the totals at once. A quote that carries all four greeks
        /// therefore recomputes them four times, each time with a pass over Common.orderDatas.
        /// </summary>
        public string Delta
        {
            get
            {
                return this._Delta;
            }
            set
            {
                if (this._Delta != value)
                {
                    this._Delta = value;
                    Notify("Delta");
                    Notify("ShowDelta");
                    UpdateGreeksTotal();
                }
            }
        }

        public string Gamma
        {
            get
            {
                return this._Gamma;
            }
            set
            {
                if (this._Gamma != value)
                {
                    this._Gamma = value;
                    Notify("Gamma");
                    Notify("ShowGamma");
                    UpdateGreeksTotal();
                }
            }
        }

        public string Theta
        {
            get
            {
                return this._Theta;
            }
            set
            {
                if (this._Theta != value)
                {
                    this._Theta = value;
                    Notify("Theta");
                    Notify("ShowTheta");
                    UpdateGreeksTotal();
                }
            }
        }

        public string Vega
        {
            get
            {
                return this._Vega;
            }
            set
            {
                if (this._Vega != value)
                {
                    this._Vega = value;
                    Notify("Vega");
                    Notify("ShowVega");
                    UpdateGreeksTotal();
                }
            }
        }

        /// <summary>
        /// Numeric greek for the money-scaled figures. A change refreshes DDelta, its text and the
        /// totals.
        /// </summary>
        public decimal Ori_Delta
        {
            get
            {
                return this._Ori_Delta;
            }
            set
            {
                if (this._Ori_Delta != value)
                {
                    this._Ori_Delta = value;
                    Notify("Ori_Delta");
                    Notify("DDelta");
                    Notify("DDeltaString");
                    UpdateGreeksTotal();
                }
            }
        }

        public decimal Ori_Gamma
        {
            get
            {
                return this._Ori_Gamma;
            }
            set
            {
                if (this._Ori_Gamma != value)
                {
                    this._Ori_Gamma = value;
                    Notify("Ori_Gamma");
                    Notify("PctDGamma");
                    Notify("PctDGammaString");
                    UpdateGreeksTotal();
                }
            }
        }

        public decimal Ori_Theta
        {
            get
            {
                return this._Ori_Theta;
            }
            set
            {
                if (this._Ori_Theta != value)
                {
                    this._Ori_Theta = value;
                    Notify("Ori_Theta");
                    Notify("DTheta");
                    Notify("DThetaString");
                    UpdateGreeksTotal();
                }
            }
        }

        public decimal Ori_Vega
        {
            get
            {
                return this._Ori_Vega;
            }
            set
            {
                if (this._Ori_Vega != value)
                {
                    this._Ori_Vega = value;
                    Notify("Ori_Vega");
                    Notify("DVega");
                    Notify("DVegaString");
                    UpdateGreeksTotal();
                }
            }
        }

        /// <summary>
        /// For example, with ShortDollarGreeks not "1" and MarginIsInteger "0", a dollar delta of
        /// 1234.565 rounds away from zero to 1234.57 and shows as "1,234.57" in a culture that
        /// groups digits with commas.
        /// </summary>
        public string DDeltaString
        {
            get
            {
                if (Common.ShortDollarGreeks == "1")
                {
                    return Common.GetShortDollarGreeksString(this.DDelta);
                }
                else if (Common.MarginIsInteger == "0")
                {
                    return string.Format("{0:N2}", Math.Round(this.DDelta, 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    return string.Format("{0:N0}", this.DDelta);
                }
            }
            set { }
        }

        /// <summary>
        /// Uses the same formatting as DDeltaString, and so do the theta and vega texts below.
        /// </summary>
        public string PctDGammaString
        {
            get
            {
                if (Common.ShortDollarGreeks == "1")
                {
                    return Common.GetShortDollarGreeksString(this.PctDGamma);
                }
                else if (Common.MarginIsInteger == "0")
                {
                    return string.Format("{0:N2}", Math.Round(this.PctDGamma, 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    return string.Format("{0:N0}", this.PctDGamma);
                }
            }
            set { }
        }

        public string DThetaString
        {
            get
            {
                if (Common.ShortDollarGreeks == "1")
                {
                    return Common.GetShortDollarGreeksString(this.DTheta);
                }
                else if (Common.MarginIsInteger == "0")
                {
                    return string.Format("{0:N2}", Math.Round(this.DTheta, 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    return string.Format("{0:N0}", this.DTheta);
                }
            }
            set { }
        }

        public string DVegaString
        {
            get
            {
                if (Common.ShortDollarGreeks == "1")
                {
                    return Common.GetShortDollarGreeksString(this.DVega);
                }
                else if (Common.MarginIsInteger == "0")
                {
                    return string.Format("{0:N2}", Math.Round(this.DVega, 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    return string.Format("{0:N0}", this.DVega);
                }
            }
            set { }
        }

        /// <summary>
        /// This is dollar delta: (delta × Qty, negated for a sell, plus delta × Position) ×
        /// underlying price × point value. For example, Ori_Delta 0.5, Qty 2, a sell and Position 3
        /// give -1 + 1.5 = 0.5. Multiplied by 100 and then by 50, that gives 2500. An empty CallPut
        /// means the underlying itself, so delta is taken as 1.
        /// </summary>
        public decimal DDelta
        {
            get
            {
                if (!this.IsDetail)
                {
                    return 0;
                }
                decimal delta = this.Ori_Delta;
                if (String.IsNullOrEmpty(this.CallPut))
                {
                    delta = 1;
                }
                decimal result = delta * this.Qty;
                if (this.Side == I4Framework.Define.SIDE.Sell)
                {
                    result = result * -1;
                }
                result = result + (delta * this.Position);
                result = result * Common.target_price_underlyingG;
                decimal pointValue = 0;
                // An unparsable or empty PointValue parses to 0, which zeroes the result.
                decimal.TryParse(this.PointValue, out pointValue);
                result = result * pointValue;
                return result;
            }
            set { }
        }

        public decimal PctDGamma
        {
            get
            {
                if (!this.IsDetail)
                {
                    return 0;
                }
                decimal gamma = this.Ori_Gamma;
                decimal result = gamma * this.Qty;
                if (this.Side == I4Framework.Define.SIDE.Sell)
                {
                    result = result * -1;
                }
                result = result + (gamma * this.Position);
                // Gamma is scaled by the square of the underlying price and by 0.01, which gives
                // the change in dollar delta for a 1% move. For example, gamma 0.02 on Qty 1 with
                // an underlying price of 100 and a point value of 50 gives 0.02 × 10000 × 50 ×
                // 0.01 = 100.
                result = result * Common.target_price_underlyingG * Common.target_price_underlyingG;
                decimal pointValue = 0;
                decimal.TryParse(this.PointValue, out pointValue);
                result = result * pointValue;
                result = result * 0.01m;
                return result;
            }
            set { }
        }

        /// <summary>
        /// Unlike DDelta, there is no underlying-price factor and no special case for an empty
        /// CallPut. For example, Ori_Theta -0.05 on a buy of 2 with no holding and a point value of
        /// 50 gives -0.1 × 50 = -5.
        /// </summary>
        public decimal DTheta
        {
            get
            {
                if (!this.IsDetail)
                {
                    return 0;
                }
                decimal theta = this.Ori_Theta;
                decimal result = theta * this.Qty;
                if (this.Side == I4Framework.Define.SIDE.Sell)
                {
                    result = result * -1;
                }
                result = result + (theta * this.Position);
                decimal pointValue = 0;
                decimal.TryParse(this.PointValue, out pointValue);
                result = result * pointValue;
                return result;
            }
            set { }
        }

        /// <summary>
        /// For example, Ori_Vega 0.1 on a sell of 1 with a holding of 2 gives -0.1 + 0.2 = 0.1,
        /// which becomes 5 with a point value of 50.
        /// </summary>
        public decimal DVega
        {
            get
            {
                if (!this.IsDetail)
                {
                    return 0;
                }
                decimal vega = this.Ori_Vega;
                decimal result = vega * this.Qty;
                if (this.Side == I4Framework.Define.SIDE.Sell)
                {
                    result = result * -1;
                }
                result = result + (vega * this.Position);
                decimal pointValue = 0;
                decimal.TryParse(this.PointValue, out pointValue);
                result = result * pointValue;
                return result;
            }
            set { }
        }

        /// <summary>
        /// This is the per-unit position greek without money scaling. It returns "-" when the greek
        /// text does not parse, and "" on combined rows.
        /// </summary>
        public string ShowDelta
        {
            get
            {
                if (!this.IsDetail)
                {
                    return "";
                }
                decimal delta = 0;
                if (decimal.TryParse(this.Delta, out delta))
                {
                    decimal _result = delta * this.Qty;
                    if (this.Side == I4Framework.Define.SIDE.Sell)
                    {
                        _result = _result * -1;
                    }
                    _result = _result + (delta * this.Position);
                    return TCoreAPI.Util.Normalize(_result).ToString();
                }
                else
                {
                    return "-";
                }
            }
            set { }
        }

        /// <summary>
        /// Follows the same rule as ShowDelta, with the result passed through Normalize.
        /// </summary>
        public string ShowGamma
        {
            get
            {
                if (!this.IsDetail)
                {
                    return "";
                }
                decimal gamma = 0;
                if (decimal.TryParse(this.Gamma, out gamma))
                {
                    decimal _result = gamma * this.Qty;
                    if (this.Side == I4Framework.Define.SIDE.Sell)
                    {
                        _result = _result * -1;
                    }
                    _result = _result + (gamma * this.Position);
                    return TCoreAPI.Util.Normalize(_result).ToString();
                }
                else
                {
                    return "-";
                }
            }
            set { }
        }

        /// <summary>
        /// Rounded away from zero to Common.frac_Theta places. For example, Theta "-0.0123" on a
        /// buy of 3 with no holding and 3 places gives -0.0369, shown as "-0.037".
        /// </summary>
        public string ShowTheta
        {
            get
            {
                if (!this.IsDetail)
                {
                    return "";
                }
                decimal theta = 0;
                if (decimal.TryParse(this.Theta, out theta))
                {
                    decimal _result = theta * this.Qty;
                    if (this.Side == I4Framework.Define.SIDE.Sell)
                    {
                        _result = _result * -1;
                    }
                    _result = _result + (theta * this.Position);
                    return String.Format("{0:F" + Common.frac_Theta.ToString() + "}", Math.Round(_result, Common.frac_Theta, MidpointRounding.AwayFromZero));
                }
                else
                {
                    return "-";
                }
            }
            set { }
        }

        /// <summary>
        /// Rounded the same way to Common.frac_Vega places.
        /// </summary>
        public string ShowVega
        {
            get
            {
                if (!this.IsDetail)
                {
                    return "";
                }
                decimal vega = 0;
                if (decimal.TryParse(this.Vega, out vega))
                {
                    decimal _result = vega * this.Qty;
                    if (this.Side == I4Framework.Define.SIDE.Sell)
                    {
                        _result = _result * -1;
                    }
                    _result = _result + (vega * this.Position);
                    return String.Format("{0:F" + Common.frac_Vega.ToString() + "}", Math.Round(_result, Common.frac_Vega, MidpointRounding.AwayFromZero));
                }
                else
                {
                    return "-";
                }
            }
            set { }
        }

        public bool IsAnalysis
        {
            get
            {
                return this._IsAnalysis;
            }
            set
            {
                if (this._IsAnalysis != value)
                {
                    this._IsAnalysis = value;
                    Notify("IsAnalysis");

                    // Changing the analysis flag clears every row's cached GreeksList, so charts
                    // recompute from the new set.
                    foreach (OrderData tmp in Common.orderDatas)
                    {
                        tmp.GreeksList = null;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[IsAnalysis] 清除 GreeksList " + tmp.Symbol });
                    }
                    if (this.IsDetail)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ReSendOrder");
                    }
                    else
                    {
                        // A combined row with a group copies its flag to every detail row in
                        // Common.orderDatas that belongs to its own group.
                        if (Group > 0)
                        {
                            foreach (OrderData data in Common.orderDatas)
                            {
                                if (data.IsDetail && data.Group == this.Group)
                                {
                                    // Each leg's setter then runs as well. It clears the
                                    // GreeksList caches again and sends its own resend message.
                                    data.IsAnalysis = _IsAnalysis;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The change is reported through Volume, which shows either this size or the bid size
        /// depending on Side.
        /// </summary>
        public int AskVolume
        {
            get
            {
                return this._AskVolume;
            }
            set
            {
                if (this._AskVolume != value)
                {
                    this._AskVolume = value;
                    Notify("Volume");
                }
            }
        }

        public int BidVolume
        {
            get
            {
                return this._BidVolume;
            }
            set
            {
                if (this._BidVolume != value)
                {
                    this._BidVolume = value;
                    Notify("Volume");
                }
            }
        }

        /// <summary>
        /// A buy shows the ask volume, since it would trade against offers. Any other side shows
        /// the bid volume.
        /// </summary>
        public int Volume
        {
            get
            {
                if (this._Side == 1)
                {
                    return this._AskVolume;
                }
                return this._BidVolume;
            }
            set
            {
            }
        }

        public bool EnableBuySell
        {
            get
            {
                return this._EnableBuySell;
            }
            set
            {
                if (this._EnableBuySell != value)
                {
                    this._EnableBuySell = value;
                    Notify("EnableBuySell");
                }
            }
        }

        public bool EnableCallPut
        {
            get
            {
                return this._EnableCallPut;
            }
            set
            {
                if (this._EnableCallPut != value)
                {
                    this._EnableCallPut = value;
                    Notify("EnableCallPut");
                }
            }
        }

        /// <summary>
        /// Starts false for rows that hold a position, so their strike cannot be changed.
        /// </summary>
        public bool EnableStrikePrice
        {
            get
            {
                return this._EnableStrikePrice;
            }
            set
            {
                if (this._EnableStrikePrice != value)
                {
                    this._EnableStrikePrice = value;
                    Notify("EnableStrikePrice");
                }
            }
        }

        public bool EnableStrategy
        {
            get
            {
                return this._EnableStrategy;
            }
            set
            {
                if (this._EnableStrategy != value)
                {
                    this._EnableStrategy = value;
                    Notify("EnableStrategy");
                }
            }
        }

        /// <summary>
        /// Toggled by SetShowPrice: off in the market-derived modes, and on in modes 4 and 5 on a
        /// forced update.
        /// </summary>
        public bool EnablePrice
        {
            get
            {
                return this._EnablePrice;
            }
            set
            {
                if (this._EnablePrice != value)
                {
                    this._EnablePrice = value;
                    Notify("EnablePrice");
                }
            }
        }

        /// <summary>
        /// 選擇權的文字框是否能輸入
        /// </summary>
        public bool EnableLimitPrice
        {
            // In the new ticket, only the spread row has an editable price. Legs are priced
            // through the spread.
            get
            {
                if (Common.newOrderType == 1)
                {
                    if (this.IsSpread)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            set
            {
            }
        }

        public Visibility LimitPriceVisibility
        {
            get
            {
                return this._LimitPriceVisibility;
            }
            set
            {
                if (this._LimitPriceVisibility != value)
                {
                    this._LimitPriceVisibility = value;
                    Notify("LimitPriceVisibility");
                }
            }
        }

        public Visibility NameVisibility
        {
            get
            {
                return this._NameVisibility;
            }
            set
            {
                if (this._NameVisibility != value)
                {
                    this._NameVisibility = value;
                    Notify("NameVisibility");
                }
            }
        }

        public Visibility CallPutVisibility
        {
            get
            {
                return this._CallPutVisibility;
            }
            set
            {
                if (this._CallPutVisibility != value)
                {
                    this._CallPutVisibility = value;
                    Notify("CallPutVisibility");
                }
            }
        }

        public Visibility StrategyVisibility
        {
            get
            {
                return this._StrategyVisibility;
            }
            set
            {
                if (this._StrategyVisibility != value)
                {
                    this._StrategyVisibility = value;
                    Notify("StrategyVisibility");
                }
            }
        }

        /// <summary>
        /// Follows the same rule as EnableLimitPrice, so in the new ticket only the spread row
        /// shows the iceberg controls. Writes are discarded.
        /// </summary>
        public Visibility IcebergVisibility
        {
            get
            {
                if (Common.newOrderType == 1)
                {
                    if (this.IsSpread)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set
            {
            }
        }

        /// <summary>
        /// FilterTimeInForceByOrderType writes the ROD, IOC, FOK and GIS visibilities. The
        /// OrderType setter reads them back to pick a time in force.
        /// </summary>
        public Visibility RODVisibility
        {
            get
            {
                return this._RODVisibility;
            }
            set
            {
                if (this._RODVisibility != value)
                {
                    this._RODVisibility = value;
                    Notify("RODVisibility");
                }
            }
        }

        public Visibility IOCVisibility
        {
            get
            {
                return this._IOCVisibility;
            }
            set
            {
                if (this._IOCVisibility != value)
                {
                    this._IOCVisibility = value;
                    Notify("IOCVisibility");
                }
            }
        }

        public Visibility FOKVisibility
        {
            get
            {
                return this._FOKVisibility;
            }
            set
            {
                if (this._FOKVisibility != value)
                {
                    this._FOKVisibility = value;
                    Notify("FOKVisibility");
                }
            }
        }

        public Visibility GISVisibility
        {
            get
            {
                return this._GISVisibility;
            }
            set
            {
                if (this._GISVisibility != value)
                {
                    this._GISVisibility = value;
                    Notify("GISVisibility");
                }
            }
        }

        public Visibility ExpanderVisibility
        {
            get
            {
                return this._ExpanderVisibility;
            }
            set
            {
                if (this._ExpanderVisibility != value)
                {
                    this._ExpanderVisibility = value;
                    Notify("ExpanderVisibility");
                }
            }
        }

        public Visibility DeleteButtonVisibility
        {
            get
            {
                return this._DeleteButtonVisibility;
            }
            set
            {
                if (this._DeleteButtonVisibility != value)
                {
                    this._DeleteButtonVisibility = value;
                    Notify("DeleteButtonVisibility");
                }
            }
        }

        public Visibility PriceVisibility
        {
            get
            {
                return this._PriceVisibility;
            }
            set
            {
                if (this._PriceVisibility != value)
                {
                    this._PriceVisibility = value;
                    Notify("PriceVisibility");
                }
            }
        }

        /// <summary>
        /// The constructor makes it visible only for stop types. SetShowPrice hides it whenever it
        /// changes the layout.
        /// </summary>
        public Visibility StopPriceVisibility
        {
            get
            {
                return this._StopPriceVisibility;
            }
            set
            {
                if (this._StopPriceVisibility != value)
                {
                    this._StopPriceVisibility = value;
                    Notify("StopPriceVisibility");
                }
            }
        }

        /// <summary>
        /// In the new ticket the stored value is ignored, and only the spread row shows the order
        /// type.
        /// </summary>
        public Visibility OrderTypeVisibility
        {
            get
            {
                if (Common.newOrderType == 1)
                {
                    if (this.IsSpread)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                return this._OrderTypeVisibility;
            }
            set
            {
                if (this._OrderTypeVisibility != value)
                {
                    this._OrderTypeVisibility = value;
                    Notify("OrderTypeVisibility");
                }
            }
        }

        /// <summary>
        /// Follows the same rule for the time-in-force column.
        /// </summary>
        public Visibility TimeInForceVisibility
        {
            get
            {
                if (Common.newOrderType == 1)
                {
                    if (this.IsSpread)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                return this._TimeInForceVisibility;
            }
            set
            {
                if (this._TimeInForceVisibility != value)
                {
                    this._TimeInForceVisibility = value;
                    Notify("TimeInForceVisibility");
                }
            }
        }

        public Visibility PriceLockVisibility
        {
            get
            {
                return this._PriceLockVisibility;
            }
            set
            {
                if (this._PriceLockVisibility != value)
                {
                    this._PriceLockVisibility = value;
                    Notify("PriceLockVisibility");
                }
            }
        }

        #region 委託類型 Visibility
        /// <summary>
        /// Each flag in this region is a plain stored and notified value with no side effects.
        /// </summary>
        public Visibility OrderTypeVisibility_MARKET
        {
            get
            {
                return this._OrderTypeVisibility_MARKET;
            }
            set
            {
                if (this._OrderTypeVisibility_MARKET != value)
                {
                    this._OrderTypeVisibility_MARKET = value;
                    Notify("OrderTypeVisibility_MARKET");
                }
            }
        }

        public Visibility OrderTypeVisibility_LIMIT
        {
            get
            {
                return this._OrderTypeVisibility_LIMIT;
            }
            set
            {
                if (this._OrderTypeVisibility_LIMIT != value)
                {
                    this._OrderTypeVisibility_LIMIT = value;
                    Notify("OrderTypeVisibility_LIMIT");
                }
            }
        }

        public Visibility OrderTypeVisibility_STOP
        {
            get
            {
                return this._OrderTypeVisibility_STOP;
            }
            set
            {
                if (this._OrderTypeVisibility_STOP != value)
                {
                    this._OrderTypeVisibility_STOP = value;
                    Notify("OrderTypeVisibility_STOP");
                }
            }
        }

        public Visibility OrderTypeVisibility_STOPLIMIT
        {
            get
            {
                return this._OrderTypeVisibility_STOPLIMIT;
            }
            set
            {
                if (this._OrderTypeVisibility_STOPLIMIT != value)
                {
                    this._OrderTypeVisibility_STOPLIMIT = value;
                    Notify("OrderTypeVisibility_STOPLIMIT");
                }
            }
        }

        public Visibility OrderTypeVisibility_BST
        {
            get
            {
                return this._OrderTypeVisibility_BST;
            }
            set
            {
                if (this._OrderTypeVisibility_BST != value)
                {
                    this._OrderTypeVisibility_BST = value;
                    Notify("OrderTypeVisibility_BST");
                }
            }
        }

        public Visibility OrderTypeVisibility_BSTL
        {
            get
            {
                return this._OrderTypeVisibility_BSTL;
            }
            set
            {
                if (this._OrderTypeVisibility_BSTL != value)
                {
                    this._OrderTypeVisibility_BSTL = value;
                    Notify("OrderTypeVisibility_BSTL");
                }
            }
        }

        public Visibility OrderTypeVisibility_5LVLMKT
        {
            get
            {
                return this._OrderTypeVisibility_5LVLMKT;
            }
            set
            {
                if (this._OrderTypeVisibility_5LVLMKT != value)
                {
                    this._OrderTypeVisibility_5LVLMKT = value;
                    Notify("OrderTypeVisibility_5LVLMKT");
                }
            }
        }

        public Visibility OrderTypeVisibility_5LVLMTL
        {
            get
            {
                return this._OrderTypeVisibility_5LVLMTL;
            }
            set
            {
                if (this._OrderTypeVisibility_5LVLMTL != value)
                {
                    this._OrderTypeVisibility_5LVLMTL = value;
                    Notify("OrderTypeVisibility_5LVLMTL");
                }
            }
        }

        public Visibility OrderTypeVisibility_MTL
        {
            get
            {
                return this._OrderTypeVisibility_MTL;
            }
            set
            {
                if (this._OrderTypeVisibility_MTL != value)
                {
                    this._OrderTypeVisibility_MTL = value;
                    Notify("OrderTypeVisibility_MTL");
                }
            }
        }
        #endregion

        #region 委託類型2 Visibility
        public Visibility OrderType2Visibility_MID
        {
            get
            {
                return this._OrderType2Visibility_MID;
            }
            set
            {
                if (this._OrderType2Visibility_MID != value)
                {
                    this._OrderType2Visibility_MID = value;
                    Notify("OrderType2Visibility_MID");
                }
            }
        }

        public Visibility OrderType2Visibility_HIT
        {
            get
            {
                return this._OrderType2Visibility_HIT;
            }
            set
            {
                if (this._OrderType2Visibility_HIT != value)
                {
                    this._OrderType2Visibility_HIT = value;
                    Notify("OrderType2Visibility_HIT");
                }
            }
        }

        public Visibility OrderType2Visibility_JOIN
        {
            get
            {
                return this._OrderType2Visibility_JOIN;
            }
            set
            {
                if (this._OrderType2Visibility_JOIN != value)
                {
                    this._OrderType2Visibility_JOIN = value;
                    Notify("OrderType2Visibility_JOIN");
                }
            }
        }
        #endregion

        /// <summary>
        /// In the new ticket only the spread row shows the position effect. Otherwise the
        /// constructor's value applies, which is collapsed for symbols containing "TC.S.".
        /// </summary>
        public Visibility PositionEffectVisibility
        {
            get
            {
                if (Common.newOrderType == 1)
                {
                    if (this.IsSpread)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                return this._PositionEffectVisibility;
            }
            set
            {
                if (this._PositionEffectVisibility != value)
                {
                    this._PositionEffectVisibility = value;
                    Notify("PositionEffectVisibility");
                }
            }
        }

        /// <summary>
        /// Covered-open shows only for calls (".C.") on symbols starting with "TC.O.SSE." or
        /// "TC.O.SZSE." when Side is not 1. The Side setter notifies it.
        /// </summary>
        public Visibility OpenCorverdsPositionEffectVisibility
        {
            get
            {
                if (_Symbol.StartsWith("TC.O.SSE.") || _Symbol.StartsWith("TC.O.SZSE."))
                {
                    if (_Symbol.Contains(".C."))//Call
                    {
                        if (_Side == 1)//Side Buy
                        {
                            // The getter also resets PositionIndex 3 to 0 when covered-open is
                            // hidden for a buy call. That reset sends the order-box text message
                            // as a side effect of reading.
                            if (this.PositionIndex == 3)
                            {
                                this.PositionIndex = 0;
                            }
                            return Visibility.Collapsed;
                        }
                        else
                        {
                            return Visibility.Visible;
                        }
                    }
                    else
                    {
                        return Visibility.Collapsed;//不顯示「C備兌開倉」！
                    }
                }
                else
                {
                    return Visibility.Collapsed;//不顯示「C備兌開倉」！
                }
            }
            set
            {
                //do nothing
            }
        }

        /// <summary>
        /// Covered-close is the mirror case: it shows for such calls when Side is 1, and hides
        /// otherwise.
        /// </summary>
        public Visibility CloseCorverdsPositionEffectVisibility
        {
            get
            {
                if (_Symbol.StartsWith("TC.O.SSE.") || _Symbol.StartsWith("TC.O.SZSE."))
                {
                    if (_Symbol.Contains(".C."))//Call
                    {
                        if (_Side == 1)//Side Buy
                        {
                            return Visibility.Visible;
                        }
                        else
                        {
                            // Likewise, covered-close (index 4) is reset to 0 when it is hidden
                            // for a sell call.
                            if (this.PositionIndex == 4)
                            {
                                this.PositionIndex = 0;
                            }
                            return Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        return Visibility.Collapsed;//不顯示「C備兌平倉」！
                    }
                }
                else
                {
                    return Visibility.Collapsed;//不顯示「C備兌平倉」！
                }
            }
            set
            {
                //do nothing
            }
        }

        /// <summary>
        /// Hidden only for the spread row in the new ticket, and the same holds for Auto2.
        /// </summary>
        public Visibility AutoPositionEffectVisibility
        {
            get
            {
                if (Common.newOrderType == 1)
                {
                    if (this.IsSpread)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
                return Visibility.Visible;
            }
            set
            {
            }
        }

        public Visibility Auto2PositionEffectVisibility
        {
            get
            {
                if (Common.newOrderType == 1)
                {
                    if (this.IsSpread)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
                return Visibility.Visible;
            }
            set
            {
            }
        }

        /// <summary>
        /// 期貨才有的成交方式
        /// </summary>
        public Visibility Auto3PositionEffectVisibility
        {
            get
            {
                if (Common.newOrderType == 1 && this.IsSpread)
                {
                    return Visibility.Collapsed;
                }
                // Auto3, Rolled and DayTradeOpen appear only for SHFE and INE symbols, where Close
                // is hidden instead.
                if (Symbol.Contains("TC.F.SHFE") ||
                    Symbol.Contains("TC.F.INE") ||
                    Symbol.Contains("TC.O.SHFE") ||
                    Symbol.Contains("TC.O.INE"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Always visible. The setter discards writes.
        /// </summary>
        public Visibility OpenPositionEffectVisibility
        {
            get
            {
                return Visibility.Visible;
            }
            set
            {
            }
        }

        /// <summary>
        /// Uses the inverse of the Auto3 symbol test, and spread rows get no special case here.
        /// </summary>
        public Visibility ClosePositionEffectVisibility
        {
            get
            {
                if (Symbol.Contains("TC.F.SHFE") ||
                    Symbol.Contains("TC.F.INE") ||
                    Symbol.Contains("TC.O.SHFE") ||
                    Symbol.Contains("TC.O.INE"))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;

                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Uses the same test as Auto3PositionEffectVisibility.
        /// </summary>
        public Visibility RolledPositionEffectVisibility
        {
            get
            {
                if (Common.newOrderType == 1 && this.IsSpread)
                {
                    return Visibility.Collapsed;
                }
                if (Symbol.Contains("TC.F.SHFE") ||
                    Symbol.Contains("TC.F.INE") ||
                    Symbol.Contains("TC.O.SHFE") ||
                    Symbol.Contains("TC.O.INE"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Uses the same test again.
        /// </summary>
        public Visibility DayTradeOpenPositionEffectVisibility
        {
            get
            {
                if (Common.newOrderType == 1 && this.IsSpread)
                {
                    return Visibility.Collapsed;
                }
                if (Symbol.Contains("TC.F.SHFE") ||
                    Symbol.Contains("TC.F.INE") ||
                    Symbol.Contains("TC.O.SHFE") ||
                    Symbol.Contains("TC.O.INE"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// The change check compares references. The constructor fills the list from
        /// Common.list_price.
        /// </summary>
        public List<decimal> PriceList
        {
            get
            {
                return this._PriceList;
            }
            set
            {
                if (_PriceList != value)
                {
                    this._PriceList = value;
                    Notify("PriceList");
                }
            }
        }

        public List<string> PriceList_SetPRIADJ
        {
            get
            {
                return this._PriceList_SetPRIADJ;
            }
            set
            {
                if (_PriceList_SetPRIADJ != value)
                {
                    this._PriceList_SetPRIADJ = value;
                    Notify("PriceList_SetPRIADJ");
                }
            }
        }

        public int IndexCallPut
        {
            get
            {
                // Any non-null value other than "c", ignoring case, reads as 1 (put). Null reads
                // as 0.
                if (this._CallPut != null)
                {
                    if (this._CallPut.ToLower() == "c")
                    {
                        return 0;
                    }
                    return 1;
                }
                return 0;
            }
            set
            {
                if (value != this._IndexCallPut)
                {
                    this._IndexCallPut = value;
                    // 0 selects "C" and any other value selects "P". For example, setting 1 on a
                    // call row writes "P", which notifies CallPutString and IndexCallPut.
                    if (value == 0)
                    {
                        this.CallPut = "C";
                    }
                    else
                    {
                        this.CallPut = "P";
                    }
                    // The same sequence as a strike change: delete the orders, arm a one-time
                    // price reset, resend, then rebuild the symbol.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_DeleteAllOrder");
                    needSetLimitPrice_Bid = true;
                    needSetLimitPrice_Ask = true;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Update, "", "OptionTrader_ReSendOrder");
                    ChangeSymbol();
                }
            }
        }

        /// <summary>
        /// Translates between StrategyNo and the combo index. For example, StrategyNo "11" reads as
        /// 3, and writing 3 stores "11". An index outside 0 to 11 updates the guard field but
        /// leaves StrategyNo as it was.
        /// </summary>
        public int IndexStrategy
        {
            get
            {
                switch (this.StrategyNo)
                {
                    case "1":
                        return 0;
                    case "2":
                        return 1;
                    case "5":
                        return 2;
                    case "11":
                        return 3;
                    case "7":
                        return 4;
                    case "9":
                        return 5;
                    case "3":
                        return 6;
                    case "4":
                        return 7;
                    case "12":
                        return 8;
                    case "6":
                        return 9;
                    case "10":
                        return 10;
                    case "8":
                        return 11;
                    default:
                        return 0;
                }
            }
            set
            {
                if (value != this._IndexStrategy)
                {
                    this._IndexStrategy = value;
                    switch (this._IndexStrategy)
                    {
                        case 0:
                            this.StrategyNo = "1";
                            break;
                        case 1:
                            this.StrategyNo = "2";
                            break;
                        case 2:
                            this.StrategyNo = "5";
                            break;
                        case 3:
                            this.StrategyNo = "11";
                            break;
                        case 4:
                            this.StrategyNo = "7";
                            break;
                        case 5:
                            this.StrategyNo = "9";
                            break;
                        case 6:
                            this.StrategyNo = "3";
                            break;
                        case 7:
                            this.StrategyNo = "4";
                            break;
                        case 8:
                            this.StrategyNo = "12";
                            break;
                        case 9:
                            this.StrategyNo = "6";
                            break;
                        case 10:
                            this.StrategyNo = "10";
                            break;
                        case 11:
                            this.StrategyNo = "8";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Side 1 shows the buy label. Every other value, including 0, shows the sell label.
        /// </summary>
        public string SideString
        {
            get
            {
                if (this._Side == 1)
                {
                    return I4Framework.Func.GetResource("OptionTrader.k03011", "Buy").ToString();
                }
                return I4Framework.Func.GetResource("OptionTrader.k03012", "Sell").ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Leg rows map "c" and "p", in any case, to the call and put labels, and Common.IsSSE
        /// picks which label set is used. Any other text falls back to Name, and null shows "－".
        /// </summary>
        public string CallPutString
        {
            get
            {
                if (this.IsDetail)
                {
                    if (this._CallPut != null)
                    {
                        if (this._CallPut.ToLower() == "c")
                        {
                            if (Common.IsSSE)
                            {
                                return I4Framework.Func.GetResource("OptionTrader.k032411", "Call").ToString();
                            }
                            else
                            {
                                return I4Framework.Func.GetResource("OptionTrader.k03241", "Call").ToString();
                            }
                        }
                        else if (this._CallPut.ToLower() == "p")
                        {
                            if (Common.IsSSE)
                            {
                                return I4Framework.Func.GetResource("OptionTrader.k032421", "Put").ToString();
                            }
                            else
                            {
                                return I4Framework.Func.GetResource("OptionTrader.k03242", "Put").ToString();
                            }
                        }
                        else
                        {
                            return this.Name;
                        }
                    }
                    return "－";
                }
                else
                {
                    // When both strikes are set, equal strikes use the k05063 label and different
                    // strikes use k05064. Otherwise the label comes from StrategyNo, and unknown
                    // numbers show "－".
                    if (this.StrikePrice_SetPRIADJ_A != "" && this.StrikePrice_SetPRIADJ_B != "")
                    {
                        if (this.StrikePrice_SetPRIADJ_A == this.StrikePrice_SetPRIADJ_B)
                        {
                            return I4Framework.Func.GetResource("OptionTrader.k05063", "").ToString();
                        }
                        else
                        {
                            return I4Framework.Func.GetResource("OptionTrader.k05064", "").ToString();
                        }
                    }
                    else
                    {
                        // Some strategy numbers share a label: "7" with "9", "10" with "8", "5"
                        // with "104", and "11" with "106".
                        switch (this.StrategyNo)
                        {
                            case "1":
                                return I4Framework.Func.GetResource("OptionTrader.k05061", "").ToString();
                            case "2":
                                return I4Framework.Func.GetResource("OptionTrader.k05062", "").ToString();
                            case "5":
                                return I4Framework.Func.GetResource("OptionTrader.k05063", "").ToString();
                            case "11":
                                return I4Framework.Func.GetResource("OptionTrader.k05064", "").ToString();
                            case "7":
                                return I4Framework.Func.GetResource("OptionTrader.k05065", "").ToString();
                            case "9":
                                return I4Framework.Func.GetResource("OptionTrader.k05065", "").ToString();
                            case "3":
                                return I4Framework.Func.GetResource("OptionTrader.k05071", "").ToString();
                            case "4":
                                return I4Framework.Func.GetResource("OptionTrader.k05072", "").ToString();
                            case "12":
                                return I4Framework.Func.GetResource("OptionTrader.k05073", "").ToString();
                            case "6":
                                return I4Framework.Func.GetResource("OptionTrader.k05074", "").ToString();
                            case "10":
                                return I4Framework.Func.GetResource("OptionTrader.k05075", "").ToString();
                            case "8":
                                return I4Framework.Func.GetResource("OptionTrader.k05075", "").ToString();
                            case "104":
                                return I4Framework.Func.GetResource("OptionTrader.k05063", "").ToString();//Buy Spread
                            case "106":
                                return I4Framework.Func.GetResource("OptionTrader.k05064", "").ToString();//Sell Spread
                        }
                        return "－";
                    }
                }
            }
            set
            {
            }
        }

        public int Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                if (this._Type != value)
                {
                    this._Type = value;
                    Notify("Type");
                }
            }
        }

        public DateTime AddTime
        {
            get
            {
                return this._AddTime;
            }
            set
            {
                if (this._AddTime != value)
                {
                    this._AddTime = value;
                    Notify("AddTime");
                }
            }
        }

        public string PointValue
        {
            get
            {
                // An empty Symbol yields "", which the greek calculations parse as a point value
                // of 0.
                if (this.Symbol != "")
                {
                    // Every greek getter reads this, so each read queries GetInstrumentInfo again.
                    return TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PointValue;
                }
                return "";
            }
            set
            {
            }
        }

        public bool EnableOrderType2ComboBox
        {
            get
            {
                return this._EnableOrderType2ComboBox;
            }
            set
            {
                if (this._EnableOrderType2ComboBox != value)
                {
                    this._EnableOrderType2ComboBox = value;
                    Notify("EnableOrderType2ComboBox");
                }
            }
        }

        /// <summary>
        /// Stored as given, with no change check and no notification.
        /// </summary>
        public object dataobj
        {
            get
            {
                return this._dataobj;
            }
            set
            {
                this._dataobj = value;
            }
        }

        public object dataobj2
        {
            get
            {
                return this._dataobj2;
            }
            set
            {
                this._dataobj2 = value;
                if (this._dataobj2 != null)
                {
                    // The linked list must contain at least one OrderData. Its first element
                    // supplies this row's StrikePrice_SetPRIADJ2.
                    this.StrikePrice_SetPRIADJ2 = (this._dataobj2 as List<OrderData>)[0].StrikePrice_SetPRIADJ2;
                }
            }
        }

        /// <summary>
        /// Stored as given. The Bid and Ask setters cast it to OrderData whenever dataobj2 is set
        /// in the new ticket.
        /// </summary>
        public object dataobj_spread
        {
            get
            {
                return this._dataobj_spread;
            }
            set
            {
                this._dataobj_spread = value;
            }
        }
        #endregion
    }
}
