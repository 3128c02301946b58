/*
 * Holds the display state of one ladder row as private fields behind public properties, and
 * includes no logic beyond storing values and announcing them. Each setter compares the old and
 * new value with the static object.Equals, which handles null and compares value types by value.
 * It stores the value and raises PropertyChanged only when they differ, so reassigning the same
 * value causes no rebinding work. No setter checks ranges or derives one property from another, so
 * related pairs such as Price and PriceLong, or TradeQuantity and TradeQuantityString, stay
 * consistent only if callers set both. ini() resets a chosen subset of properties through those
 * same setters, so a reset notifies only what actually changed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace SpreadTrade.DataModels
{
    /// <summary>
    /// One price row of the spread ladder (SpreadTradeView.QuoteDataGridItemsSource, the rows of myDataGrid): the
    /// price, the bid/ask and trade volumes at it, the working and filled order marks, and the colour codes and
    /// cursors the ladder's cell templates bind to. Every property raises PropertyChanged when its value changes.
    /// </summary>
    public class QuoteDataViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised synchronously on whatever thread runs the setter, and once per changed property,
        /// with no batching.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string fields start as null, not as an empty string. ini sets most of them to "",
        /// and because null and "" are unequal, the first ini on a new row raises a change for each
        /// of them.
        /// </summary>
        private string _Alert;
        private string _Ask;
        private string _AskCount;
        private double _AskCurrentTradesRatio;
        private double _AskMarketRatio;
        private double _AskMarketRatio2;
        private double _AskProfileRatio;
        private string _AskSnapShot;
        private string _Bid;
        private string _BidCount;
        private double _BidCurrentTradesRatio;
        private double _BidMarketRatio;
        private double _BidMarketRatio2;
        private double _BidProfileRatio;
        private string _BidSnapShot;
        private string _Buy;
        /// <summary>
        /// The cursor fields are null until assigned. ini sets only Cursor_TypeR and Cursor_TypeG,
        /// so BuyCursor, CenterCursor, ChangePriceCursor and SellCursor stay null until other code
        /// sets them.
        /// </summary>
        private Cursor _BuyCursor;
        private string _BuyMatch;
        private string _BuyMatch2;
        private string _BuyWork;
        private string _BuyWork2;
        private Cursor _CenterCursor;
        private Cursor _ChangePriceCursor;
        /// <summary>
        /// The colour codes start at 0. ini resets only Color_CenterLine, Color_Up, Color_Down,
        /// Color_Price, Color_Bid and Color_Ask, so the other codes keep whatever value they last
        /// had across a reset.
        /// </summary>
        private int _Color_Ask;
        private int _Color_Bid;
        private int _Color_CenterLine;
        private int _Color_Down;
        private int _Color_Down2;
        private int _Color_OrderBack;
        private int _Color_OrderBackAsk;
        private int _Color_OrderBackBid;
        private int _Color_OrderBackOCOAsk;
        private int _Color_OrderBackOCOBid;
        private int _Color_Position_Long_Price;
        private int _Color_Position_Short_Price;
        private int _Color_Price;
        private int _Color_Report;
        private int _Color_Report2;
        private int _Color_SnapshotBackAsk;
        private int _Color_SnapshotBackBid;
        private int _Color_TAsk;
        private int _Color_TBid;
        private int _Color_TPrice;
        private int _Color_Up;
        private int _Color_Up2;
        private string _CurrentTradesAsk;
        private string _CurrentTradesBid;
        private int _CurrentTradesMax;
        private Cursor _Cursor_TypeG;
        private Cursor _Cursor_TypeR;
        private int _FlagOfBuySell;
        /// <summary>
        /// Starts at 0.0 and is not touched by ini, so the font size survives a row reset.
        /// </summary>
        private double _Font_Size;
        private FontWeight _Font_Weight;
        private int _Highlightdigit;
        private int _MarketMax;
        private string _Price;
        private string _PriceB;
        private string _PriceF;
        /// <summary>
        /// A row that has never had ini called reads 0 here, not the long.MinValue that ini uses to
        /// mark an empty level.
        /// </summary>
        private long _PriceLong;
        private string _PriceVolAsk;
        private string _PriceVolBid;
        private int _PriceVolMax;
        private string _PricebyVol;
        private int _PricebyVolMax;
        /// <summary>
        /// None of the GridLength fields are reset by ini, so column widths set on a row persist
        /// when the row is cleared.
        /// </summary>
        private GridLength _ReportBuyWidth;
        private GridLength _ReportSellWidth;
        private string _Sell;
        private Cursor _SellCursor;
        private string _Symbol;
        private int _TradeQuantity;
        private string _TradeQuantityString;
        private string _TradeVolume;
        private GridLength _Width_Position_Long;
        private GridLength _Width_Position_Short;

        public string Alert
        {
            get { return _Alert; }
            // The static Equals is null-safe, so assigning null to a fresh row (null == null)
            // raises nothing, while going from null to "" does raise. String comparison here is
            // ordinal and case-sensitive.
            set { if (!Equals(_Alert, value)) { _Alert = value; OnPropertyChanged(nameof(Alert)); } }
        }

        public string Ask
        {
            get { return _Ask; }
            set { if (!Equals(_Ask, value)) { _Ask = value; OnPropertyChanged(nameof(Ask)); } }
        }

        public string AskCount
        {
            get { return _AskCount; }
            set { if (!Equals(_AskCount, value)) { _AskCount = value; OnPropertyChanged(nameof(AskCount)); } }
        }

        public double AskCurrentTradesRatio
        {
            get { return _AskCurrentTradesRatio; }
            // The boxed double is compared with Double.Equals, which treats NaN as equal to NaN,
            // so setting NaN twice notifies once. It also treats 0.0 and -0.0 as equal, so
            // switching between them raises nothing.
            set { if (!Equals(_AskCurrentTradesRatio, value)) { _AskCurrentTradesRatio = value; OnPropertyChanged(nameof(AskCurrentTradesRatio)); } }
        }

        public double AskMarketRatio
        {
            get { return _AskMarketRatio; }
            set { if (!Equals(_AskMarketRatio, value)) { _AskMarketRatio = value; OnPropertyChanged(nameof(AskMarketRatio)); } }
        }

        public double AskMarketRatio2
        {
            get { return _AskMarketRatio2; }
            set { if (!Equals(_AskMarketRatio2, value)) { _AskMarketRatio2 = value; OnPropertyChanged(nameof(AskMarketRatio2)); } }
        }

        public double AskProfileRatio
        {
            get { return _AskProfileRatio; }
            set { if (!Equals(_AskProfileRatio, value)) { _AskProfileRatio = value; OnPropertyChanged(nameof(AskProfileRatio)); } }
        }

        public string AskSnapShot
        {
            get { return _AskSnapShot; }
            set { if (!Equals(_AskSnapShot, value)) { _AskSnapShot = value; OnPropertyChanged(nameof(AskSnapShot)); } }
        }

        public string Bid
        {
            get { return _Bid; }
            set { if (!Equals(_Bid, value)) { _Bid = value; OnPropertyChanged(nameof(Bid)); } }
        }

        public string BidCount
        {
            get { return _BidCount; }
            set { if (!Equals(_BidCount, value)) { _BidCount = value; OnPropertyChanged(nameof(BidCount)); } }
        }

        public double BidCurrentTradesRatio
        {
            get { return _BidCurrentTradesRatio; }
            set { if (!Equals(_BidCurrentTradesRatio, value)) { _BidCurrentTradesRatio = value; OnPropertyChanged(nameof(BidCurrentTradesRatio)); } }
        }

        public double BidMarketRatio
        {
            get { return _BidMarketRatio; }
            set { if (!Equals(_BidMarketRatio, value)) { _BidMarketRatio = value; OnPropertyChanged(nameof(BidMarketRatio)); } }
        }

        public double BidMarketRatio2
        {
            get { return _BidMarketRatio2; }
            set { if (!Equals(_BidMarketRatio2, value)) { _BidMarketRatio2 = value; OnPropertyChanged(nameof(BidMarketRatio2)); } }
        }

        public double BidProfileRatio
        {
            get { return _BidProfileRatio; }
            set { if (!Equals(_BidProfileRatio, value)) { _BidProfileRatio = value; OnPropertyChanged(nameof(BidProfileRatio)); } }
        }

        public string BidSnapShot
        {
            get { return _BidSnapShot; }
            set { if (!Equals(_BidSnapShot, value)) { _BidSnapShot = value; OnPropertyChanged(nameof(BidSnapShot)); } }
        }

        public string Buy
        {
            get { return _Buy; }
            set { if (!Equals(_Buy, value)) { _Buy = value; OnPropertyChanged(nameof(Buy)); } }
        }

        public Cursor BuyCursor
        {
            get { return _BuyCursor; }
            // Assigning the same Cursor instance again is equal to the stored one and raises
            // nothing. Only a change to a different cursor notifies the cell templates.
            set { if (!Equals(_BuyCursor, value)) { _BuyCursor = value; OnPropertyChanged(nameof(BuyCursor)); } }
        }

        public string BuyMatch
        {
            get { return _BuyMatch; }
            set { if (!Equals(_BuyMatch, value)) { _BuyMatch = value; OnPropertyChanged(nameof(BuyMatch)); } }
        }

        public string BuyMatch2
        {
            get { return _BuyMatch2; }
            set { if (!Equals(_BuyMatch2, value)) { _BuyMatch2 = value; OnPropertyChanged(nameof(BuyMatch2)); } }
        }

        public string BuyWork
        {
            get { return _BuyWork; }
            set { if (!Equals(_BuyWork, value)) { _BuyWork = value; OnPropertyChanged(nameof(BuyWork)); } }
        }

        public string BuyWork2
        {
            get { return _BuyWork2; }
            set { if (!Equals(_BuyWork2, value)) { _BuyWork2 = value; OnPropertyChanged(nameof(BuyWork2)); } }
        }

        public Cursor CenterCursor
        {
            get { return _CenterCursor; }
            set { if (!Equals(_CenterCursor, value)) { _CenterCursor = value; OnPropertyChanged(nameof(CenterCursor)); } }
        }

        public Cursor ChangePriceCursor
        {
            get { return _ChangePriceCursor; }
            set { if (!Equals(_ChangePriceCursor, value)) { _ChangePriceCursor = value; OnPropertyChanged(nameof(ChangePriceCursor)); } }
        }

        public int Color_Ask
        {
            get { return _Color_Ask; }
            // The int is boxed for the comparison, but equality is still by value. Assigning code
            // 1 when the field already holds 1 raises nothing.
            set { if (!Equals(_Color_Ask, value)) { _Color_Ask = value; OnPropertyChanged(nameof(Color_Ask)); } }
        }

        public int Color_Bid
        {
            get { return _Color_Bid; }
            set { if (!Equals(_Color_Bid, value)) { _Color_Bid = value; OnPropertyChanged(nameof(Color_Bid)); } }
        }

        public int Color_CenterLine
        {
            get { return _Color_CenterLine; }
            set { if (!Equals(_Color_CenterLine, value)) { _Color_CenterLine = value; OnPropertyChanged(nameof(Color_CenterLine)); } }
        }

        public int Color_Down
        {
            get { return _Color_Down; }
            set { if (!Equals(_Color_Down, value)) { _Color_Down = value; OnPropertyChanged(nameof(Color_Down)); } }
        }

        public int Color_Down2
        {
            get { return _Color_Down2; }
            set { if (!Equals(_Color_Down2, value)) { _Color_Down2 = value; OnPropertyChanged(nameof(Color_Down2)); } }
        }

        public int Color_OrderBack
        {
            get { return _Color_OrderBack; }
            set { if (!Equals(_Color_OrderBack, value)) { _Color_OrderBack = value; OnPropertyChanged(nameof(Color_OrderBack)); } }
        }

        public int Color_OrderBackAsk
        {
            get { return _Color_OrderBackAsk; }
            set { if (!Equals(_Color_OrderBackAsk, value)) { _Color_OrderBackAsk = value; OnPropertyChanged(nameof(Color_OrderBackAsk)); } }
        }

        public int Color_OrderBackBid
        {
            get { return _Color_OrderBackBid; }
            set { if (!Equals(_Color_OrderBackBid, value)) { _Color_OrderBackBid = value; OnPropertyChanged(nameof(Color_OrderBackBid)); } }
        }

        public int Color_OrderBackOCOAsk
        {
            get { return _Color_OrderBackOCOAsk; }
            set { if (!Equals(_Color_OrderBackOCOAsk, value)) { _Color_OrderBackOCOAsk = value; OnPropertyChanged(nameof(Color_OrderBackOCOAsk)); } }
        }

        public int Color_OrderBackOCOBid
        {
            get { return _Color_OrderBackOCOBid; }
            set { if (!Equals(_Color_OrderBackOCOBid, value)) { _Color_OrderBackOCOBid = value; OnPropertyChanged(nameof(Color_OrderBackOCOBid)); } }
        }

        public int Color_Position_Long_Price
        {
            get { return _Color_Position_Long_Price; }
            set { if (!Equals(_Color_Position_Long_Price, value)) { _Color_Position_Long_Price = value; OnPropertyChanged(nameof(Color_Position_Long_Price)); } }
        }

        public int Color_Position_Short_Price
        {
            get { return _Color_Position_Short_Price; }
            set { if (!Equals(_Color_Position_Short_Price, value)) { _Color_Position_Short_Price = value; OnPropertyChanged(nameof(Color_Position_Short_Price)); } }
        }

        public int Color_Price
        {
            get { return _Color_Price; }
            set { if (!Equals(_Color_Price, value)) { _Color_Price = value; OnPropertyChanged(nameof(Color_Price)); } }
        }

        public int Color_Report
        {
            get { return _Color_Report; }
            set { if (!Equals(_Color_Report, value)) { _Color_Report = value; OnPropertyChanged(nameof(Color_Report)); } }
        }

        public int Color_Report2
        {
            get { return _Color_Report2; }
            set { if (!Equals(_Color_Report2, value)) { _Color_Report2 = value; OnPropertyChanged(nameof(Color_Report2)); } }
        }

        public int Color_SnapshotBackAsk
        {
            get { return _Color_SnapshotBackAsk; }
            set { if (!Equals(_Color_SnapshotBackAsk, value)) { _Color_SnapshotBackAsk = value; OnPropertyChanged(nameof(Color_SnapshotBackAsk)); } }
        }

        public int Color_SnapshotBackBid
        {
            get { return _Color_SnapshotBackBid; }
            set { if (!Equals(_Color_SnapshotBackBid, value)) { _Color_SnapshotBackBid = value; OnPropertyChanged(nameof(Color_SnapshotBackBid)); } }
        }

        public int Color_TAsk
        {
            get { return _Color_TAsk; }
            set { if (!Equals(_Color_TAsk, value)) { _Color_TAsk = value; OnPropertyChanged(nameof(Color_TAsk)); } }
        }

        public int Color_TBid
        {
            get { return _Color_TBid; }
            set { if (!Equals(_Color_TBid, value)) { _Color_TBid = value; OnPropertyChanged(nameof(Color_TBid)); } }
        }

        public int Color_TPrice
        {
            get { return _Color_TPrice; }
            set { if (!Equals(_Color_TPrice, value)) { _Color_TPrice = value; OnPropertyChanged(nameof(Color_TPrice)); } }
        }

        public int Color_Up
        {
            get { return _Color_Up; }
            set { if (!Equals(_Color_Up, value)) { _Color_Up = value; OnPropertyChanged(nameof(Color_Up)); } }
        }

        public int Color_Up2
        {
            get { return _Color_Up2; }
            set { if (!Equals(_Color_Up2, value)) { _Color_Up2 = value; OnPropertyChanged(nameof(Color_Up2)); } }
        }

        public string CurrentTradesAsk
        {
            get { return _CurrentTradesAsk; }
            set { if (!Equals(_CurrentTradesAsk, value)) { _CurrentTradesAsk = value; OnPropertyChanged(nameof(CurrentTradesAsk)); } }
        }

        public string CurrentTradesBid
        {
            get { return _CurrentTradesBid; }
            set { if (!Equals(_CurrentTradesBid, value)) { _CurrentTradesBid = value; OnPropertyChanged(nameof(CurrentTradesBid)); } }
        }

        public int CurrentTradesMax
        {
            get { return _CurrentTradesMax; }
            // The value is stored as given, with no clamping. A negative or zero maximum passes
            // straight through to bindings.
            set { if (!Equals(_CurrentTradesMax, value)) { _CurrentTradesMax = value; OnPropertyChanged(nameof(CurrentTradesMax)); } }
        }

        public Cursor Cursor_TypeG
        {
            get { return _Cursor_TypeG; }
            set { if (!Equals(_Cursor_TypeG, value)) { _Cursor_TypeG = value; OnPropertyChanged(nameof(Cursor_TypeG)); } }
        }

        public Cursor Cursor_TypeR
        {
            get { return _Cursor_TypeR; }
            set { if (!Equals(_Cursor_TypeR, value)) { _Cursor_TypeR = value; OnPropertyChanged(nameof(Cursor_TypeR)); } }
        }

        public int FlagOfBuySell
        {
            get { return _FlagOfBuySell; }
            // Any int is accepted, because no check ties it to particular buy or sell values.
            set { if (!Equals(_FlagOfBuySell, value)) { _FlagOfBuySell = value; OnPropertyChanged(nameof(FlagOfBuySell)); } }
        }

        public double Font_Size
        {
            get { return _Font_Size; }
            set { if (!Equals(_Font_Size, value)) { _Font_Size = value; OnPropertyChanged(nameof(Font_Size)); } }
        }

        public FontWeight Font_Weight
        {
            get { return _Font_Weight; }
            // FontWeight is a struct compared by its weight value, so assigning the same weight
            // again raises no change.
            set { if (!Equals(_Font_Weight, value)) { _Font_Weight = value; OnPropertyChanged(nameof(Font_Weight)); } }
        }

        public int Highlightdigit
        {
            get { return _Highlightdigit; }
            set { if (!Equals(_Highlightdigit, value)) { _Highlightdigit = value; OnPropertyChanged(nameof(Highlightdigit)); } }
        }

        public int MarketMax
        {
            get { return _MarketMax; }
            set { if (!Equals(_MarketMax, value)) { _MarketMax = value; OnPropertyChanged(nameof(MarketMax)); } }
        }

        public string Price
        {
            get { return _Price; }
            // This display string is independent of PriceLong. Setting one does not update the
            // other, and ini is the only place here that sets both together.
            set { if (!Equals(_Price, value)) { _Price = value; OnPropertyChanged(nameof(Price)); } }
        }

        public string PriceB
        {
            get { return _PriceB; }
            set { if (!Equals(_PriceB, value)) { _PriceB = value; OnPropertyChanged(nameof(PriceB)); } }
        }

        public string PriceF
        {
            get { return _PriceF; }
            set { if (!Equals(_PriceF, value)) { _PriceF = value; OnPropertyChanged(nameof(PriceF)); } }
        }

        public long PriceLong
        {
            get { return _PriceLong; }
            // Compared as a boxed long. Going from 0 (a new row) to long.MinValue in ini counts as
            // a change and notifies.
            set { if (!Equals(_PriceLong, value)) { _PriceLong = value; OnPropertyChanged(nameof(PriceLong)); } }
        }

        public string PriceVolAsk
        {
            get { return _PriceVolAsk; }
            set { if (!Equals(_PriceVolAsk, value)) { _PriceVolAsk = value; OnPropertyChanged(nameof(PriceVolAsk)); } }
        }

        public string PriceVolBid
        {
            get { return _PriceVolBid; }
            set { if (!Equals(_PriceVolBid, value)) { _PriceVolBid = value; OnPropertyChanged(nameof(PriceVolBid)); } }
        }

        public int PriceVolMax
        {
            get { return _PriceVolMax; }
            set { if (!Equals(_PriceVolMax, value)) { _PriceVolMax = value; OnPropertyChanged(nameof(PriceVolMax)); } }
        }

        public string PricebyVol
        {
            get { return _PricebyVol; }
            set { if (!Equals(_PricebyVol, value)) { _PricebyVol = value; OnPropertyChanged(nameof(PricebyVol)); } }
        }

        public int PricebyVolMax
        {
            get { return _PricebyVolMax; }
            set { if (!Equals(_PricebyVolMax, value)) { _PricebyVolMax = value; OnPropertyChanged(nameof(PricebyVolMax)); } }
        }

        public GridLength ReportBuyWidth
        {
            get { return _ReportBuyWidth; }
            // GridLength is compared by value and unit, so a new GridLength built with the same
            // width as the stored one raises nothing.
            set { if (!Equals(_ReportBuyWidth, value)) { _ReportBuyWidth = value; OnPropertyChanged(nameof(ReportBuyWidth)); } }
        }

        public GridLength ReportSellWidth
        {
            get { return _ReportSellWidth; }
            set { if (!Equals(_ReportSellWidth, value)) { _ReportSellWidth = value; OnPropertyChanged(nameof(ReportSellWidth)); } }
        }

        public string Sell
        {
            get { return _Sell; }
            set { if (!Equals(_Sell, value)) { _Sell = value; OnPropertyChanged(nameof(Sell)); } }
        }

        public Cursor SellCursor
        {
            get { return _SellCursor; }
            set { if (!Equals(_SellCursor, value)) { _SellCursor = value; OnPropertyChanged(nameof(SellCursor)); } }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { if (!Equals(_Symbol, value)) { _Symbol = value; OnPropertyChanged(nameof(Symbol)); } }
        }

        public int TradeQuantity
        {
            get { return _TradeQuantity; }
            // Kept separately from TradeQuantityString, and neither setter updates the other. A
            // caller that changes the number must also set the string for the ladder to show it.
            set { if (!Equals(_TradeQuantity, value)) { _TradeQuantity = value; OnPropertyChanged(nameof(TradeQuantity)); } }
        }

        public string TradeQuantityString
        {
            get { return _TradeQuantityString; }
            set { if (!Equals(_TradeQuantityString, value)) { _TradeQuantityString = value; OnPropertyChanged(nameof(TradeQuantityString)); } }
        }

        public string TradeVolume
        {
            get { return _TradeVolume; }
            set { if (!Equals(_TradeVolume, value)) { _TradeVolume = value; OnPropertyChanged(nameof(TradeVolume)); } }
        }

        public GridLength Width_Position_Long
        {
            get { return _Width_Position_Long; }
            set { if (!Equals(_Width_Position_Long, value)) { _Width_Position_Long = value; OnPropertyChanged(nameof(Width_Position_Long)); } }
        }

        public GridLength Width_Position_Short
        {
            get { return _Width_Position_Short; }
            set { if (!Equals(_Width_Position_Short, value)) { _Width_Position_Short = value; OnPropertyChanged(nameof(Width_Position_Short)); } }
        }

        /// <summary>
        /// Clears the row to an empty level: no price (PriceLong long.MinValue), no volumes or order marks, the
        /// default colour codes and hand cursors on the order columns.
        /// </summary>
        public void ini()
        {
            // Each assignment below goes through its property setter, so a reset raises up to 23
            // notifications, one per property that actually changes. A row that is already empty
            // raises none.
            Price = "";
            // long.MinValue is the empty-level marker. It cannot collide with 0, which is the
            // value a row reads before its first ini.
            PriceLong = long.MinValue;
            PricebyVol = "";
            PriceVolBid = "";
            PriceVolAsk = "";
            CurrentTradesBid = "";
            CurrentTradesAsk = "";
            Bid = "";
            Ask = "";
            // From here the centre line and the up/down codes go back to 0, and the price, bid and
            // ask codes go back to their reset values. Colour codes not listed keep their current
            // value.
            Color_CenterLine = 0;
            // The working and filled order marks for the buy side are cleared. Buy and Sell
            // themselves are not reset here and keep their last text.
            BuyWork = "";
            BuyWork2 = "";
            BuyMatch = "";
            BuyMatch2 = "";
            Alert = "";
            // Only these two cursors are restored by a reset. BuyCursor, SellCursor, CenterCursor
            // and ChangePriceCursor keep their current value.
            Cursor_TypeR = Cursors.Hand;
            Cursor_TypeG = Cursors.Hand;
            Color_Up = 0;
            Color_Down = 0;
            // These three literal codes are the reset colours the ladder's cell templates receive
            // after ini. Changing them changes how every cleared row is drawn.
            Color_Price = 16;
            Color_Bid = 3;
            Color_Ask = 1;
            // The snapshots, ratios, maxima, widths, fonts, Symbol, FlagOfBuySell and the
            // trade-quantity pair are left as they are, so a caller that needs them cleared must
            // set them itself.
            TradeVolume = "";
        }

        /// <summary>
        /// Every setter funnels through here with a nameof-derived name, which keeps the notified
        /// name in step with the property if it is renamed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call reads the delegate once, so a row with no listeners raises
            // nothing, and a listener removed during the call does not cause a null dereference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
