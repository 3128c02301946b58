/*
 * Holds the quote for the option board's underlying as a flat set of bindable properties, grouped
 * by suffix into the board's own values, the underlying contract's (_Underlying) and the future's
 * (_Future). Every property follows one pattern: a private backing field with a default, a getter,
 * and a setter that stores the value and calls Notify with the property's name only when the new
 * value differs from the old one. Notify raises PropertyChanged, so a WPF binding to that name
 * re-reads the property. No other state or method is shared, and properties may be written in any
 * order.
 */
using System.ComponentModel;
using System.Windows;

namespace OptionTrader
{
    /// <summary>
    /// The underlying (target) of the option board and its quote, as the quote panels (TargetQuote, TargetQuote2) show it
    /// (Common.target): the plain fields are the board's underlying, *_Underlying the underlying contract, *_Future the
    /// future it is priced from. Colours are Order.Common.getColorType classes.
    /// </summary>
    public class TargetData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only from Notify, after a setter has changed a value; while nobody subscribes it
        /// stays null and setters update their fields silently.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes the literal name of its own property, so the string must match the
        /// property name exactly; a misspelled or stale name after a rename leaves bindings showing
        /// the old value with no error.
        /// </summary>
        private void Notify(string name)
        {
            // Copying the delegate into a local before the null test means a listener that
            // unsubscribes on another thread between the test and the call cannot turn the call
            // into a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            // With no subscriber nothing is raised, but the field has still been updated, so a
            // binding attached later reads the current value when it first binds.
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Numeric fields start at zero and string fields at the empty string, so a new instance
        /// shows zeros or blanks until a caller writes values.
        /// </summary>
        private int _Available_Underlying;
        public int Available_Underlying
        {
            get { return _Available_Underlying; }
            // The inequality test keeps repeat writes quiet: setting 5 and then 5 again raises
            // PropertyChanged once, for the first write only, so bound cells are not refreshed for
            // identical values.
            set { if (_Available_Underlying != value) { _Available_Underlying = value; Notify("Available_Underlying"); } }
        }

        /// <summary>
        /// Many quote values, including prices and volatilities, are kept as display strings rather
        /// than numbers, so nothing here parses, rounds or compares them numerically.
        /// </summary>
        private string _BIV_Underlying = "";
        public string BIV_Underlying
        {
            get { return _BIV_Underlying; }
            // String != compares content, not reference, so an equal string built elsewhere raises
            // nothing; "1.50" and "1.5" differ as text, so switching between them does raise the
            // event even though they are numerically equal.
            set { if (_BIV_Underlying != value) { _BIV_Underlying = value; Notify("BIV_Underlying"); } }
        }

        private string _BestBuyPrice = "";
        public string BestBuyPrice
        {
            get { return _BestBuyPrice; }
            // Null is accepted: it differs from the empty-string default, so the field becomes
            // null and the event fires, and a binding then receives null instead of an empty
            // string.
            set { if (_BestBuyPrice != value) { _BestBuyPrice = value; Notify("BestBuyPrice"); } }
        }

        private string _BestBuyPrice_Future = "";
        public string BestBuyPrice_Future
        {
            get { return _BestBuyPrice_Future; }
            // The _Future properties are written independently of the board and underlying groups;
            // nothing here keeps the three groups consistent with each other.
            set { if (_BestBuyPrice_Future != value) { _BestBuyPrice_Future = value; Notify("BestBuyPrice_Future"); } }
        }

        private string _BestBuyPrice_Underlying = "";
        public string BestBuyPrice_Underlying
        {
            get { return _BestBuyPrice_Underlying; }
            set { if (_BestBuyPrice_Underlying != value) { _BestBuyPrice_Underlying = value; Notify("BestBuyPrice_Underlying"); } }
        }

        private string _BestSellPrice = "";
        public string BestSellPrice
        {
            get { return _BestSellPrice; }
            set { if (_BestSellPrice != value) { _BestSellPrice = value; Notify("BestSellPrice"); } }
        }

        private string _BestSellPrice_Future = "";
        public string BestSellPrice_Future
        {
            get { return _BestSellPrice_Future; }
            set { if (_BestSellPrice_Future != value) { _BestSellPrice_Future = value; Notify("BestSellPrice_Future"); } }
        }

        private string _BestSellPrice_Underlying = "";
        public string BestSellPrice_Underlying
        {
            get { return _BestSellPrice_Underlying; }
            set { if (_BestSellPrice_Underlying != value) { _BestSellPrice_Underlying = value; Notify("BestSellPrice_Underlying"); } }
        }

        /// <summary>
        /// The only property of type Visibility; it starts Collapsed, so elements bound to it take
        /// no layout space until a caller sets Visible, while Hidden would keep the space but hide
        /// the content.
        /// </summary>
        private Visibility _BidAskVisibility_Underlying = Visibility.Collapsed;
        public Visibility BidAskVisibility_Underlying
        {
            get { return _BidAskVisibility_Underlying; }
            // Enum values compare by value, so assigning Collapsed again while already collapsed
            // raises nothing.
            set { if (_BidAskVisibility_Underlying != value) { _BidAskVisibility_Underlying = value; Notify("BidAskVisibility_Underlying"); } }
        }

        /// <summary>
        /// Bid and ask sizes are int, while the trading volumes further down are long, so only
        /// those two can hold a total above 2,147,483,647.
        /// </summary>
        private int _BuyVolume;
        public int BuyVolume
        {
            get { return _BuyVolume; }
            set { if (_BuyVolume != value) { _BuyVolume = value; Notify("BuyVolume"); } }
        }

        private int _BuyVolume_Underlying;
        public int BuyVolume_Underlying
        {
            get { return _BuyVolume_Underlying; }
            set { if (_BuyVolume_Underlying != value) { _BuyVolume_Underlying = value; Notify("BuyVolume_Underlying"); } }
        }

        private string _Change = "";
        public string Change
        {
            get { return _Change; }
            // Change and ChangePercent are separate strings; neither is derived here from
            // TradingPrice or YClosedPrice, so the caller writes each one.
            set { if (_Change != value) { _Change = value; Notify("Change"); } }
        }

        private string _ChangePercent = "";
        public string ChangePercent
        {
            get { return _ChangePercent; }
            set { if (_ChangePercent != value) { _ChangePercent = value; Notify("ChangePercent"); } }
        }

        private string _ChangePercent_Underlying = "";
        public string ChangePercent_Underlying
        {
            get { return _ChangePercent_Underlying; }
            set { if (_ChangePercent_Underlying != value) { _ChangePercent_Underlying = value; Notify("ChangePercent_Underlying"); } }
        }

        private string _Change_Underlying = "";
        public string Change_Underlying
        {
            get { return _Change_Underlying; }
            set { if (_Change_Underlying != value) { _Change_Underlying = value; Notify("Change_Underlying"); } }
        }

        /// <summary>
        /// Colour properties are plain ints defaulting to 0 and are separate from the values they
        /// colour: writing TradingPrice leaves ColorTradingPrice untouched, so a caller must set
        /// both for the display to agree.
        /// </summary>
        private int _ColorAsk;
        public int ColorAsk
        {
            get { return _ColorAsk; }
            set { if (_ColorAsk != value) { _ColorAsk = value; Notify("ColorAsk"); } }
        }

        private int _ColorAsk_Underlying;
        public int ColorAsk_Underlying
        {
            get { return _ColorAsk_Underlying; }
            set { if (_ColorAsk_Underlying != value) { _ColorAsk_Underlying = value; Notify("ColorAsk_Underlying"); } }
        }

        private int _ColorBestBuy;
        public int ColorBestBuy
        {
            get { return _ColorBestBuy; }
            set { if (_ColorBestBuy != value) { _ColorBestBuy = value; Notify("ColorBestBuy"); } }
        }

        private int _ColorBestBuy_Underlying;
        public int ColorBestBuy_Underlying
        {
            get { return _ColorBestBuy_Underlying; }
            set { if (_ColorBestBuy_Underlying != value) { _ColorBestBuy_Underlying = value; Notify("ColorBestBuy_Underlying"); } }
        }

        private int _ColorBestSell;
        public int ColorBestSell
        {
            get { return _ColorBestSell; }
            set { if (_ColorBestSell != value) { _ColorBestSell = value; Notify("ColorBestSell"); } }
        }

        private int _ColorBestSell_Underlying;
        public int ColorBestSell_Underlying
        {
            get { return _ColorBestSell_Underlying; }
            set { if (_ColorBestSell_Underlying != value) { _ColorBestSell_Underlying = value; Notify("ColorBestSell_Underlying"); } }
        }

        private int _ColorBid;
        public int ColorBid
        {
            get { return _ColorBid; }
            set { if (_ColorBid != value) { _ColorBid = value; Notify("ColorBid"); } }
        }

        private int _ColorBid_Underlying;
        public int ColorBid_Underlying
        {
            get { return _ColorBid_Underlying; }
            set { if (_ColorBid_Underlying != value) { _ColorBid_Underlying = value; Notify("ColorBid_Underlying"); } }
        }

        private int _ColorHigh;
        public int ColorHigh
        {
            get { return _ColorHigh; }
            set { if (_ColorHigh != value) { _ColorHigh = value; Notify("ColorHigh"); } }
        }

        private int _ColorHigh_Underlying;
        public int ColorHigh_Underlying
        {
            get { return _ColorHigh_Underlying; }
            set { if (_ColorHigh_Underlying != value) { _ColorHigh_Underlying = value; Notify("ColorHigh_Underlying"); } }
        }

        private int _ColorIV;
        public int ColorIV
        {
            get { return _ColorIV; }
            set { if (_ColorIV != value) { _ColorIV = value; Notify("ColorIV"); } }
        }

        private int _ColorIV_Underlying;
        public int ColorIV_Underlying
        {
            get { return _ColorIV_Underlying; }
            set { if (_ColorIV_Underlying != value) { _ColorIV_Underlying = value; Notify("ColorIV_Underlying"); } }
        }

        private int _ColorLow;
        public int ColorLow
        {
            get { return _ColorLow; }
            set { if (_ColorLow != value) { _ColorLow = value; Notify("ColorLow"); } }
        }

        private int _ColorLow_Underlying;
        public int ColorLow_Underlying
        {
            get { return _ColorLow_Underlying; }
            set { if (_ColorLow_Underlying != value) { _ColorLow_Underlying = value; Notify("ColorLow_Underlying"); } }
        }

        private int _ColorTradingPrice;
        public int ColorTradingPrice
        {
            get { return _ColorTradingPrice; }
            set { if (_ColorTradingPrice != value) { _ColorTradingPrice = value; Notify("ColorTradingPrice"); } }
        }

        /// <summary>
        /// ColorTradingPrice2 and ColorTradingPrice2_Underlying have no TradingPrice2 counterpart
        /// in this class; they are set and notified like the other colours.
        /// </summary>
        private int _ColorTradingPrice2;
        public int ColorTradingPrice2
        {
            get { return _ColorTradingPrice2; }
            set { if (_ColorTradingPrice2 != value) { _ColorTradingPrice2 = value; Notify("ColorTradingPrice2"); } }
        }

        private int _ColorTradingPrice2_Underlying;
        public int ColorTradingPrice2_Underlying
        {
            get { return _ColorTradingPrice2_Underlying; }
            set { if (_ColorTradingPrice2_Underlying != value) { _ColorTradingPrice2_Underlying = value; Notify("ColorTradingPrice2_Underlying"); } }
        }

        private int _ColorTradingPrice_Underlying;
        public int ColorTradingPrice_Underlying
        {
            get { return _ColorTradingPrice_Underlying; }
            set { if (_ColorTradingPrice_Underlying != value) { _ColorTradingPrice_Underlying = value; Notify("ColorTradingPrice_Underlying"); } }
        }

        /// <summary>
        /// Delta exists only for the board group; there is no Delta_Underlying or Delta_Future.
        /// </summary>
        private string _Delta = "";
        public string Delta
        {
            get { return _Delta; }
            set { if (_Delta != value) { _Delta = value; Notify("Delta"); } }
        }

        /// <summary>
        /// Each of the three groups has its own EndDate string; none is parsed, so whatever date
        /// format the caller writes is shown as is.
        /// </summary>
        private string _EndDate = "";
        public string EndDate
        {
            get { return _EndDate; }
            set { if (_EndDate != value) { _EndDate = value; Notify("EndDate"); } }
        }

        private string _EndDate_Future = "";
        public string EndDate_Future
        {
            get { return _EndDate_Future; }
            set { if (_EndDate_Future != value) { _EndDate_Future = value; Notify("EndDate_Future"); } }
        }

        private string _EndDate_Underlying = "";
        public string EndDate_Underlying
        {
            get { return _EndDate_Underlying; }
            set { if (_EndDate_Underlying != value) { _EndDate_Underlying = value; Notify("EndDate_Underlying"); } }
        }

        /// <summary>
        /// Moving-average figures for the underlying are long integers rather than display strings,
        /// so any scaling or formatting for display has to happen in the binding or the caller.
        /// </summary>
        private long _GVX_MA10_Underlying;
        public long GVX_MA10_Underlying
        {
            get { return _GVX_MA10_Underlying; }
            set { if (_GVX_MA10_Underlying != value) { _GVX_MA10_Underlying = value; Notify("GVX_MA10_Underlying"); } }
        }

        /// <summary>
        /// Properties are declared alphabetically rather than by group, so MA3 follows MA10;
        /// declaration order has no effect on behaviour.
        /// </summary>
        private long _GVX_MA3_Underlying;
        public long GVX_MA3_Underlying
        {
            get { return _GVX_MA3_Underlying; }
            set { if (_GVX_MA3_Underlying != value) { _GVX_MA3_Underlying = value; Notify("GVX_MA3_Underlying"); } }
        }

        private long _GVX_MA5_Underlying;
        public long GVX_MA5_Underlying
        {
            get { return _GVX_MA5_Underlying; }
            set { if (_GVX_MA5_Underlying != value) { _GVX_MA5_Underlying = value; Notify("GVX_MA5_Underlying"); } }
        }

        /// <summary>
        /// HV20 and HV20_Underlying are text like the other volatility figures, so an empty string
        /// means no value has been written yet.
        /// </summary>
        private string _HV20 = "";
        public string HV20
        {
            get { return _HV20; }
            set { if (_HV20 != value) { _HV20 = value; Notify("HV20"); } }
        }

        private string _HV20_Underlying = "";
        public string HV20_Underlying
        {
            get { return _HV20_Underlying; }
            set { if (_HV20_Underlying != value) { _HV20_Underlying = value; Notify("HV20_Underlying"); } }
        }

        private string _HighPrice = "";
        public string HighPrice
        {
            get { return _HighPrice; }
            set { if (_HighPrice != value) { _HighPrice = value; Notify("HighPrice"); } }
        }

        private string _HighPrice_Underlying = "";
        public string HighPrice_Underlying
        {
            get { return _HighPrice_Underlying; }
            set { if (_HighPrice_Underlying != value) { _HighPrice_Underlying = value; Notify("HighPrice_Underlying"); } }
        }

        /// <summary>
        /// IV and IV_Underlying, like BIV, SIV and PIV for the underlying, are strings with no
        /// numeric check, so any text written is accepted and shown.
        /// </summary>
        private string _IV = "";
        public string IV
        {
            get { return _IV; }
            set { if (_IV != value) { _IV = value; Notify("IV"); } }
        }

        private string _IV_Underlying = "";
        public string IV_Underlying
        {
            get { return _IV_Underlying; }
            set { if (_IV_Underlying != value) { _IV_Underlying = value; Notify("IV_Underlying"); } }
        }

        /// <summary>
        /// LeftDay is a string, so any day count arrives already formatted; an empty value shows as
        /// a blank.
        /// </summary>
        private string _LeftDay = "";
        public string LeftDay
        {
            get { return _LeftDay; }
            set { if (_LeftDay != value) { _LeftDay = value; Notify("LeftDay"); } }
        }

        private string _LeftDay_Underlying = "";
        public string LeftDay_Underlying
        {
            get { return _LeftDay_Underlying; }
            set { if (_LeftDay_Underlying != value) { _LeftDay_Underlying = value; Notify("LeftDay_Underlying"); } }
        }

        /// <summary>
        /// LookUpName_Future has no board or underlying counterpart; like the other strings it
        /// starts empty.
        /// </summary>
        private string _LookUpName_Future = "";
        public string LookUpName_Future
        {
            get { return _LookUpName_Future; }
            set { if (_LookUpName_Future != value) { _LookUpName_Future = value; Notify("LookUpName_Future"); } }
        }

        private string _LowPrice = "";
        public string LowPrice
        {
            get { return _LowPrice; }
            set { if (_LowPrice != value) { _LowPrice = value; Notify("LowPrice"); } }
        }

        private string _LowPrice_Underlying = "";
        public string LowPrice_Underlying
        {
            get { return _LowPrice_Underlying; }
            set { if (_LowPrice_Underlying != value) { _LowPrice_Underlying = value; Notify("LowPrice_Underlying"); } }
        }

        private long _MA10_Underlying;
        public long MA10_Underlying
        {
            get { return _MA10_Underlying; }
            set { if (_MA10_Underlying != value) { _MA10_Underlying = value; Notify("MA10_Underlying"); } }
        }

        private long _MA20_Underlying;
        public long MA20_Underlying
        {
            get { return _MA20_Underlying; }
            set { if (_MA20_Underlying != value) { _MA20_Underlying = value; Notify("MA20_Underlying"); } }
        }

        private long _MA5_Underlying;
        public long MA5_Underlying
        {
            get { return _MA5_Underlying; }
            set { if (_MA5_Underlying != value) { _MA5_Underlying = value; Notify("MA5_Underlying"); } }
        }

        /// <summary>
        /// MarketPosition and Position are text, while Position_Underlying is an int; they are set
        /// separately and nothing here makes them agree.
        /// </summary>
        private string _MarketPosition = "";
        public string MarketPosition
        {
            get { return _MarketPosition; }
            set { if (_MarketPosition != value) { _MarketPosition = value; Notify("MarketPosition"); } }
        }

        private string _Month = "";
        public string Month
        {
            get { return _Month; }
            set { if (_Month != value) { _Month = value; Notify("Month"); } }
        }

        /// <summary>
        /// Name, Name_Underlying, Name_Future and SecurityName_Underlying are independent strings;
        /// setting one never changes another.
        /// </summary>
        private string _Name = "";
        public string Name
        {
            get { return _Name; }
            set { if (_Name != value) { _Name = value; Notify("Name"); } }
        }

        private string _Name_Future = "";
        public string Name_Future
        {
            get { return _Name_Future; }
            set { if (_Name_Future != value) { _Name_Future = value; Notify("Name_Future"); } }
        }

        private string _Name_Underlying = "";
        public string Name_Underlying
        {
            get { return _Name_Underlying; }
            set { if (_Name_Underlying != value) { _Name_Underlying = value; Notify("Name_Underlying"); } }
        }

        private string _OpeningPrice = "";
        public string OpeningPrice
        {
            get { return _OpeningPrice; }
            set { if (_OpeningPrice != value) { _OpeningPrice = value; Notify("OpeningPrice"); } }
        }

        private string _PIV_Underlying = "";
        public string PIV_Underlying
        {
            get { return _PIV_Underlying; }
            set { if (_PIV_Underlying != value) { _PIV_Underlying = value; Notify("PIV_Underlying"); } }
        }

        private string _Position = "";
        public string Position
        {
            get { return _Position; }
            set { if (_Position != value) { _Position = value; Notify("Position"); } }
        }

        /// <summary>
        /// Position_Underlying starts at 0, so a zero position and a position not yet written look
        /// the same to a binding.
        /// </summary>
        private int _Position_Underlying;
        public int Position_Underlying
        {
            get { return _Position_Underlying; }
            set { if (_Position_Underlying != value) { _Position_Underlying = value; Notify("Position_Underlying"); } }
        }

        /// <summary>
        /// ReferencePrice exists only for the future and underlying groups, not for the board
        /// itself.
        /// </summary>
        private string _ReferencePrice_Future = "";
        public string ReferencePrice_Future
        {
            get { return _ReferencePrice_Future; }
            set { if (_ReferencePrice_Future != value) { _ReferencePrice_Future = value; Notify("ReferencePrice_Future"); } }
        }

        private string _ReferencePrice_Underlying = "";
        public string ReferencePrice_Underlying
        {
            get { return _ReferencePrice_Underlying; }
            set { if (_ReferencePrice_Underlying != value) { _ReferencePrice_Underlying = value; Notify("ReferencePrice_Underlying"); } }
        }

        private string _SIV_Underlying = "";
        public string SIV_Underlying
        {
            get { return _SIV_Underlying; }
            set { if (_SIV_Underlying != value) { _SIV_Underlying = value; Notify("SIV_Underlying"); } }
        }

        private string _SecurityName_Underlying = "";
        public string SecurityName_Underlying
        {
            get { return _SecurityName_Underlying; }
            set { if (_SecurityName_Underlying != value) { _SecurityName_Underlying = value; Notify("SecurityName_Underlying"); } }
        }

        private int _SellVolume;
        public int SellVolume
        {
            get { return _SellVolume; }
            set { if (_SellVolume != value) { _SellVolume = value; Notify("SellVolume"); } }
        }

        private int _SellVolume_Underlying;
        public int SellVolume_Underlying
        {
            get { return _SellVolume_Underlying; }
            set { if (_SellVolume_Underlying != value) { _SellVolume_Underlying = value; Notify("SellVolume_Underlying"); } }
        }

        private string _Symbol = "";
        public string Symbol
        {
            get { return _Symbol; }
            set { if (_Symbol != value) { _Symbol = value; Notify("Symbol"); } }
        }

        private string _Symbol_Underlying = "";
        public string Symbol_Underlying
        {
            get { return _Symbol_Underlying; }
            set { if (_Symbol_Underlying != value) { _Symbol_Underlying = value; Notify("Symbol_Underlying"); } }
        }

        /// <summary>
        /// Time and Time_Underlying are compared as text, so a new update carrying the same time
        /// text raises no event for them even when other fields change.
        /// </summary>
        private string _Time = "";
        public string Time
        {
            get { return _Time; }
            set { if (_Time != value) { _Time = value; Notify("Time"); } }
        }

        private string _Time_Underlying = "";
        public string Time_Underlying
        {
            get { return _Time_Underlying; }
            set { if (_Time_Underlying != value) { _Time_Underlying = value; Notify("Time_Underlying"); } }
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

        private string _TradingPriceChange_Underlying = "";
        public string TradingPriceChange_Underlying
        {
            get { return _TradingPriceChange_Underlying; }
            set { if (_TradingPriceChange_Underlying != value) { _TradingPriceChange_Underlying = value; Notify("TradingPriceChange_Underlying"); } }
        }

        private string _TradingPrice_Future = "";
        public string TradingPrice_Future
        {
            get { return _TradingPrice_Future; }
            set { if (_TradingPrice_Future != value) { _TradingPrice_Future = value; Notify("TradingPrice_Future"); } }
        }

        private string _TradingPrice_Underlying = "";
        public string TradingPrice_Underlying
        {
            get { return _TradingPrice_Underlying; }
            set { if (_TradingPrice_Underlying != value) { _TradingPrice_Underlying = value; Notify("TradingPrice_Underlying"); } }
        }

        /// <summary>
        /// TradingVolume is compared exactly, so a change of even one unit raises the event.
        /// </summary>
        private long _TradingVolume;
        public long TradingVolume
        {
            get { return _TradingVolume; }
            set { if (_TradingVolume != value) { _TradingVolume = value; Notify("TradingVolume"); } }
        }

        private long _TradingVolume_Underlying;
        public long TradingVolume_Underlying
        {
            get { return _TradingVolume_Underlying; }
            set { if (_TradingVolume_Underlying != value) { _TradingVolume_Underlying = value; Notify("TradingVolume_Underlying"); } }
        }

        /// <summary>
        /// YClosedPrice and YClosedPrice_Underlying close the list and follow the same change-only
        /// pattern as every property above.
        /// </summary>
        private string _YClosedPrice = "";
        public string YClosedPrice
        {
            get { return _YClosedPrice; }
            set { if (_YClosedPrice != value) { _YClosedPrice = value; Notify("YClosedPrice"); } }
        }

        private string _YClosedPrice_Underlying = "";
        public string YClosedPrice_Underlying
        {
            get { return _YClosedPrice_Underlying; }
            set { if (_YClosedPrice_Underlying != value) { _YClosedPrice_Underlying = value; Notify("YClosedPrice_Underlying"); } }
        }
    }
}
