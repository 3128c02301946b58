/*
 * Holds the state that an order box shows as one bindable object. It covers account and broker,
 * symbol and product name, quantities and average prices, quote prices and their colour codes, the
 * visibility of the ROD through GIS option flags, and retry settings. Most properties store into a
 * private field and raise PropertyChanged through Notify. Their setters return early when the new
 * value equals the stored one, so writes that change nothing raise nothing. ShowAccount,
 * SumBuyQtyString and SumSellQtyString are computed from other fields and ignore writes. The
 * constructor assigns fields directly, so building the object raises no notifications.
 */
using System.ComponentModel;
using System.Windows;

namespace NewOrderBox
{
    public partial class OrderBoxData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// The name is a plain string, so it must match the property name a binding uses, or that
        /// binding won't refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        private string _Account;
        private string _AccountName;
        private string _BrokerID;
        private string _BrokerGroup;


        private string _Symbol;
        private string _Product;
        private int _Side;
        private int _Qty;
        private int _YQty;
        private int _TQty;
        private int _SumBuyQty;
        private int _SumSellQty;
        /// <summary>
        /// Average, greek and quote-price strings get no value from the constructor, so they read
        /// as null until a setter assigns them; int fields such as the volumes read as 0.
        /// </summary>
        private string _AvgPrice;
        private string _BuyAvgPrice;
        private string _SellAvgPrice;
        private string _IV;
        private string _Delta;
        private string _Gamma;
        //-----------------------------
        private string _TradingPrice;
        private string _UpperLimitPrice;
        private string _LowerLimitPrice;
        private string _Bid;
        private string _Ask;
        private string _ReferencePrice;
        private int _BidVolume;
        private int _AskVolume;
        private string _HighPrice;
        private string _LowPrice;
        private string _OpeningPrice;
        /// <summary>
        /// These two start as "-" and Volumn as "1", so bound views show those texts before any
        /// update.
        /// </summary>
        private string _MaxLockVolumn = "-";
        private string _MAXUnLockVolumn = "-";
        private string _Volumn = "1";
        private bool _CheckTradeCost;
        /// <summary>
        /// The trade-cost and loading indicators start Collapsed and stay hidden until a caller
        /// sets them otherwise.
        /// </summary>
        private System.Windows.Visibility _CheckTradeCostVisibility = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _LoadingVisibility = System.Windows.Visibility.Collapsed;

        /// <summary>
        /// Builds the data object from the order box's opening values. Fields are written directly,
        /// so no PropertyChanged fires, and qty is stored as given, without the minimum of 1 that
        /// the Qty setter applies.
        /// </summary>
        public OrderBoxData(string account, string accountname, string brokerid, string symbol, int side, int qty)
        {
            _Account = account;
            _AccountName = accountname;
            _BrokerID = brokerid;
            // The broker group defaults to the broker id itself and is replaced only when
            // MutilControl.dict_brokerID_brokerGroup has a key for that id; e.g. an id missing
            // from the map yields a group equal to the id.
            string brokerGroup = brokerid;
            if (MutilControl.dict_brokerID_brokerGroup.ContainsKey(brokerid))
                brokerGroup = MutilControl.dict_brokerID_brokerGroup[brokerid];
            _BrokerGroup = brokerGroup;
            _Symbol = symbol;
            _Side = side;
            _Qty = qty;
            // Product is derived from the symbol here once; later symbol changes go through the
            // Symbol setter, which derives it again.
            _Product = TCoreAPI.Util.GetProductShowName(_Symbol);
            // dataobj starts out pointing at this instance, so readers of dataobj get the whole
            // data object until it is reassigned.
            _dataobj = this;
        }

        /// <summary>
        /// Change-checked setters below share this shape: compare with the field, return on
        /// equality, store, then Notify with the property's own name.
        /// </summary>
        public System.Windows.Visibility LoadingVisibility
        {
            get { return _LoadingVisibility; }
            set
            {
                if (_LoadingVisibility == value)
                    return;
                _LoadingVisibility = value;
                Notify("LoadingVisibility");
            }
        }
        public System.Windows.Visibility CheckTradeCostVisibility
        {
            get { return _CheckTradeCostVisibility; }
            set
            {
                if (_CheckTradeCostVisibility == value)
                    return;
                _CheckTradeCostVisibility = value;
                Notify("CheckTradeCostVisibility");
            }
        }
        public bool CheckTradeCost
        {
            get { return _CheckTradeCost; }
            set
            {
                if (_CheckTradeCost == value)
                    return;
                _CheckTradeCost = value;
                Notify("CheckTradeCost");
            }
        }

        public string MaxLockVolumn
        {
            get { return _MaxLockVolumn; }
            set
            {
                if (_MaxLockVolumn == value)
                    return;
                _MaxLockVolumn = value;
                Notify("MaxLockVolumn");
            }
        }
        public string MAXUnLockVolumn
        {
            get { return _MAXUnLockVolumn; }
            set
            {
                if (_MAXUnLockVolumn == value)
                    return;
                _MAXUnLockVolumn = value;
                Notify("MAXUnLockVolumn");
            }
        }
        public string Volumn
        {
            get { return _Volumn; }
            set
            {
                // Held as text, so equality is by string: replacing "1" with "01" counts as a
                // change and raises a notification.
                if (_Volumn == value)
                    return;
                _Volumn = value;
                Notify("Volumn");
            }
        }
        /// <summary>
        /// Changing BrokerID does not look up BrokerGroup again; the map lookup happens only in the
        /// constructor.
        /// </summary>
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value)
                    return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        /// <summary>
        /// Assigning this overrides the group the constructor found in the broker map and leaves
        /// BrokerID as it is.
        /// </summary>
        public string BrokerGroup
        {
            get { return _BrokerGroup; }
            set
            {
                if (_BrokerGroup == value)
                    return;
                _BrokerGroup = value;
                Notify("BrokerGroup");
            }
        }

        /// <summary>
        /// A change raises only "ShowAccount", the combined text built from this field and
        /// AccountName, so bindings to ShowAccount pick up the new account.
        /// </summary>
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value)
                    return;
                _Account = value;
                Notify("ShowAccount");
            }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
                // Going through the Product setter raises a second notification, so one symbol
                // change fires "Symbol" and then "Product".
                this.Product = TCoreAPI.Util.GetProductShowName(_Symbol);
            }
        }
        /// <summary>
        /// As with Account, a change raises only "ShowAccount".
        /// </summary>
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value)
                    return;
                _AccountName = value;
                Notify("ShowAccount");
            }
        }

        /// <summary>
        /// This setter has no equality check, so assigning the same product name again still raises
        /// "Product".
        /// </summary>
        public string Product
        {
            get { return _Product; }
            set
            {
                _Product = value;
                Notify("Product");
            }
        }

        /// <summary>
        /// The getter builds the text on each read from Account and AccountName, and the empty
        /// setter throws writes away.
        /// </summary>
        public string ShowAccount
        {
            // An empty AccountName yields only the account, e.g. "ACC1"; the name "Main" yields
            // "ACC1 (Main)". A null AccountName does not equal "" and so produces "ACC1 ()".
            get { return this.Account + (this.AccountName == "" ? "" : " (" + this.AccountName + ")"); }
            set { }
        }
        public int SumBuyQty
        {
            get { return _SumBuyQty; }
            set
            {
                if (_SumBuyQty == value)
                    return;
                _SumBuyQty = value;
                Notify("SumBuyQty");
                // SumBuyQtyString reads the same field, so both names are raised; raising only
                // "SumBuyQty" would leave the string view stale.
                Notify("SumBuyQtyString");
            }
        }
        public string SumBuyQtyString
        {
            // Zero becomes an empty string so the view shows a blank instead of 0; e.g. 15 shows
            // as "15".
            get { return _SumBuyQty == 0 ? "" : _SumBuyQty.ToString(); }
            set { }
        }
        public int SumSellQty
        {
            get { return _SumSellQty; }
            set
            {
                if (_SumSellQty == value)
                    return;
                _SumSellQty = value;
                Notify("SumSellQty");
                // Same pairing as SumBuyQty: the int and its string view are raised together.
                Notify("SumSellQtyString");
            }
        }
        public string SumSellQtyString
        {
            get { return _SumSellQty == 0 ? "" : _SumSellQty.ToString(); }
            set { }
        }
        public int TQty
        {
            get { return _TQty; }
            set
            {
                if (_TQty == value)
                    return;
                _TQty = value;
                Notify("TQty");
            }
        }
        public int YQty
        {
            get { return _YQty; }
            set
            {
                if (_YQty == value)
                    return;
                _YQty = value;
                Notify("YQty");
            }
        }
        public int Qty
        {
            set
            {
                // The equality check runs before the clamp below. With 1 already stored, writing 0
                // still gets past it, stores 1 again and raises "Qty".
                if (_Qty == value)
                    return;
                _Qty = value;
                // Quantities of zero or less are replaced by 1; e.g. -5 is stored as 1.
                if (_Qty <= 0)
                    _Qty = 1;
                // "Qty" is raised so bindings to the quantity refresh.
                Notify("Qty");
            }
            get
            {
                return _Qty;
            }
        }

        public string AvgPrice
        {
            get { return _AvgPrice; }
            set
            {
                if (_AvgPrice == value)
                    return;
                _AvgPrice = value;
                Notify("AvgPrice");
            }
        }

        public string BuyAvgPrice
        {
            get { return _BuyAvgPrice; }
            set
            {
                if (_BuyAvgPrice == value)
                    return;
                _BuyAvgPrice = value;
                Notify("BuyAvgPrice");
            }
        }
        public string SellAvgPrice
        {
            get { return _SellAvgPrice; }
            set
            {
                if (_SellAvgPrice == value)
                    return;
                _SellAvgPrice = value;
                Notify("SellAvgPrice");
            }
        }

        public string IV
        {
            get { return _IV; }
            set
            {
                if (_IV == value)
                    return;
                _IV = value;
                Notify("IV");
            }
        }
        public string Delta
        {
            get { return _Delta; }
            set
            {
                if (_Delta == value)
                    return;
                _Delta = value;
                Notify("Delta");
            }
        }
        public string Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma == value)
                    return;
                _Gamma = value;
                Notify("Gamma");
            }
        }
        /// <summary>
        /// Stored as a plain int; this setter accepts any value without checking it against
        /// TCData.SIDE.
        /// </summary>
        public int Side
        {
            set
            {
                if (_Side == value)
                    return;
                _Side = value;
                Notify("Side");
            }
            get
            {
                return _Side;
            }
        }
        /// <summary>
        /// Quote prices are strings, so change detection is textual: replacing "10" with "10.0"
        /// raises a notification although the number is the same.
        /// </summary>
        public string TradingPrice
        {
            set
            {
                if (_TradingPrice == value)
                    return;
                _TradingPrice = value;
                Notify("TradingPrice");
            }
            get
            {
                return _TradingPrice;
            }
        }
        public string UpperLimitPrice
        {
            set
            {
                if (_UpperLimitPrice == value)
                    return;
                _UpperLimitPrice = value;
                Notify("UpperLimitPrice");
            }
            get
            {
                return _UpperLimitPrice;
            }
        }
        public string LowerLimitPrice
        {
            set
            {
                if (_LowerLimitPrice == value)
                    return;
                _LowerLimitPrice = value;
                Notify("LowerLimitPrice");
            }
            get
            {
                return _LowerLimitPrice;
            }
        }
        public string Bid
        {
            set
            {
                if (_Bid == value)
                    return;
                _Bid = value;
                Notify("Bid");
            }
            get
            {
                return _Bid;
            }
        }
        public string Ask
        {
            set
            {
                if (_Ask == value)
                    return;
                _Ask = value;
                Notify("Ask");
            }
            get
            {
                return _Ask;
            }
        }
        public string ReferencePrice
        {
            set
            {
                if (_ReferencePrice == value)
                    return;
                _ReferencePrice = value;
                Notify("ReferencePrice");
            }
            get
            {
                return _ReferencePrice;
            }
        }
        /// <summary>
        /// Volumes are ints, unlike the string prices, so they start at 0 rather than null.
        /// </summary>
        public int BidVolume
        {
            set
            {
                if (_BidVolume == value)
                    return;
                _BidVolume = value;
                Notify("BidVolume");
            }
            get
            {
                return _BidVolume;
            }
        }
        public int AskVolume
        {
            set
            {
                if (_AskVolume == value)
                    return;
                _AskVolume = value;
                Notify("AskVolume");
            }
            get
            {
                return _AskVolume;
            }
        }
        public string HighPrice
        {
            set
            {
                if (_HighPrice == value)
                    return;
                _HighPrice = value;
                Notify("HighPrice");
            }
            get
            {
                return _HighPrice;
            }
        }
        public string LowPrice
        {
            set
            {
                if (_LowPrice == value)
                    return;
                _LowPrice = value;
                Notify("LowPrice");
            }
            get
            {
                return _LowPrice;
            }
        }
        public string OpeningPrice
        {
            set
            {
                if (_OpeningPrice == value)
                    return;
                _OpeningPrice = value;
                Notify("OpeningPrice");
            }
            get
            {
                return _OpeningPrice;
            }
        }
        private int _ColorTrade;//下面显示区成交价颜色
        /// <summary>
        /// Colour codes are plain ints and raise a change only when the int differs.
        /// </summary>
        public int ColorTrade
        {
            set
            {
                if (_ColorTrade == value)
                    return;
                _ColorTrade = value;
                Notify("ColorTrade");
            }
            get
            {
                return _ColorTrade;
            }
        }

        private int _ColorUpper;//AK区 成交价颜色
        public int ColorUpper
        {
            set
            {
                if (_ColorUpper == value)
                    return;
                _ColorUpper = value;
                Notify("ColorUpper");
            }
            get
            {
                return _ColorUpper;
            }
        }

        private int _ColorLower;
        public int ColorLower
        {
            set
            {
                if (_ColorLower == value)
                    return;
                _ColorLower = value;
                Notify("ColorLower");
            }
            get
            {
                return _ColorLower;
            }
        }

        private int _ColorBid;
        public int ColorBid
        {
            set
            {
                if (_ColorBid == value)
                    return;
                _ColorBid = value;
                Notify("ColorBid");
            }
            get
            {
                return _ColorBid;
            }
        }

        private int _ColorAsk;
        public int ColorAsk
        {
            set
            {
                if (_ColorAsk == value)
                    return;
                _ColorAsk = value;
                Notify("ColorAsk");
            }
            get
            {
                return _ColorAsk;
            }
        }
        /// <summary>
        /// These option flags have no initializer, so they start at Visibility.Visible, the enum's
        /// zero value, until a caller sets them.
        /// </summary>
        private System.Windows.Visibility _RODVisibility;
        public System.Windows.Visibility RODVisibility
        {
            get { return _RODVisibility; }
            set
            {
                if (_RODVisibility == value)
                    return;
                _RODVisibility = value;
                Notify("RODVisibility");
            }
        }

        private System.Windows.Visibility _IOCVisibility;
        public System.Windows.Visibility IOCVisibility
        {
            get { return _IOCVisibility; }
            set
            {
                if (_IOCVisibility == value)
                    return;
                _IOCVisibility = value;
                Notify("IOCVisibility");
            }
        }

        private System.Windows.Visibility _FOKVisibility;
        public System.Windows.Visibility FOKVisibility
        {
            get { return _FOKVisibility; }
            set
            {
                if (_FOKVisibility == value)
                    return;
                _FOKVisibility = value;
                Notify("FOKVisibility");
            }
        }

        private System.Windows.Visibility _OPGVisibility;
        public System.Windows.Visibility OPGVisibility
        {
            get { return _OPGVisibility; }
            set
            {
                if (_OPGVisibility == value)
                    return;
                _OPGVisibility = value;
                Notify("OPGVisibility");
            }
        }

        private System.Windows.Visibility _GTCVisibility;
        public System.Windows.Visibility GTCVisibility
        {
            get { return _GTCVisibility; }
            set
            {
                if (_GTCVisibility == value)
                    return;
                _GTCVisibility = value;
                Notify("GTCVisibility");
            }
        }
        private System.Windows.Visibility _GTDVisibility;
        public System.Windows.Visibility GTDVisibility
        {
            get { return _GTDVisibility; }
            set
            {
                if (_GTDVisibility == value)
                    return;
                _GTDVisibility = value;
                Notify("GTDVisibility");
            }
        }
        private System.Windows.Visibility _GISVisibility;
        public System.Windows.Visibility GISVisibility
        {
            get { return _GISVisibility; }
            set
            {
                if (_GISVisibility == value)
                    return;
                _GISVisibility = value;
                Notify("GISVisibility");
            }
        }

        /// <summary>
        /// The retry controls start Collapsed, unlike the option flags above, so they stay hidden
        /// until a caller sets them otherwise.
        /// </summary>
        private System.Windows.Visibility _RetryIOCVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility RetryIOCVisibility
        {
            get { return _RetryIOCVisibility; }
            set
            {
                if (_RetryIOCVisibility == value)
                    return;
                _RetryIOCVisibility = value;
                Notify("RetryIOCVisibility");
            }
        }

        private System.Windows.Visibility _RetryFOKVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility RetryFOKVisibility
        {
            get { return _RetryFOKVisibility; }
            set
            {
                if (_RetryFOKVisibility == value)
                    return;
                _RetryFOKVisibility = value;
                Notify("RetryFOKVisibility");
            }
        }

        private System.Windows.Visibility _RetrySettingVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility RetrySettingVisibility
        {
            get { return _RetrySettingVisibility; }
            set
            {
                if (_RetrySettingVisibility == value)
                    return;
                _RetrySettingVisibility = value;
                Notify("RetrySettingVisibility");
            }
        }

        /// <summary>
        /// RetryTimes starts at 5, and the setter stores any int as given, zero and negatives
        /// included.
        /// </summary>
        private int _RetryTimes = 5;
        public int RetryTimes
        {
            get { return _RetryTimes; }
            set
            {
                if (_RetryTimes == value)
                    return;
                _RetryTimes = value;
                Notify("RetryTimes");
            }
        }

        /// <summary>
        /// Starts at 500 and, like RetryTimes, has no range check in its setter.
        /// </summary>
        private int _RetryTimeInterval = 500;
        public int RetryTimeInterval
        {
            get { return _RetryTimeInterval; }
            set
            {
                if (_RetryTimeInterval == value)
                    return;
                _RetryTimeInterval = value;
                Notify("RetryTimeInterval");
            }
        }

        //---ToolTip ----資料---
        object _dataobj = null;
        /// <summary>
        /// Holds any object for tooltip display. Its setter raises no PropertyChanged, so a binding
        /// keeps whatever value it last read after dataobj is replaced.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }
    }
}
