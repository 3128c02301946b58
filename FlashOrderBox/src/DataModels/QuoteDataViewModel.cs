/*
 * Holds one bindable row of a flash order box: quote text (price, bid, ask, greeks), working and
 * matched order text, volume counts, cursors, column widths, fonts and integer colour values that
 * a WPF view reads through data binding. Nearly every setter compares the new value with the
 * stored one and raises PropertyChanged only when it differs. Some setters also raise names of
 * read-only derived properties, such as the volume strings and ratios, so bound cells recompute
 * them. An instance is built for either a FlashOrderBoxView or a FlashOrderBoxLite, and that owner
 * decides which static drag setting SetChangePriceCursor copies. ini blanks the row and then calls
 * SetChangePriceCursor, which reads the user setting file on every call.
 */
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using FlashOrderBox.Views;
using TCoreAPI;
using I4Framework;

namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// View model for a single row, raising INotifyPropertyChanged so the grid cells bound to it
    /// refresh when a value is assigned.
    /// </summary>
    public class QuoteDataViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Owner when built with the full view; stays null for a Lite instance, so
        /// SetChangePriceCursor can tell the two kinds apart.
        /// </summary>
        FlashOrderBoxView view;
        /// <summary>
        /// Owner when built with the Lite view; stays null for a full-view instance, and
        /// SetChangePriceCursor only looks at it when view is null.
        /// </summary>
        FlashOrderBoxLite viewLite;
        /// <summary>
        /// Stores the full-view owner, points dataobj at this row, and starts with the alert input
        /// hidden by writing the backing field, so no notification is raised.
        /// </summary>
        public QuoteDataViewModel(FlashOrderBoxView flashOrderBoxView)
        {
            view = flashOrderBoxView;
            _dataobj = this;
            _AlertInputVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Same set-up as the full-view constructor, but records the Lite owner, so
        /// SetChangePriceCursor later takes its Lite branch.
        /// </summary>
        public QuoteDataViewModel(FlashOrderBoxLite flashOrderBoxViewLite)
        {
            viewLite = flashOrderBoxViewLite;
            _dataobj = this;
            _AlertInputVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// The getter always returns an empty string and the setter throws away its value, so a
        /// binding can write here without error and still nothing is stored.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }

        /// <summary>
        /// Text fields for the symbol and greek columns, each held as ready-formatted text; nothing
        /// in this class parses them.
        /// </summary>
        string _Symbol;
        string _IV;
        string _Delta;
        string _Gamma;
        string _Theta;
        string _Vega;
        string _Rho;

        /// <summary>
        /// Working and matched order text for two column pairs; ini clears all four to empty
        /// strings.
        /// </summary>
        string _BuyMatch;
        string _BuyWork;
        string _BuyMatch2;
        string _BuyWork2;

        /// <summary>
        /// Trade and price-volume text; ini clears all of these except _TradeVol and
        /// _PriceVolbyMin.
        /// </summary>
        string _TradeVol;
        string _PricebyVol;
        string _PriceVolbyMin;
        string _PriceVolBid;
        string _PriceVolAsk;
        string _CurrentTradesBid;
        string _CurrentTradesAsk;

        /// <summary>
        /// Cursor backing fields start as null; ini sets the two TypeR/TypeG cursors to Hand, and
        /// SetChangePriceCursor fills the change-price pair.
        /// </summary>
        Cursor _Cursor_TypeR;
        Cursor _Cursor_TypeG;
        Cursor _SellCursor;
        Cursor _BuyCursor;
        Cursor _CenterCursor;
        Cursor _ChangeBuyPriceCursor;
        Cursor _ChangeSellPriceCursor;

        /// <summary>
        /// Colour values kept as plain integers and bound as they are; any field not given a value
        /// here or in ini starts at 0.
        /// </summary>
        int _Color_Ask;
        int _Color_Bid;
        int _Color_TAsk;
        int _Color_TBid;
        int _Color_Price;
        int _Color_Report;
        int _Color_Report2;
        int _Color_Bk;
        int _Color_Up;
        int _Color_Down;
        int _Color_Up2;
        int _Color_Down2;
        int _Color_Border;
        int _Color_CenterLine;
        int _Color_Top;
        int _Color_Left;
        int _Color_Right;
        int _Color_Bottom;
        int _Color_OrderBackOCOBid;
        int _Color_OrderBackOCOAsk;

        /// <summary>
        /// Raw drag flag as last assigned; the public getter can report false even when this is
        /// true.
        /// </summary>
        bool _EnableDragChangePrice;

        /// <summary>
        /// Raised synchronously from Notify, on whatever thread makes the assignment.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public entry so outside code can raise a change for any property name, for example after
        /// it changes data that a derived getter reads.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        /// <summary>
        /// Skips raising when nothing is subscribed; otherwise passes this row as sender with the
        /// given property name.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Resets the row to its blank display state and then sets the change-price cursors; the
        /// colour and order-width fields that are not listed here keep whatever values they had.
        /// </summary>
        public void ini()
        {
            Price = "";
            // Int64.MinValue differs from the field's initial 0, so any later real price,
            // including 0, counts as a change and raises PriceLong.
            PriceLong = Int64.MinValue;
            PricebyVol = "";
            PriceVolBid = "";
            PriceVolAsk = "";
            CurrentTradesBid = "";
            CurrentTradesAsk = "";
            Bid = "";
            Ask = "";
            Color_CenterLine = 0;
            BuyWork = "";
            BuyWork2 = "";
            BuyMatch = "";
            BuyMatch2 = "";
            Alert = "";
            Cursor_TypeR = Cursors.Hand;
            Cursor_TypeG = Cursors.Hand;
            Color_Up = 0;
            Color_Down = 0;
            Color_Price = 16;
            Color_Bid = 3;
            Color_Ask = 1;
            Color_Price = 16;
            TradeVolume = "";
            // Runs last so the cursor choice reflects the current settings file and owner whenever
            // a row is reset.
            SetChangePriceCursor();
        }

        /// <summary>
        /// Picks one cursor for all three change-price cursors: Arrow when the owner is a spread
        /// (full view only) or when the ReplaceChangePriceToNewOrder setting is "1"; otherwise
        /// ScrollNS when dragging is enabled and Pen when it is not. If both owners are null,
        /// nothing changes.
        /// </summary>
        public void SetChangePriceCursor()
        {
            //將委改委託改改改到新單
            var replaceChangeWithNewOrder = TCoreAPI.Util.ReadString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", FlashOrderBoxView.user_setting_file, "utf-8", 1024);
            // The setting is read fresh on each call with a default of "0", so a missing key
            // leaves the cursors in the drag/pen branch; the full view is checked before the Lite
            // view.
            if (view != null)
            {
                // For the full view a spread alone is enough to fall to Arrow, whatever the
                // setting file says.
                if (view.IsSpread || replaceChangeWithNewOrder == "1")
                {
                    ChangePriceCursor = Cursors.Arrow;
                    ChangeBuyPriceCursor = Cursors.Arrow;
                    ChangeSellPriceCursor = Cursors.Arrow;
                }
                else
                {
                    // The static drag flag is copied into this row only in this branch; in the
                    // Arrow branch the row keeps its previous flag, which the getter masks
                    // whenever the setting is "1".
                    EnableDragChangePrice = FlashOrderBoxView.EnableDragChangePrice;
                    if (FlashOrderBoxView.EnableDragChangePrice == true)
                    {
                        ChangePriceCursor = Cursors.ScrollNS;
                        ChangeBuyPriceCursor = Cursors.ScrollNS;
                        ChangeSellPriceCursor = Cursors.ScrollNS;
                    }
                    else
                    {
                        ChangePriceCursor = Cursors.Pen;
                        ChangeBuyPriceCursor = Cursors.Pen;
                        ChangeSellPriceCursor = Cursors.Pen;
                    }
                }
            }
            else if (viewLite != null)
            {

                // The Lite branch has no spread check, so only the setting file can force Arrow
                // here.
                if ( replaceChangeWithNewOrder == "1")
                {
                    ChangePriceCursor = Cursors.Arrow;
                    ChangeBuyPriceCursor = Cursors.Arrow;
                    ChangeSellPriceCursor = Cursors.Arrow;
                }
                else
                {
                    // Copies the Lite view's static drag flag rather than the full view's, so the
                    // two views can differ.
                    EnableDragChangePrice = FlashOrderBoxLite.EnableDragChangePrice;
                    if (FlashOrderBoxLite.EnableDragChangePrice == true)
                    {
                        ChangePriceCursor = Cursors.ScrollNS;
                        ChangeBuyPriceCursor = Cursors.ScrollNS;
                        ChangeSellPriceCursor = Cursors.ScrollNS;
                    }
                    else
                    {
                        ChangePriceCursor = Cursors.Pen;
                        ChangeBuyPriceCursor = Cursors.Pen;
                        ChangeSellPriceCursor = Cursors.Pen;
                    }
                }
            }

        }

        /// <summary>
        /// Order colours have fixed starting values from these initializers; ini does not reset
        /// them.
        /// </summary>
        int _Color_OrderBack = 42;
        int _Color_OrderBackAsk = 42;
        int _Color_OrderBackBid = 42;
        int _Color_OrderFrontAsk = 18;
        int _Color_OrderFrontBid = 19;

        /// <summary>
        /// Report columns start at zero width, so they take no space until a caller assigns a
        /// width.
        /// </summary>
        GridLength _ReportBuyWidth = new GridLength(0);
        GridLength _ReportBuyLWidth = new GridLength(0);
        GridLength _ReportBuySWidth = new GridLength(0);
        GridLength _ReportBuySLWidth = new GridLength(0);

        GridLength _ReportSellWidth = new GridLength(0);
        GridLength _ReportSellLWidth = new GridLength(0);
        GridLength _ReportSellSWidth = new GridLength(0);
        GridLength _ReportSellSLWidth = new GridLength(0);


        /// <summary>
        /// Both change-order-price areas start hidden.
        /// </summary>
        Visibility _BuyChangeOrderPriceVisibility = System.Windows.Visibility.Collapsed;
        Visibility _SellChangeOrderPriceVisibility = System.Windows.Visibility.Collapsed;

        /// <summary>
        /// Starts as Pen, the same cursor the non-drag branch of SetChangePriceCursor picks.
        /// </summary>
        Cursor _ChangePriceCursor = Cursors.Pen;


        /// <summary>
        /// Base font size and weights; _Font_WeightB has no setter path, so it is always
        /// ExtraBlack.
        /// </summary>
        double _Font_Size = 14;
        FontWeight _Font_Weight = FontWeights.Normal;
        FontWeight _Font_WeightB = FontWeights.ExtraBlack;
        /// <summary>
        /// Number of trailing digits converttoFB puts in its second part; the default of 1 gives a
        /// two-character tail.
        /// </summary>
        int highlightdigit = 1;
        /// <summary>
        /// The getter reads the setting file each time it runs. With ReplaceChangePriceToNewOrder =
        /// "1" it returns false even if true was stored, so dragging stays off while change-price
        /// means a new order.
        /// </summary>
        public bool EnableDragChangePrice
        {
            get
            {
                var replaceChangeWithNewOrder = TCoreAPI.Util.ReadString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", FlashOrderBoxView.user_setting_file, "utf-8", 1024);
                if (replaceChangeWithNewOrder == "1")
                {
                    return false;
                }
                return _EnableDragChangePrice;
            }
            set
            {
                // Compares against the stored field, not the masked getter result, so storing true
                // while the setting is "1" still raises a notification, yet the getter keeps
                // returning false.
                if (_EnableDragChangePrice == value)
                {
                    return;
                }
                _EnableDragChangePrice = value;
                Notify("EnableDragChangePrice");
            }
        }
        /// <summary>
        /// One of the three change-price cursors that SetChangePriceCursor always sets together.
        /// </summary>
        public Cursor ChangePriceCursor
        {
            get
            {
                return _ChangePriceCursor;
            }
            set
            {
                if (_ChangePriceCursor == value)
                {
                    return;
                }
                _ChangePriceCursor = value;
                Notify("ChangePriceCursor");
            }
        }

        /// <summary>
        /// Lets the view show or hide the buy-side change-order-price area; it starts Collapsed.
        /// </summary>
        public Visibility BuyChangeOrderPriceVisibility
        {
            get
            {
                return _BuyChangeOrderPriceVisibility;
            }
            set
            {
                if (_BuyChangeOrderPriceVisibility == value)
                {
                    return;
                }
                _BuyChangeOrderPriceVisibility = value;
                Notify("BuyChangeOrderPriceVisibility");
            }
        }
        public Visibility SellChangeOrderPriceVisibility
        {
            get
            {
                return _SellChangeOrderPriceVisibility;
            }
            set
            {
                if (_SellChangeOrderPriceVisibility == value)
                {
                    return;
                }
                _SellChangeOrderPriceVisibility = value;
                Notify("SellChangeOrderPriceVisibility");
            }
        }

        /// <summary>
        /// Assigning SellCursor also overwrites ChangeSellPriceCursor, so a later sell cursor
        /// replaces what SetChangePriceCursor chose, and ChangeSellPriceCursor's notification is
        /// raised before SellCursor's.
        /// </summary>
        public Cursor SellCursor
        {
            get
            {
                return _SellCursor;
            }
            set
            {
                if (_SellCursor == value)
                {
                    return;
                }
                _SellCursor = value;
                ChangeSellPriceCursor = _SellCursor;
                Notify("SellCursor");
            }
        }
        /// <summary>
        /// Mirrors SellCursor for the buy side: ChangeBuyPriceCursor follows BuyCursor, and its
        /// notification comes first.
        /// </summary>
        public Cursor BuyCursor
        {
            get
            {
                return _BuyCursor;
            }
            set
            {
                if (_BuyCursor == value)
                {
                    return;
                }
                _BuyCursor = value;
                ChangeBuyPriceCursor = _BuyCursor;
                Notify("BuyCursor");
            }
        }
        public Cursor CenterCursor
        {
            get
            {
                return _CenterCursor;
            }
            set
            {
                if (_CenterCursor == value)
                {
                    return;
                }
                _CenterCursor = value;
                Notify("CenterCursor");
            }
        }
        /// <summary>
        /// Set directly by SetChangePriceCursor and indirectly by BuyCursor, so whichever runs last
        /// wins.
        /// </summary>
        public Cursor ChangeBuyPriceCursor
        {
            get
            {
                return _ChangeBuyPriceCursor;
            }
            set
            {
                if (_ChangeBuyPriceCursor == value)
                {
                    return;
                }
                _ChangeBuyPriceCursor = value;
                Notify("ChangeBuyPriceCursor");
            }
        }
        /// <summary>
        /// Set directly by SetChangePriceCursor and indirectly by SellCursor, so whichever runs
        /// last wins.
        /// </summary>
        public Cursor ChangeSellPriceCursor
        {
            get
            {
                return _ChangeSellPriceCursor;
            }
            set
            {
                if (_ChangeSellPriceCursor == value)
                {
                    return;
                }
                _ChangeSellPriceCursor = value;
                Notify("ChangeSellPriceCursor");
            }
        }
        /// <summary>
        /// Reset to Hand by ini, together with Cursor_TypeG.
        /// </summary>
        public Cursor Cursor_TypeR
        {
            get
            {
                return _Cursor_TypeR;
            }
            set
            {
                if (_Cursor_TypeR == value)
                {
                    return;
                }
                _Cursor_TypeR = value;
                Notify("Cursor_TypeR");
            }
        }
        public Cursor Cursor_TypeG
        {
            get
            {
                return _Cursor_TypeG;
            }
            set
            {
                if (_Cursor_TypeG == value)
                {
                    return;
                }
                _Cursor_TypeG = value;
                Notify("Cursor_TypeG");
            }
        }
        /// <summary>
        /// String == compares contents, so assigning equal text, including a second empty string
        /// after ini, raises nothing; null and "" still count as different.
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
                { return; }
                _Symbol = value;
                Notify("Symbol");
            }
        }

        /// <summary>
        /// Greek and IV columns follow the same pattern as Symbol: stored as given and never
        /// cleared by ini.
        /// </summary>
        public string IV
        {
            get
            {
                return _IV;
            }
            set
            {
                if (_IV == value)
                { return; }
                _IV = value;
                Notify("IV");
            }
        }

        public string Delta
        {
            get
            {
                return _Delta;
            }
            set
            {
                if (_Delta == value)
                { return; }
                _Delta = value;
                Notify("Delta");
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
                { return; }
                _Gamma = value;
                Notify("Gamma");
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
                { return; }
                _Theta = value;
                Notify("Theta");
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
                { return; }
                _Vega = value;
                Notify("Vega");
            }
        }

        public string Rho
        {
            get
            {
                return _Rho;
            }
            set
            {
                if (_Rho == value)
                { return; }
                _Rho = value;
                Notify("Rho");
            }
        }

        /// <summary>
        /// The volume counters start at 0, and the derived Vol strings and ratios read them.
        /// </summary>
        private string _Ask;
        private string _Bid;
        private int _Vol = 0;
        private int _UpVol = 0;
        private int _DnVol = 0;
        private int _MaxVol = 0;
        private int _MaxUpVol = 0;
        private int _MaxDnVol = 0;
        
        int _AlertInputFontSize;
        /// <summary>
        /// Starts at 0 until a caller assigns a size; there is no default here.
        /// </summary>
        public int AlertInputFontSize
        {
            get
            {
                return _AlertInputFontSize;
            }
            set
            {
                if (_AlertInputFontSize == value)
                {
                    return;
                }
                _AlertInputFontSize = value;
                Notify("AlertInputFontSize");
            }
        }
        Visibility _AlertInputVisibility;
        /// <summary>
        /// Starts Collapsed from either constructor; ini leaves it alone.
        /// </summary>
        public Visibility AlertInputVisibility
        {
            get
            {
                return _AlertInputVisibility;
            }
            set
            {
                if (_AlertInputVisibility == value)
                {
                    return;
                }
                _AlertInputVisibility = value;
                Notify("AlertInputVisibility");
            }
        }
        string _Alert;
        /// <summary>
        /// ini clears the alert text to an empty string.
        /// </summary>
        public string Alert
        {
            get
            {
                return _Alert;
            }
            set
            {
                if (_Alert == value)
                {
                    return;
                }
                _Alert = value;
                Notify("Alert");
            }
        }
        /// <summary>
        /// Ask-side trade text, cleared by ini.
        /// </summary>
        public string CurrentTradesAsk
        {
            get
            {
                return _CurrentTradesAsk;
            }
            set
            {
                if (_CurrentTradesAsk == value)
                {
                    return;
                }
                _CurrentTradesAsk = value;
                Notify("CurrentTradesAsk");
            }
        }
        public string CurrentTradesBid
        {
            get
            {
                return _CurrentTradesBid;
            }
            set
            {
                if (_CurrentTradesBid == value)
                { return; }
                _CurrentTradesBid = value;
                Notify("CurrentTradesBid");
            }
        }
        public string PriceVolAsk
        {
            get
            {
                return _PriceVolAsk;
            }
            set
            {
                if (_PriceVolAsk == value)
                { return; }
                _PriceVolAsk = value;
                Notify("PriceVolAsk");
            }
        }
        public string PriceVolBid
        {
            get
            {
                return _PriceVolBid;
            }
            set
            {
                if (_PriceVolBid == value)
                { return; }
                _PriceVolBid = value;
                Notify("PriceVolBid");
            }
        }
        /// <summary>
        /// ini never clears this one, unlike the other price-volume strings.
        /// </summary>
        public string PriceVolbyMin
        {
            get
            {
                return _PriceVolbyMin;
            }
            set
            {
                if (_PriceVolbyMin == value)
                { return; }
                _PriceVolbyMin = value;
                Notify("PriceVolbyMin");
            }
        }
        public string PricebyVol
        {
            get
            {
                return _PricebyVol;
            }
            set
            {
                if (_PricebyVol == value)
                { return; }
                _PricebyVol = value;
                Notify("PricebyVol");
            }
        }
        /// <summary>
        /// Separate from TradeVolume further down; ini clears TradeVolume but not TradeVol.
        /// </summary>
        public string TradeVol
        {
            get
            {
                return _TradeVol;
            }
            set
            {
                if (_TradeVol == value)
                { return; }
                _TradeVol = value;
                Notify("TradeVol");
            }
        }
        /// <summary>
        /// Numeric form of the price, kept apart from the Price text; the two are not synchronised
        /// here, so callers must set both.
        /// </summary>
        long _PriceLong = 0;

        public long PriceLong
        {
            get { return _PriceLong; }
            set
            {
                if (_PriceLong == value)
                {
                    return;
                }
                _PriceLong = value;

                Notify("PriceLong");
            }
        }
        string _Price;

        /// <summary>
        /// Display text of the price, cleared to an empty string by ini.
        /// </summary>
        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value)
                {
                    return;
                }
                _Price = value;

                Notify("Price");
            }
        }

        /// <summary>
        /// First working-order text, cleared by ini together with BuyWork2, BuyMatch and BuyMatch2.
        /// </summary>
        public string BuyWork
        {
            get
            {
                return _BuyWork;
            }
            set
            {
                if (_BuyWork == value)
                {
                    return;
                }
                _BuyWork = value;
                Notify("BuyWork");
            }
        }

        public string BuyMatch
        {
            get
            {
                return _BuyMatch;
            }
            set
            {
                if (_BuyMatch == value)
                { return; }
                _BuyMatch = value;
                Notify("BuyMatch");
            }
        }

        public string BuyWork2
        {
            get
            {
                return _BuyWork2;
            }
            set
            {
                if (_BuyWork2 == value)
                { return; }
                _BuyWork2 = value;
                Notify("BuyWork2");
            }
        }

        public string BuyMatch2
        {
            get
            {
                return _BuyMatch2;
            }
            set
            {
                if (_BuyMatch2 == value)
                { return; }
                _BuyMatch2 = value;
                Notify("BuyMatch2");
            }
        }

        string _Buy;

        /// <summary>
        /// Buy, BuyL, BuyS and BuySL are not touched by ini and keep their text across a reset.
        /// </summary>
        public string Buy
        {
            get { return _Buy; }
            set
            {
                if (_Buy == value)
                {
                    return;
                }
                _Buy = value;

                Notify("Buy");
            }
        }
        string _BuyL;

        public string BuyL
        {
            get { return _BuyL; }
            set
            {
                if (_BuyL == value)
                {
                    return;
                }
                _BuyL = value;

                Notify("BuyL");
            }
        }
        string _BuyS;

        public string BuyS
        {
            get { return _BuyS; }
            set
            {
                if (_BuyS == value)
                {
                    return;
                }
                _BuyS = value;

                Notify("BuyS");
            }
        }
         string _BuySL;

        public string BuySL
        {
            get { return _BuySL; }
            set
            {
                if (_BuySL == value)
                {
                    return;
                }
                _BuySL = value;

                Notify("BuySL");
            }
        }
        string _Sell;

        /// <summary>
        /// Sell, SellL, SellS and SellSL, like their buy counterparts, survive ini.
        /// </summary>
        public string Sell
        {
            get { return _Sell; }
            set
            {
                if (_Sell == value)
                {
                    return;
                }
                _Sell = value;

                Notify("Sell");
            }
        }
        string _SellL;

        public string SellL
        {
            get { return _SellL; }
            set
            {
                if (_SellL == value)
                {
                    return;
                }
                _SellL = value;

                Notify("SellL");
            }
        }
        string _SellS;

        public string SellS
        {
            get { return _SellS; }
            set
            {
                if (_SellS == value)
                {
                    return;
                }
                _SellS = value;

                Notify("SellS");
            }
        }

        string _SellSL;

        public string SellSL
        {
            get { return _SellSL; }
            set
            {
                if (_SellSL == value)
                {
                    return;
                }
                _SellSL = value;

                Notify("SellSL");
            }
        }
        string _TotalLimit;

        /// <summary>
        /// Totals held as display text; nothing here computes them.
        /// </summary>
        public string TotalLimit
        {
            get { return _TotalLimit; }
            set
            {
                if (_TotalLimit == value)
                {
                    return;
                }
                _TotalLimit = value;

                Notify("TotalLimit");
            }
        }
        string _TotalSynthetic;

        public string TotalSynthetic
        {
            get { return _TotalSynthetic; }
            set
            {
                if (_TotalSynthetic == value)
                {
                    return;
                }
                _TotalSynthetic = value;

                Notify("TotalSynthetic");
            }
        }

        int _TradeQuantity;

        /// <summary>
        /// The int TradeQuantity and TradeQuantityString are independent; setting one does not
        /// update the other.
        /// </summary>
        public int TradeQuantity
        {
            get { return _TradeQuantity; }
            set
            {
                if (_TradeQuantity == value)
                {
                    return;
                }
                _TradeQuantity = value;

                Notify("TradeQuantity");
            }
        }
        string _TradeQuantityString;

        public string TradeQuantityString
        {
            get { return _TradeQuantityString; }
            set
            {
                if (_TradeQuantityString == value)
                {
                    return;
                }
                _TradeQuantityString = value;

                Notify("TradeQuantityString");
            }
        }


        int _FlagOfBuySell;
        /// <summary>
        /// Stored and raised as given; this class gives it no meaning.
        /// </summary>
        public int FlagOfBuySell
        {
            get { return _FlagOfBuySell; }
            set
            {
                if (_FlagOfBuySell == value)
                {
                    return;
                }
                _FlagOfBuySell = value;

                Notify("FlagOfBuySell");
            }
        }

        string _TradeVolume;
        /// <summary>
        /// Cleared by ini; not linked to TradeVol.
        /// </summary>
        public string TradeVolume
        {
            get { return _TradeVolume; }
            set
            {
                if (_TradeVolume == value)
                {
                    return;
                }
                _TradeVolume = value;

                Notify("TradeVolume");
            }
        }

        /// <summary>
        /// Ask and Bid are both cleared to empty strings by ini.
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
                {
                    return;
                }
                _Ask = value;

                Notify("Ask");
            }
        }
        public string Bid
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

                Notify("Bid");
            }
        }

        /// <summary>
        /// Also raises VolString and VolRatio because both getters read Vol; without these names
        /// the bound cells would show stale values.
        /// </summary>
        public int Vol
        {
            get
            {
                return _Vol;
            }
            set
            {
                if (_Vol == value)
                {
                    return;
                }
                _Vol = value;

                Notify("Vol");
                Notify("VolString");
                Notify("VolRatio");
            }
        }

        /// <summary>
        /// Raises UpVolString and UpVolRatio for the same reason.
        /// </summary>
        public int UpVol
        {
            get
            {
                return _UpVol;
            }
            set
            {
                if (_UpVol == value)
                {
                    return;
                }
                _UpVol = value;

                Notify("UpVol");
                Notify("UpVolString");
                Notify("UpVolRatio");
            }
        }

        /// <summary>
        /// Raises DnVolString and DnVolRatio for the same reason.
        /// </summary>
        public int DnVol
        {
            get
            {
                return _DnVol;
            }
            set
            {
                if (_DnVol == value)
                {
                    return;
                }
                _DnVol = value;

                Notify("DnVol");
                Notify("DnVolString");
                Notify("DnVolRatio");
            }
        }

        /// <summary>
        /// Raises only VolRatio, since VolString does not depend on MaxVol.
        /// </summary>
        public int MaxVol
        {
            get
            {
                return _MaxVol;
            }
            set
            {
                if (_MaxVol == value)
                {
                    return;
                }
                _MaxVol = value;

                Notify("MaxVol");
                Notify("VolRatio");
            }
        }

        /// <summary>
        /// Raises UpVolRatio, the only derived value that reads MaxUpVol.
        /// </summary>
        public int MaxUpVol
        {
            get
            {
                return _MaxUpVol;
            }
            set
            {
                if (_MaxUpVol == value)
                {
                    return;
                }
                _MaxUpVol = value;

                Notify("MaxUpVol");
                Notify("UpVolRatio");
            }
        }

        /// <summary>
        /// Raises DnVolRatio, the only derived value that reads MaxDnVol.
        /// </summary>
        public int MaxDnVol
        {
            get
            {
                return _MaxDnVol;
            }
            set
            {
                if (_MaxDnVol == value)
                {
                    return;
                }
                _MaxDnVol = value;

                Notify("MaxDnVol");
                Notify("DnVolRatio");
            }
        }

        /// <summary>
        /// Shows a blank cell for zero or negative volume instead of "0"; the empty setter lets a
        /// two-way binding write without effect.
        /// </summary>
        public string VolString
        {
            get
            {
                if (Vol > 0)
                {
                    return Vol.ToString();
                }
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Blank for zero or negative UpVol; the setter discards input.
        /// </summary>
        public string UpVolString
        {
            get
            {
                if (UpVol > 0)
                {
                    return UpVol.ToString();
                }
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Blank for zero or negative DnVol; the setter discards input.
        /// </summary>
        public string DnVolString
        {
            get
            {
                if (DnVol > 0)
                {
                    return DnVol.ToString();
                }
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Vol as a share of MaxVol, 0 when either is zero or less. Small shares are raised to 0.01
        /// so a bar stays visible, for example Vol 3 with MaxVol 400 gives 0.0075, shown as 0.01;
        /// there is no upper clamp, so Vol 500 with MaxVol 400 gives 1.25.
        /// </summary>
        public double VolRatio
        {
            get
            {
                if (Vol <= 0 || MaxVol <= 0) return 0;
                return Math.Max((double)Vol / (double)MaxVol, 0.01);
            }
            set
            {
            }
        }

        /// <summary>
        /// Same rule for the up side: 0 when UpVol or MaxUpVol is zero or less, otherwise at least
        /// 0.01 and not capped at 1.
        /// </summary>
        public double UpVolRatio
        {
            get
            {
                if (UpVol <= 0 || MaxUpVol <= 0) return 0;
                return Math.Max((double)UpVol / (double)MaxUpVol, 0.01);
            }
            set
            {
            }
        }

        /// <summary>
        /// Same rule for the down side, using DnVol against MaxDnVol.
        /// </summary>
        public double DnVolRatio
        {
            get
            {
                if (DnVol <= 0 || MaxDnVol <= 0) return 0;
                return Math.Max((double)DnVol / (double)MaxDnVol, 0.01);
            }
            set
            {
            }
        }

        public double Font_Size
        {
            get
            {
                return _Font_Size;
            }
            set
            {
                // Uses Equals for the double comparison; a change also raises Font_SizeB, which is
                // computed from this size.
                if (_Font_Size.Equals(value))
                {
                    return;
                }
                _Font_Size = value;
                Notify("Font_Size");
                Notify("Font_SizeB");

            }
        }
        /// <summary>
        /// Recomputed on every read as the base size plus an app-wide extra size read as text
        /// (default "1pt"). FontSizeConverter turns points into device-independent pixels, so 14
        /// plus "1pt" gives about 15.33. A change to the app property alone raises no notification.
        /// </summary>
        public double Font_SizeB
        {
            get
            {
                return _Font_Size + Convert.ToDouble(new FontSizeConverter().ConvertFrom(Convert.ToString(I4Framework.Func.GetAppCommonProperty("FastOrderBox_DataGridHighLightFontSize", "1pt"))));
            }
        }

        public FontWeight Font_Weight
        {
            get
            {
                return _Font_Weight;
            }
            set
            {
                // A change also raises Font_WeightB, even though that getter returns a fixed
                // weight.
                if (_Font_Weight == value)
                {
                    return;
                }
                _Font_Weight = value;
                Notify("Font_Weight");
                Notify("Font_WeightB");
            }
        }
        /// <summary>
        /// Always ExtraBlack, whatever Font_Weight is set to.
        /// </summary>
        public FontWeight Font_WeightB
        {
            get
            {
                return _Font_WeightB;
            }
        }

        /// <summary>
        /// Background colour value; like the other colour properties it is stored and raised as
        /// given, with no range check.
        /// </summary>
        public int Color_Bk
        {
            get
            {
                return _Color_Bk;
            }
            set
            {
                if (_Color_Bk == value)
                {
                    return;
                }
                _Color_Bk = value;
                Notify("Color_Bk");
            }
        }
        public int Color_Border
        {
            get
            {
                return _Color_Border;
            }
            set
            {
                if (_Color_Border == value)
                {
                    return;
                }
                _Color_Border = value;
                Notify("Color_Border");
            }
        }
        public int Color_Top
        {
            get
            {
                return _Color_Top;
            }
            set
            {
                if (_Color_Top == value)
                {
                    return;
                }
                _Color_Top = value;
                Notify("Color_Top");
            }
        }
        public int Color_Left
        {
            get
            {
                return _Color_Left;
            }
            set
            {
                if (_Color_Left == value)
                {
                    return;
                }
                _Color_Left = value;
                Notify("Color_Left");
            }
        }
        public int Color_Right
        {
            get
            {
                return _Color_Right;
            }
            set
            {
                if (_Color_Right == value)
                {
                    return;
                }
                _Color_Right = value;
                Notify("Color_Right");
            }
        }
        public int Color_Bottom
        {
            get
            {
                return _Color_Bottom;
            }
            set
            {
                if (_Color_Bottom == value)
                {
                    return;
                }
                _Color_Bottom = value;
                Notify("Color_Bottom");
            }
        }
        /// <summary>
        /// ini resets Color_Up and Color_Down to 0 but leaves Color_Up2 and Color_Down2 unchanged.
        /// </summary>
        public int Color_Up
        {
            get
            {
                return _Color_Up;
            }
            set
            {
                if (_Color_Up == value)
                {
                    return;
                }
                _Color_Up = value;
                Notify("Color_Up");
            }
        }
        public int Color_Down
        {
            get
            {
                return _Color_Down;
            }
            set
            {
                if (_Color_Down == value)
                {
                    return;
                }
                _Color_Down = value;
                Notify("Color_Down");
            }
        }
        public int Color_Up2
        {
            get
            {
                return _Color_Up2;
            }
            set
            {
                if (_Color_Up2 == value)
                {
                    return;
                }
                _Color_Up2 = value;
                Notify("Color_Up2");
            }
        }
        public int Color_Down2
        {
            get
            {
                return _Color_Down2;
            }
            set
            {
                if (_Color_Down2 == value)
                {
                    return;
                }
                _Color_Down2 = value;
                Notify("Color_Down2");
            }
        }
        /// <summary>
        /// ini resets this to 0.
        /// </summary>
        public int Color_CenterLine
        {
            get
            {
                return _Color_CenterLine;
            }
            set
            {
                if (_Color_CenterLine == value)
                {
                    return;
                }
                _Color_CenterLine = value;
                Notify("Color_CenterLine");
            }
        }
        // 買: Ask
        public int Color_Ask
        {
            // ini sets this to a fixed starting value, unlike Color_TAsk.
            get
            {
                return _Color_Ask;
            }
            set
            {
                if (_Color_Ask == value)
                {
                    return;
                }
                _Color_Ask = value;
                Notify("Color_Ask");
            }
        }
        // 賣: Bid
        public int Color_Bid
        {
            // ini sets this to a fixed starting value, unlike Color_TBid.
            get
            {
                return _Color_Bid;
            }
            set
            {
                if (_Color_Bid == value)
                {
                    return;
                }
                _Color_Bid = value;
                Notify("Color_Bid");
            }
        }
        /// <summary>
        /// Not reset by ini; starts at 0.
        /// </summary>
        public int Color_TAsk
        {
            get
            {
                return _Color_TAsk;
            }
            set
            {
                if (_Color_TAsk == value)
                {
                    return;
                }
                _Color_TAsk = value;
                Notify("Color_TAsk");
            }
        }
        public int Color_TBid
        {
            get
            {
                return _Color_TBid;
            }
            set
            {
                if (_Color_TBid == value)
                {
                    return;
                }
                _Color_TBid = value;
                Notify("Color_TBid");
            }
        }
        /// <summary>
        /// ini sets a fixed value here, assigned twice in a row; only the first assignment can
        /// raise a notification.
        /// </summary>
        public int Color_Price
        {
            get
            {
                return _Color_Price;
            }
            set
            {
                if (_Color_Price == value)
                {
                    return;
                }
                _Color_Price = value;
                Notify("Color_Price");
            }
        }
        /// <summary>
        /// Report colours start at 0 and are not reset by ini.
        /// </summary>
        public int Color_Report
        {
            get
            {
                return _Color_Report;
            }
            set
            {
                if (_Color_Report == value)
                {
                    return;
                }
                _Color_Report = value;
                Notify("Color_Report");
            }
        }
        public int Color_Report2
        {
            get
            {
                return _Color_Report2;
            }
            set
            {
                if (_Color_Report2 == value)
                {
                    return;
                }
                _Color_Report2 = value;
                Notify("Color_Report2");
            }
        }
        /// <summary>
        /// Starts from the field initializer rather than 0; ini does not reset it.
        /// </summary>
        public int Color_OrderBack
        {
            get
            {
                return _Color_OrderBack;
            }
            set
            {
                if (_Color_OrderBack == value)
                {
                    return;
                }
                _Color_OrderBack = value;
                Notify("Color_OrderBack");
            }
        }
        public int Color_OrderBackAsk
        {
            get
            {
                return _Color_OrderBackAsk;
            }
            set
            {
                if (_Color_OrderBackAsk == value)
                {
                    return;
                }
                _Color_OrderBackAsk = value;
                Notify("Color_OrderBackAsk");
            }
        }
        public int Color_OrderBackBid
        {
            get
            {
                return _Color_OrderBackBid;
            }
            set
            {
                if (_Color_OrderBackBid == value)
                {
                    return;
                }
                _Color_OrderBackBid = value;
                Notify("Color_OrderBackBid");
            }
        }
        /// <summary>
        /// Front colours for ask and bid orders start from their initializers and keep their values
        /// through ini.
        /// </summary>
        public int Color_OrderFrontAsk
        {
            get
            {
                return _Color_OrderFrontAsk;
            }
            set
            {
                if (_Color_OrderFrontAsk == value)
                {
                    return;
                }
                _Color_OrderFrontAsk = value;
                Notify("Color_OrderFrontAsk");
            }
        }
        public int Color_OrderFrontBid
        {
            get
            {
                return _Color_OrderFrontBid;
            }
            set
            {
                if (_Color_OrderFrontBid == value)
                {
                    return;
                }
                _Color_OrderFrontBid = value;
                Notify("Color_OrderFrontBid");
            }
        }
        /// <summary>
        /// OCO back colours have no initializer, so they start at 0 until assigned.
        /// </summary>
        public int Color_OrderBackOCOBid
        {
            get
            {
                return _Color_OrderBackOCOBid;
            }
            set
            {
                if (_Color_OrderBackOCOBid == value)
                {
                    return;
                }
                _Color_OrderBackOCOBid = value;
                Notify("Color_OrderBackOCOBid");

            }
        }
        public int Color_OrderBackOCOAsk
        {
            get
            {
                return _Color_OrderBackOCOAsk;
            }
            set
            {
                if (_Color_OrderBackOCOAsk == value)
                {
                    return;
                }
                _Color_OrderBackOCOAsk = value;
                Notify("Color_OrderBackOCOAsk");

            }
        }
        #region 買賣回報保證金用顯示寬度
        /// <summary>
        /// GridLength compares by value, so assigning an equal width raises nothing; a zero width
        /// keeps the column collapsed.
        /// </summary>
        public GridLength ReportBuyWidth
        {//委買
            get
            {
                return _ReportBuyWidth;
            }
            set
            {
                if (_ReportBuyWidth == value)
                {
                    return;
                }
                _ReportBuyWidth = value;
                Notify("ReportBuyWidth");
            }
        }
        public GridLength ReportBuyLWidth
        {//委買
            get
            {
                return _ReportBuyLWidth;
            }
            set
            {
                if (_ReportBuyLWidth == value)
                {
                    return;
                }
                _ReportBuyLWidth = value;
                Notify("ReportBuyLWidth");
            }
        }
        public GridLength ReportBuySWidth
        {//委買
            get
            {
                return _ReportBuySWidth;
            }
            set
            {
                if (_ReportBuySWidth == value)
                {
                    return;
                }
                _ReportBuySWidth = value;
                Notify("ReportBuySWidth");
            }
        }
        public GridLength ReportBuySLWidth
        {//委買
            get
            {
                return _ReportBuySLWidth;
            }
            set
            {
                if (_ReportBuySLWidth == value)
                {
                    return;
                }
                _ReportBuySLWidth = value;
                Notify("ReportBuySLWidth");
            }
        }

        public GridLength ReportSellWidth
        {//委賣
            get
            {
                return _ReportSellWidth;
            }
            set
            {
                if (_ReportSellWidth == value)
                {
                    return;
                }
                _ReportSellWidth = value;
                Notify("ReportSellWidth");
            }
        }
        /// <summary>
        /// Sell-side width counterpart to ReportBuyLWidth, also starting at zero.
        /// </summary>
        public GridLength ReportSellLWidth
        {
            get
            {
                return _ReportSellLWidth;
            }
            set
            {
                if (_ReportSellLWidth == value)
                {
                    return;
                }
                _ReportSellLWidth = value;
                Notify("ReportSellLWidth");
            }
        }
        public GridLength ReportSellSWidth
        {
            get
            {
                return _ReportSellSWidth;
            }
            set
            {
                if (_ReportSellSWidth == value)
                {
                    return;
                }
                _ReportSellSWidth = value;
                Notify("ReportSellSWidth");
            }
        }
        public GridLength ReportSellSLWidth
        {
            get
            {
                return _ReportSellSLWidth;
            }
            set
            {
                if (_ReportSellSLWidth == value)
                {
                    return;
                }
                _ReportSellSLWidth = value;
                Notify("ReportSellSLWidth");
            }
        }
        #endregion
        /// <summary>
        /// Note text for the price cell; its backing field starts as an empty string rather than
        /// null.
        /// </summary>
        public string PriceNote1
        {
            get
            {
                return _PriceNote1;
            }
            set
            {
                if (_PriceNote1 == value)
                {
                    return;
                }
                _PriceNote1 = value;
                Notify("PriceNote1");
            }
        }
        string _PriceNote1 = "";

        /// <summary>
        /// Second note text, also starting as an empty string.
        /// </summary>
        public string PriceNote2
        {
            get
            {
                return _PriceNote2;
            }
            set
            {
                if (_PriceNote2 == value)
                {
                    return;
                }
                _PriceNote2 = value;
                Notify("PriceNote2");
            }
        }
        string _PriceNote2 = "";
        /// <summary>
        /// Points at this row from either constructor.
        /// </summary>
        object _dataobj;
        

        /// <summary>
        /// The setter stores the value without raising PropertyChanged, so bindings on dataobj do
        /// not refresh when it is replaced.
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
        /// <summary>
        /// The setter raises no notification; a new value only affects converttoFB results computed
        /// after it.
        /// </summary>
        public int Highlightdigit
        {
            get
            {
                return highlightdigit;
            }
            set
            {
                highlightdigit =value;
            }
        }

        /// <summary>
        /// Splits a price string in two by character position: FB 0 returns the leading part and FB
        /// 1 the trailing part; any other FB, an empty string, "-" or an exception returns "". The
        /// exception is logged first.
        /// </summary>
        private string converttoFB(string price, int FB)
        {
            try
            {
                if (price == "")
                {
                    return "";
                }
                if (price == "-")
                {
                    return "";
                }
                string intpart = "";
                string decipart = "";
                // With highlightdigit 1 the tail is the last two characters; for "123.45", i is 4,
                // giving "123." and "45".
                int i = price.Length - (highlightdigit + 1);
                // When the string is shorter than the tail, i is negative, both parts stay empty,
                // and "7" gives "" for either FB.
                if (i >= 0)
                {
                    intpart = price.Remove(i);
                    decipart = price.Remove(0, i);
                }
                // If the tail caught the decimal point, the split moves one character left so the
                // tail still holds that many digits: "12.5" first splits as "12" and ".5", then as
                // "1" and "2.5".
                if (decipart.Contains("."))
                {
                    i = i - 1;
                    if (i >= 0)
                    {
                        intpart = price.Remove(i);
                        decipart = price.Remove(0, i);
                    }
                }

                if (FB == 0)
                {
                    return intpart;
                }
                else if (FB == 1)
                {
                    return decipart;
                }
                return "";


            }
            catch (Exception ex)
            {
                // A null price reaches here through price.Length; the message and stack trace are
                // logged and the method then returns an empty string.
                FlashOrderBoxModule.CommonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return "";
        }
    }



}
