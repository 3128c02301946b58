/*
 * Holds one position row for a WPF grid. Each setter stores a value and then raises
 * PropertyChanged for that property and for every display string, sort key and colour derived from
 * it. Display getters show Int64.MinValue or Int32.MinValue as "-", and the Sort_ getters parse
 * display strings back into decimals so columns sort by number. Some setters cascade: DayPL and
 * Commission rebuild NetPL and its percent, while changes to strike, underlying price and quantity
 * rerun the exercise-button, in/out-value and close-button rules. CalcPositionCost, CalcOpenCost
 * and CalcPositionLeverageRatio run only when called, and they read instrument data from Util and
 * the shared margin list in Common.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using TCoreAPI;
using I4Framework;

namespace Order
{
    /// <summary>
    /// One grid row for a position. Monetary and greek fields use Int64.MinValue (or
    /// Int32.MinValue) to mean "no value yet", and every *String getter renders that as "-".
    /// Subclasses that override IsTopMost to true act as summary rows, and most *String getters
    /// then return "" so per-position figures stay blank on the sum line.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        public Hashtable hash_reportid_qty = new Hashtable(); // TC,comb部位將合併為一筆

        /// <summary>
        /// Leaves every field at its declared initializer. Most strings start as "", the greeks and
        /// several money fields start at Int64.MinValue, and CallPut, EndDate and dataobj start as
        /// null. None of the derived work of the full constructor runs. Side stays 0, no button or
        /// exercise state is computed, and symbol-derived values such as ProductType stay unset
        /// until they are assigned.
        /// </summary>
        public PositionData()
        {

        }

        /// <summary>
        /// Copies nearly every argument straight into its backing field, so those values raise no
        /// PropertyChanged and run no setter side effects. Apart from the properties written by
        /// SetBtnEnable and UpdateExerciseVisibility, only FutureOrOption, DayPL, OpenPL, LeftDay
        /// and ShowTradingPrice are assigned through setters. The order therefore matters.
        /// Commission, position cost and open cost are stored before DayPL and OpenPL are assigned,
        /// because those setters read them to build NetPL and the percent strings.
        /// </summary>
        public PositionData(string account, string product, string side, int qty, int tqty, int yqty, int sumlongqty, int sumshortqty, long avgprice, long longavgprice, long shortavgprice, decimal day_pl, decimal open_pl, string brokerid, string symbol, string symbola, string symbolb, string currencytosystem, string accountname,
                        decimal usedmargin, decimal frozenmargin, decimal commission, string strikeprice, string callput, string settlementprice, string prevsettlementprice, string uid, string strategyno, string groupprice, int groupqty, bool isdetail,
                        int frozenamount, int longfrozen, int shortfrozen, decimal longfrozenamount, decimal shortfrozenamount, int openvolume, int closevolume,
                        decimal positioncost, decimal opencost, decimal openamount, decimal closeamount, decimal closeprofitbydate, decimal closeprofitbytrade, decimal premargin, decimal frozencash, decimal cashin, int strikefrozen, decimal strikefrozenamount, int abandonfrozen,
                        int comblongposition, int combshortposition, int comblongfrozen, int combshortfrozen, int covered, int todaylongqty, int todayshortqty, int ydlongqty, int ydshortqty,
                        int workinglong, int workingshort, string time, int lockexecfrozen, int longavailable, int shortavailable, int todaybuyqty, int todaysellqty, int todaytotalqty, long openprice, string exchange, string enddate, string spreadtype, string spreadTypeString,
                        int longselfclosevolume, int shortselfclosevolume, string setPRIADJ, string optCombID, string optCombCode, int optCombEnableAmount, string hedgeflag, string hedgeflag2, string brokerName)
        {
            // dataobj starts as a reference to the row itself. The dataobj property can later
            // point it at any other object, and that setter raises no notification.
            _dataobj = this;
            _Future = "";

            // 目標4：自行平倉部位。
            _LongSelfCloseVolume = longselfclosevolume;
            _ShortSelfCloseVolume = shortselfclosevolume;
            _SetPRIADJ = setPRIADJ;

            _Account = account;
            _Product = product;
            // The same side code is stored for both LongShort and BuySell. Their getters turn "1"
            // and "2" into texts under different resource keys, and Side, parsed at the end of the
            // constructor, keeps the integer form.
            _LongShort = side;
            _Qty = qty;
            _TQty = tqty;
            _YQty = yqty;
            _SumLongQty = sumlongqty;
            _SumShortQty = sumshortqty;
            _BuySell = side;
            _AvgPrice = avgprice;
            _LongAvgPrice = longavgprice;
            _ShortAvgPrice = shortavgprice;
            _AccountName = accountname;
            _UsedMargin = usedmargin;
            _FrozenMargin = frozenmargin;
            _Commission = commission;
            _StrikePrice = strikeprice;
            _CallPut = callput;
            _SettlementPrice = settlementprice;
            _PrevSettlementPrice = prevsettlementprice;

            _FrozenAmount = frozenamount;

            _OptCombID = optCombID;
            _OptCombCode = optCombCode;
            _OptCombEnableAmount = optCombEnableAmount;

            _HedgeFlag = hedgeflag;
            _HedgeFlag2 = hedgeflag2;

            _LongFrozen = longfrozen;
            _ShortFrozen = shortfrozen;
            _LongFrozenAmount = longfrozenamount;
            _ShortFrozenAmount = shortfrozenamount;

            _OpenVolume = openvolume;
            _CloseVolume = closevolume;
            _PositionCost = positioncost;
            _OpenCost = opencost;
            _OpenAmount = openamount;
            _CloseAmount = closeamount;
            _CloseProfitByDate = closeprofitbydate;
            _CloseProfitByTrade = closeprofitbytrade;
            _PreMargin = premargin;
            _FrozenCash = frozencash;
            _CashIn = cashin;

            // 4.1 期权执行
            _StrikeFrozen = strikefrozen;
            _StrikeFrozenAmount = strikefrozenamount;
            _AbandonFrozen = abandonfrozen;

            _CombLongPosition = comblongposition;
            _CombShortPosition = combshortposition;
            _CombLongFrozen = comblongfrozen;
            _CombShortFrozen = combshortfrozen;
            _Covered = covered;
            _TodayLongQty = todaylongqty;
            _TodayShortQty = todayshortqty;
            _YdLongQty = ydlongqty;
            _YdShortQty = ydshortqty;

            _WorkingLong = workinglong;
            _WorkingShort = workingshort;
            _Time = time;
            _Exchange = exchange;
            _EndDate = enddate;

            // Add Spreadtype
            _SpreadType = spreadtype;
            _SpreadTypeString = spreadTypeString;

            _Lock_ExecFrozen = lockexecfrozen;
            _LongAvailable = longavailable;
            _ShortAvailable = shortavailable;
            _TodayBuyQty = todaybuyqty;
            _TodaySellQty = todaysellqty;
            _TodayTotalQty = todaytotalqty;
            _OpenPrice = openprice;
            // Every row starts with OptionStyle "0". No constructor argument supplies it, so any
            // other style must be set through the property afterwards.
            _OptionStyle = "0";

            _ProductName = "";
            // Math.Abs on an int throws OverflowException for Int32.MinValue, and the cast back to
            // int throws when the difference is outside the int range. Either failure is logged
            // and leaves _AvailableAmount at 0, which the sign flip below keeps at 0.
            try
            {
                // Can Exe Qty 可平倉數量
                decimal deci_qty = Math.Abs(_Qty);
                decimal deci_frozenamount = Math.Abs((decimal)_FrozenAmount);
                // The initial value uses the same rule as the AvailableAmount getter, which
                // recomputes it on every read.
                _AvailableAmount = (int)(deci_qty - deci_frozenamount);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            if (SumLongQty < SumShortQty)
            {
                _AvailableAmount = -_AvailableAmount;
            }

            // This throws if side is not an integer string; "1" and "2" are the values that
            // LongShort and BuySell translate.
            _Side = Int32.Parse(side);
            // New rows start collapsed. A row that is not a detail row gets a visible expander,
            // and a detail row gets a hidden one; Hidden, unlike Collapsed, keeps the cell's
            // layout space in WPF. This choice is made only here, and the IsDetail setter does not
            // revisit it.
            _IsExpand = false;
            _IsDetail = isdetail;
            if (_IsDetail == false)
            {
                _ExpanderVisibility = Visibility.Visible;
            }
            else
            {
                _ExpanderVisibility = Visibility.Hidden;
            }
            _UID = uid;
            _StrategyNo = strategyno;
            _GroupPrice = groupprice;
            _GroupQty = groupqty;
            // The strategy name is looked up once from the number through
            // ToggleButtons.GetStrategyName. The StrategyNo setter later changes only the number,
            // so Strategy keeps the name resolved here unless it is also assigned.
            if (_StrategyNo != "")
            {
                _Strategy = ToggleButtons.GetStrategyName(_StrategyNo);
            }
            else
            {
                _Strategy = "";
            }

            _Symbol = symbol;
            _SymbolA = symbola;
            _SymbolB = symbolb;

            // The symbol is dot-separated and the second field gives the kind: "F" for futures,
            // "O" for options, "S" for stocks. Stocks leave FutureOrOption blank. The TW build
            // localises F and O.
            if (symbol != "")
            {
                string[] strs = symbol.Split(new char[] { '.' });
                // This assumes any non-empty symbol has at least two dot-separated fields;
                // otherwise the index is out of range.
                string s = strs[1];
                // The kind field is assigned through the FutureOrOption setter, so it takes the
                // equality check and the notification path. For "S" the property keeps its ""
                // initializer. Any other kind letter is shown as it stands, and only F and O are
                // translated below.
                if (s != "S")
                {
                    FutureOrOption = s;
                }
                if (ToggleButtons.VersionType == "TW")
                {
                    if (FutureOrOption == "F")
                    {
                        FutureOrOption = "期";
                    }
                    else if (FutureOrOption == "O")
                    {
                        FutureOrOption = "選";
                    }
                }
            }

            // These are assigned through the setters so that the derived values are built at once.
            // For example, a day P&L of 1,000 with a commission of 50 and a position cost of
            // 20,000 gives NetPL 950, DayPLPercent "5.00%" and NetPLPercent "4.75%". OpenPL does
            // the same for OpenPLPercent against the open cost stored earlier.
            DayPL = day_pl;
            OpenPL = open_pl;

            _BrokerID = brokerid;

            _BrokerName = brokerName;

            // Runs after every quantity, availability and symbol field above is stored, because it
            // reads SumLongQty, SumShortQty, LongAvailable, ShortAvailable and Symbol. Run any
            // earlier, it would evaluate the close rule against default zeros and an empty symbol.
            SetBtnEnable();

            _CurrencyToSystem = currencytosystem;

            // The analysis and filter flags start off, and every row is shown. These are field
            // writes, so IsFilter's changes to the shared filter list and its message do not
            // happen here.
            _IsAnalysis = false;
            _EnableAnalysis = false;
            _IsFilter = false;
            _ColorPositionCost = 0;
            _IsShow = true;

            if (symbol != null && symbol != "")
            {
                string[] strs = symbol.Split(new char[] { '.' });
                // The fifth field, when present, is the contract month.
                if (strs.Length >= 5)
                {
                    _Month = strs[4];
                }
            }

            // Util.GetUnderlying derives the underlying from the full symbol. It is not recomputed
            // if Symbol changes later.
            _Underlying = Util.GetUnderlying(symbol);

            // 4.1
            _ExerciseVisibility1 = Visibility.Collapsed;
            _ExerciseVisibility2 = Visibility.Collapsed;
            _ExerciseVisibility3 = Visibility.Collapsed;
            _ExerciseVisibility4 = Visibility.Collapsed;
            _TimeCloseVisibility = Visibility.Collapsed;
            try
            {
                if (EndDate != "")
                {
                    int leftday = -1;
                    // Whole-day countdown to expiry. If parsing fails it is ignored, and LeftDay
                    // stays at 0.
                    DateTime now = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                    string enddate2 = EndDate;
                    if (enddate2.Length == 8)
                    {
                        enddate2 = enddate2.Substring(0, 4) + "/" + enddate2.Substring(4, 2) + "/" + enddate2.Substring(6, 2);
                    }
                    DateTime x = Convert.ToDateTime(enddate2);
                    TimeSpan diff = x.Subtract(now);
                    leftday = diff.Days;
                    LeftDay = leftday;
                }
            }
            catch (Exception)
            {

            }
            // For option symbols, this recomputes LeftDay from EndDate and sets the exercise
            // buttons, the close-out hint and ValueType. For other symbols it does nothing, so
            // LeftDay keeps the value computed just above.
            UpdateExerciseVisibility();

            // Symbol must not be null by this point. The product type is fields 2–4, for example
            // "O.SSE.510050".
            string[] symbols = Symbol.Split(new char[] { '.' });
            if (symbols.Length >= 4)
            {
                string p = symbols[1] + "." + symbols[2] + "." + symbols[3];
                _ProductType = p;
            }
            else
            {
                // A symbol with fewer than four dot fields becomes its own product type, so an
                // empty symbol gives an empty ProductType.
                _ProductType = Symbol;
            }

            // These fill SymbolA/SymbolB and Product/ProductName in place, overwriting the
            // constructor arguments.
            Common.GetSymbolAB(_Symbol, ref _SymbolA, ref _SymbolB);
            Common.GetProductAndProductName(_Symbol, _SymbolA, _SymbolB, _SpreadType, _SpreadTypeString, ref _Product, ref _ProductName);


            // These two symbols show a fixed trading price of 100 instead of a live quote.
            if (_Symbol.Contains("SHRQ88") || _Symbol.Contains("SZRQ88"))
            {
                ShowTradingPrice = 100.ToString();
            }

            // This is stored straight into the field, so no TradeSymbol notification fires. The
            // value is the Instrument member of the record that Util.GetInstrumentInfo returns for
            // the full symbol.
            this._TradeSymbol = Util.GetInstrumentInfo(_Symbol).Instrument;
        }

        /// <summary>
        /// Raises PropertyChanged for all eight average-price and open-price strings without
        /// changing any value. Those getters recompute their digit count from the instrument tick
        /// size and Common.ShowDigitLength on every read. This is what makes bound cells reformat
        /// when those inputs change while the stored prices stay the same.
        /// </summary>
        public void NotifyAvgPrice()
        {
            Notify("ShortAvgPriceString");
            Notify("LongAvgPriceString");
            Notify("AvgPriceString");

            Notify("OpenPriceString");
            Notify("ShortOpenPriceString");
            Notify("LongOpenPriceString");

            Notify("TdSellAvgPriceString");
            Notify("TdBuyAvgPriceString");
        }

        /// <summary>
        /// Raises PropertyChanged for the money, P&amp;L, greek and summary strings without
        /// recomputing anything. Their getters format on each read through DecimalConverttoString
        /// or DecimalConverttoDollarGreeksString, which depend on Common.isDecimal and
        /// Common.ShortDollarGreeks. This makes those cells re-render after either setting changes.
        /// Percent strings, colour codes and quantity strings are not in the list.
        /// </summary>
        public void NotifyAll()
        {
            Notify("OpenPLString");
            Notify("DayPLString");
            Notify("NetPLString");
            Notify("PositionCostString");
            Notify("MarketValueString");
            Notify("RealValueString");
            Notify("UsedMarginString");
            Notify("SplitMarginString");
            Notify("FrozenMarginString");
            Notify("CommissionString");

            Notify("OpenPriceString");

            Notify("LongFrozenAmountString");
            Notify("ShortFrozenAmountString");
            Notify("OpenAmountString");
            Notify("CloseAmountString");
            Notify("OpenCostString");
            Notify("CloseProfitByDateString");
            Notify("CloseProfitByTradeString");
            Notify("PreMarginString");
            Notify("FrozenCashString");
            Notify("CashInString");
            Notify("StrikeFrozenAmountString");

            Notify("InOutValueString");
            Notify("TodayProfitString");
            Notify("TdBSPnLString");

            Notify("DDeltaString");
            Notify("PctDGammaString");
            Notify("DThetaString");
            Notify("DVegaString");
            Notify("DRhoString");

            Notify("Sum_MarketValueString");
            Notify("Sum_UsedMarginString");
            Notify("Sum_SplitMarginString");
            Notify("Sum_TodayProfitString");
            Notify("Sum_TdBSPnLString");

            Notify("Sum_DDeltaString");
            Notify("Sum_PctDGammaString");
            Notify("Sum_DThetaString");
            Notify("Sum_DVegaString");
            Notify("Sum_DRhoString");
        }

        #region Properties

        /// <summary>
        /// Property access by name via reflection, used for generic column binding. An unknown name
        /// makes GetProperty return null, and the next call then throws.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                // typeof(PositionData) is used rather than GetType(), so a property declared only
                // on a subclass is not found by name. A virtual property declared here and
                // overridden, such as IsTopMost, still returns the subclass value, because
                // reflection invokes the getter with virtual dispatch.
                Type myType = typeof(PositionData);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                return myPropInfo.GetValue(this, null);
            }
            set
            {
                Type myType = typeof(PositionData);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                // SetValue goes through the public setter, so the usual equality check,
                // notifications and cascades all run. Getter-only properties such as NetPLString
                // or IsTopMost make SetValue throw, and so does a value of the wrong type.
                // Properties with an empty setter silently discard the value.
                myPropInfo.SetValue(this, value, null);

            }
        }

        private string _TradeSymbol;

        private double _RowHeight = 20;

        /// <summary>
        /// Raises PropertyChanged with the given name on this row. Names are plain strings, and
        /// many setters use this to announce getter-only properties whose values are computed on
        /// read, such as the display strings and sort keys.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Text fields that start as "-" match the marker the formatted getters return for a
        /// missing value.
        /// </summary>
        string _ProfitLoss = "-";

        string _FutureOrOption = "";

        public string _OpenProfitLoss = "-";

        public event PropertyChangedEventHandler PropertyChanged;

        bool _HasPrice;

        bool _IsShow = true;

        string _Account = "";

        string _AccountName = "";

        string _Product = "";

        string _ProductName = "";

        string _Underlying = "";

        string _LongShort = "";

        string _BuySell = "";

        int _Qty;

        int _YQty;

        int _TQty;

        int _SumLongQty;

        int _SumShortQty;

        /// <summary>
        /// Summary totals kept as decimals. Nothing in this class computes them; their setters only
        /// store and notify, so whatever fills a summary row must assign them.
        /// </summary>
        decimal _Sum_SumLongQty;

        decimal _Sum_SumShortQty;

        decimal _Sum_Qty;

        decimal _Sum_MarketValue;

        decimal _Sum_UsedMargin;

        decimal _Sum_SplitMargin;

        decimal _Sum_LongAvailable;

        decimal _Sum_ShortAvailable;

        /// <summary>
        /// Int64.MinValue marks a missing average price. Every price string shows it as "-", and
        /// CalcPositionCost turns it into a missing cost.
        /// </summary>
        long _AvgPrice;

        long _LongAvgPrice;

        long _ShortAvgPrice;

        decimal _OpenPL;

        string _OpenPLPercent = "-";

        decimal _DayPL;

        string _DayPLPercent = "-";

        decimal _NetPL;

        string _NetPLPercent = "-";

        bool _BtnEnable;

        string _Month = "";

        string _BrokerID = "";

        string _BrokerName = "";

        /// <summary>
        /// Integer form of the side code, parsed once in the constructor. The LongShort and BuySell
        /// setters do not update it.
        /// </summary>
        int _Side = 0;

        string _Symbol = "";

        string _SymbolA = "";

        string _SymbolB = "";

        string _CurrencyToSystem = "";

        decimal _ExchangeRate;

        string _HV20 = "-";

        string _IV = "-";

        string _BIV = "-";

        string _SIV = "-";

        string _PIV = "-";

        /// <summary>
        /// The greek longs act as presence flags. While one still holds Int64.MinValue, the
        /// matching Qty getter shows "-". The number that is actually multiplied comes from the
        /// Delta, Gamma, Theta or Vega string.
        /// </summary>
        long _DeltaLong = Int64.MinValue;

        long _GammaLong = Int64.MinValue;

        long _ThetaLong = Int64.MinValue;

        long _VegaLong = Int64.MinValue;

        long _RhoLong = Int64.MinValue;

        long _IVLong = long.MinValue;

        string _Delta = "-";

        string _Gamma = "-";

        string _Theta = "-";

        string _Vega = "-";

        string _Rho = "-";

        string _CallPut;

        string _EndDate;

        int _BidVolume;

        int _AskVolume;

        string _StrikePrice;

        string _ShowTradingPrice = "";

        string _TradingPrice;

        string _TradingPriceChange = "";

        string _UpperLimitPrice;

        string _LowerLimitPrice;

        string _ReferencePrice;

        string _Change;

        string _ChangePercent;

        decimal _RealValue;

        decimal _PositionCost;

        decimal _MarketValue;

        string _Bid;

        string _Ask;

        string _Mid;

        string _Theory;

        string _Liquidation;

        string _PrevSettlementPrice;

        string _SettlementPrice;

        string _SettlementPriceChange;

        string _SettlementPriceChangePercent;

        string _Future;

        string _FutureName;

        string _FutureTradingPrice;

        string _FutureSettlementPrice;

        string _FuturePrevSettlementPrice;

        string _FutureChange;

        string _FutureChangePercent;

        decimal _UsedMargin;

        decimal _SplitMargin;

        decimal _FrozenMargin;

        decimal _Commission;

        string _PLMark;

        string _PLTrading;

        string _MarksChg;

        string _MarksMargin;

        string _IVChg;

        string _SL;

        string _TP;

        decimal _TodayProfit = Int64.MinValue;        // 部位盈亏（逐笔对冲-开仓浮动, 逐日对冲-持仓盈亏）

        decimal _TdBSPnL = Int64.MinValue;        // 部位盈亏（逐日对冲=市值-昨结算价值）

        string _CurrencyToClient;

        int _ColorTrade;

        int _ColorTrade2;

        int _ColorUpper;

        int _ColorLower;

        int _ColorChange;

        int _ColorValue;

        int _ColorDayPL;

        int _ColorOpenPL;

        int _ColorNetPL;

        int _ColorPositionCost;

        int _ColorOpenCost;

        int _ColorSide;

        int _ColorQty;

        int _ColorTheory;

        int _ColorMid;

        int _ColorBid;

        int _ColorAsk;

        int _ColorAvgPrice;

        int _ColorSettlementPrice;

        int _ColorFuture;

        int _ColorTodayProfit;      // 部位盈亏颜色

        int _ColorTdBSPnL;      // 部位盈亏颜色

        bool _IsAnalysis;

        bool _EnableAnalysis;

        bool _IsFilter;


        bool _IsExpand;


        bool _IsDetail;

        string _UID;

        string _StrategyNo;

        string _Strategy;

        string _GroupPrice;

        int _GroupQty;


        Visibility _ExpanderVisibility;


        Visibility _ExerciseVisibility1;

        Visibility _ExerciseVisibility2;

        Visibility _ExerciseVisibility3;

        Visibility _ExerciseVisibility4;

        Visibility _TimeCloseVisibility;

        string _Security;

        string _SecurityName;

        /// <summary>
        /// Stays 0 unless the constructor or UpdateExerciseVisibility parses an expiry date. A
        /// failed parse leaves the earlier value in place.
        /// </summary>
        int _LeftDay;

        int _FrozenAmount;

        /// <summary>
        /// Only a cache: the AvailableAmount getter overwrites it on every read, so writing the
        /// field directly has no lasting effect.
        /// </summary>
        int _AvailableAmount;

        int _LongFrozen;

        int _ShortFrozen;

        decimal _LongFrozenAmount;

        decimal _ShortFrozenAmount;

        int _OpenVolume;

        int _CloseVolume;

        decimal _OpenAmount;

        decimal _CloseAmount;

        long _OpenPrice;

        decimal _OpenCost;

        decimal _CloseProfitByDate;

        decimal _CloseProfitByTrade;

        decimal _PreMargin;

        decimal _FrozenCash;

        decimal _CashIn;

        int _StrikeFrozen;

        decimal _StrikeFrozenAmount;

        int _AbandonFrozen;

        int _CombLongPosition;

        int _CombShortPosition;

        int _CombLongFrozen;

        int _CombShortFrozen;

        int _Covered;

        int _TodayLongQty;

        int _TodayShortQty;

        int _YdLongQty;

        int _YdShortQty;

        long _LongOpenPrice;

        long _ShortOpenPrice;

        /// <summary>
        /// TdSellAvgPrice and TdBuyAvgPrice start missing, so their strings show "-" until a real
        /// price is set. The long and short open prices have no initializer and start at 0 instead.
        /// </summary>
        long _TdSellAvgPrice = Int64.MinValue;

        long _TdBuyAvgPrice = Int64.MinValue;

        int _WorkingLong;

        int _WorkingShort;

        string _Time;

        string _Exchange;

        string _ProductType;

        string _SpreadType;

        string _SpreadTypeString;

        decimal _InOutValue;

        // 目标4：自行平倉部位。
        int _LongSelfCloseVolume;
        int _ShortSelfCloseVolume;
        string _SetPRIADJ = "";

        int _Lock_ExecFrozen;

        int _LongAvailable;

        int _ShortAvailable;

        int _TodayBuyQty;

        int _TodaySellQty;

        int _TodayTotalQty;

        string _OptCombID = "";

        string _OptCombCode = "";

        int _OptCombEnableAmount;

        string _HedgeFlag = "";

        string _HedgeFlag2 = "";

        string _OptionStyle;

        decimal _ExerciseValue;

        // Greeks
        decimal _DDelta;

        decimal _PctDGamma;

        decimal _DTheta;

        decimal _DVega;

        decimal _DRho;

        // Sumary
        decimal _Sum_TodayProfit;

        decimal _Sum_TdBSPnL;

        decimal _Sum_DDelta;

        decimal _Sum_PctDGamma;

        decimal _Sum_DTheta;

        decimal _Sum_DVega;

        decimal _Sum_DRho;

        string _ChineseContractName;

        /// <summary>
        /// The market value totals start missing. CalcPositionLeverageRatio checks AbsMarketValue
        /// for this sentinel before it divides, so the ratio stays "-" until a notional is set.
        /// </summary>
        decimal _AbsMarketValue = Int64.MinValue;

        decimal _SumLongMarketValue = Int64.MinValue;

        decimal _SumShortMarketValue = Int64.MinValue;

        decimal _SumNetMarketValue = Int64.MinValue;

        /// <summary>
        /// Public field written only by UpdateExerciseVisibility: 1 when the option is in the
        /// money, otherwise 2. Non-option rows never reach that code and keep 0. No notification is
        /// raised when it changes.
        /// </summary>
        public int ValueType;

        object _dataobj;

        /// <summary>
        /// Opaque holders with plain setters and no notification; nothing in this class reads them.
        /// </summary>
        object _QuoteData;

        object _QuoteDataGreeks;

        #endregion


        #region Others

        /// <summary>
        /// Almost every setter in this class follows one pattern: it returns when the new value
        /// equals the stored one, and otherwise stores the value and notifies. Assigning the
        /// current value therefore triggers none of the cascades. Reassigning the same value cannot
        /// force a recalculation that depends on other fields.
        /// </summary>
        public double RowHeight
        {
            get
            {
                return _RowHeight;
            }
            set
            {
                if (_RowHeight == value)
                    return;
                _RowHeight = value;
                Notify("RowHeight");
            }
        }

        public string TradeSymbol
        {
            get
            {
                return _TradeSymbol;
            }
            set
            {
                if (_TradeSymbol == value)
                    return;
                _TradeSymbol = value;
                Notify("TradeSymbol");
            }
        }

        public string ProfitLoss
        {
            get
            {
                return _ProfitLoss;
            }
            set
            {
                if (_ProfitLoss == value)
                    return;
                _ProfitLoss = value;
                Notify("ProfitLoss");
            }
        }

        public string FutureOrOption
        {
            get
            {
                return _FutureOrOption;
            }
            set
            {
                if (_FutureOrOption == value)
                    return;
                _FutureOrOption = value;
                Notify("FutureOrOption");
            }
        }

        /// <summary>
        /// Always empty for this class and not virtual. The setter discards whatever a binding
        /// writes.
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

        public bool HasPrice
        {
            get
            {
                return _HasPrice;
            }
            set
            {
                if (_HasPrice == value)
                    return;
                _HasPrice = value;
                Notify("HasPrice");
            }
        }

        /// <summary>
        /// After it stores the value and notifies, this also runs CalcMarketValue, as the
        /// TradingPrice and PrevSettlementPrice setters do.
        /// </summary>
        public bool IsShow
        {
            get
            {
                return _IsShow;
            }
            set
            {
                if (_IsShow == value)
                    return;
                _IsShow = value;
                Notify("IsShow");
                CalcMarketValue();
            }
        }

        /// <summary>
        /// Raises ShowAccount rather than Account, because the displayed account text is composed
        /// from BrokerID and Account by Common.GetShowAccount.
        /// </summary>
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                if (_Account == value)
                    return;
                _Account = value;
                Notify("ShowAccount");
            }
        }

        public string AccountName
        {
            get
            {
                return _AccountName;
            }
            set
            {
                if (_AccountName == value)
                    return;
                _AccountName = value;
                Notify("ShowAccount");
            }
        }

        /// <summary>
        /// Rebuilt on each read from BrokerID and Account. The setter discards its input, so the
        /// text can change only through those two properties.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                return Common.GetShowAccount(BrokerID, Account);
            }
            set
            {
            }
        }

        public string Product
        {
            get
            {
                return _Product;
            }
            set
            {
                if (_Product == value)
                    return;
                _Product = value;
                Notify("Product");
            }
        }

        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                if (_ProductName == value)
                    return;
                _ProductName = value;
                Notify("ProductName");
            }
        }

        public string Underlying
        {
            get
            {
                return _Underlying;
            }
            set
            {
                if (_Underlying == value)
                    return;
                _Underlying = value;
                Notify("Underlying");
            }
        }

        /// <summary>
        /// Maps the stored side code to localized text padded with an ideographic space (U+3000).
        /// For "1" the space follows the word, and for "2" it comes before the word, which moves
        /// buy and sell to different positions in a column. Any other code, including "", shows
        /// nothing. The setter stores the raw code, not the displayed text.
        /// </summary>
        public string LongShort
        {
            get
            {
                if (_LongShort == "1")
                {
                    return string.Format("{0}\u3000", Func.GetResource("TradeReport.k49", "Buy").ToString());
                }
                if (_LongShort == "2")
                {
                    return string.Format("\u3000{0}", Func.GetResource("TradeReport.k50", "Sell").ToString());
                }
                return "";
            }
            set
            {
                if (_LongShort == value)
                    return;
                _LongShort = value;
                Notify("LongShort");
            }
        }

        /// <summary>
        /// Same mapping as LongShort with other resource keys. The fallback texts already contain
        /// an ideographic space. So when a resource is missing, "1" becomes "買" followed by two
        /// U+3000 spaces, and "2" becomes two spaces followed by "賣".
        /// </summary>
        public string BuySell
        {
            get
            {
                if (_BuySell == "1")
                {
                    return string.Format("{0}\u3000", Func.GetResource("PositionReportTC.Buy", "買\u3000").ToString());
                }
                if (_BuySell == "2")
                {
                    return string.Format("\u3000{0}", Func.GetResource("PositionReportTC.Sell", "\u3000賣").ToString());
                }
                return "";
            }
            set
            {
                if (_BuySell == value)
                    return;
                _BuySell = value;
                Notify("BuySell");
            }
        }

        /// <summary>
        /// Raises the net-quantity, position-greek and exercisable-quantity names, whose getters
        /// all compare SumLongQty with SumShortQty. It then recomputes ExerciseValue, which is
        /// multiplied by SumLongQty, and reruns the exercise-button rule, which depends on
        /// CanExerciseQty.
        /// </summary>
        public int SumLongQty
        {
            get
            {
                return _SumLongQty;
            }
            set
            {
                if (_SumLongQty == value)
                    return;
                _SumLongQty = value;
                Notify("SumLongQty");
                Notify("QtyString");
                Notify("Sort_QtyString");
                Notify("QtyDelta");
                Notify("Sort_QtyDelta");
                Notify("QtyGamma");
                Notify("Sort_QtyGamma");
                Notify("QtyTheta");
                Notify("Sort_QtyTheta");
                Notify("QtyVega");
                Notify("Sort_QtyVega");
                Notify("CanExerciseQty");
                CalcExerciseValue();
                UpdateExerciseVisibility();
            }
        }

        /// <summary>
        /// Raises the same derived names as SumLongQty, then reruns the close-button rule and the
        /// exercise-button rule. On SSE and SZSE symbols, CanExerciseQty subtracts SumShortQty, so
        /// a new short quantity can switch which exercise button slot is shown.
        /// </summary>
        public int SumShortQty
        {
            get
            {
                return _SumShortQty;
            }
            set
            {
                if (_SumShortQty == value)
                    return;
                _SumShortQty = value;
                Notify("SumShortQty");
                Notify("QtyString");
                Notify("Sort_QtyString");
                Notify("QtyDelta");
                Notify("Sort_QtyDelta");
                Notify("QtyGamma");
                Notify("Sort_QtyGamma");
                Notify("QtyTheta");
                Notify("Sort_QtyTheta");
                Notify("QtyVega");
                Notify("Sort_QtyVega");
                Notify("CanExerciseQty");
                SetBtnEnable();
                UpdateExerciseVisibility();
            }
        }

        public decimal Sum_SumLongQty
        {
            get
            {
                return _Sum_SumLongQty;
            }
            set
            {
                if (_Sum_SumLongQty == value)
                    return;
                _Sum_SumLongQty = value;
                Notify("Sum_SumLongQty");
            }
        }

        public decimal Sum_SumShortQty
        {
            get
            {
                return _Sum_SumShortQty;
            }
            set
            {
                if (_Sum_SumShortQty == value)
                    return;
                _Sum_SumShortQty = value;
                Notify("Sum_SumShortQty");
            }
        }

        public decimal Sum_Qty
        {
            get
            {
                return _Sum_Qty;
            }
            set
            {
                if (_Sum_Qty == value)
                    return;
                _Sum_Qty = value;
                Notify("Sum_Qty");
            }
        }

        /// <summary>
        /// Raises the raw name, its display string and its sort key. Nothing else in this class
        /// reads TQty.
        /// </summary>
        public int TQty
        {
            get
            {
                return _TQty;
            }
            set
            {
                if (_TQty == value)
                    return;
                _TQty = value;
                Notify("TQty");
                Notify("TQtyString");
                Notify("Sort_TQtyString");
            }
        }

        /// <summary>
        /// Blank on summary rows. Otherwise it is the raw count, with no sentinel check.
        /// </summary>
        public string TQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _TQty.ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Sort keys parse the display string with decimal.TryParse after stripping "%". A failed
        /// parse sets the result to 0, so "-" and the "" of summary rows both sort as zero, between
        /// the positive and negative values.
        /// </summary>
        public decimal Sort_TQtyString
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(TQtyString == null ? "" : TQtyString.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same three notifications as TQty. The value feeds no other calculation here.
        /// </summary>
        public int YQty
        {
            get
            {
                return _YQty;
            }
            set
            {
                if (_YQty == value)
                    return;
                _YQty = value;
                Notify("YQty");
                Notify("YQtyString");
                Notify("Sort_YQtyString");
            }
        }

        public string YQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _YQty.ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Same parse rule as Sort_TQtyString, applied to YQtyString, so summary rows sort as 0.
        /// </summary>
        public decimal Sort_YQtyString
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(YQtyString == null ? "" : YQtyString.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Raises AvailableAmount because that getter derives from Qty, and raises the position
        /// greek names because they multiply by Qty. The close-button rule is rerun as well.
        /// </summary>
        public int Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                if (_Qty == value)
                    return;
                _Qty = value;
                Notify("Qty");
                Notify("AvailableAmount");
                Notify("QtyDelta");
                Notify("Sort_QtyDelta");
                Notify("QtyGamma");
                Notify("Sort_QtyGamma");
                Notify("QtyTheta");
                Notify("Sort_QtyTheta");
                Notify("QtyVega");
                Notify("Sort_QtyVega");
                SetBtnEnable();
            }
        }

        public string QtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (Qty == 0)
                {
                    return "0";
                }
                // The displayed quantity is the net of long minus short, not Qty. A Qty of 0 shows
                // "0" even if the long and short sums differ.
                return (SumLongQty - SumShortQty).ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Sorts by the net long-minus-short number that is displayed, not by Qty. A summary row
        /// sorts as 0.
        /// </summary>
        public decimal Sort_QtyString
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(QtyString == null ? "" : QtyString.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Raises only the raw name and its string. PositionCost is not recomputed here, so
        /// CalcPositionCost must run for a new average price to reach the cost.
        /// </summary>
        public long AvgPrice
        {
            get
            {
                return _AvgPrice;
            }
            set
            {
                if (_AvgPrice == value)
                    return;
                _AvgPrice = value;
                Notify("AvgPrice");
                Notify("AvgPriceString");
            }
        }

        /// <summary>
        /// The digit count comes from the tick size written back as text. For example, tick size
        /// "0.05" gives two digits after the point, "0.005" gives three and "1" gives none.
        /// Common.ShowDigitLength is then added, and the result goes to Util.ConvertToDisplay2.
        /// When the tick size does not parse, Util.ConvertToDisplay is used without a digit count.
        /// The instrument is looked up on every read.
        /// </summary>
        public string AvgPriceString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                string ret = "";
                string symbol = Symbol;
                var objInstrument = Util.GetInstrumentInfo(symbol);
                int shortlength = -1;
                decimal deci_ticksize;
                if (decimal.TryParse(objInstrument.TickSize, out deci_ticksize))
                {
                    string ticksize = deci_ticksize.ToString();
                    if (ticksize.IndexOf('.') > 0)
                    {
                        shortlength = ticksize.Length - ticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        shortlength = 0;
                    }
                    ret = AvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(symbol, AvgPrice, true, shortlength + Common.ShowDigitLength);
                }
                else
                {
                    ret = AvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, AvgPrice);
                }
                return ret;
            }
            set
            {
            }
        }


        /// <summary>
        /// The percent and colour are rebuilt here as well as in the OpenCost setter, so either
        /// value can change first. For example, an open P&amp;L of -300 on an open cost of -6,000
        /// gives "-5.00%": the cost is taken as an absolute value, so the sign comes from the
        /// P&amp;L alone. The colour code is 1 for a gain, 2 for a loss and 0 for zero or missing.
        /// </summary>
        public decimal OpenPL
        {
            get
            {
                return _OpenPL;
            }
            set
            {
                if (_OpenPL == value)
                {
                    return;
                }
                _OpenPL = value;

                // IL盈亏跌幅 = 盈亏 / 成本
                if (_OpenCost == Int64.MinValue || _OpenCost == 0)
                {
                    OpenPLPercent = "-";
                }
                else if (_OpenPL == Int64.MinValue)
                {
                    OpenPLPercent = "-";
                }
                else
                {
                    OpenPLPercent = String.Format("{0:F2}%", (_OpenPL / Math.Abs(_OpenCost)) * 100);
                }

                Notify("OpenPL");
                Notify("OpenPLString");
                Notify("Sort_OpenPL");
                if (_OpenPL == Int64.MinValue)
                {
                    ColorOpenPL = 0;
                }
                else if (_OpenPL == 0)
                {
                    ColorOpenPL = 0;
                }
                else if (_OpenPL > 0)
                {
                    ColorOpenPL = 1;
                }
                else if (_OpenPL < 0)
                {
                    ColorOpenPL = 2;
                }
            }
        }

        /// <summary>
        /// Unlike PositionCostString, this is not blanked on summary rows, so a summary row shows
        /// its own OpenPL figure.
        /// </summary>
        public string OpenPLString
        {
            get
            {
                if (_OpenPL == Int64.MinValue)
                {
                    return "-";
                }
                return DecimalConverttoString(_OpenPL);
            }
            set
            {
            }
        }

        /// <summary>
        /// Sorts on the raw decimal, so a missing value (Int64.MinValue) sorts below every real
        /// loss, not at zero as the string-parsed sort keys do.
        /// </summary>
        public decimal Sort_OpenPL
        {
            get
            {
                var ret = OpenPL;
                return ret;
            }
            set
            {

            }
        }

        /// <summary>
        /// Blank on summary rows. The stored text is either "-" or a two-decimal figure with "%",
        /// built by the OpenPL and OpenCost setters.
        /// </summary>
        public string OpenPLPercent
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _OpenPLPercent;
            }
            set
            {
                if (_OpenPLPercent == value)
                    return;
                _OpenPLPercent = value;
                Notify("OpenPLPercent");
                Notify("Sort_OpenPLPercent");
            }
        }

        public decimal Sort_OpenPLPercent
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(OpenPLPercent == null ? "" : OpenPLPercent.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Besides NetPL, this rebuilds DayPLPercent by the same rule the PositionCost setter uses.
        /// For example, a day P&amp;L of -250 on a position cost of 5,000 gives "-5.00%", and a
        /// zero or missing cost gives "-". The colour code is 1 for a gain, 2 for a loss and 0 for
        /// zero or missing.
        /// </summary>
        public decimal DayPL
        {
            get
            {
                return _DayPL;
            }
            set
            {
                if (_DayPL == value)
                    return;
                _DayPL = value;

                Notify("DayPL");
                Notify("DayPLString");
                Notify("Sort_DayPL");

                // NetPL = DayPL - Commission, with either missing value counted as 0. The
                // Commission setter recomputes it too, so updating either one keeps NetPL current.
                Decimal cm = this.Commission == Int64.MinValue ? 0 : this.Commission;
                Decimal dpl = _DayPL == Int64.MinValue ? 0 : _DayPL;
                NetPL = dpl - cm;

                // 盈亏跌幅 = 持仓盈亏 / 持仓成本
                if (_PositionCost == Int64.MinValue || _PositionCost == 0)
                {
                    DayPLPercent = "-";
                }
                else if (_DayPL == Int64.MinValue)
                {
                    DayPLPercent = "-";
                }
                else
                {
                    DayPLPercent = String.Format("{0:F2}%", (_DayPL / Math.Abs(_PositionCost)) * 100);
                }

                if (_DayPL == Int64.MinValue)
                {
                    ColorDayPL = 0;
                }
                else if (_DayPL == 0)
                {
                    ColorDayPL = 0;
                }
                else if (_DayPL > 0)
                {
                    ColorDayPL = 1;
                }
                else if (_DayPL < 0)
                {
                    ColorDayPL = 2;
                }
            }
        }

        /// <summary>
        /// Not blanked on summary rows, unlike DayPLPercent.
        /// </summary>
        public string DayPLString
        {
            get
            {
                if (_DayPL == Int64.MinValue)
                {
                    return "-";
                }
                return DecimalConverttoString(_DayPL);
            }
            set
            {
            }
        }

        /// <summary>
        /// Raw decimal sort, so a missing day P&amp;L sorts lowest.
        /// </summary>
        public decimal Sort_DayPL
        {
            get
            {
                var ret = DayPL;
                return ret;
            }
            set
            {

            }
        }

        public string DayPLPercent
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _DayPLPercent;
            }
            set
            {
                if (_DayPLPercent == value)
                    return;
                _DayPLPercent = value;
                Notify("DayPLPercent");
                Notify("Sort_DayPLPercent");
            }
        }

        public decimal Sort_DayPLPercent
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(DayPLPercent == null ? "" : DayPLPercent.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Written by the DayPL and Commission setters. A missing NetPL counts as 0 for the colour,
        /// so it gets the neutral code 0. For the percent, a net of 300 on a position cost of
        /// -6,000 gives "5.00%", because only the cost's magnitude is used.
        /// </summary>
        public decimal NetPL
        {
            get
            {
                return _NetPL;
            }
            set
            {
                if (_NetPL == value)
                    return;
                _NetPL = value;

                Notify("NetPLString");
                Notify("Sort_NetPL");

                Decimal npl = _NetPL == Int64.MinValue ? 0 : _NetPL;
                if (npl > 0)
                {
                    ColorNetPL = 1;
                }
                else if (npl < 0)
                {
                    ColorNetPL = 2;
                }
                else
                {
                    ColorNetPL = 0;
                }

                // 净值跌幅 = netpl / 持仓成本
                if (_NetPL == Int64.MinValue || _NetPL == Int64.MinValue)
                {
                    NetPLPercent = "-";
                }
                else
                {
                    Decimal pc = this.PositionCost == Int64.MinValue ? 0 : this.PositionCost;

                    // A real but zero cost shows "0%" here, while the PositionCost setter shows
                    // "-" for the same case.
                    if (pc == 0)
                    {
                        NetPLPercent = "0%";
                    }
                    else
                    {
                        NetPLPercent = String.Format("{0:F2}%", (npl / Math.Abs(pc)) * 100);
                    }
                }
            }
        }

        /// <summary>
        /// Getter only, so the string indexer cannot set it. It is not blanked on summary rows, and
        /// a missing NetPL shows "-" through DecimalConverttoString.
        /// </summary>
        public string NetPLString
        {
            get
            {
                return DecimalConverttoString(_NetPL);
            }
        }

        public decimal Sort_NetPL
        {
            get
            {
                decimal ret = this.NetPL;
                return ret;
            }
            set
            {

            }
        }

        /// <summary>
        /// Not blanked on summary rows. Both the NetPL setter and the PositionCost setter write it.
        /// </summary>
        public string NetPLPercent
        {
            get
            {
                return _NetPLPercent;
            }
            set
            {
                if (_NetPLPercent == value)
                    return;
                _NetPLPercent = value;
                Notify("NetPLPercent");
                Notify("Sort_NetPLPercent");
            }
        }

        public decimal Sort_NetPLPercent
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(NetPLPercent == null ? "" : NetPLPercent.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Written by SetBtnEnable. A value assigned here holds until the next quantity or
        /// availability change reruns that rule.
        /// </summary>
        public bool BtnEnable
        {
            get
            {
                return _BtnEnable;
            }
            set
            {
                if (_BtnEnable == value)
                    return;
                _BtnEnable = value;
                Notify("BtnEnable");
            }
        }

        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                if (_BrokerID == value)
                    return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        public int Side
        {
            get
            {
                return _Side;
            }
            set
            {
                if (_Side == value)
                    return;
                _Side = value;
                Notify("Side");
            }
        }

        public string BrokerName
        {
            get
            {
                return _BrokerName;
            }
            set
            {
                if (_BrokerName == value)
                    return;
                _BrokerName = value;
                Notify("BrokerName");
            }
        }

        /// <summary>
        /// Only stores and notifies. FutureOrOption, Month, ProductType, Underlying, TradeSymbol,
        /// Product, ProductName and the A and B legs are derived from the symbol in the constructor
        /// alone, so they keep their old values after a change here.
        /// </summary>
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        /// <summary>
        /// Also raises ProductNameA, whose getter looks up the display name from SymbolA each time.
        /// </summary>
        public string SymbolA
        {
            get
            {
                return _SymbolA;
            }
            set
            {
                if (_SymbolA == value)
                    return;
                _SymbolA = value;
                Notify("SymbolA");
                Notify("ProductNameA");
            }
        }

        public string SymbolB
        {
            get
            {
                return _SymbolB;
            }
            set
            {
                if (_SymbolB == value)
                    return;
                _SymbolB = value;
                Notify("SymbolB");
                Notify("ProductNameB");
            }
        }

        /// <summary>
        /// Looked up through Util.GetProductShowName on every read. The setter discards its input.
        /// </summary>
        public string ProductNameA
        {
            get
            {
                return Util.GetProductShowName(SymbolA);
            }
            set
            {
            }
        }

        public string ProductNameB
        {
            get
            {
                return Util.GetProductShowName(SymbolB);
            }
            set
            {
            }
        }

        public string CurrencyToSystem
        {
            get
            {
                return _CurrencyToSystem;
            }
            set
            {
                if (_CurrencyToSystem == value)
                {
                    return;
                }
                _CurrencyToSystem = value;
                Notify("CurrencyToSystem");
            }
        }

        /// <summary>
        /// When this holds a value other than 0 or Int64.MinValue, CalcPositionLeverageRatio uses
        /// it as the rate instead of looking one up.
        /// </summary>
        public decimal ExchangeRate
        {
            get
            {
                return _ExchangeRate;
            }
            set
            {
                if (_ExchangeRate == value)
                {
                    return;
                }
                _ExchangeRate = value;
                Notify("ExchangeRate");
            }
        }

        /// <summary>
        /// Rebuilds both percent strings and the cost, side and quantity colours. The cost colour
        /// is left unchanged when the new cost is exactly 0 or missing, so it keeps its previous
        /// code. With a cost of 8,000 and a NetPL of 400, NetPLPercent becomes "5.00%".
        /// </summary>
        public decimal PositionCost
        {
            get
            {
                return _PositionCost;
            }
            set
            {
                if (_PositionCost == value)
                    return;
                _PositionCost = value;
                Notify("PositionCostString");


                Notify("Sort_PositionCost");

                // 盈亏跌幅 = 持仓盈亏 / 持仓成本
                if (_PositionCost == Int64.MinValue || _PositionCost == 0)
                {
                    DayPLPercent = "-";
                }
                else if (_DayPL == Int64.MinValue)
                {
                    DayPLPercent = "-";
                }
                else
                {
                    DayPLPercent = String.Format("{0:F2}%", (_DayPL / Math.Abs(_PositionCost)) * 100);
                }

                // 净值跌幅 = netpl / 持仓成本
                Decimal npl = NetPL == Int64.MinValue ? 0 : NetPL;
                if (_PositionCost == Int64.MinValue || _PositionCost == 0)
                {
                    NetPLPercent = "-";
                }
                else
                {
                    NetPLPercent = String.Format("{0:F2}%", (npl / Math.Abs(_PositionCost)) * 100);
                }

                if (PositionCost > 0)
                {
                    ColorPositionCost = 1;
                }
                else if (PositionCost < 0 && PositionCost != Int64.MinValue)
                {
                    ColorPositionCost = 2;
                }

                // Side colour: 3 means net long; 4 means short or flat.
                if (SumLongQty > SumShortQty)
                {
                    ColorSide = 3;
                }
                else
                {
                    ColorSide = 4;
                }

                if (SumLongQty > SumShortQty)
                {
                    ColorQty = 1;
                }
                else if (SumLongQty < SumShortQty)
                {
                    ColorQty = 2;
                }
                else
                {
                    ColorQty = 0;
                }
            }
        }

        /// <summary>
        /// Getter only, so the string indexer cannot set it. It is blank on summary rows and "-"
        /// when the cost is missing.
        /// </summary>
        public string PositionCostString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_PositionCost);
            }
        }

        public decimal Sort_PositionCost
        {
            get
            {
                decimal ret = this.PositionCost;
                return ret;
            }
            set
            {

            }
        }

        /// <summary>
        /// Updates the intrinsic value and then runs CalcMarketValue. For example, a call priced at
        /// 3.2 with a strike of 3.0 gives RealValue 0.2, and the matching put gives 0. CallPut is
        /// compared without regard to case here, unlike the uppercase checks in the exercise logic.
        /// A CallPut other than c or p leaves RealValue unchanged, and a price or strike that does
        /// not parse counts as 0.
        /// </summary>
        public string TradingPrice
        {
            get
            {
                return _TradingPrice;
            }
            set
            {
                if (_TradingPrice == value)
                    return;
                _TradingPrice = value;
                Notify("TradingPrice");

                // This sets RealValue, the intrinsic value: max(price - strike, 0) for a call and
                // the reverse for a put. CallPut must not be null when it is reached.
                if (StrikePrice != null || StrikePrice != "-")
                {
                    decimal deciTrading = 0;
                    decimal.TryParse(TradingPrice, out deciTrading);
                    decimal deciStrike = 0;
                    decimal.TryParse(StrikePrice, out deciStrike);
                    if (CallPut.ToLower() == "c")
                    {
                        RealValue = Math.Max(deciTrading - deciStrike, 0);
                    }
                    else if (CallPut.ToLower() == "p")
                    {
                        RealValue = Math.Max(deciStrike - deciTrading, 0);
                    }
                }
                CalcMarketValue();
            }
        }

        /// <summary>
        /// A display-only trade price kept apart from TradingPrice, so changing it triggers none of
        /// TradingPrice's recalculations.
        /// </summary>
        public string ShowTradingPrice
        {
            get
            {
                return _ShowTradingPrice;
            }
            set
            {
                if (_ShowTradingPrice == value)
                    return;
                _ShowTradingPrice = value;
                Notify("ShowTradingPrice");
                Notify("Sort_ShowTradingPrice");

            }
        }

        public string TradingPriceChange
        {
            get
            {
                return _TradingPriceChange;
            }
            set
            {
                if (_TradingPriceChange == value)
                    return;
                _TradingPriceChange = value;
                Notify("TradingPriceChange");
            }
        }


        /// <summary>
        /// Parses ShowTradingPrice directly. decimal.TryParse returns false for null or "", so a
        /// missing price sorts as 0.
        /// </summary>
        public decimal Sort_ShowTradingPrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(ShowTradingPrice, out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Parses the raw TradingPrice; null or unparsable text sorts as 0.
        /// </summary>
        public decimal Sort_TradingPrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(TradingPrice, out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// The limit and reference prices are stored as text. The Theory setter reads all three
        /// when it computes its colour, but changing them does not recompute ColorTheory.
        /// </summary>
        public string UpperLimitPrice
        {
            get
            {
                return _UpperLimitPrice;
            }
            set
            {
                if (_UpperLimitPrice == value)
                    return;
                _UpperLimitPrice = value;
                Notify("UpperLimitPrice");
                Notify("Sort_UpperLimitPrice");
            }
        }

        public decimal Sort_UpperLimitPrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(UpperLimitPrice == null ? "" : UpperLimitPrice.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string LowerLimitPrice
        {
            get
            {
                return _LowerLimitPrice;
            }
            set
            {
                if (_LowerLimitPrice == value)
                    return;
                _LowerLimitPrice = value;
                Notify("LowerLimitPrice");
                Notify("Sort_LowerLimitPrice");
            }
        }

        public decimal Sort_LowerLimitPrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(LowerLimitPrice == null ? "" : LowerLimitPrice.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string Change
        {
            get
            {
                return _Change;
            }
            set
            {
                if (_Change == value)
                    return;
                _Change = value;
                Notify("Change");
                Notify("Sort_Change");
            }
        }

        public decimal Sort_Change
        {
            get
            {
                decimal deci = 0;
                // The up and down arrows, and any percent sign, are stripped so the sort key
                // parses as a number.
                decimal.TryParse(Change == null ? "" : Change.Replace("%", "").Replace("▼", "").Replace("▲", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string ChangePercent
        {
            get
            {
                return _ChangePercent;
            }
            set
            {
                if (_ChangePercent == value)
                    return;
                _ChangePercent = value;
                Notify("ChangePercent");
            }
        }

        /// <summary>
        /// The colour code is 1 for positive and 2 for negative. A missing value resets it to 0,
        /// while an exact 0 leaves the previous code in place.
        /// </summary>
        public decimal MarketValue
        {
            get
            {
                return _MarketValue;
            }
            set
            {
                if (_MarketValue == value)
                    return;
                _MarketValue = value;

                if (_MarketValue == Int64.MinValue)
                {
                    ColorValue = 0;
                }
                else if (_MarketValue > 0)
                {
                    ColorValue = 1;
                }
                else if (_MarketValue < 0)
                {
                    ColorValue = 2;
                }

                Notify("MarketValue");
                Notify("MarketValueString");
                Notify("Sort_MarketValue");
            }
        }

        public string MarketValueString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_MarketValue);
            }
        }

        public decimal Sort_MarketValue
        {
            get
            {
                decimal ret = this.MarketValue;
                return ret;
            }
            set
            {

            }
        }

        /// <summary>
        /// Also raises Liquidation, because that getter returns Bid for a flat or net-short row.
        /// </summary>
        public string Bid
        {
            get
            {
                return _Bid;
            }
            set
            {
                if (_Bid == value)
                    return;
                _Bid = value;
                Notify("Bid");
                Notify("Sort_Bid");


                Notify("Liquidation");
            }
        }

        public decimal Sort_Bid
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(Bid == null ? "" : Bid.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Also raises Liquidation, because that getter returns Ask for a net-long row.
        /// </summary>
        public string Ask
        {
            get
            {
                return _Ask;
            }
            set
            {
                if (_Ask == value)
                    return;
                _Ask = value;
                Notify("Ask");
                Notify("Sort_Ask");


                Notify("Liquidation");
            }
        }

        public decimal Sort_Ask
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(Ask == null ? "" : Ask.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string Mid
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }

                // The mid price shows only when bid, ask and mid all exist. Otherwise "-" is shown
                // and its colour resets.
                if (Bid != null && Ask != null && _Mid != null)
                {
                    return _Mid;
                }

                ColorMid = 0;
                return "-";
            }
            set
            {
                if (_Mid == value)
                    return;
                _Mid = value;
                Notify("Mid");
                Notify("Sort_Mid");
            }
        }

        public string Theory
        {
            get
            {
                return _Theory;
            }
            set
            {
                if (_Theory == value)
                    return;
                _Theory = value;

                // The colour is set only when every reference price is known; Common.getColorType
                // compares the theoretical price against the reference price and the price limits.
                if (_Theory != null && ReferencePrice != null && UpperLimitPrice != null && LowerLimitPrice != null)
                {
                    // Each price string is converted to the instrument's integer trade units by
                    // Util.ConvertToTrade before the comparison, so the four values are compared
                    // on the same scale.
                    Int64 vol = Util.ConvertToTrade(Symbol, _Theory);
                    Int64 pre = Util.ConvertToTrade(Symbol, ReferencePrice);
                    Int64 upper = Util.ConvertToTrade(Symbol, UpperLimitPrice);
                    Int64 lower = Util.ConvertToTrade(Symbol, LowerLimitPrice);
                    ColorTheory = Common.getColorType(1, vol, pre, upper, lower);
                }
                Notify("Theory");
                Notify("Sort_Theory");
            }
        }

        public decimal Sort_Theory
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(Theory == null ? "" : Theory.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// The price to close at: the ask for a net long, otherwise the bid. This matches the
        /// ColorLiquidation rule.
        /// </summary>
        public string Liquidation
        {
            get
            {
                if (SumLongQty > SumShortQty)
                {
                    return Ask;
                }
                return Bid;
            }
            set
            {

                if (_Liquidation == value)
                    return;
                _Liquidation = value;
                Notify("Liquidation");
                Notify("Sort_Liquidation");
            }
        }

        /// <summary>
        /// Written by the TradingPrice setter. It has no sentinel initializer, so it starts at 0,
        /// not at "-".
        /// </summary>
        public decimal RealValue
        {
            get
            {
                return _RealValue;
            }
            set
            {
                if (_RealValue == value)
                    return;
                _RealValue = value;
                Notify("RealValueString");
                Notify("Sort_RealValue");
            }
        }

        public string RealValueString
        {
            get
            {
                return DecimalConverttoString(_RealValue);
            }
        }

        public decimal Sort_RealValue
        {
            get
            {
                decimal ret = this._RealValue;
                return ret;
            }
            set
            {

            }
        }

        /// <summary>
        /// UsedMargin, SplitMargin and FrozenMargin each pair a raw decimal with a display string
        /// that is blank on summary rows and with a raw sort key. Summary rows carry totals in
        /// Sum_UsedMargin and Sum_SplitMargin instead.
        /// </summary>
        public decimal UsedMargin
        {
            get
            {
                return _UsedMargin;
            }
            set
            {
                if (_UsedMargin == value)
                    return;
                _UsedMargin = value;
                Notify("UsedMarginString");
                Notify("Sort_UsedMargin");
            }
        }

        public string UsedMarginString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_UsedMargin);
            }
        }

        public decimal Sort_UsedMargin
        {
            get
            {
                decimal ret = this.UsedMargin;
                return ret;
            }
            set
            {

            }
        }

        public decimal SplitMargin
        {
            get
            {
                return _SplitMargin;
            }
            set
            {
                if (_SplitMargin == value)
                    return;
                _SplitMargin = value;
                Notify("SplitMarginString");
                Notify("Sort_SplitMargin");
            }
        }

        public string SplitMarginString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_SplitMargin);
            }
        }

        public decimal Sort_SplitMargin
        {
            get
            {
                decimal ret = this.SplitMargin;
                return ret;
            }
            set
            {

            }
        }

        public decimal FrozenMargin
        {
            get
            {
                return _FrozenMargin;
            }
            set
            {
                if (_FrozenMargin == value)
                    return;
                _FrozenMargin = value;
                Notify("FrozenMarginString");
                Notify("Sort_FrozenMargin");
            }
        }

        public string FrozenMarginString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_FrozenMargin);
            }
        }

        public decimal Sort_FrozenMargin
        {
            get
            {
                decimal ret = this.FrozenMargin;
                return ret;
            }
            set
            {

            }
        }

        /// <summary>
        /// Rebuilds NetPL the same way the DayPL setter does. For example, with a day P&amp;L of
        /// 1,200, a commission of 35 gives NetPL 1,165. Setting the commission to Int64.MinValue
        /// makes NetPL equal to the day P&amp;L.
        /// </summary>
        public decimal Commission
        {
            get
            {
                return _Commission;
            }
            set
            {
                if (_Commission == value)
                    return;
                _Commission = value;
                Notify("CommissionString");
                Notify("Sort_Commission");

                Decimal cm = this.Commission == Int64.MinValue ? 0 : this.Commission;
                Decimal dpl = _DayPL == Int64.MinValue ? 0 : _DayPL;
                NetPL = dpl - cm;
            }
        }

        public string CommissionString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_Commission);
            }
        }

        public decimal Sort_Commission
        {
            get
            {
                decimal ret = this.Commission;
                return ret;
            }
            set
            {

            }
        }

        /// <summary>
        /// Written by CalcExerciseValue whenever SumLongQty, StrikePrice or FutureTradingPrice
        /// changes. No sentinel is used, so a row that never computes it shows zero.
        /// </summary>
        public decimal ExerciseValue
        {
            get
            {
                return _ExerciseValue;
            }
            set
            {
                if (_ExerciseValue == value)
                    return;
                _ExerciseValue = value;
                Notify("ExerciseValue");
                Notify("ExerciseValueString");
            }
        }

        public string ExerciseValueString
        {
            get
            {
                return DecimalConverttoString(_ExerciseValue);
            }
        }

        /// <summary>
        /// Set to "" by the constructor. The underlying's prices are held separately, in
        /// FutureTradingPrice and the two future settlement prices.
        /// </summary>
        public string Future
        {
            get
            {
                return _Future;
            }
            set
            {
                if (_Future == value)
                    return;
                _Future = value;
                Notify("Future");
            }
        }

        public string FutureName
        {
            get
            {
                return _FutureName;
            }
            set
            {
                if (_FutureName == value)
                    return;
                _FutureName = value;
                Notify("FutureName");
            }
        }

        /// <summary>
        /// Reruns the exercise buttons, the in/out value and the exercise value, in that order; the
        /// three do not depend on each other. The button and in/out rules prefer the settlement
        /// price, so a new trade price changes them only while the settlement price is missing or
        /// not positive. ExerciseValue always uses the trade price.
        /// </summary>
        public string FutureTradingPrice
        {
            get
            {
                return _FutureTradingPrice;
            }
            set
            {
                if (_FutureTradingPrice == value)
                    return;
                _FutureTradingPrice = value;
                Notify("FutureTradingPrice");
                Notify("Sort_FutureTradingPrice");

                UpdateExerciseVisibility();
                UpdateInOutValue();
                CalcExerciseValue();
            }
        }

        public decimal Sort_FutureTradingPrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(FutureTradingPrice == null ? "" : FutureTradingPrice.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same arrow-stripping sort key as Change, so "▲12" sorts as 12.
        /// </summary>
        public string FutureChange
        {
            get
            {
                return _FutureChange;
            }
            set
            {
                if (_FutureChange == value)
                    return;
                _FutureChange = value;
                Notify("FutureChange");
                Notify("Sort_FutureChange");
            }
        }

        public decimal Sort_FutureChange
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(FutureChange == null ? "" : FutureChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string FutureChangePercent
        {
            get
            {
                return _FutureChangePercent;
            }
            set
            {
                if (_FutureChangePercent == value)
                    return;
                _FutureChangePercent = value;
                Notify("FutureChangePercent");
                Notify("Sort_FutureChangePercent");
            }
        }

        public decimal Sort_FutureChangePercent
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(FutureChangePercent == null ? "" : FutureChangePercent.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reruns only the in/out value. The exercise buttons also read this price first, but they
        /// refresh only when the trade price, strike, expiry, quantities or long availability next
        /// change.
        /// </summary>
        public string FutureSettlementPrice
        {
            get
            {
                return _FutureSettlementPrice;
            }
            set
            {
                if (_FutureSettlementPrice == value)
                    return;
                _FutureSettlementPrice = value;
                Notify("FutureSettlementPrice");
                UpdateInOutValue();
            }
        }

        /// <summary>
        /// Last fallback for the underlying price. Like the settlement price, it reruns only the
        /// in/out value.
        /// </summary>
        public string FuturePrevSettlementPrice
        {
            get
            {
                return _FuturePrevSettlementPrice;
            }
            set
            {
                if (_FuturePrevSettlementPrice == value)
                    return;
                _FuturePrevSettlementPrice = value;
                Notify("FuturePrevSettlementPrice");
                UpdateInOutValue();
            }
        }

        public string ReferencePrice
        {
            get
            {
                return _ReferencePrice;
            }
            set
            {
                if (_ReferencePrice == value)
                    return;
                _ReferencePrice = value;
                Notify("ReferencePrice");
                Notify("Sort_ReferencePrice");

            }
        }

        public decimal Sort_ReferencePrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(ReferencePrice == null ? "" : ReferencePrice.Replace("%", ""), out deci);
                return deci;
            }
            set
            {

            }
        }

        /// <summary>
        /// The option's own previous settlement, separate from FuturePrevSettlementPrice. Changing
        /// it runs CalcMarketValue.
        /// </summary>
        public string PrevSettlementPrice
        {
            get
            {
                return _PrevSettlementPrice;
            }
            set
            {
                if (_PrevSettlementPrice == value)
                    return;
                _PrevSettlementPrice = value;
                Notify("PrevSettlementPrice");
                Notify("Sort_PrevSettlementPrice");

                CalcMarketValue();
            }
        }

        public decimal Sort_PrevSettlementPrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(PrevSettlementPrice == null ? "" : PrevSettlementPrice.Replace("%", ""), out deci);
                return deci;
            }
            set
            {

            }
        }

        /// <summary>
        /// The option's own settlement price. Unlike FutureSettlementPrice, it triggers no
        /// recalculation.
        /// </summary>
        public string SettlementPrice
        {
            get
            {
                return _SettlementPrice;
            }
            set
            {
                if (_SettlementPrice == value)
                    return;
                _SettlementPrice = value;
                Notify("SettlementPrice");
                Notify("Sort_SettlementPrice");
            }
        }

        public decimal Sort_SettlementPrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(SettlementPrice == null ? "" : SettlementPrice.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string SettlementPriceChange
        {
            get
            {
                return _SettlementPriceChange;
            }
            set
            {
                if (_SettlementPriceChange == value)
                    return;
                _SettlementPriceChange = value;
                Notify("SettlementPriceChange");
                Notify("Sort_SettlementPriceChange");
            }
        }


        public decimal Sort_SettlementPriceChange
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(SettlementPriceChange == null ? "" : SettlementPriceChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string SettlementPriceChangePercent
        {
            get
            {
                return _SettlementPriceChangePercent;
            }
            set
            {
                if (_SettlementPriceChangePercent == value)
                    return;
                _SettlementPriceChangePercent = value;
                Notify("SettlementPriceChangePercent");
                Notify("Sort_SettlementPriceChangePercent");
            }
        }


        public decimal Sort_SettlementPriceChangePercent
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(SettlementPriceChangePercent == null ? "" : SettlementPriceChangePercent.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        //成交均價
        public long OpenPrice
        {
            get
            {
                return _OpenPrice;
            }
            set
            {
                if (_OpenPrice == value)
                    return;
                _OpenPrice = value;
                Notify("OpenPrice");
                Notify("OpenPriceString");
            }
        }

        /// <summary>
        /// Same tick-size digit rule as AvgPriceString, applied to OpenPrice. The instrument record
        /// is fetched on each read.
        /// </summary>
        public string OpenPriceString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                string ret = "";
                string symbol = Symbol;
                var objInstrument = Util.GetInstrumentInfo(symbol);
                int shortlength = -1;
                decimal deci_ticksize;
                if (decimal.TryParse(objInstrument.TickSize, out deci_ticksize))
                {
                    string ticksize = deci_ticksize.ToString();
                    if (ticksize.IndexOf('.') > 0)
                    {
                        shortlength = ticksize.Length - ticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        shortlength = 0;
                    }

                    ret = OpenPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(symbol, OpenPrice, true, shortlength + Common.ShowDigitLength);
                }
                else
                {
                    ret = OpenPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, OpenPrice);
                }
                return ret;
            }
            set
            {

            }
        }

        public long ShortOpenPrice
        {
            get
            {
                return _ShortOpenPrice;
            }
            set
            {
                if (_ShortOpenPrice == value)
                    return;
                _ShortOpenPrice = value;
                Notify("ShortOpenPrice");
                Notify("ShortOpenPriceString");
            }
        }

        /// <summary>
        /// Same formatting rule for the short-side open price. An unset value is 0, not the
        /// sentinel, so it is formatted as a price of 0 rather than shown as "-".
        /// </summary>
        public string ShortOpenPriceString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                string ret = "";
                string symbol = Symbol;
                var objInstrument = Util.GetInstrumentInfo(symbol);
                int shortlength = -1;
                decimal deci_ticksize;
                if (decimal.TryParse(objInstrument.TickSize, out deci_ticksize))
                {
                    string ticksize = deci_ticksize.ToString();
                    if (ticksize.IndexOf('.') > 0)
                    {
                        shortlength = ticksize.Length - ticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        shortlength = 0;
                    }
                    ret = ShortOpenPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(symbol, ShortOpenPrice, true, shortlength + Common.ShowDigitLength);
                }
                else
                {
                    ret = ShortOpenPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, ShortOpenPrice);
                }

                return ret;
            }
            set
            {

            }
        }

        public long LongOpenPrice
        {
            get
            {
                return _LongOpenPrice;
            }
            set
            {
                if (_LongOpenPrice == value)
                    return;
                _LongOpenPrice = value;
                Notify("LongOpenPrice");
                Notify("LongOpenPriceString");
            }
        }

        /// <summary>
        /// Same formatting rule for the long-side open price, with the same starting value of 0.
        /// </summary>
        public string LongOpenPriceString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                string ret = "";
                string symbol = Symbol;
                var objInstrument = Util.GetInstrumentInfo(symbol);
                int shortlength = -1;
                decimal deci_ticksize;
                if (decimal.TryParse(objInstrument.TickSize, out deci_ticksize))
                {
                    string ticksize = deci_ticksize.ToString();
                    if (ticksize.IndexOf('.') > 0)
                    {
                        shortlength = ticksize.Length - ticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        shortlength = 0;
                    }
                    ret = LongOpenPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(symbol, LongOpenPrice, true, shortlength + Common.ShowDigitLength);
                }
                else
                {
                    ret = LongOpenPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, LongOpenPrice);
                }

                return ret;
            }
            set
            {
            }
        }

        /// <summary>
        /// Notional input to CalcPositionLeverageRatio. The setter raises only the string name, and
        /// the string is not blanked on summary rows.
        /// </summary>
        public decimal AbsMarketValue
        {
            get
            {
                return _AbsMarketValue;
            }
            set
            {
                if (_AbsMarketValue == value)
                    return;
                _AbsMarketValue = value;

                Notify("AbsMarketValueString");
            }
        }

        public string AbsMarketValueString
        {
            get
            {
                return DecimalConverttoString(_AbsMarketValue);
            }
            set
            {

            }
        }

        /// <summary>
        /// Nothing in this class writes the long, short and net market value totals. They start
        /// missing and show "-" until they are set, on both ordinary and summary rows.
        /// </summary>
        public decimal SumLongMarketValue
        {
            get
            {
                return _SumLongMarketValue;
            }
            set
            {
                if (_SumLongMarketValue == value)
                    return;
                _SumLongMarketValue = value;

                Notify("SumLongMarketValueString");
            }
        }

        public string SumLongMarketValueString
        {
            get
            {
                return DecimalConverttoString(_SumLongMarketValue);
            }
            set
            {

            }
        }

        public decimal SumShortMarketValue
        {
            get
            {
                return _SumShortMarketValue;
            }
            set
            {
                if (_SumShortMarketValue == value)
                    return;
                _SumShortMarketValue = value;

                Notify("SumShortMarketValueString");
            }
        }

        public string SumShortMarketValueString
        {
            get
            {
                return DecimalConverttoString(_SumShortMarketValue);
            }
            set
            {

            }
        }

        public decimal SumNetMarketValue
        {
            get
            {
                return _SumNetMarketValue;
            }
            set
            {
                if (_SumNetMarketValue == value)
                    return;
                _SumNetMarketValue = value;

                Notify("SumNetMarketValueString");
            }
        }

        public string SumNetMarketValueString
        {
            get
            {
                return DecimalConverttoString(_SumNetMarketValue);
            }
            set
            {

            }
        }

        decimal _PositionLeverageRatio = Int64.MinValue;
        public decimal PositionLeverageRatio
        {
            get
            {
                return _PositionLeverageRatio;
            }
            set
            {
                if (_PositionLeverageRatio == value)
                    return;
                _PositionLeverageRatio = value;

                Notify("PositionLeverageRatioString");
            }
        }

        /// <summary>
        /// Blank on summary rows and "-" while missing. Otherwise it uses the "N" format, which
        /// applies the culture's grouping and its default decimal count, typically two, so a ratio
        /// of 5 shows as "5.00".
        /// </summary>
        public string PositionLeverageRatioString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (_PositionLeverageRatio == Int64.MinValue)
                {
                    return "-";
                }
                return _PositionLeverageRatio.ToString("N");
            }
            set
            {

            }
        }

        /// <summary>
        /// Colour codes are plain integers. Within this class the codes written are 0 for none or
        /// zero, 1 for positive and 2 for negative, plus 3 or 4 for the side colour. This one and
        /// several others, such as ColorTrade2, ColorUpper and ColorChange, are never written here.
        /// </summary>
        public int ColorTrade
        {
            get
            {
                return _ColorTrade;
            }
            set
            {
                if (_ColorTrade == value)
                    return;
                _ColorTrade = value;
                Notify("ColorTrade");
            }
        }

        public int ColorTrade2
        {
            get
            {
                return _ColorTrade2;
            }
            set
            {
                if (_ColorTrade2 == value)
                    return;
                _ColorTrade2 = value;
                Notify("ColorTrade2");
            }
        }

        public int ColorUpper
        {
            get
            {
                return _ColorUpper;
            }
            set
            {
                if (_ColorUpper == value)
                    return;
                _ColorUpper = value;
                Notify("ColorUpper");
            }
        }

        public int ColorLower
        {
            get
            {
                return _ColorLower;
            }
            set
            {
                if (_ColorLower == value)
                    return;
                _ColorLower = value;
                Notify("ColorLower");
            }
        }

        public int ColorChange
        {
            get
            {
                return _ColorChange;
            }
            set
            {
                if (_ColorChange == value)
                    return;
                _ColorChange = value;
                Notify("ColorChange");
            }
        }

        public int ColorValue
        {
            get
            {
                return _ColorValue;
            }
            set
            {
                if (_ColorValue == value)
                    return;
                _ColorValue = value;
                Notify("ColorValue");
            }
        }

        public int ColorOpenPL
        {
            get
            {
                return _ColorOpenPL;
            }
            set
            {
                if (_ColorOpenPL == value)
                    return;
                _ColorOpenPL = value;
                Notify("ColorOpenPL");
            }
        }

        public int ColorDayPL
        {
            get
            {
                return _ColorDayPL;
            }
            set
            {
                if (_ColorDayPL == value)
                    return;
                _ColorDayPL = value;
                Notify("ColorDayPL");
            }
        }

        public int ColorNetPL
        {
            get
            {
                return _ColorNetPL;
            }
            set
            {
                if (_ColorNetPL == value)
                    return;
                _ColorNetPL = value;
                Notify("ColorNetPL");
            }
        }

        public int ColorPositionCost
        {
            get
            {
                return _ColorPositionCost;
            }
            set
            {
                if (_ColorPositionCost == value)
                    return;
                _ColorPositionCost = value;
                Notify("ColorPositionCost");
            }
        }

        public int ColorOpenCost
        {
            get
            {
                return _ColorOpenCost;
            }
            set
            {
                if (_ColorOpenCost == value)
                    return;
                _ColorOpenCost = value;
                Notify("ColorOpenCost");
            }
        }

        public int ColorSide
        {
            get
            {
                return _ColorSide;
            }
            set
            {
                if (_ColorSide == value)
                    return;
                _ColorSide = value;
                Notify("ColorSide");
            }
        }

        public int ColorQty
        {
            get
            {
                return _ColorQty;
            }
            set
            {
                if (_ColorQty == value)
                    return;
                _ColorQty = value;
                Notify("ColorQty");
            }
        }

        public int ColorTheory
        {
            get
            {
                return _ColorTheory;
            }
            set
            {
                if (_ColorTheory == value)
                    return;
                _ColorTheory = value;
                Notify("ColorTheory");
            }
        }

        public int ColorMid
        {
            get
            {
                return _ColorMid;
            }
            set
            {
                if (_ColorMid == value)
                    return;
                _ColorMid = value;
                Notify("ColorMid");
            }
        }

        /// <summary>
        /// Also raises ColorLiquidation, which returns ColorBid for flat or net-short rows.
        /// </summary>
        public int ColorBid
        {
            get
            {
                return _ColorBid;
            }
            set
            {
                if (_ColorBid == value)
                    return;
                _ColorBid = value;
                Notify("ColorBid");
                Notify("ColorLiquidation");
            }
        }

        /// <summary>
        /// Also raises ColorLiquidation, which returns ColorAsk for net-long rows.
        /// </summary>
        public int ColorAsk
        {
            get
            {
                return _ColorAsk;
            }
            set
            {
                if (_ColorAsk == value)
                    return;
                _ColorAsk = value;
                Notify("ColorAsk");
                Notify("ColorLiquidation");
            }
        }

        /// <summary>
        /// Mirrors the Liquidation choice. With 3 long and 3 short the row is not net long, so the
        /// bid colour is used.
        /// </summary>
        public int ColorLiquidation
        {
            get
            {
                if (SumLongQty > SumShortQty)
                {
                    return ColorAsk;
                }
                return ColorBid;
            }
            set
            {

            }
        }

        public int ColorAvgPrice
        {
            get
            {
                return _ColorAvgPrice;
            }
            set
            {
                if (_ColorAvgPrice == value)
                    return;
                _ColorAvgPrice = value;
                Notify("ColorAvgPrice");
            }
        }

        public int ColorSettlementPrice
        {
            get
            {
                return _ColorSettlementPrice;
            }
            set
            {
                if (_ColorSettlementPrice == value)
                    return;
                _ColorSettlementPrice = value;
                Notify("ColorSettlementPrice");
            }
        }

        public int ColorFuture
        {
            get
            {
                return _ColorFuture;
            }
            set
            {
                if (_ColorFuture == value)
                    return;
                _ColorFuture = value;
                Notify("ColorFuture");
            }
        }

        public int ColorTodayProfit
        {
            get
            {
                return _ColorTodayProfit;
            }
            set
            {
                if (_ColorTodayProfit == value)
                    return;
                _ColorTodayProfit = value;
                Notify("ColorTodayProfit");
            }
        }

        public int ColorTdBSPnL
        {
            get
            {
                return _ColorTdBSPnL;
            }
            set
            {
                if (_ColorTdBSPnL == value)
                    return;
                _ColorTdBSPnL = value;
                Notify("ColorTdBSPnL");
            }
        }

        /// <summary>
        /// The analysis flags only store and notify; the constructor starts both as false.
        /// </summary>
        public bool IsAnalysis
        {
            get
            {
                return _IsAnalysis;
            }
            set
            {
                if (_IsAnalysis == value)
                    return;
                _IsAnalysis = value;
                Notify("IsAnalysis");
            }
        }

        public bool EnableAnalysis
        {
            get
            {
                return _EnableAnalysis;
            }
            set
            {
                if (_EnableAnalysis == value)
                    return;
                _EnableAnalysis = value;
                Notify("EnableAnalysis");
            }
        }

        public bool IsFilter
        {
            get
            {
                return _IsFilter;
            }
            set
            {
                if (_IsFilter == value)
                    return;
                _IsFilter = value;
                Notify("IsFilter");

                // The filter membership lives in a shared list that is kept free of duplicates.
                // The order manager is told to re-filter after every change.
                if (_IsFilter == true)
                {
                    if (!Common.list_filter_position_symbol.Contains(Symbol))
                    {
                        Common.list_filter_position_symbol.Add(Symbol);
                    }
                }
                else
                {
                    if (Common.list_filter_position_symbol.Contains(Symbol))
                    {
                        Common.list_filter_position_symbol.Remove(Symbol);
                    }
                }
                Func.SendMessage(this, Define.MessageType.COMMAND, null, "OrderManager_FilterPositionSymbol");
            }
        }

        //CallPut
        public string CallPut
        {
            get
            {
                return _CallPut;
            }
            set
            {
                if (_CallPut == value)
                    return;
                _CallPut = value;
                Notify("CallPut");
            }
        }

        //EndDate
        public string EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                if (_EndDate == value)
                    return;
                _EndDate = value;
                Notify("EndDate");
                Notify("EndDateString");
                Notify("LeftDayString2");

                UpdateExerciseVisibility();
            }
        }

        /// <summary>
        /// Expects an eight-character yyyyMMdd value and inserts a slash after the year and after
        /// the month. A null or shorter value gives "", and only the first eight characters are
        /// read.
        /// </summary>
        public string EndDateString
        {
            get
            {
                string enddate = "";
                if (!String.IsNullOrEmpty(EndDate) && EndDate.Length >= 8)
                {
                    enddate = EndDate.Substring(0, 4) + "/" + EndDate.Substring(4, 2) + "/" + EndDate.Substring(6, 2);
                }
                return enddate;
            }
            set
            {

            }
        }
        public string HV20
        {
            get
            {
                return _HV20;
            }
            set
            {
                if (_HV20 == value)
                    return;
                _HV20 = value;
                Notify("HV20");
            }
        }

        /// <summary>
        /// Blank on summary rows. BIV, SIV, PIV and HV20 are shown on every row.
        /// </summary>
        public string IV
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _IV;
            }
            set
            {
                if (_IV == value)
                    return;
                _IV = value;
                Notify("IV");
                Notify("Sort_IV");
            }
        }


        /// <summary>
        /// Strips "%" so that a value such as "23.5%" sorts as 23.5.
        /// </summary>
        public decimal Sort_IV
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(IV == null ? "" : IV.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }


        public string BIV
        {
            get
            {
                return _BIV;
            }
            set
            {
                if (_BIV == value)
                    return;
                _BIV = value;
                Notify("BIV");
            }
        }

        public string SIV
        {
            get
            {
                return _SIV;
            }
            set
            {
                if (_SIV == value)
                    return;
                _SIV = value;
                Notify("SIV");
            }
        }

        public string PIV
        {
            get
            {
                return _PIV;
            }
            set
            {
                if (_PIV == value)
                    return;
                _PIV = value;
                Notify("PIV");
            }
        }

        public Int64 DeltaLong
        {
            get
            {
                return _DeltaLong;
            }
            set
            {
                if (_DeltaLong == value)
                    return;
                _DeltaLong = value;
                Notify("DeltaLong");
            }
        }

        public Int64 GammaLong
        {
            get
            {
                return _GammaLong;
            }
            set
            {
                if (_GammaLong == value)
                    return;
                _GammaLong = value;
                Notify("GammaLong");
            }
        }

        public Int64 ThetaLong
        {
            get
            {
                return _ThetaLong;
            }
            set
            {
                if (_ThetaLong == value)
                    return;
                _ThetaLong = value;
                Notify("ThetaLong");
            }
        }

        public Int64 VegaLong
        {
            get
            {
                return _VegaLong;
            }
            set
            {
                if (_VegaLong == value)
                    return;
                _VegaLong = value;
                Notify("VegaLong");
            }
        }

        /// <summary>
        /// Also raises DeltaAbs and the position delta, because both parse this string.
        /// </summary>
        public string Delta
        {
            get
            {
                return _Delta;
            }
            set
            {
                if (_Delta == value)
                    return;
                _Delta = value;
                Notify("Delta");
                Notify("Sort_Delta");


                Notify("DeltaAbs");
                Notify("Sort_DeltaAbs");

                Notify("QtyDelta");
                Notify("Sort_QtyDelta");
            }
        }

        public decimal Sort_Delta
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(Delta == null ? "" : Delta.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }


        public string Gamma
        {
            get
            {
                return _Gamma;
            }
            set
            {
                if (_Gamma == value)
                    return;
                _Gamma = value;
                Notify("Gamma");
                Notify("Sort_Gamma");

                Notify("QtyGamma");
                Notify("Sort_QtyGamma");
                
            }
        }

        public decimal Sort_Gamma
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(Gamma == null ? "" : Gamma.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }


        public string Theta
        {
            get
            {
                return _Theta;
            }
            set
            {
                if (_Theta == value)
                    return;
                _Theta = value;
                Notify("Theta");
                Notify("Sort_Theta");
                Notify("QtyTheta");
                Notify("Sort_QtyTheta");
            }
        }

        public decimal Sort_Theta
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(Theta == null ? "" : Theta.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string Vega
        {
            get
            {
                return _Vega;
            }
            set
            {
                if (_Vega == value)
                    return;
                _Vega = value;
                Notify("Vega");
                Notify("Sort_Vega");
                Notify("QtyVega");
                Notify("Sort_QtyVega");
            }
        }

        public decimal Sort_Vega
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(Vega == null ? "" : Vega.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        public string QtyDelta
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                // The position greek is the per-unit greek times the signed quantity. For example,
                // a delta of 0.5 on 3 short gives -1.5. Futures and stocks show the signed
                // quantity alone, since their delta is 1.
                if (DeltaLong == Int64.MinValue)
                {
                    return "-";
                }
                int tmpqty = this.Qty;
                if (SumShortQty > SumLongQty)
                {
                    tmpqty = -tmpqty;
                }
                decimal deci = 0;
                decimal.TryParse(this.Delta, out deci);
                // The precision comes from Common.frac_Delta. With a value of 4 the format becomes
                // "{0:F4}", so a delta of 0.5 on 3 short prints "-1.5000".
                string ret = string.Format("{0:F" + Common.frac_Delta + "}", (deci * (decimal)tmpqty));
                if (Symbol.StartsWith("TC.F.") || Symbol.StartsWith("TC.S."))
                {
                    var tmptmpqty = tmpqty;
                    ret = tmptmpqty.ToString();
                }
                return ret;
            }
            set
            {
            }
        }

        decimal _PosDelta = Int64.MinValue;
        public decimal PosDelta
        {
            get
            {
                return _PosDelta;
            }
            set
            {
                if (_PosDelta == value)
                    return;
                _PosDelta = value;

                Notify("PosDelta");
                Notify("PosDeltaString");

            }
        }

        /// <summary>
        /// Formats with plain ToString, so unlike the money strings it has no thousands separators
        /// and keeps the decimal's own scale.
        /// </summary>
        public string PosDeltaString
        {
            get
            {
                if (_PosDelta == Int64.MinValue)
                {
                    return "-";
                }
                return _PosDelta.ToString();
            }
            set
            {

            }
        }

        public decimal Sort_QtyDelta
        {
            get
            {
                decimal deci = 0;
                // Parses QtyDelta, the position-level delta. The null check is on Delta, the
                // per-unit value.
                decimal.TryParse(Delta == null ? "" : QtyDelta.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same rule as QtyDelta, without the futures and stock override. For example, a gamma of
        /// 0.02 on 10 held, with short outweighing long, gives -0.2, printed with Common.frac_Gamma
        /// decimals.
        /// </summary>
        public string QtyGamma
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (GammaLong == Int64.MinValue)
                {
                    return "-";
                }
                int tmpqty = this.Qty;
                if (SumShortQty > SumLongQty)
                {
                    tmpqty = -tmpqty;
                }
                decimal deci = 0;
                decimal.TryParse(this.Gamma, out deci);
                string ret = string.Format("{0:F" + Common.frac_Gamma + "}", (deci * (decimal)tmpqty));
                return ret;
            }
            set
            {
            }
        }

        public decimal Sort_QtyGamma
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(QtyGamma == null ? "" : QtyGamma.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same signed-quantity rule with theta and Common.frac_Theta digits. A theta string that
        /// does not parse counts as 0 and prints as zero while ThetaLong is set.
        /// </summary>
        public string QtyTheta
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (ThetaLong == Int64.MinValue)
                {
                    return "-";
                }
                int tmpqty = this.Qty;
                if (SumShortQty > SumLongQty)
                {
                    tmpqty = -tmpqty;
                }
                decimal deci = 0;
                decimal.TryParse(this.Theta, out deci);
                string ret = string.Format("{0:F" + Common.frac_Theta + "}", (deci * (decimal)tmpqty));
                return ret;
            }
            set
            {
            }
        }

        public decimal Sort_QtyTheta
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(QtyTheta == null ? "" : QtyTheta.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same signed-quantity rule with vega and Common.frac_Vega digits.
        /// </summary>
        public string QtyVega
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (VegaLong == Int64.MinValue)
                {
                    return "-";
                }
                int tmpqty = this.Qty;
                if (SumShortQty > SumLongQty)
                {
                    tmpqty = -tmpqty;
                }
                decimal deci = 0;
                decimal.TryParse(this.Vega, out deci);
                string ret = string.Format("{0:F" + Common.frac_Vega + "}", (deci * (decimal)tmpqty));
                return ret;
            }
            set
            {
            }
        }

        public decimal Sort_QtyVega
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(QtyVega == null ? "" : QtyVega.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// No sentinel check here. A Delta of "-" fails to parse and shows "0", and "-0.45" shows
        /// "0.45".
        /// </summary>
        public string DeltaAbs
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                decimal deci = 0;
                decimal.TryParse(this.Delta, out deci);
                
                return Math.Abs(deci).ToString();
            }
            set
            {
            }
        }

        public decimal Sort_DeltaAbs
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(DeltaAbs == null ? "" : DeltaAbs.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Blank on summary rows. Unlike the other greeks, Rho has no position-level variant here.
        /// </summary>
        public string Rho
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _Rho;
            }
            set
            {
                if (_Rho == value)
                    return;
                _Rho = value;
                Notify("Rho");
                Notify("Sort_Rho");
            }
        }

        public decimal Sort_Rho
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(Rho == null ? "" : Rho.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        //BidVolume
        public int BidVolume
        {
            get
            {
                return _BidVolume;
            }
            set
            {
                if (_BidVolume == value)
                    return;
                _BidVolume = value;
                Notify("BidVolume");
                Notify("BidVolumeString");
            }
        }

        /// <summary>
        /// Both volume strings are blank on summary rows and otherwise show the raw count.
        /// </summary>
        public string BidVolumeString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _BidVolume.ToString();
            }
            set
            {

            }
        }

        //AskVolume
        public int AskVolume
        {
            get
            {
                return _AskVolume;
            }
            set
            {
                if (_AskVolume == value)
                    return;
                _AskVolume = value;
                Notify("AskVolume");
                Notify("AskVolumeString");
            }
        }

        public string AskVolumeString
        {

            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _AskVolume.ToString();
            }
            set
            {

            }
        }

        //StrikePrice
        public string StrikePrice
        {
            get
            {
                return _StrikePrice;
            }
            set
            {
                if (_StrikePrice == value)
                    return;
                _StrikePrice = value;
                Notify("StrikePrice");
                Notify("Sort_StrikePrice");

                UpdateExerciseVisibility();
                UpdateInOutValue();
                CalcExerciseValue();
            }
        }

        public decimal Sort_StrikePrice
        {
            get
            {
                decimal deci = 0;
                decimal.TryParse(StrikePrice == null ? "" : StrikePrice.Replace("%", ""), out deci);
                return deci;
            }
            set
            {
            }
        }

        /// <summary>
        /// Filled by the constructor from the fifth dot field of the symbol when there is one;
        /// otherwise it stays "".
        /// </summary>
        public string Month
        {
            get
            {
                return _Month;
            }
            set
            {
                if (_Month == value)
                    return;
                _Month = value;
                Notify("Month");
            }
        }

        public string PLMark
        {
            get
            {
                return _PLMark;
            }
            set
            {
                if (_PLMark == value)
                    return;
                _PLMark = value;
                Notify("PLMark");
            }
        }

        public string PLTrading
        {
            get
            {
                return _PLTrading;
            }
            set
            {
                if (_PLTrading == value)
                    return;
                _PLTrading = value;
                Notify("PLTrading");
            }
        }

        public string MarksChg
        {
            get
            {
                return _MarksChg;
            }
            set
            {
                if (_MarksChg == value)
                    return;
                _MarksChg = value;
                Notify("MarksChg");
            }
        }

        public string MarksMargin
        {
            get
            {
                return _MarksMargin;
            }
            set
            {
                if (_MarksMargin == value)
                    return;
                _MarksMargin = value;
                Notify("MarksMargin");
            }
        }

        public string IVChg
        {
            get
            {
                return _IVChg;
            }
            set
            {
                if (_IVChg == value)
                    return;
                _IVChg = value;
                Notify("IVChg");
            }
        }

        public string SL
        {
            get
            {
                return _SL;
            }
            set
            {
                if (_SL == value)
                    return;
                _SL = value;
                Notify("SL");
            }
        }

        public string TP
        {
            get
            {
                return _TP;
            }
            set
            {
                if (_TP == value)
                    return;
                _TP = value;
                Notify("TP");
            }
        }

        public string CurrencyToClient
        {
            get
            {
                return _CurrencyToClient;
            }
            set
            {
                if (_CurrencyToClient == value)
                {
                    return;
                }
                _CurrencyToClient = value;
                Notify("CurrencyToClient");
            }
        }

        public bool IsExpand
        {
            get
            {
                return _IsExpand;
            }
            set
            {
                if (_IsExpand == value)
                    return;
                _IsExpand = value;
                Notify("IsExpand");
                // Expanding or collapsing a row changes which detail rows are shown, so the
                // manager re-applies its filter.
                Func.SendMessage(this, Define.MessageType.COMMAND, "", "OrderManager_SetFilter");
            }
        }

        /// <summary>
        /// Only stores and notifies. ExpanderVisibility is chosen from IsDetail in the constructor
        /// alone.
        /// </summary>
        public bool IsDetail
        {
            get
            {
                return _IsDetail;
            }
            set
            {
                if (_IsDetail == value)
                    return;
                _IsDetail = value;
                Notify("IsDetail");
            }
        }

        /// <summary>
        /// Only stores the number. Strategy, which was resolved from it in the constructor, is not
        /// looked up again.
        /// </summary>
        public string StrategyNo
        {
            get
            {
                return _StrategyNo;
            }
            set
            {
                if (_StrategyNo == value)
                    return;
                _StrategyNo = value;
                Notify("StrategyNo");
            }
        }

        public string Strategy
        {
            get
            {
                return _Strategy;
            }
            set
            {
                if (_Strategy == value)
                    return;
                _Strategy = value;
                Notify("Strategy");
            }
        }

        public int GroupQty
        {
            get
            {
                return _GroupQty;
            }
            set
            {
                if (_GroupQty == value)
                    return;
                _GroupQty = value;
                Notify("GroupQty");
            }
        }

        public string UID
        {
            get
            {
                return _UID;
            }
            set
            {
                if (_UID == value)
                    return;
                _UID = value;
                Notify("UID");
            }
        }

        public string GroupPrice
        {
            get
            {
                return _GroupPrice;
            }
            set
            {
                if (_GroupPrice == value)
                    return;
                _GroupPrice = value;
                Notify("GroupPrice");
            }
        }

        public Visibility ExpanderVisibility
        {
            get
            {
                return _ExpanderVisibility;
            }
            set
            {
                if (_ExpanderVisibility == value)
                    return;
                _ExpanderVisibility = value;
                Notify("ExpanderVisibility");
            }
        }

        public Visibility ExerciseVisibility1
        {
            get
            {
                return _ExerciseVisibility1;
            }
            set
            {
                if (_ExerciseVisibility1 == value)
                    return;
                _ExerciseVisibility1 = value;
                Notify("ExerciseVisibility1");
            }
        }

        public Visibility ExerciseVisibility2
        {
            get
            {
                return _ExerciseVisibility2;
            }
            set
            {
                if (_ExerciseVisibility2 == value)
                    return;
                _ExerciseVisibility2 = value;
                Notify("ExerciseVisibility2");
            }
        }

        public Visibility ExerciseVisibility3
        {
            get
            {
                return _ExerciseVisibility3;
            }
            set
            {
                if (_ExerciseVisibility3 == value)
                    return;
                _ExerciseVisibility3 = value;
                Notify("ExerciseVisibility3");
            }
        }

        public Visibility ExerciseVisibility4
        {
            get
            {
                return _ExerciseVisibility4;
            }
            set
            {
                if (_ExerciseVisibility4 == value)
                    return;
                _ExerciseVisibility4 = value;
                Notify("ExerciseVisibility4");
            }
        }

        public Visibility TimeCloseVisibility
        {
            get
            {
                return _TimeCloseVisibility;
            }
            set
            {
                if (_TimeCloseVisibility == value)
                    return;
                _TimeCloseVisibility = value;
                Notify("TimeCloseVisibility");
            }
        }

        public string Security
        {
            get
            {
                return _Security;
            }
            set
            {
                if (_Security == value)
                    return;
                _Security = value;
                Notify("Security");
            }
        }

        public string SecurityName
        {
            get
            {
                return _SecurityName;
            }
            set
            {
                if (_SecurityName == value)
                    return;
                _SecurityName = value;
                Notify("SecurityName");
            }
        }

        /// <summary>
        /// Raises both days-left strings. A value of 0 appears both when the expiry is today and
        /// when no date was ever parsed.
        /// </summary>
        public int LeftDay
        {
            get
            {
                return _LeftDay;
            }
            set
            {
                if (_LeftDay == value)
                    return;
                _LeftDay = value;
                Notify("LeftDay");
                Notify("LeftDayString");
                Notify("LeftDayString2");
            }
        }

        /// <summary>
        /// Prefixes the localized label; with the fallback text, 5 becomes "Left Day: 5".
        /// </summary>
        public string LeftDayString
        {
            get
            {
                return Func.GetResource("PositionReport.k46", "Left Day: ").ToString() + _LeftDay;
            }
            set
            {

            }
        }

        /// <summary>
        /// Blank unless EndDateString can be built, which needs an EndDate of at least eight
        /// characters. Otherwise it is LeftDay as a number.
        /// </summary>
        public string LeftDayString2
        {
            get
            {
                if (string.IsNullOrEmpty(EndDateString))
                {
                    return "";
                }
                return LeftDay.ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Raises AvailableAmount, whose getter subtracts this value, and reruns the close-button
        /// rule.
        /// </summary>
        public int FrozenAmount
        {
            get
            {
                return _FrozenAmount;
            }
            set
            {
                if (_FrozenAmount == value)
                    return;
                _FrozenAmount = value;
                Notify("FrozenAmount");
                Notify("AvailableAmount");

                SetBtnEnable();
            }
        }

        public int AvailableAmount
        {
            get
            {
                // This is recomputed on every read. The magnitude is |Qty| - |Frozen|, and the
                // sign is negative when the position is net short. For example, Qty 5 with 2
                // frozen on a short position gives -3.
                _AvailableAmount = Math.Abs(Qty) - Math.Abs(_FrozenAmount);
                if (SumLongQty < SumShortQty)
                {
                    _AvailableAmount = -_AvailableAmount;
                }
                return _AvailableAmount;
            }
            set
            {

            }
        }

        public int LongFrozen
        {
            get
            {
                return _LongFrozen;
            }
            set
            {
                if (_LongFrozen == value)
                    return;
                _LongFrozen = value;
                Notify("LongFrozen");
                Notify("LongFrozenString");
            }
        }

        /// <summary>
        /// Frozen counts are shown raw and are blank on summary rows. The frozen amounts below use
        /// the money formatter instead.
        /// </summary>
        public string LongFrozenString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _LongFrozen.ToString();
            }
            set
            {

            }
        }

        public int ShortFrozen
        {
            get
            {
                return _ShortFrozen;
            }
            set
            {
                if (_ShortFrozen == value)
                    return;
                _ShortFrozen = value;
                Notify("ShortFrozen");
                Notify("ShortFrozenString");
            }
        }

        public string ShortFrozenString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _ShortFrozen.ToString();
            }
            set
            {

            }
        }

        public decimal LongFrozenAmount
        {
            get
            {
                return _LongFrozenAmount;
            }
            set
            {
                if (_LongFrozenAmount == value)
                    return;
                _LongFrozenAmount = value;
                Notify("LongFrozenAmountString");
            }
        }

        public string LongFrozenAmountString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_LongFrozenAmount);
            }
            set
            {

            }
        }

        public decimal ShortFrozenAmount
        {
            get
            {
                return _ShortFrozenAmount;
            }
            set
            {
                if (_ShortFrozenAmount == value)
                    return;
                _ShortFrozenAmount = value;
                Notify("ShortFrozenAmountString");
            }
        }

        public string ShortFrozenAmountString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_ShortFrozenAmount);
            }
            set
            {

            }
        }

        public int OpenVolume
        {
            get
            {
                return _OpenVolume;
            }
            set
            {
                if (_OpenVolume == value)
                    return;
                _OpenVolume = value;
                Notify("OpenVolume");
                Notify("OpenVolumeString");
            }
        }

        /// <summary>
        /// The open and close volume strings are getter-only and blank on summary rows, so the
        /// string indexer can read them but not write them.
        /// </summary>
        public string OpenVolumeString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _OpenVolume.ToString();
            }
        }

        public int CloseVolume
        {
            get
            {
                return _CloseVolume;
            }
            set
            {
                if (_CloseVolume == value)
                    return;
                _CloseVolume = value;
                Notify("CloseVolume");
                Notify("CloseVolumeString");
            }
        }

        public string CloseVolumeString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _CloseVolume.ToString();
            }
        }

        public decimal OpenAmount
        {
            get
            {
                return _OpenAmount;
            }
            set
            {
                if (_OpenAmount == value)
                    return;
                _OpenAmount = value;
                Notify("OpenAmountString");
            }
        }

        /// <summary>
        /// Money amounts here go through DecimalConverttoString. Int64.MinValue and Int32.MinValue
        /// show "-", and Common.isDecimal chooses between whole numbers and two decimals.
        /// </summary>
        public string OpenAmountString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_OpenAmount);

            }
        }

        public decimal CloseAmount
        {
            get
            {
                return _CloseAmount;
            }
            set
            {
                if (_CloseAmount == value)
                    return;
                _CloseAmount = value;
                Notify("CloseAmountString");
            }
        }

        public string CloseAmountString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_CloseAmount);

            }
        }

        /// <summary>
        /// Rebuilds OpenPLPercent by the same rule as the OpenPL setter. The open-cost colour
        /// follows the sign of PositionCost, not of this value, and is updated only when OpenPrice
        /// is not negative. A missing OpenPrice leaves the colour as it was, and so does a zero or
        /// missing position cost.
        /// </summary>
        public decimal OpenCost
        {
            get
            {
                return _OpenCost;
            }
            set
            {
                if (_OpenCost == value)
                    return;
                _OpenCost = value;

                // IL盈亏跌幅 = 盈亏 / 成本
                if (_OpenCost == Int64.MinValue || _OpenCost == 0)
                {
                    OpenPLPercent = "-";
                }
                else if (_OpenPL == Int64.MinValue)
                {
                    OpenPLPercent = "-";
                }
                else
                {
                    OpenPLPercent = String.Format("{0:F2}%", (_OpenPL / Math.Abs(_OpenCost)) * 100);
                }

                if (OpenPrice >= 0)
                {
                    Decimal pc = this.PositionCost == Int64.MinValue ? 0 : this.PositionCost;
                    if (pc > 0)
                    {
                        ColorOpenCost = 1;
                    }
                    else if (pc < 0)
                    {
                        ColorOpenCost = 2;
                    }
                }

                Notify("OpenCostString");
            }
        }

        public string OpenCostString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_OpenCost);
            }
        }

        /// <summary>
        /// The close profits, PreMargin, FrozenCash and CashIn each pair a raw decimal with a money
        /// string that is blank on summary rows. Nothing in this class derives them.
        /// </summary>
        public decimal CloseProfitByDate
        {
            get
            {
                return _CloseProfitByDate;
            }
            set
            {
                if (_CloseProfitByDate == value)
                    return;
                _CloseProfitByDate = value;
                Notify("CloseProfitByDateString");
            }
        }

        public string CloseProfitByDateString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_CloseProfitByDate);
            }
        }

        public decimal CloseProfitByTrade
        {
            get
            {
                return _CloseProfitByTrade;
            }
            set
            {
                if (_CloseProfitByTrade == value)
                    return;
                _CloseProfitByTrade = value;
                Notify("CloseProfitByTradeString");
            }
        }

        public string CloseProfitByTradeString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_CloseProfitByTrade);
            }
        }

        public decimal PreMargin
        {
            get
            {
                return _PreMargin;
            }
            set
            {
                if (_PreMargin == value)
                    return;
                _PreMargin = value;
                Notify("PreMarginString");
            }
        }

        public string PreMarginString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_PreMargin);
            }
        }

        public decimal FrozenCash
        {
            get
            {
                return _FrozenCash;
            }
            set
            {
                if (_FrozenCash == value)
                    return;
                _FrozenCash = value;
                Notify("FrozenCashString");
            }
        }

        public string FrozenCashString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_FrozenCash);
            }
        }

        public decimal CashIn
        {
            get
            {
                return _CashIn;
            }
            set
            {
                if (_CashIn == value)
                    return;
                _CashIn = value;
                Notify("CashInString");
            }
        }

        public string CashInString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_CashIn);
            }
        }

        /// <summary>
        /// The strike-frozen and abandon-frozen counts are shown raw and are blank on summary rows.
        /// </summary>
        public int StrikeFrozen
        {
            get
            {
                return _StrikeFrozen;
            }
            set
            {
                if (_StrikeFrozen == value)
                    return;
                _StrikeFrozen = value;
                Notify("StrikeFrozen");
                Notify("StrikeFrozenString");
            }
        }

        public string StrikeFrozenString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _StrikeFrozen.ToString();
            }
            set
            {

            }
        }

        public decimal StrikeFrozenAmount
        {
            get
            {
                return _StrikeFrozenAmount;
            }
            set
            {
                if (_StrikeFrozenAmount == value)
                    return;
                _StrikeFrozenAmount = value;
                Notify("StrikeFrozenAmountString");
            }
        }

        public string StrikeFrozenAmountString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_StrikeFrozenAmount);
            }
        }

        public int AbandonFrozen
        {
            get
            {
                return _AbandonFrozen;
            }
            set
            {
                if (_AbandonFrozen == value)
                    return;
                _AbandonFrozen = value;
                Notify("AbandonFrozen");
                Notify("AbandonFrozenString");
            }
        }

        public string AbandonFrozenString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _AbandonFrozen.ToString();
            }
            set
            {

            }
        }

        public int CombLongPosition
        {
            get
            {
                return _CombLongPosition;
            }
            set
            {
                if (_CombLongPosition == value)
                    return;
                _CombLongPosition = value;
                Notify("CombLongPosition");
                Notify("CombLongPositionString");
            }
        }

        public int CombShortPosition
        {
            get
            {
                return _CombShortPosition;
            }
            set
            {
                if (_CombShortPosition == value)
                    return;
                _CombShortPosition = value;
                Notify("CombShortPosition");
                Notify("CombShortPositionString");
            }
        }

        /// <summary>
        /// These int counts use Int32.MinValue as the missing marker, so a missing count shows "-".
        /// </summary>
        public string CombLongPositionString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (CombLongPosition != Int32.MinValue)
                {
                    return CombLongPosition.ToString();
                }
                return "-";
            }
            set
            {

            }
        }

        public string CombShortPositionString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (CombShortPosition != Int32.MinValue)
                {
                    return CombShortPosition.ToString();
                }
                return "-";
            }
            set
            {

            }
        }

        public int CombLongFrozen
        {
            get
            {
                return _CombLongFrozen;
            }
            set
            {
                if (_CombLongFrozen == value)
                    return;
                _CombLongFrozen = value;
                Notify("CombLongFrozen");
                Notify("CombLongFrozenString");
            }
        }

        public int CombShortFrozen
        {
            get
            {
                return _CombShortFrozen;
            }
            set
            {
                if (_CombShortFrozen == value)
                    return;
                _CombShortFrozen = value;
                Notify("CombShortFrozen");
                Notify("CombShortFrozenString");
            }
        }

        public string CombLongFrozenString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (CombLongFrozen != Int32.MinValue)
                {
                    return CombLongFrozen.ToString();
                }
                return "-";
            }
            set
            {

            }
        }

        public string CombShortFrozenString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                if (CombShortFrozen != Int32.MinValue)
                {
                    return CombShortFrozen.ToString();
                }
                return "-";
            }
            set
            {

            }
        }

        public int Covered
        {
            get
            {
                return _Covered;
            }
            set
            {
                if (_Covered == value)
                    return;
                _Covered = value;
                Notify("Covered");
            }
        }

        /// <summary>
        /// TodayLongQty, TodayShortQty, YdLongQty and YdShortQty are stored and shown raw. They
        /// feed no other calculation in this class.
        /// </summary>
        public int TodayLongQty
        {
            get
            {
                return _TodayLongQty;
            }
            set
            {
                if (_TodayLongQty == value)
                    return;
                _TodayLongQty = value;
                Notify("TodayLongQty");
                Notify("TodayLongQtyString");
            }
        }

        public string TodayLongQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _TodayLongQty.ToString();
            }
            set
            {

            }
        }

        public int TodayShortQty
        {
            get
            {
                return _TodayShortQty;
            }
            set
            {
                if (_TodayShortQty == value)
                    return;
                _TodayShortQty = value;
                Notify("TodayShortQty");
                Notify("TodayShortQtyString");
            }
        }

        public string TodayShortQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _TodayShortQty.ToString();
            }
            set
            {

            }
        }

        public int YdLongQty
        {
            get
            {
                return _YdLongQty;
            }
            set
            {
                if (_YdLongQty == value)
                    return;
                _YdLongQty = value;
                Notify("YdLongQty");
                Notify("YdLongQtyString");
            }
        }

        public string YdLongQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _YdLongQty.ToString();
            }
            set
            {

            }
        }

        public int YdShortQty
        {
            get
            {
                return _YdShortQty;
            }
            set
            {
                if (_YdShortQty == value)
                    return;
                _YdShortQty = value;
                Notify("YdShortQty");
                Notify("YdShortQtyString");
            }
        }

        public string YdShortQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _YdShortQty.ToString();
            }
            set
            {

            }
        }

        public long LongAvgPrice
        {
            get
            {
                return _LongAvgPrice;
            }
            set
            {
                if (_LongAvgPrice == value)
                    return;
                _LongAvgPrice = value;
                Notify("LongAvgPrice");
                Notify("LongAvgPriceString");
            }
        }

        /// <summary>
        /// Same tick-size digit rule as AvgPriceString, applied to the long average price.
        /// </summary>
        public string LongAvgPriceString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                string ret = "";
                string symbol = Symbol;
                var objInstrument = Util.GetInstrumentInfo(symbol);
                int shortlength = -1;
                decimal deci_ticksize;
                if (decimal.TryParse(objInstrument.TickSize, out deci_ticksize))
                {
                    string ticksize = deci_ticksize.ToString();
                    if (ticksize.IndexOf('.') > 0)
                    {
                        shortlength = ticksize.Length - ticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        shortlength = 0;
                    }
                    ret = LongAvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(symbol, LongAvgPrice, true, shortlength + Common.ShowDigitLength);
                }
                else
                {
                    ret = LongAvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, LongAvgPrice);
                }
                return ret;
            }
            set
            {

            }
        }

        public long ShortAvgPrice
        {
            get
            {
                return _ShortAvgPrice;
            }
            set
            {
                if (_ShortAvgPrice == value)
                    return;
                _ShortAvgPrice = value;
                Notify("ShortAvgPrice");
                Notify("ShortAvgPriceString");
            }
        }

        /// <summary>
        /// Same tick-size digit rule, applied to the short average price.
        /// </summary>
        public string ShortAvgPriceString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }

                string ret = "";
                string symbol = Symbol;
                var objInstrument = Util.GetInstrumentInfo(symbol);
                int shortlength = -1;
                decimal deci_ticksize;
                if (decimal.TryParse(objInstrument.TickSize, out deci_ticksize))
                {
                    string ticksize = deci_ticksize.ToString();
                    if (ticksize.IndexOf('.') > 0)
                    {
                        shortlength = ticksize.Length - ticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        shortlength = 0;
                    }
                    ret = ShortAvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(symbol, ShortAvgPrice, true, shortlength + Common.ShowDigitLength);
                }
                else
                {
                    ret = ShortAvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, ShortAvgPrice);
                }
                return ret;
            }
            set
            {

            }
        }

        public long TdBuyAvgPrice
        {
            get
            {
                return _TdBuyAvgPrice;
            }
            set
            {
                if (_TdBuyAvgPrice == value)
                    return;
                _TdBuyAvgPrice = value;
                Notify("TdBuyAvgPrice");
                Notify("TdBuyAvgPriceString");
            }
        }

        /// <summary>
        /// Same rule for TdBuyAvgPrice, which starts at Int64.MinValue and so shows "-" until it is
        /// set.
        /// </summary>
        public string TdBuyAvgPriceString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                string ret = "";
                string symbol = Symbol;
                var objInstrument = Util.GetInstrumentInfo(symbol);
                int shortlength = -1;
                decimal deci_ticksize;
                if (decimal.TryParse(objInstrument.TickSize, out deci_ticksize))
                {
                    string ticksize = deci_ticksize.ToString();
                    if (ticksize.IndexOf('.') > 0)
                    {
                        shortlength = ticksize.Length - ticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        shortlength = 0;
                    }

                    ret = TdBuyAvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(symbol, TdBuyAvgPrice, true, shortlength + Common.ShowDigitLength);
                }
                else
                {
                    ret = TdBuyAvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, TdBuyAvgPrice);
                }
                return ret;
            }
            set
            {

            }
        }

        public long TdSellAvgPrice
        {
            get
            {
                return _TdSellAvgPrice;
            }
            set
            {
                if (_TdSellAvgPrice == value)
                    return;
                _TdSellAvgPrice = value;
                Notify("TdSellAvgPrice");
                Notify("TdSellAvgPriceString");
            }
        }

        /// <summary>
        /// Same rule for TdSellAvgPrice, which also starts missing.
        /// </summary>
        public string TdSellAvgPriceString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                string ret = "";
                string symbol = Symbol;
                var objInstrument = Util.GetInstrumentInfo(symbol);
                int shortlength = -1;
                decimal deci_ticksize;
                if (decimal.TryParse(objInstrument.TickSize, out deci_ticksize))
                {
                    string ticksize = deci_ticksize.ToString();
                    if (ticksize.IndexOf('.') > 0)
                    {
                        shortlength = ticksize.Length - ticksize.IndexOf('.') - 1;
                    }
                    else
                    {
                        shortlength = 0;
                    }

                    ret = TdSellAvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(symbol, TdSellAvgPrice, true, shortlength + Common.ShowDigitLength);
                }
                else
                {
                    ret = TdSellAvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, TdSellAvgPrice);
                }
                return ret;
            }
            set
            {

            }
        }

        public int WorkingLong
        {
            get
            {
                return _WorkingLong;
            }
            set
            {
                if (_WorkingLong == value)
                    return;
                _WorkingLong = value;
                Notify("WorkingLong");
                Notify("WorkingLongString");
            }
        }

        /// <summary>
        /// The working counts are shown raw and are blank on summary rows.
        /// </summary>
        public string WorkingLongString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _WorkingLong.ToString();
            }
            set
            {

            }
        }

        public int WorkingShort
        {
            get
            {
                return _WorkingShort;
            }
            set
            {
                if (_WorkingShort == value)
                    return;
                _WorkingShort = value;
                Notify("WorkingShort");
                Notify("WorkingShortString");
            }
        }

        public string WorkingShortString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _WorkingShort.ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Time, Exchange and ProductType return "" on summary rows while their setters still store
        /// the value, so a summary row's own value is hidden, not cleared.
        /// </summary>
        public string Time
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _Time;
            }
            set
            {
                if (_Time == value)
                    return;
                _Time = value;
                Notify("Time");
            }
        }

        public string Exchange
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _Exchange;
            }
            set
            {
                if (_Exchange == value)
                    return;
                _Exchange = value;
                Notify("Exchange");
            }
        }

        public string ProductType
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _ProductType;
            }
            set
            {
                if (_ProductType == value)
                    return;
                _ProductType = value;
                Notify("ProductType");
            }
        }

        /// <summary>
        /// The raw spread code shows on every row, while its display text, SpreadTypeString, is
        /// blank on summary rows.
        /// </summary>
        public string SpreadType
        {
            get
            {
                return _SpreadType;
            }
            set
            {
                if (_SpreadType == value)
                    return;
                _SpreadType = value;
                Notify("SpreadType");
            }
        }

        public string SpreadTypeString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _SpreadTypeString;
            }
            set
            {
                if (_SpreadTypeString == value)
                    return;
                _SpreadTypeString = value;
                Notify("SpreadTypeString");
            }
        }


        public decimal InOutValue
        {
            get
            {
                return _InOutValue;
            }
            set
            {
                if (_InOutValue == value)
                    return;
                _InOutValue = value;
                Notify("InOutValue");
                Notify("InOutValueString");
            }
        }

        /// <summary>
        /// Either sentinel shows "-". Otherwise it uses plain ToString with no grouping, so a call
        /// with a strike of 3,500 and an underlying of 3,520 shows 20.
        /// </summary>
        public string InOutValueString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }

                if (InOutValue == Int64.MinValue || InOutValue == Int32.MinValue)
                {
                    return "-";
                }
                return InOutValue.ToString();
            }
            set
            {

            }
        }

        // 目標4：自行平倉部位。
        public int LongSelfCloseVolume
        {
            get
            {
                return _LongSelfCloseVolume;
            }
            set
            {
                if (_LongSelfCloseVolume == value)
                    return;
                _LongSelfCloseVolume = value;
                Notify("LongSelfCloseVolume");
            }
        }

        public int ShortSelfCloseVolume
        {
            get
            {
                return _ShortSelfCloseVolume;
            }
            set
            {
                if (_ShortSelfCloseVolume == value)
                    return;
                _ShortSelfCloseVolume = value;
                Notify("ShortSelfCloseVolume");
            }
        }

        public string SetPRIADJ     // null:無結算價調整, 1:(原始結算價-調整後價格）*手數,2:(調整後結算價-原始結算價）*手數
        {
            get
            {
                return _SetPRIADJ;
            }
            set
            {
                if (_SetPRIADJ == value)
                    return;
                _SetPRIADJ = value;
                Notify("SetPRIADJ");
            }
        }

        public int Lock_ExecFrozen
        {
            get
            {
                return _Lock_ExecFrozen;
            }
            set
            {
                if (_Lock_ExecFrozen == value)
                    return;
                _Lock_ExecFrozen = value;
                Notify("Lock_ExecFrozen");
                Notify("Lock_ExecFrozenString");
            }
        }

        /// <summary>
        /// Raw count, blank on summary rows.
        /// </summary>
        public string Lock_ExecFrozenString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _Lock_ExecFrozen.ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Raises CanExerciseQty, which starts from LongAvailable on every exchange except CZCE. It
        /// then reruns the close-button and exercise-button rules, which read this value.
        /// </summary>
        public int LongAvailable
        {
            get
            {
                return _LongAvailable;
            }
            set
            {
                if (_LongAvailable == value)
                    return;
                _LongAvailable = value;
                Notify("LongAvailable");
                Notify("LongAvailableString");
                Notify("CanExerciseQty");
                SetBtnEnable();
                UpdateExerciseVisibility();
            }
        }

        public string LongAvailableString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _LongAvailable.ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Reruns only the close-button rule, the one place in this class where ShortAvailable is
        /// read.
        /// </summary>
        public int ShortAvailable
        {
            get
            {
                return _ShortAvailable;
            }
            set
            {
                if (_ShortAvailable == value)
                    return;
                _ShortAvailable = value;
                Notify("ShortAvailable");
                Notify("ShortAvailableString");
                SetBtnEnable();
            }
        }

        public string ShortAvailableString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _ShortAvailable.ToString();
            }
            set
            {

            }
        }

        public int TodayBuyQty
        {
            get
            {
                return _TodayBuyQty;
            }
            set
            {
                if (_TodayBuyQty == value)
                    return;
                _TodayBuyQty = value;
                Notify("TodayBuyQty");
                Notify("TodayBuyQtyString");
            }
        }

        public string TodayBuyQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _TodayBuyQty.ToString();
            }
            set
            {

            }
        }

        public int TodaySellQty
        {
            get
            {
                return _TodaySellQty;
            }
            set
            {
                if (_TodaySellQty == value)
                    return;
                _TodaySellQty = value;
                Notify("TodaySellQty");
                Notify("TodaySellQtyString");
            }
        }

        public string TodaySellQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _TodaySellQty.ToString();
            }
            set
            {

            }
        }

        public int TodayTotalQty
        {
            get
            {
                return _TodayTotalQty;
            }
            set
            {
                if (_TodayTotalQty == value)
                    return;
                _TodayTotalQty = value;
                Notify("TodayTotalQty");
                Notify("TodayTotalQtyString");
            }
        }

        public string TodayTotalQtyString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _TodayTotalQty.ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// The colour code is 1 for a gain, 2 for a loss and 0 for zero or missing. The field
        /// starts at Int64.MinValue, so the string shows "-" until a value arrives.
        /// </summary>
        public decimal TodayProfit
        {
            get
            {
                return _TodayProfit;
            }
            set
            {
                if (_TodayProfit == value)
                {
                    return;
                }
                _TodayProfit = value;
                if (_TodayProfit == Int64.MinValue)
                {
                    ColorTodayProfit = 0;
                }
                else if (_TodayProfit > 0)
                {
                    ColorTodayProfit = 1;
                }
                else if (_TodayProfit < 0)
                {
                    ColorTodayProfit = 2;
                }
                else
                {
                    ColorTodayProfit = 0;
                }

                Notify("TodayProfitString");
            }
        }

        public string TodayProfitString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_TodayProfit);
            }
        }

        /// <summary>
        /// Same colour and sentinel rules as TodayProfit.
        /// </summary>
        public decimal TdBSPnL
        {
            get
            {
                return _TdBSPnL;
            }
            set
            {
                if (_TdBSPnL == value)
                {
                    return;
                }
                _TdBSPnL = value;
                if (_TdBSPnL == Int64.MinValue)
                {
                    ColorTdBSPnL = 0;
                }
                else if (_TdBSPnL > 0)
                {
                    ColorTdBSPnL = 1;
                }
                else if (_TdBSPnL < 0)
                {
                    ColorTdBSPnL = 2;
                }
                else
                {
                    ColorTdBSPnL = 0;
                }

                Notify("TdBSPnLString");
            }
        }

        public string TdBSPnLString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoString(_TdBSPnL);
            }
        }

        /// <summary>
        /// The combination id and code are blank on summary rows.
        /// </summary>
        public string OptCombID
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _OptCombID;
            }
            set
            {
                if (_OptCombID == value)
                    return;
                _OptCombID = value;
                Notify("OptCombID");
            }
        }

        public string OptCombCode
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _OptCombCode;
            }
            set
            {
                if (_OptCombCode == value)
                    return;
                _OptCombCode = value;
                Notify("OptCombCode");
                Notify("OptCombCodeString");
            }
        }

        public string OptCombCodeString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                string ret = "";
                if (!string.IsNullOrEmpty(Symbol))
                {
                    string[] strs = Symbol.Split(new char[] { '.' });
                    if (strs.Length >= 3)
                    {
                        // The combo name is looked up by code plus the exchange field, trying
                        // Symbol, then SymbolA, then SymbolB. If none of these match, it falls
                        // back to the code-only resource, and finally to the raw code.
                        ret = Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode + "." + strs[2], "").ToString();
                    }
                }
                if (string.IsNullOrEmpty(ret) && !string.IsNullOrEmpty(SymbolA))
                {
                    string[] strs = SymbolA.Split(new char[] { '.' });
                    if (strs.Length >= 3)
                    {
                        ret = Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode + "." + strs[2], "").ToString();
                    }
                }
                if (string.IsNullOrEmpty(ret) && !string.IsNullOrEmpty(SymbolB))
                {
                    string[] strs = SymbolB.Split(new char[] { '.' });
                    if (strs.Length >= 3)
                    {
                        ret = Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode + "." + strs[2], "").ToString();
                    }
                }
                if (string.IsNullOrEmpty(ret))
                {
                    // Last resort: the code-only key, whose fallback is the raw OptCombCode
                    // itself, so an unknown code still displays as its code.
                    ret = Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode, OptCombCode).ToString();
                }
                return ret;
            }
            set
            {

            }
        }

        public int OptCombEnableAmount
        {
            get
            {
                return _OptCombEnableAmount;
            }
            set
            {
                if (_OptCombEnableAmount == value)
                    return;
                _OptCombEnableAmount = value;
                Notify("OptCombEnableAmount");
            }
        }

        public string HedgeFlag
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _HedgeFlag;
            }
            set
            {
                if (_HedgeFlag == value)
                    return;
                _HedgeFlag = value;
                Notify("HedgeFlag");
                Notify("HedgeFlagString");
            }
        }

        /// <summary>
        /// Looks up "HedgeFlag.k" plus the raw flag, so flag "1" reads the key "HedgeFlag.k1". An
        /// unknown flag shows "", and a summary row returns "" without any lookup.
        /// </summary>
        public string HedgeFlagString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return Func.GetResource("HedgeFlag.k" + HedgeFlag, "").ToString();
            }
            set
            {

            }
        }

        public string HedgeFlag2
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _HedgeFlag2;
            }
            set
            {
                if (_HedgeFlag2 == value)
                    return;
                _HedgeFlag2 = value;
                Notify("HedgeFlag2");
                Notify("HedgeFlag2String");
            }
        }

        /// <summary>
        /// Same lookup for the second hedge flag.
        /// </summary>
        public string HedgeFlag2String
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return Func.GetResource("HedgeFlag.k" + HedgeFlag2, "").ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Blank on summary rows; the constructor sets "0".
        /// </summary>
        public string OptionStyle
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _OptionStyle;
            }
            set
            {
                if (_OptionStyle == value)
                    return;
                _OptionStyle = value;
                Notify("OptionStyle");
            }
        }

        /// <summary>
        /// This is 1 when an in-the-money exercise button is shown, -1 when out of the money, and 0
        /// for non-options.
        /// </summary>
        public int ExerciseStatus
        {
            // Derived from the four visibility flags. In this class its name is raised only at the
            // end of UpdateExerciseVisibility.
            get
            {
                if (ExerciseVisibility1 == Visibility.Visible || ExerciseVisibility2 == Visibility.Visible)
                {
                    return 1;
                }
                if (ExerciseVisibility3 == Visibility.Visible || ExerciseVisibility4 == Visibility.Visible)
                {
                    return -1;
                }
                return 0;
            }
            set
            {

            }
        }


        // Greeks
        public decimal DDelta
        {
            get
            {
                return _DDelta;
            }
            set
            {
                if (_DDelta == value)
                {
                    return;
                }
                _DDelta = value;
                Notify("DDeltaString");
            }
        }

        public string DDeltaString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoDollarGreeksString(_DDelta);
            }
        }

        public decimal PctDGamma
        {
            get
            {
                return _PctDGamma;
            }
            set
            {
                if (_PctDGamma == value)
                {
                    return;
                }
                _PctDGamma = value;
                Notify("PctDGammaString");
            }
        }

        public string PctDGammaString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoDollarGreeksString(_PctDGamma);
            }
        }

        public decimal DTheta
        {
            get
            {
                return _DTheta;
            }
            set
            {
                if (_DTheta == value)
                {
                    return;
                }
                _DTheta = value;
                Notify("DThetaString");
            }
        }

        public string DThetaString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoDollarGreeksString(_DTheta);
            }
        }

        public decimal DVega
        {
            get
            {
                return _DVega;
            }
            set
            {
                if (_DVega == value)
                {
                    return;
                }
                _DVega = value;
                Notify("DVegaString");
            }
        }

        public string DVegaString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoDollarGreeksString(_DVega);
            }
        }

        public decimal DRho
        {
            get
            {
                return _DRho;
            }
            set
            {
                if (_DRho == value)
                {
                    return;
                }
                _DRho = value;
                Notify("DRhoString");
            }
        }

        public string DRhoString
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return DecimalConverttoDollarGreeksString(_DRho);
            }
        }

        /// <summary>
        /// Summary totals are formatted on every row, not only summary rows. Nothing in this class
        /// computes them.
        /// </summary>
        public decimal Sum_MarketValue
        {
            get
            {
                return _Sum_MarketValue;
            }
            set
            {
                if (_Sum_MarketValue == value)
                {
                    return;
                }
                _Sum_MarketValue = value;
                Notify("Sum_MarketValue");
                Notify("Sum_MarketValueString");
            }
        }

        public string Sum_MarketValueString
        {
            get
            {
                return DecimalConverttoString(_Sum_MarketValue);
            }
            set
            {

            }
        }

        public decimal Sum_UsedMargin
        {
            get
            {
                return _Sum_UsedMargin;
            }
            set
            {
                if (_Sum_UsedMargin == value)
                {
                    return;
                }
                _Sum_UsedMargin = value;
                Notify("Sum_UsedMargin");
                Notify("Sum_UsedMarginString");
            }
        }

        public string Sum_UsedMarginString
        {
            get
            {
                return DecimalConverttoString(_Sum_UsedMargin);
            }
            set
            {

            }
        }

        public decimal Sum_SplitMargin
        {
            get
            {
                return _Sum_SplitMargin;
            }
            set
            {
                if (_Sum_SplitMargin == value)
                {
                    return;
                }
                _Sum_SplitMargin = value;
                Notify("Sum_SplitMargin");
                Notify("Sum_SplitMarginString");
            }
        }

        public string Sum_SplitMarginString
        {
            get
            {
                return DecimalConverttoString(_Sum_SplitMargin);
            }
            set
            {

            }
        }

        /// <summary>
        /// Summary availability totals are stored and notified but have no display string.
        /// </summary>
        public decimal Sum_LongAvailable
        {
            get
            {
                return _Sum_LongAvailable;
            }
            set
            {
                if (_Sum_LongAvailable == value)
                {
                    return;
                }
                _Sum_LongAvailable = value;
                Notify("Sum_LongAvailable");
            }
        }

        public decimal Sum_ShortAvailable
        {
            get
            {
                return _Sum_ShortAvailable;
            }
            set
            {
                if (_Sum_ShortAvailable == value)
                {
                    return;
                }
                _Sum_ShortAvailable = value;
                Notify("Sum_ShortAvailable");
            }
        }

        /// <summary>
        /// Formatted with the money formatter. It has no sentinel initializer, so it shows zero
        /// until it is set.
        /// </summary>
        public decimal Sum_TodayProfit
        {
            get
            {
                return _Sum_TodayProfit;
            }
            set
            {
                if (_Sum_TodayProfit == value)
                {
                    return;
                }
                _Sum_TodayProfit = value;
                Notify("Sum_TodayProfit");
                Notify("Sum_TodayProfitString");
            }
        }

        public string Sum_TodayProfitString
        {
            get
            {
                return DecimalConverttoString(_Sum_TodayProfit);
            }
            set
            {

            }
        }

        public decimal Sum_TdBSPnL
        {
            get
            {
                return _Sum_TdBSPnL;
            }
            set
            {
                if (_Sum_TdBSPnL == value)
                {
                    return;
                }
                _Sum_TdBSPnL = value;
                Notify("Sum_TdBSPnL");
                Notify("Sum_TdBSPnLString");
            }
        }

        public string Sum_TdBSPnLString
        {
            get
            {
                return DecimalConverttoString(_Sum_TdBSPnL);
            }
            set
            {

            }
        }

        /// <summary>
        /// Summary greek totals use the same abbreviating formatter as the per-row greeks.
        /// </summary>
        public decimal Sum_DDelta
        {
            get
            {
                return _Sum_DDelta;
            }
            set
            {
                if (_Sum_DDelta == value)
                {
                    return;
                }
                _Sum_DDelta = value;
                Notify("Sum_DDelta");
                Notify("Sum_DDeltaString");
            }
        }

        public string Sum_DDeltaString
        {
            get
            {
                return DecimalConverttoDollarGreeksString(_Sum_DDelta);
            }
            set
            {

            }
        }

        public decimal Sum_PctDGamma
        {
            get
            {
                return _Sum_PctDGamma;
            }
            set
            {
                if (_Sum_PctDGamma == value)
                {
                    return;
                }
                _Sum_PctDGamma = value;
                Notify("Sum_PctDGamma");
                Notify("Sum_PctDGammaString");
            }
        }

        public string Sum_PctDGammaString
        {
            get
            {
                return DecimalConverttoDollarGreeksString(_Sum_PctDGamma);
            }
            set
            {

            }
        }

        public decimal Sum_DTheta
        {
            get
            {
                return _Sum_DTheta;
            }
            set
            {
                if (_Sum_DTheta == value)
                {
                    return;
                }
                _Sum_DTheta = value;
                Notify("Sum_DTheta");
                Notify("Sum_DThetaString");
            }
        }

        public string Sum_DThetaString
        {
            get
            {
                return DecimalConverttoDollarGreeksString(_Sum_DTheta);
            }
            set
            {

            }
        }

        public decimal Sum_DVega
        {
            get
            {
                return _Sum_DVega;
            }
            set
            {
                if (_Sum_DVega == value)
                {
                    return;
                }
                _Sum_DVega = value;
                Notify("Sum_DVega");
                Notify("Sum_DVegaString");
            }
        }

        public string Sum_DVegaString
        {
            get
            {
                return DecimalConverttoDollarGreeksString(_Sum_DVega);
            }
            set
            {

            }
        }

        public decimal Sum_DRho
        {
            get
            {
                return _Sum_DRho;
            }
            set
            {
                if (_Sum_DRho == value)
                {
                    return;
                }
                _Sum_DRho = value;
                Notify("Sum_DRho");
                Notify("Sum_DRhoString");
            }
        }

        public string Sum_DRhoString
        {
            get
            {
                return DecimalConverttoDollarGreeksString(_Sum_DRho);
            }
            set
            {

            }
        }

        public int CanExerciseQty
        {
            get
            {
                int qty = LongAvailable;
                // The exercisable quantity depends on the exchange: CZCE uses the full long
                // holding; SSE and SZSE use available longs minus shorts; all others use available
                // longs. A negative result is shown as 0.
                if (Symbol.Contains(".CZCE."))
                {
                    qty = SumLongQty;
                }
                else if (Symbol.Contains(".SSE.") || Symbol.Contains(".SZSE."))
                {
                    // 上海，深圳 ETF 要扣掉 Short Qty
                    qty = LongAvailable - SumShortQty;
                }
                else
                {
                    qty = LongAvailable;
                }
                // For example, on SSE with 10 available longs and 4 shorts the result is 6; with
                // 12 shorts it would be -2, which returns 0.
                if (qty < 0)
                {
                    return 0;
                }
                return qty;
            }
            set
            {

            }
        }

        public string ChineseContractName
        {
            get
            {
                if (IsTopMost == true)
                {
                    return "";
                }
                return _ChineseContractName;
            }
            set
            {
                if (_ChineseContractName == value)
                    return;
                _ChineseContractName = value;
                Notify("ChineseContractName");
            }
        }

        /// <summary>
        /// Set to the row itself by the full constructor. The setter stores any object without
        /// notification.
        /// </summary>
        public object dataobj
        {
            get
            {
                return _dataobj;
            }
            set
            {
                _dataobj = value;
            }
        }

        public object QuoteData
        {
            get
            {
                return _QuoteData;
            }
            set
            {
                _QuoteData = value;
            }
        }

        public object QuoteDataGreeks
        {
            get
            {
                return _QuoteDataGreeks;
            }
            set
            {
                _QuoteDataGreeks = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Set IsTopMost = True 表Sum, front mPosition
        /// </summary>
        public virtual bool IsTopMost
        {
            // Every getter that blanks summary cells checks this virtual property, so a subclass
            // that returns true switches all of them at once.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns without a change when CallPut is null or empty, and also when it is lowercase or
        /// any letter other than C or P. An unparsable strike, underlying price or point value
        /// counts as 0, so a missing point value gives an ExerciseValue of 0.
        /// </summary>
        private void CalcExerciseValue()
        {
            if (string.IsNullOrEmpty(CallPut))
            {
                return;
            }
            decimal strikePriceDeci = 0;
            decimal.TryParse(StrikePrice, out strikePriceDeci);
            decimal futureTradingPriceDeci = 0;
            decimal.TryParse(FutureTradingPrice, out futureTradingPriceDeci);
            decimal tickDeci = 0;
            string tickString = Util.GetInstrumentInfo(Symbol).PointValue;
            decimal.TryParse(tickString, out tickDeci);
            // CallPut must be the uppercase letter here. For example, a call with a future at
            // 3600, a strike of 3500, a point value of 10 and 2 long gives 2,000. A negative
            // result is kept as it is, with no flooring at zero.
            if (CallPut == "C")
            {
                // SumLongQty alone is the multiplier, so short holdings never add to the exercise
                // value.
                ExerciseValue = ((futureTradingPriceDeci - strikePriceDeci) * tickDeci) * SumLongQty;
                return;
            }
            if (CallPut == "P")
            {
                ExerciseValue = ((strikePriceDeci - futureTradingPriceDeci) * tickDeci) * SumLongQty;
                return;
            }
        }

        /// <summary>
        /// Run from the constructor and from the SumShortQty, Qty, FrozenAmount, LongAvailable and
        /// ShortAvailable setters. For example, 5 held long with 3 available enables closing. With
        /// 2 available against 1 held the long test fails, and with no short availability either
        /// the button is disabled. An exception in the test is logged and leaves the button
        /// disabled.
        /// </summary>
        private void SetBtnEnable()
        {
            bool hasvalidbid = false;
            try
            {
                // Closing is allowed when some quantity on either side is available and does not
                // exceed that side's holding.
                if (SumLongQty >= LongAvailable && LongAvailable > 0)
                {
                    hasvalidbid = true;
                }
                else if (SumShortQty >= ShortAvailable && ShortAvailable > 0)
                {
                    hasvalidbid = true;
                }
                else
                {
                    hasvalidbid = false;
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exp.StackTrace);
            }

            // 股票控制開關
            if (hasvalidbid == true && Symbol.StartsWith("TC.S"))
            {
                // An empty StockSymbols setting places no restriction. When it is set, a stock can
                // be closed only if its symbol appears in the list, checked by substring match.
                string stocksymbols = Func.GetAppCommonProperty("StockSymbols", "").ToString();
                if (stocksymbols != "")
                {
                    if (!stocksymbols.Contains(Symbol))
                    {
                        hasvalidbid = false;
                    }
                }
            }

            //如果是TWS
            if (Symbol.StartsWith("TC.S.TWS"))
            {
                // TWS stocks always have closing enabled, overriding the availability check above.
                hasvalidbid = true;
            }

            BtnEnable = hasvalidbid;
        }

        private void CalcMVO(string broker_acc)
        {
            
        }

        public void CalcMarketValue()
        {
        }

        public void CalcShortLongMarketValue()
        {
        }

        /// <summary>
        /// Notional除以保證金
        /// </summary>
        public void CalcPositionLeverageRatio()
        {
            // When no margin row matches this broker, account and base currency, the loop ends
            // without writing, and PositionLeverageRatio keeps its previous value. A failure is
            // logged by its stack trace only.
            try
            {
                // AbsMarketValue still holding its sentinel means there is no notional yet, so the
                // ratio is marked as "no value".
                if (AbsMarketValue == Int64.MinValue)
                {
                    PositionLeverageRatio = Int64.MinValue;
                    return;
                }

                // The loop takes a snapshot with ToList so it can walk the shared margin list
                // while other code changes it. Only the base-currency margin row for this broker
                // and account is used.
                foreach (MarginData margin in Common.list_all_margin.ToList())
                {
                    if (margin.CurrencyToClient == Common.BaseCurrencyString && margin.BrokerID + "-" + margin.Account == BrokerID + "-" + Account)
                    {
                        string baseCur = margin.CurrencyToSystem;
                        decimal ex = decimal.One;
                        // An ExchangeRate that was set takes precedence. Otherwise the rate is
                        // looked up; if that string fails to parse, ex becomes 0 and the ratio
                        // becomes 0.
                        if (ExchangeRate != Int64.MinValue && ExchangeRate != decimal.Zero)
                        {
                            ex = ExchangeRate;
                        }
                        else
                        {
                            // The pair is built from the margin row's system currency, a slash,
                            // then this row's CurrencyToClient.
                            string rate = Util.GetCurrencyExchangeRate(baseCur + "/" + CurrencyToClient);
                            decimal.TryParse(rate, out ex);
                        }

                        // A margin of zero or a missing margin would make the division throw, so
                        // the ratio is marked as "no value" instead.
                        if (margin.Dynamic_Query == Int64.MinValue || margin.Dynamic_Query == Decimal.Zero)
                        {
                            PositionLeverageRatio = Int64.MinValue;
                            break;
                        }

                        // For example, a notional of 1,000,000 at a rate of 1 over 200,000 of
                        // margin gives a ratio of 5.
                        PositionLeverageRatio = AbsMarketValue * ex / margin.Dynamic_Query;
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exp.StackTrace);
            }
        }

        /// <summary>
        /// No setter in this class calls this. It writes PositionCost through the property, so that
        /// setter rebuilds the percent strings and colours. A point value that does not parse marks
        /// the cost as missing.
        /// </summary>
        public void CalcPositionCost()
        {
            try
            {
                // Prices are fixed-point longs scaled by 10^10. For example, 35000000000000 /
                // 10^10 = 3500. A negative result also catches the Int64.MinValue sentinel and
                // sets the cost to "no value".
                decimal avgprice = (decimal)AvgPrice / 10000000000;
                if (avgprice >= 0)
                {
                    decimal deci = 0;
                    string tickdeci = Util.GetInstrumentInfo(Symbol).PointValue;
                    if (decimal.TryParse(tickdeci, out deci))
                    {
                        // When Qty is 0, SumLongQty is used as the multiplier instead. For a short
                        // position, -Qty is used so the cost keeps the same sign as a long one: a
                        // price of 3500, a point value of 10 and a Qty of 2 give 70,000 either
                        // way.
                        if (Qty == 0)
                        {
                            PositionCost = avgprice * deci * SumLongQty;
                        }
                        else if (SumLongQty > SumShortQty)
                        {
                            PositionCost = avgprice * Qty * deci;
                        }
                        else
                        {
                            PositionCost = avgprice * -Qty * deci;
                        }

                        // A cost of exactly 0 leaves ColorPositionCost unchanged.
                        if (PositionCost > 0)
                        {
                            ColorPositionCost = 1;
                        }
                        else if (PositionCost < 0)
                        {
                            ColorPositionCost = 2;
                        }
                    }
                    else
                    {
                        PositionCost = Int64.MinValue;
                    }
                }
                else
                {
                    PositionCost = Int64.MinValue;
                }

                // These repeat the side and quantity colour rules of the PositionCost setter. They
                // must also run here because that setter returns early when the cost has not
                // changed.
                if (SumLongQty > SumShortQty)
                {
                    ColorSide = 3;
                }
                else
                {
                    ColorSide = 4;
                }

                if (SumLongQty > SumShortQty)
                {
                    ColorQty = 1;
                }
                else if (SumLongQty < SumShortQty)
                {
                    ColorQty = 2;
                }
                else
                {
                    ColorQty = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        public void CalcOpenCost()
        {
            try
            {
                // This uses the same 10^10 scaling and sign rules as CalcPositionCost, applied to
                // OpenPrice. The ColorOpenCost colour still follows the sign of PositionCost, so
                // CalcPositionCost should run first.
                decimal avgprice = (decimal)OpenPrice / 10000000000;
                if (avgprice >= 0)
                {
                    decimal deci = 0;
                    string tickdeci = Util.GetInstrumentInfo(Symbol).PointValue;
                    if (decimal.TryParse(tickdeci, out deci))
                    {
                        if (Qty == 0)
                        {
                            OpenCost = avgprice * deci * SumLongQty;
                        }
                        else if (SumLongQty > SumShortQty)
                        {
                            OpenCost = avgprice * Qty * deci;
                        }
                        else
                        {
                            OpenCost = avgprice * -Qty * deci;
                        }

                        Decimal pc = this.PositionCost == Int64.MinValue ? 0 : this.PositionCost;
                        if (pc > 0)
                        {
                            ColorOpenCost = 1;
                        }
                        else if (pc < 0)
                        {
                            ColorOpenCost = 2;
                        }
                    }
                    else
                    {
                        // An unparsable point value, or a negative or missing open price, marks
                        // OpenCost as missing. The OpenCost setter then sets OpenPLPercent to "-".
                        OpenCost = Int64.MinValue;
                    }
                }
                else
                {
                    OpenCost = Int64.MinValue;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Called from the constructor and from the setters of SumLongQty, SumShortQty,
        /// FutureTradingPrice, EndDate, StrikePrice and LongAvailable. Each run recomputes LeftDay,
        /// the close-out hint, ValueType and the four button flags from the current values.
        /// </summary>
        private void UpdateExerciseVisibility()
        {
            // Exercise buttons and the days-left countdown apply only to option symbols.
            if (Symbol.StartsWith("TC.O.") == false)
            {
                return;
            }

            int leftday = -1;
            if (EndDate != "")
            {
                try
                {
                    // Both dates are taken at midnight, so diff.Days counts whole calendar days.
                    // An 8-digit date such as 20240115 is reformatted to yyyy/MM/dd before
                    // parsing. If parsing fails, leftday stays at -1 and the close-out hint stays
                    // hidden.
                    DateTime now = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                    string enddate = EndDate;
                    if (enddate.Length == 8)
                    {
                        enddate = enddate.Substring(0, 4) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);
                    }
                    if (enddate != "")
                    {
                        DateTime x = Convert.ToDateTime(enddate);
                        TimeSpan diff = x.Subtract(now);
                        leftday = diff.Days;
                        LeftDay = leftday;
                    }
                }
                catch (Exception)
                {

                }
            }

            // The close-out hint shows from 6 days before expiry through the expiry day itself.
            if (leftday >= 0 && leftday <= 6)
            {
                TimeCloseVisibility = Visibility.Visible;
            }
            else
            {
                TimeCloseVisibility = Visibility.Collapsed;
            }

            decimal strikeprice = 0;
            decimal.TryParse(StrikePrice, out strikeprice);
            decimal futuresprice = 0;
            // The underlying price is chosen in this order: settlement, then last trade, then
            // previous settlement. Each later source is tried only while the price found so far is
            // not positive.
            decimal.TryParse(FutureSettlementPrice, out futuresprice);
            if(futuresprice <= 0){
                decimal.TryParse(FutureTradingPrice, out futuresprice);
            }

            if(futuresprice <= 0){
                decimal.TryParse(FuturePrevSettlementPrice, out futuresprice);
            }

            // Without both prices, the option is treated as out of the money (ValueType 2). Which
            // one of the pair of buttons shows depends on whether any quantity can be exercised.
            if (futuresprice == 0 || strikeprice == 0)
            {
                ValueType = 2;
                ExerciseVisibility1 = Visibility.Collapsed;
                ExerciseVisibility2 = Visibility.Collapsed;
                // Slot 3 or 1 is the visible button when CanExerciseQty > 0; slot 4 or 2 is the
                // disabled-looking button otherwise. ExerciseStatus reads these slots back as 1
                // (ITM), -1 (OTM) or 0.
                if (CanExerciseQty > 0)
                {
                    ExerciseVisibility3 = Visibility.Visible;
                    ExerciseVisibility4 = Visibility.Collapsed;
                }
                else
                {
                    ExerciseVisibility3 = Visibility.Collapsed;
                    ExerciseVisibility4 = Visibility.Visible;
                }
                return;
            }

            var callput = CallPut;

            // A strike equal to the underlying price counts as out of the money for both calls and
            // puts. For example, a call with a strike of 3,500, an underlying of 3,600 and 2
            // exercisable is in the money, so slot 1 shows and ExerciseStatus is 1. A CallPut
            // other than uppercase C or P leaves ValueType and all four flags as they were.
            if (callput == "C")
            {
                if (futuresprice > strikeprice)
                {
                    // ITM
                    ValueType = 1;

                    ExerciseVisibility3 = Visibility.Collapsed;
                    ExerciseVisibility4 = Visibility.Collapsed;
                    if (CanExerciseQty > 0)
                    {
                        ExerciseVisibility1 = Visibility.Visible;
                        ExerciseVisibility2 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility1 = Visibility.Collapsed;
                        ExerciseVisibility2 = Visibility.Visible;
                    }
                }
                else
                {
                    ValueType = 2;
                    ExerciseVisibility1 = Visibility.Collapsed;
                    ExerciseVisibility2 = Visibility.Collapsed;
                    if (CanExerciseQty > 0)
                    {
                        ExerciseVisibility3 = Visibility.Visible;
                        ExerciseVisibility4 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility3 = Visibility.Collapsed;
                        ExerciseVisibility4 = Visibility.Visible;
                    }
                }
            }
            else if (callput == "P")
            {
                if (futuresprice < strikeprice)
                {
                    // ITM
                    ValueType = 1;
                    ExerciseVisibility3 = Visibility.Collapsed;
                    ExerciseVisibility4 = Visibility.Collapsed;
                    if (CanExerciseQty > 0)
                    {
                        ExerciseVisibility1 = Visibility.Visible;
                        ExerciseVisibility2 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility1 = Visibility.Collapsed;
                        ExerciseVisibility2 = Visibility.Visible;
                    }
                }
                else
                {
                    ValueType = 2;
                    ExerciseVisibility1 = Visibility.Collapsed;
                    ExerciseVisibility2 = Visibility.Collapsed;
                    if (CanExerciseQty > 0)
                    {
                        ExerciseVisibility3 = Visibility.Visible;
                        ExerciseVisibility4 = Visibility.Collapsed;
                    }
                    else
                    {
                        ExerciseVisibility3 = Visibility.Collapsed;
                        ExerciseVisibility4 = Visibility.Visible;
                    }
                }
            }

            // ExerciseStatus is derived from the four visibility flags, so it must be re-announced
            // after they change.
            Notify("ExerciseStatus");
        }

        /// <summary>
        /// Uses the same underlying-price fallback as the exercise buttons. For example, a put with
        /// a strike of 3,500 and a settlement of 3,450 gives 50, and a call at those prices gives
        /// -50.
        /// </summary>
        private void UpdateInOutValue()
        {
            // Only calls and puts get a value here. Otherwise InOutValue keeps its earlier value.
            if (CallPut == "C" || CallPut == "P")
            {
                decimal strikeprice = 0;
                decimal.TryParse(StrikePrice, out strikeprice);
                decimal futuresprice = 0;
                decimal.TryParse(FutureSettlementPrice, out futuresprice);
                // 讀不到該商品結算價改讀商品最後價。
                if(futuresprice <= 0){
                    decimal.TryParse(FutureTradingPrice, out futuresprice);
                }

                if(futuresprice <= 0){
                    decimal.TryParse(FuturePrevSettlementPrice, out futuresprice);
                }

                if (CallPut == "C")
                {
                    // 期貨結算價-執行價格
                    InOutValue = futuresprice - strikeprice;
                    return;
                }
                if (CallPut == "P")
                {
                    // 執行價格-期貨結算價
                    InOutValue = strikeprice - futuresprice;
                    return;
                }
            }
        }

        /// <summary>
        /// Both sentinels show "-", and no other value counts as missing, so 0 shows as zero. With
        /// Common.isDecimal "1", 1234.567 shows as "1,235" in a culture that groups with commas;
        /// otherwise "N" gives "1,234.57".
        /// </summary>
        public String DecimalConverttoString(Decimal deci)
        {
            if (deci == Int64.MinValue || deci == Int32.MinValue)
            {
                return "-";
            }
            if (Common.isDecimal == "1")
            {
                return deci.ToString("N0");
            }
            return deci.ToString("N");
        }

        /// <summary>
        /// With Common.ShortDollarGreeks "1", a magnitude of at least 100,000,000 is divided by
        /// 10^8 and rounded to two places before the unit text. A magnitude of at least 100,000 is
        /// divided by 10^4 and rounded to whole units. Math.Round rounds halves to even, so 125,000
        /// becomes 12 and 135,000 becomes 14 before the unit. Smaller values print without
        /// grouping, as F0 or F2 depending on Common.isDecimal. With the setting off, the N0 or N
        /// rules apply.
        /// </summary>
        public String DecimalConverttoDollarGreeksString(Decimal deci)
        {
            if (deci == Int64.MinValue || deci == Int32.MinValue)
            {
                return "-";
            }
            if (Common.ShortDollarGreeks == "1")
            {
                if (Math.Abs(deci) >= 100000000m)
                {
                    return (Math.Round(deci / 100000000, 2)) + " " + Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
                }
                else if (Math.Abs(deci) >= 100000m)
                {
                    return (Math.Round(deci / 10000, 0)) + " " + Func.GetResource("DisplayUnitString.10000", "万").ToString();
                }
                else
                {
                    if (Common.isDecimal == "1")
                    {
                        return deci.ToString("F0");
                    }
                    return deci.ToString("F2");
                }
            }
            else
            {
                if (Common.isDecimal == "1")
                {
                    return deci.ToString("N0");
                }
                return deci.ToString("N");
            }
        }
        #endregion

    }
}
