/*
 * Holds the display state of one quote row: text fields for prices, volumes, times and historical
 * volatility; integer counts mirrored into text columns; numeric price companions; helper
 * quantities; and the mouse cursor. Every property raises PropertyChanged only when its stored
 * value changes, either through SetProperty or through an explicit inequality check, which behave
 * the same for strings. Most text fields start at "-" so an empty row shows a dash until a caller
 * fills it, the volatility fields start empty and the simulation fields start null. The initial
 * cursor and UpdateCursor both follow the order box click setting held by StockQuoteView.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Enum;
using System.Windows.Input;
using StockQuote.Views;


namespace StockQuote.ViewModels
{
    public class QuoteItemModel : BindableBase
    {


        #region Symbol
        /// <summary>
        /// Unlike most text fields, Symbol starts as an empty string rather than "-", so a row
        /// without a symbol shows nothing.
        /// </summary>
        private string _Symbol = "";
        /// <summary>
        /// 商品號碼
        /// </summary>
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                // SetProperty is the Prism helper that assigns the field and raises
                // PropertyChanged, with the calling property's name, only when the value differs
                // under default equality.
                SetProperty(ref _Symbol, value);
            }
        }
        #endregion

        #region Contract
        /// <summary>
        /// The "-" default is the placeholder shown until a value is written. The price and volume
        /// text fields below use the same default.
        /// </summary>
        private string _Contract = "-";
        /// <summary>
        /// 種類
        /// </summary>
        public string Contract
        {
            get
            {
                return _Contract;
            }
            set
            {
                SetProperty(ref _Contract, value);
            }
        }
        #endregion

        #region ContractName
        private string _ContractName = "-";
        /// <summary>
        /// 名稱
        /// </summary>
        public string ContractName
        {
            get { return _ContractName; }
            set
            {
                SetProperty(ref _ContractName, value);

            }
        }
        #endregion

        #region Position

        private int _Position;
        /// <summary>
        /// 部位數
        /// </summary>
        public int Position
        {
            get { return _Position; }
            set
            {
                SetProperty(ref _Position, value);
                // This runs after SetProperty whether or not the value changed. Setting 0 on a new
                // row therefore still turns PositionString from null into an empty string.
                // Examples: 5 gives "5", -2 gives "-2", 0 gives "".
                if (_Position != 0)
                {
                    PositionString = _Position.ToString();
                }
                else
                {
                    PositionString = "";
                }
            }
        }
        #endregion

        #region PositionString
        /// <summary>
        /// PositionString stays null until Position is first assigned. After that it is empty for
        /// zero and holds the number's text otherwise.
        /// </summary>
        private string _PositionString;
        /// <summary>
        /// 部位數
        /// </summary>
        public string PositionString
        {
            get { return _PositionString; }
            set
            {
                SetProperty(ref _PositionString, value);
            }
        }
        #endregion

        #region LastPrice
        /// <summary>
        /// LastPrice defaults to "-" until a price is written. The direction of the last change is
        /// carried separately by LastTickUpDownType, not by this text.
        /// </summary>
        private string _LastPrice = "-";
        /// <summary>
        /// 成交價
        /// </summary>
        public string LastPrice
        {
            get
            {
                return _LastPrice;
            }
            set
            {
                // This manual compare-and-raise is equivalent to SetProperty for strings, since !=
                // compares contents. Assigning the same price twice raises nothing.
                if (_LastPrice != value)
                {
                    _LastPrice = value;
                    RaisePropertyChanged("LastPrice");
                }
            }
        }
        #endregion

        #region NetChg
        /// <summary>
        /// Both change fields are stored as the text given. This class does no sign, percent or
        /// colour handling for them.
        /// </summary>
        private string _NetChg = "-";
        /// <summary>
        /// 漲跌幅
        /// </summary>
        public string NetChg
        {
            get
            {
                return _NetChg;
            }
            set
            {
                if (_NetChg != value)
                {
                    _NetChg = value;
                    RaisePropertyChanged("NetChg");
                }
            }
        }
        #endregion

        #region Chg
        private string _Chg = "-";
        /// <summary>
        /// 漲跌
        /// </summary>
        public string Chg
        {
            get
            {
                return _Chg;
            }
            set
            {
                if (_Chg != value)
                {
                    _Chg = value;
                    RaisePropertyChanged("Chg");
                }
            }
        }
        #endregion

        #region BidQty
        private string _BidQty = "-";
        /// <summary>
        /// 買量
        /// </summary>
        public string BidQty
        {
            get
            {
                return _BidQty;
            }
            set
            {
                if (_BidQty != value)
                {

                    _BidQty = value;
                    RaisePropertyChanged("BidQty");


                }
            }
        }
        #endregion

        #region Bid
        /// <summary>
        /// Bid, Ask and their quantities keep their text exactly as assigned. No parsing or
        /// formatting happens in this class.
        /// </summary>
        private string _Bid = "-";
        /// <summary>
        /// 買價
        /// </summary>
        public string Bid
        {
            get
            {
                return _Bid;
            }
            set
            {
                if (_Bid != value)
                {

                    _Bid = value;
                    RaisePropertyChanged("Bid");


                }
            }
        }
        #endregion

        #region Ask
        private string _Ask = "-";
        /// <summary>
        /// 賣價
        /// </summary>
        public string Ask
        {
            get
            {
                return _Ask;
            }
            set
            {
                if (_Ask != value)
                {

                    _Ask = value;
                    RaisePropertyChanged("Ask");


                }
            }
        }
        #endregion

        #region AskQty
        private string _AskQty = "-";
        /// <summary>
        /// 賣量
        /// </summary>
        public string AskQty
        {
            get
            {
                return _AskQty;
            }
            set
            {
                if (_AskQty != value)
                {

                    _AskQty = value;
                    RaisePropertyChanged("AskQty");


                }
            }
        }
        #endregion

        #region Volume
        private string _Volume = "-";
        /// <summary>
        /// 現量
        /// </summary>
        public string Volume
        {
            get
            {
                return _Volume;
            }
            set
            {

                // Only the text changes here. ColorVolume, BuyVolume and SellVolume are separate
                // properties that callers set themselves.
                if (_Volume != value)
                {
                    _Volume = value;
                    RaisePropertyChanged("Volume");

                }
            }
        }
        #endregion

        #region TotalVolume

        /// <summary>
        /// TotalVolume is text set independently of Volume. No per-tick accumulation happens in
        /// this class.
        /// </summary>
        private string _TotalVolume = "-";
        /// <summary>
        /// 總量
        /// </summary>
        public string TotalVolume
        {
            get
            {
                return _TotalVolume;
            }
            set
            {

                if (_TotalVolume != value)
                {
                    _TotalVolume = value;
                    RaisePropertyChanged("TotalVolume");

                }
            }
        }
        #endregion

        #region High
        private string _High = "-";
        /// <summary>
        /// 最高價
        /// </summary>
        public string High
        {
            get
            {
                return _High;
            }
            set
            {
                // High and Low are stored as received. This class does not update them from
                // LastPrice.
                SetProperty(ref _High, value);

            }
        }
        #endregion

        #region Low
        private string _Low = "-";
        /// <summary>
        /// 最低價
        /// </summary>
        public string Low
        {
            get
            {
                return _Low;
            }
            set
            {
                SetProperty(ref _Low, value);

            }
        }
        #endregion

        #region UpdateTime
        /// <summary>
        /// UpdateTime is kept as text as supplied, with no time parsing or formatting here.
        /// </summary>
        private string _UpdateTime = "-";
        /// <summary>
        /// 更新時間
        /// </summary>
        public string UpdateTime
        {
            get
            {
                return _UpdateTime;
            }
            set
            {
                SetProperty(ref _UpdateTime, value);

            }
        }
        #endregion

        #region OpeningPrice
        private string _OpeningPrice = "-";
        /// <summary>
        /// 開盤價
        /// </summary>
        public string OpeningPrice
        {
            get
            {
                return _OpeningPrice;
            }
            set
            {
                SetProperty(ref _OpeningPrice, value);

            }

        }
        #endregion

        #region UpperLimitPrice
        /// <summary>
        /// The limit prices are stored as text only. Nothing here compares LastPrice against them.
        /// </summary>
        private string _UpperLimitPrice = "-";
        /// <summary>
        /// 漲停價
        /// </summary>
        public string UpperLimitPrice
        {
            get
            {
                return _UpperLimitPrice;
            }
            set
            {
                SetProperty(ref _UpperLimitPrice, value);

            }
        }
        #endregion

        #region LowerLimitPrice
        private string _LowerLimitPrice = "-";
        /// <summary>
        /// 跌停價
        /// </summary>
        public string LowerLimitPrice
        {
            get
            {
                return _LowerLimitPrice;
            }
            set
            {
                SetProperty(ref _LowerLimitPrice, value);

            }
        }
        #endregion

        #region YesterdayClosedPrice
        /// <summary>
        /// This is the text form of the previous close. The numeric YesterdayClosedPriceLong is a
        /// separate field and is not derived from this text.
        /// </summary>
        private string _YesterdayClosedPrice = "-";
        /// <summary>
        /// 昨收價
        /// </summary>
        public string YesterdayClosedPrice
        {
            get
            {
                return _YesterdayClosedPrice;
            }
            set
            {
                SetProperty(ref _YesterdayClosedPrice, value);
            }

        }
        #endregion

        #region YesterdayTradeVolume
        private string _YesterdayTradeVolume = "-";
        /// <summary>
        /// 昨量
        /// </summary>
        public string YesterdayTradeVolume
        {
            get
            {
                return _YesterdayTradeVolume;
            }
            set
            {
                SetProperty(ref _YesterdayTradeVolume, value);
            }
        }
        #endregion

        #region TradeStatus
        private string _TradeStatus = "-";
        /// <summary>
        /// 交易狀態
        /// </summary>
        public string TradeStatus
        {
            get
            {
                return _TradeStatus;
            }
            set
            {
                SetProperty(ref _TradeStatus, value);
            }
        }
        #endregion

        #region Amount

        private string _Amount = "-";
        /// <summary>
        /// 成交金額
        /// </summary>
        public string Amount
        {
            get
            {
                return _Amount;
            }
            set
            {
                SetProperty(ref _Amount, value);

            }
        }
        #endregion

        #region Exchange
        private string _Exchange = "-";
        /// <summary>
        /// 交易所
        /// </summary>
        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                SetProperty(ref _Exchange, value);
            }
        }
        #endregion

        #region WorkBuys
        private int _WorkBuys;
        /// <summary>
        /// 委買
        /// </summary>
        public int WorkBuys
        {
            get
            {
                return _WorkBuys;
            }
            set
            {
                SetProperty(ref _WorkBuys, value);

                // The count is mirrored into WorkBuysString on every assignment, with zero shown
                // as an empty string. WorkSells does the same for WorkSellsString.
                if (_WorkBuys != 0)
                {
                    WorkBuysString = _WorkBuys.ToString();
                }
                else
                {
                    WorkBuysString = "";
                }
            }
        }
        #endregion

        #region WorkSells
        private int _WorkSells;
        /// <summary>
        /// 委賣
        /// </summary>
        public int WorkSells
        {
            get
            {
                return _WorkSells;
            }
            set
            {
                // The result of SetProperty is ignored, so WorkSellsString is rewritten even when
                // the count is unchanged. The string setter then raises nothing, because the text
                // is the same.
                SetProperty(ref _WorkSells, value);

                if (_WorkSells != 0)
                {
                    WorkSellsString = _WorkSells.ToString();
                }
                else
                {
                    WorkSellsString = "";
                }
            }
        }
        #endregion

        #region WorkBuysString
        /// <summary>
        /// WorkBuysString stays null until WorkBuys is first assigned.
        /// </summary>
        private string _WorkBuysString;
        /// <summary>
        /// 委買
        /// </summary>
        public string WorkBuysString
        {
            get { return _WorkBuysString; }
            set
            {
                SetProperty(ref _WorkBuysString, value);
            }

        }
        #endregion

        #region WorkSellsString
        private string _WorkSellsString;
        /// <summary>
        /// 委賣
        /// </summary>
        public string WorkSellsString
        {
            get { return _WorkSellsString; }
            set
            {
                SetProperty(ref _WorkSellsString, value);
            }
        }
        #endregion

        #region HV5
        /// <summary>
        /// The historical volatility fields start as empty strings rather than "-", so a row with
        /// no volatility data shows blank cells in these columns.
        /// </summary>
        private string _HV5 = "";
        /// <summary>
        /// 歷史波動率(5日)
        /// </summary>
        public string HV5
        {
            get
            {
                return _HV5;
            }
            set
            {
                SetProperty(ref _HV5, value);
            }
        }
        #endregion

        #region HV10
        private string _HV10 = "";
        /// <summary>
        /// 歷史波動率(10日)
        /// </summary>
        public string HV10
        {
            get
            {
                return _HV10;
            }
            set
            {
                SetProperty(ref _HV10, value);
            }
        }
        #endregion

        #region HV20
        private string _HV20 = "";
        /// <summary>
        /// 歷史波動率(20日)
        /// </summary>
        public string HV20
        {
            get
            {
                return _HV20;
            }
            set
            {
                SetProperty(ref _HV20, value);
            }
        }
        #endregion

        #region HV30
        private string _HV30 = "";
        /// <summary>
        /// 歷史波動率(30日)
        /// </summary>
        public string HV30
        {
            get
            {
                return _HV30;
            }
            set
            {
                SetProperty(ref _HV30, value);
            }
        }
        #endregion

        #region HV40
        private string _HV40 = "";
        /// <summary>
        /// 歷史波動率(40日)
        /// </summary>
        public string HV40
        {
            get
            {
                return _HV40;
            }
            set
            {
                SetProperty(ref _HV40, value);
            }
        }
        #endregion

        #region HV60
        private string _HV60 = "";
        /// <summary>
        /// 歷史波動率(60日)
        /// </summary>
        public string HV60
        {
            get
            {
                return _HV60;
            }
            set
            {
                SetProperty(ref _HV60, value);
            }
        }
        #endregion

        #region HV80
        private string _HV80 = "";
        /// <summary>
        /// 歷史波動率(80日)
        /// </summary>
        public string HV80
        {
            get
            {
                return _HV80;
            }
            set
            {
                SetProperty(ref _HV80, value);
            }
        }
        #endregion

        #region HV90
        private string _HV90 = "";
        /// <summary>
        /// 歷史波動率(90日)
        /// </summary>
        public string HV90
        {
            get
            {
                return _HV90;
            }
            set
            {
                SetProperty(ref _HV90, value);
            }
        }
        #endregion

        #region HV120
        private string _HV120 = "";
        /// <summary>
        /// 歷史波動率(120日)
        /// </summary>
        public string HV120
        {
            get
            {
                return _HV120;
            }
            set
            {
                SetProperty(ref _HV120, value);
            }
        }
        #endregion

        #region HV180
        private string _HV180 = "";
        /// <summary>
        /// 歷史波動率(180日)
        /// </summary>
        public string HV180
        {
            get
            {
                return _HV180;
            }
            set
            {
                SetProperty(ref _HV180, value);
            }
        }
        #endregion

        #region HV245
        /// <summary>
        /// HV245 is the longest volatility window here. Like the other HV fields, it is text stored
        /// without any calculation in this class.
        /// </summary>
        private string _HV245 = "";
        /// <summary>
        /// 歷史波動率(245日)
        /// </summary>
        public string HV245
        {
            get
            {
                return _HV245;
            }
            set
            {
                SetProperty(ref _HV245, value);
            }
        }
        #endregion

        #region OpeningPriceLong
        /// <summary>
        /// 開盤價(暫存欄位，數字格式)
        /// </summary>
        private long _OpeningPriceLong;
        /// <summary>
        /// OpeningPriceLong holds the opening price as a number alongside the OpeningPrice text.
        /// Nothing in this class converts between the two, so each is assigned separately.
        /// </summary>
        public long OpeningPriceLong
        {
            get
            {
                return _OpeningPriceLong;
            }
            set
            {
                SetProperty(ref _OpeningPriceLong, value);

            }
        }
        #endregion


        #region YesterdayClosedPriceLong
        /// <summary>
        /// 昨收價(暫存欄位，數字格式)
        /// </summary>
        private long _YesterdayClosedPriceLong;
        public long YesterdayClosedPriceLong
        {
            get
            {
                return _YesterdayClosedPriceLong;
            }
            set
            {
                SetProperty(ref _YesterdayClosedPriceLong, value);
            }
        }
        #endregion

        #region ColorVolume
        /// <summary>
        /// 現量(前景色)
        /// </summary>
        private int _ColorVolume;
        /// <summary>
        /// ColorVolume is stored as a plain number with change notification. It is not derived from
        /// Volume or any other field here.
        /// </summary>
        public int ColorVolume
        {
            get
            {
                return _ColorVolume;
            }
            set
            {
                SetProperty(ref _ColorVolume, value);
            }
        }
        #endregion

        #region LastTickUpDownType
        /// <summary>
        /// 成交價變化
        /// </summary>
        private TickUpDownTypeEnum _LastTickUpDownType;
        /// <summary>
        /// LastTickUpDownType is compared with the enum's default equality, so only an actual
        /// change in tick direction raises PropertyChanged.
        /// </summary>
        public TickUpDownTypeEnum LastTickUpDownType
        {
            get
            {
                return _LastTickUpDownType;
            }
            set
            {
                SetProperty(ref _LastTickUpDownType, value);
            }
        }
        #endregion

        #region SellVolume
        /// <summary>
        /// 現量，方便送進快下單介面
        /// </summary>
        private int _SellVolume;
        /// <summary>
        /// SellVolume is an integer counterpart kept apart from the Volume text. It stays at zero
        /// until a caller assigns it.
        /// </summary>
        public int SellVolume
        {
            get
            {
                return _SellVolume;
            }
            set
            {
                SetProperty(ref _SellVolume, value);
            }
        }
        #endregion

        #region BuyVolume
        /// <summary>
        /// 現量，方便送進快下單介面
        /// </summary>
        private int _BuyVolume;
        public int BuyVolume
        {
            get
            {
                return _BuyVolume;
            }
            set
            {
                SetProperty(ref _BuyVolume, value);
            }
        }
        #endregion

        #region SellQuantity
        /// <summary>
        /// 最優賣價量，方便送進快下單介面
        /// </summary>
        private int _SellQuantity;
        /// <summary>
        /// The best-price quantities are integers independent of the AskQty and BidQty text, and
        /// both start at zero.
        /// </summary>
        public int SellQuantity
        {
            get
            {
                return _SellQuantity;
            }
            set
            {
                SetProperty(ref _SellQuantity, value);
            }
        }
        #endregion

        #region BuyQuantity
        /// <summary>
        /// 最優買價量，方便送進快下單介面
        /// </summary>
        private int _BuyQuantity;
        public int BuyQuantity
        {
            get
            {
                return _BuyQuantity;
            }
            set
            {
                SetProperty(ref _BuyQuantity, value);
            }
        }
        #endregion


        /// <summary>
        /// 以下三個欄位為模擬模式使用：
        /// SimPrice 模擬成交價
        /// SimChange 模擬漲跌
        /// SimChangePercent 模擬漲跌百分比
        /// </summary>
        #region SimPrice
        private string _SimPrice;
        /// <summary>
        /// The simulation fields have no initializer, so they stay null until written, unlike the
        /// "-" default of the live fields.
        /// </summary>
        public string SimPrice
        {
            get
            {
                return _SimPrice;
            }
            set
            {
                SetProperty(ref _SimPrice, value);
            }
        }
        #endregion

        #region SimChange
        /// <summary>
        /// SimChange is set independently of SimPrice. This class computes neither the change nor
        /// the percentage from the simulated price.
        /// </summary>
        private string _SimChange;
        public string SimChange
        {
            get
            {
                return _SimChange;
            }
            set
            {
                SetProperty(ref _SimChange, value);
            }
        }
        #endregion

        #region SimChangePercent
        private string _SimChangePercent;
        public string SimChangePercent
        {
            get
            {
                return _SimChangePercent;
            }
            set
            {
                SetProperty(ref _SimChangePercent, value);
            }
        }
        #endregion

        #region Cursor
        /// <summary>
        /// The initializer reads StockQuoteView.gobalSetting each time a row is constructed, so
        /// that static setting must already exist before any QuoteItemModel is created. One-click
        /// buy/sell mode gives a hand cursor; any other mode gives an arrow.
        /// </summary>
        private Cursor _Cursor = (StockQuoteView.gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.OneClickToBuySell ? Cursors.Hand : Cursors.Arrow);
        /// <summary>
        /// 報價格式的滑鼠游標，決定游標是手的型態或箭頭的型態
        /// </summary>
        public Cursor Cursor
        {
            get
            {
                return _Cursor;
            }
            set
            {
                // The check compares cursor objects, so reassigning the same cursor raises no
                // PropertyChanged.
                if (_Cursor != value)
                {
                    _Cursor = value;
                    RaisePropertyChanged("Cursor");
                }
            }
        }
        #endregion
        /// <summary>
        /// 更新畫面的游標
        /// </summary>
        public void UpdateCursor()
        {
            // This re-reads the current setting, so an existing row picks up a mode change only
            // when this method is called on it.
            if (StockQuoteView.gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.OneClickToBuySell)
            {
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }
    }
}
