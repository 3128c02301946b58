/*
 * Holds one option row as bindable properties that a WPF view can watch through
 * INotifyPropertyChanged. Every setter compares the new value with the stored one and calls Notify
 * only when they differ, so quote updates that repeat the same values cause no redraw. Symbol and
 * StrikePrice are fixed once the constructor has run, while every other property can be written
 * from outside at any time. Text fields start as empty strings and numeric fields at zero, so a
 * new row shows blanks or zeros until its first update arrives.
 */
using System.ComponentModel;

namespace OptionTrader
{
    /// <summary>
    /// One call or put row of the T-board (TQuote's call and put grids, Common.optionDatasCall/Put, keyed by strike in
    /// Common.dict_optionDatas_call/put): the option's quote, greeks and the working and held quantities of the account.
    /// Colours are Order.Common.getColorType classes.
    /// </summary>
    public class OptionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until a binding or other listener subscribes, which is why Notify checks it
        /// before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged under the given name. The name must match the property's spelling
        /// exactly, because WPF bindings look the property up by that string. A mismatch leaves the
        /// bound cell stale and gives no error.
        /// </summary>
        private void Notify(string name)
        {
            // Copying the event to a local first means a listener removed on another thread
            // between the check and the call cannot make the call hit a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            // With no listener, the new value is stored and nothing is raised.
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Builds a row for one symbol and strike. Neither argument is checked, so a null symbol or
        /// a zero strike is kept as given.
        /// </summary>
        public OptionData(string symbol, decimal strikeprice)
        {
            Symbol = symbol;
            StrikePrice = strikeprice;
            // Defaults dataobj to the row itself, so code that reads dataobj gets the row unless
            // something replaces it later.
            dataobj = this;
        }

        /// <summary>
        /// The setter is private and only the constructor uses it, so the symbol is fixed for the
        /// life of the row and never raises a notification. Showing another symbol needs a new row.
        /// </summary>
        public string Symbol { get; private set; }

        /// <summary>
        /// Held as a decimal, so a strike such as 17500.5 keeps its exact value when it is compared
        /// or used as a key.
        /// </summary>
        public decimal StrikePrice { get; private set; }

        /// <summary>The object a row hands on with its quote (the row itself unless set).</summary>
        public object dataobj { get; set; }

        /// <summary>
        /// Starting at "" rather than null means a first assignment of "" counts as no change and
        /// raises nothing. Strings are compared by value, so writing "12.5" twice notifies only
        /// once.
        /// </summary>
        private string _Ask = "";
        public string Ask
        {
            get { return _Ask; }
            set { if (_Ask != value) { _Ask = value; Notify("Ask"); } }
        }

        /// <summary>
        /// Starts at 0, so an update that sets 0 before any other value raises no notification and
        /// the view keeps its default.
        /// </summary>
        private int _AskVolume;
        public int AskVolume
        {
            get { return _AskVolume; }
            set { if (_AskVolume != value) { _AskVolume = value; Notify("AskVolume"); } }
        }

        /// <summary>
        /// Like the other text fields, it is stored exactly as handed in. The row does no parsing
        /// or formatting of its own.
        /// </summary>
        private string _BIV = "";
        public string BIV
        {
            get { return _BIV; }
            set { if (_BIV != value) { _BIV = value; Notify("BIV"); } }
        }

        /// <summary>
        /// Compared with != on a double, and NaN never equals itself. Assigning NaN again therefore
        /// raises PropertyChanged every time, while assigning 3.0 twice raises it once.
        /// </summary>
        private double _BarValue;
        public double BarValue
        {
            get { return _BarValue; }
            set { if (_BarValue != value) { _BarValue = value; Notify("BarValue"); } }
        }

        private string _Bid = "";
        public string Bid
        {
            get { return _Bid; }
            set { if (_Bid != value) { _Bid = value; Notify("Bid"); } }
        }

        /// <summary>
        /// A plain integer with no range check, so a negative height is stored and passed to the
        /// binding as given.
        /// </summary>
        private int _BidAskButtonMaxHeight;
        public int BidAskButtonMaxHeight
        {
            get { return _BidAskButtonMaxHeight; }
            set { if (_BidAskButtonMaxHeight != value) { _BidAskButtonMaxHeight = value; Notify("BidAskButtonMaxHeight"); } }
        }

        private int _BidVolume;
        public int BidVolume
        {
            get { return _BidVolume; }
            set { if (_BidVolume != value) { _BidVolume = value; Notify("BidVolume"); } }
        }

        private string _BreakEvenRate = "";
        public string BreakEvenRate
        {
            get { return _BreakEvenRate; }
            set { if (_BreakEvenRate != value) { _BreakEvenRate = value; Notify("BreakEvenRate"); } }
        }

        private string _BreakRefPrice = "";
        public string BreakRefPrice
        {
            get { return _BreakRefPrice; }
            set { if (_BreakRefPrice != value) { _BreakRefPrice = value; Notify("BreakRefPrice"); } }
        }

        private string _CIV = "";
        public string CIV
        {
            get { return _CIV; }
            set { if (_CIV != value) { _CIV = value; Notify("CIV"); } }
        }

        /// <summary>
        /// Holds whatever text the caller supplies. The class does not limit it to a set of allowed
        /// values.
        /// </summary>
        private string _CallPut = "";
        public string CallPut
        {
            get { return _CallPut; }
            set { if (_CallPut != value) { _CallPut = value; Notify("CallPut"); } }
        }

        private string _Change = "";
        public string Change
        {
            get { return _Change; }
            set { if (_Change != value) { _Change = value; Notify("Change"); } }
        }

        private string _ChangePercent = "";
        public string ChangePercent
        {
            get { return _ChangePercent; }
            set { if (_ChangePercent != value) { _ChangePercent = value; Notify("ChangePercent"); } }
        }

        /// <summary>
        /// Each Color property is an int code that starts at 0 until the first update sets it. As
        /// with every other setter, assigning the same code again raises nothing.
        /// </summary>
        private int _ColorChange;
        public int ColorChange
        {
            get { return _ColorChange; }
            set { if (_ColorChange != value) { _ColorChange = value; Notify("ColorChange"); } }
        }

        private int _ColorDelta;
        public int ColorDelta
        {
            get { return _ColorDelta; }
            set { if (_ColorDelta != value) { _ColorDelta = value; Notify("ColorDelta"); } }
        }

        private int _ColorGamma;
        public int ColorGamma
        {
            get { return _ColorGamma; }
            set { if (_ColorGamma != value) { _ColorGamma = value; Notify("ColorGamma"); } }
        }

        private int _ColorHighPrice;
        public int ColorHighPrice
        {
            get { return _ColorHighPrice; }
            set { if (_ColorHighPrice != value) { _ColorHighPrice = value; Notify("ColorHighPrice"); } }
        }

        private int _ColorLowPrice;
        public int ColorLowPrice
        {
            get { return _ColorLowPrice; }
            set { if (_ColorLowPrice != value) { _ColorLowPrice = value; Notify("ColorLowPrice"); } }
        }

        private int _ColorLowerLimitPrice;
        public int ColorLowerLimitPrice
        {
            get { return _ColorLowerLimitPrice; }
            set { if (_ColorLowerLimitPrice != value) { _ColorLowerLimitPrice = value; Notify("ColorLowerLimitPrice"); } }
        }

        private int _ColorOpeningPrice;
        public int ColorOpeningPrice
        {
            get { return _ColorOpeningPrice; }
            set { if (_ColorOpeningPrice != value) { _ColorOpeningPrice = value; Notify("ColorOpeningPrice"); } }
        }

        private int _ColorRho;
        public int ColorRho
        {
            get { return _ColorRho; }
            set { if (_ColorRho != value) { _ColorRho = value; Notify("ColorRho"); } }
        }

        private int _ColorSettlement;
        public int ColorSettlement
        {
            get { return _ColorSettlement; }
            set { if (_ColorSettlement != value) { _ColorSettlement = value; Notify("ColorSettlement"); } }
        }

        private int _ColorTheta;
        public int ColorTheta
        {
            get { return _ColorTheta; }
            set { if (_ColorTheta != value) { _ColorTheta = value; Notify("ColorTheta"); } }
        }

        private int _ColorTrade2;
        public int ColorTrade2
        {
            get { return _ColorTrade2; }
            set { if (_ColorTrade2 != value) { _ColorTrade2 = value; Notify("ColorTrade2"); } }
        }

        private int _ColorUpperLimitPrice;
        public int ColorUpperLimitPrice
        {
            get { return _ColorUpperLimitPrice; }
            set { if (_ColorUpperLimitPrice != value) { _ColorUpperLimitPrice = value; Notify("ColorUpperLimitPrice"); } }
        }

        private int _ColorVega;
        public int ColorVega
        {
            get { return _ColorVega; }
            set { if (_ColorVega != value) { _ColorVega = value; Notify("ColorVega"); } }
        }

        private int _ColorYClosedPrice;
        public int ColorYClosedPrice
        {
            get { return _ColorYClosedPrice; }
            set { if (_ColorYClosedPrice != value) { _ColorYClosedPrice = value; Notify("ColorYClosedPrice"); } }
        }

        /// <summary>
        /// Greeks such as Delta are kept as display strings, so a caller must parse them before
        /// doing any arithmetic. An empty string means no value has arrived yet.
        /// </summary>
        private string _Delta = "";
        public string Delta
        {
            get { return _Delta; }
            set { if (_Delta != value) { _Delta = value; Notify("Delta"); } }
        }

        private string _EndDate = "";
        public string EndDate
        {
            get { return _EndDate; }
            set { if (_EndDate != value) { _EndDate = value; Notify("EndDate"); } }
        }

        private string _Gamma = "";
        public string Gamma
        {
            get { return _Gamma; }
            set { if (_Gamma != value) { _Gamma = value; Notify("Gamma"); } }
        }

        private string _HV20 = "";
        public string HV20
        {
            get { return _HV20; }
            set { if (_HV20 != value) { _HV20 = value; Notify("HV20"); } }
        }

        private string _HighPrice = "";
        public string HighPrice
        {
            get { return _HighPrice; }
            set { if (_HighPrice != value) { _HighPrice = value; Notify("HighPrice"); } }
        }

        private string _IV = "";
        public string IV
        {
            get { return _IV; }
            set { if (_IV != value) { _IV = value; Notify("IV"); } }
        }

        private string _IVChange = "";
        public string IVChange
        {
            get { return _IVChange; }
            set { if (_IVChange != value) { _IVChange = value; Notify("IVChange"); } }
        }

        private string _InnerValue = "";
        public string InnerValue
        {
            get { return _InnerValue; }
            set { if (_InnerValue != value) { _InnerValue = value; Notify("InnerValue"); } }
        }

        private string _Leverage = "";
        public string Leverage
        {
            get { return _Leverage; }
            set { if (_Leverage != value) { _Leverage = value; Notify("Leverage"); } }
        }

        private string _LowPrice = "";
        public string LowPrice
        {
            get { return _LowPrice; }
            set { if (_LowPrice != value) { _LowPrice = value; Notify("LowPrice"); } }
        }

        private string _LowerLimitPrice = "";
        public string LowerLimitPrice
        {
            get { return _LowerLimitPrice; }
            set { if (_LowerLimitPrice != value) { _LowerLimitPrice = value; Notify("LowerLimitPrice"); } }
        }

        private string _Margin = "";
        public string Margin
        {
            get { return _Margin; }
            set { if (_Margin != value) { _Margin = value; Notify("Margin"); } }
        }

        /// <summary>
        /// Follows the same double rule as BarValue. The class does not relate the two, so either
        /// can be set without the other, and a zero here is stored as is.
        /// </summary>
        private double _MaxBarValue;
        public double MaxBarValue
        {
            get { return _MaxBarValue; }
            set { if (_MaxBarValue != value) { _MaxBarValue = value; Notify("MaxBarValue"); } }
        }

        private string _Month = "";
        public string Month
        {
            get { return _Month; }
            set { if (_Month != value) { _Month = value; Notify("Month"); } }
        }

        /// <summary>
        /// OpenInterest and YOpenInterest are ints, but TradeVolume and YTradeVolume are strings.
        /// The ints are compared as numbers, while the strings are compared as text, so "100"
        /// followed by "0100" counts as a change.
        /// </summary>
        private int _OpenInterest;
        public int OpenInterest
        {
            get { return _OpenInterest; }
            set { if (_OpenInterest != value) { _OpenInterest = value; Notify("OpenInterest"); } }
        }

        private string _OpeningPrice = "";
        public string OpeningPrice
        {
            get { return _OpeningPrice; }
            set { if (_OpeningPrice != value) { _OpeningPrice = value; Notify("OpeningPrice"); } }
        }

        private string _PIV = "";
        public string PIV
        {
            get { return _PIV; }
            set { if (_PIV != value) { _PIV = value; Notify("PIV"); } }
        }

        /// <summary>
        /// A plain int with no sign or range check, so the row keeps whatever value the caller
        /// assigns.
        /// </summary>
        private int _Position;
        public int Position
        {
            get { return _Position; }
            set { if (_Position != value) { _Position = value; Notify("Position"); } }
        }

        private string _PreIV = "";
        public string PreIV
        {
            get { return _PreIV; }
            set { if (_PreIV != value) { _PreIV = value; Notify("PreIV"); } }
        }

        private string _PremiumRate = "";
        public string PremiumRate
        {
            get { return _PremiumRate; }
            set { if (_PremiumRate != value) { _PremiumRate = value; Notify("PremiumRate"); } }
        }

        private string _RealLeverage = "";
        public string RealLeverage
        {
            get { return _RealLeverage; }
            set { if (_RealLeverage != value) { _RealLeverage = value; Notify("RealLeverage"); } }
        }

        private string _ReferencePrice = "";
        public string ReferencePrice
        {
            get { return _ReferencePrice; }
            set { if (_ReferencePrice != value) { _ReferencePrice = value; Notify("ReferencePrice"); } }
        }

        private string _Rho = "";
        public string Rho
        {
            get { return _Rho; }
            set { if (_Rho != value) { _Rho = value; Notify("Rho"); } }
        }

        private string _SIV = "";
        public string SIV
        {
            get { return _SIV; }
            set { if (_SIV != value) { _SIV = value; Notify("SIV"); } }
        }

        private string _SecurityName = "";
        public string SecurityName
        {
            get { return _SecurityName; }
            set { if (_SecurityName != value) { _SecurityName = value; Notify("SecurityName"); } }
        }

        private string _SellNakedRate = "";
        public string SellNakedRate
        {
            get { return _SellNakedRate; }
            set { if (_SellNakedRate != value) { _SellNakedRate = value; Notify("SellNakedRate"); } }
        }

        private string _SetPRIADJ = "";
        public string SetPRIADJ
        {
            get { return _SetPRIADJ; }
            set { if (_SetPRIADJ != value) { _SetPRIADJ = value; Notify("SetPRIADJ"); } }
        }

        private string _SettlementPrice = "";
        public string SettlementPrice
        {
            get { return _SettlementPrice; }
            set { if (_SettlementPrice != value) { _SettlementPrice = value; Notify("SettlementPrice"); } }
        }

        /// <summary>
        /// A long that starts at 0. The class gives its values no meaning and only compares them to
        /// see whether they changed.
        /// </summary>
        private long _Status;
        public long Status
        {
            get { return _Status; }
            set { if (_Status != value) { _Status = value; Notify("Status"); } }
        }

        private string _Theory = "";
        public string Theory
        {
            get { return _Theory; }
            set { if (_Theory != value) { _Theory = value; Notify("Theory"); } }
        }

        private string _Theta = "";
        public string Theta
        {
            get { return _Theta; }
            set { if (_Theta != value) { _Theta = value; Notify("Theta"); } }
        }

        private string _TimeValue = "";
        public string TimeValue
        {
            get { return _TimeValue; }
            set { if (_TimeValue != value) { _TimeValue = value; Notify("TimeValue"); } }
        }

        private string _TradeQuantity = "";
        public string TradeQuantity
        {
            get { return _TradeQuantity; }
            set { if (_TradeQuantity != value) { _TradeQuantity = value; Notify("TradeQuantity"); } }
        }

        private string _TradeSymbol = "";
        public string TradeSymbol
        {
            get { return _TradeSymbol; }
            set { if (_TradeSymbol != value) { _TradeSymbol = value; Notify("TradeSymbol"); } }
        }

        private string _TradeVolume = "";
        public string TradeVolume
        {
            get { return _TradeVolume; }
            set { if (_TradeVolume != value) { _TradeVolume = value; Notify("TradeVolume"); } }
        }

        private string _TradingPrice = "";
        public string TradingPrice
        {
            get { return _TradingPrice; }
            set { if (_TradingPrice != value) { _TradingPrice = value; Notify("TradingPrice"); } }
        }

        private string _TradingPriceChange = "";
        public string TradingPriceChange
        {
            get { return _TradingPriceChange; }
            set { if (_TradingPriceChange != value) { _TradingPriceChange = value; Notify("TradingPriceChange"); } }
        }

        /// <summary>
        /// Stored as text, so the row does not parse or order times. An older time written after a
        /// newer one still replaces it.
        /// </summary>
        private string _UpdateTime = "";
        public string UpdateTime
        {
            get { return _UpdateTime; }
            set { if (_UpdateTime != value) { _UpdateTime = value; Notify("UpdateTime"); } }
        }

        private string _UpperLimitPrice = "";
        public string UpperLimitPrice
        {
            get { return _UpperLimitPrice; }
            set { if (_UpperLimitPrice != value) { _UpperLimitPrice = value; Notify("UpperLimitPrice"); } }
        }

        private string _Vega = "";
        public string Vega
        {
            get { return _Vega; }
            set { if (_Vega != value) { _Vega = value; Notify("Vega"); } }
        }

        /// <summary>
        /// WorkBuyQty and WorkSellQty are kept separate and never combined here. Each one notifies
        /// on its own when it changes.
        /// </summary>
        private int _WorkBuyQty;
        public int WorkBuyQty
        {
            get { return _WorkBuyQty; }
            set { if (_WorkBuyQty != value) { _WorkBuyQty = value; Notify("WorkBuyQty"); } }
        }

        private int _WorkSellQty;
        public int WorkSellQty
        {
            get { return _WorkSellQty; }
            set { if (_WorkSellQty != value) { _WorkSellQty = value; Notify("WorkSellQty"); } }
        }

        /// <summary>
        /// Stored as text like the other prices. Change and ChangePercent are set independently and
        /// are not recalculated here when this value changes.
        /// </summary>
        private string _YClosedPrice = "";
        public string YClosedPrice
        {
            get { return _YClosedPrice; }
            set { if (_YClosedPrice != value) { _YClosedPrice = value; Notify("YClosedPrice"); } }
        }

        private int _YOpenInterest;
        public int YOpenInterest
        {
            get { return _YOpenInterest; }
            set { if (_YOpenInterest != value) { _YOpenInterest = value; Notify("YOpenInterest"); } }
        }

        /// <summary>
        /// This is the last property. Any new field added to the row should follow the same pattern
        /// of backing field, comparison and Notify call, so that bindings to it refresh.
        /// </summary>
        private string _YTradeVolume = "";
        public string YTradeVolume
        {
            get { return _YTradeVolume; }
            set { if (_YTradeVolume != value) { _YTradeVolume = value; Notify("YTradeVolume"); } }
        }
    }
}
