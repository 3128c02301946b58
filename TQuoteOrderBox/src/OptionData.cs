/*
 * Holds one option contract's row for data binding: strike, symbol, quotes, volumes, greek and
 * valuation strings, and position. Each setter skips an equal value and otherwise raises
 * PropertyChanged. Some setters also raise derived names, such as the volume and position strings,
 * or the hedge-cost names when a price changes. Most string properties store text set from
 * outside, while the volume and position strings are computed from their numeric fields on each
 * read.
 */
using System.ComponentModel;
using System.Windows;
using I4Framework;
using Puzzle.Predefine.Enum;
using TCoreAPI;
using TQuoteOrderBox.ViewModels;

namespace TQuoteOrderBox
{
    /// <summary>
    /// Bindings depend on the notifications below, so values should be changed through the
    /// properties rather than the backing fields, or the display will not refresh.
    /// </summary>
    public class OptionData : INotifyPropertyChanged
    {
        private TQuoteOrderBoxViewModel viewModel;


        #region 基本信息

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public entry that lets code outside the class raise PropertyChanged for any property
        /// name.
        /// </summary>
        public void DoNotify(string propName)
        {
            this.Notify(propName);
        }
        /// <summary>
        /// Raises nothing when no handler is attached; the name is passed on unchecked, so a name
        /// matching no property refreshes nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public OptionData(TQuoteOrderBoxViewModel viewModel)
        {
            this.viewModel = viewModel;
            // The row starts as its own dataObj, so a binding path through dataObj reaches this
            // same instance.
            _dataObj = this;

        }


        #endregion

        #region 基本信息
        private OptionData _dataObj;
        public OptionData dataObj
        {
            get { return _dataObj; }
            set
            {
                // Reference comparison: only a different instance raises the dataObj notification.
                if (_dataObj == value) return;
                _dataObj = value;
                Notify("dataObj");
            }
        }

        /// <summary>
        /// Always reads null and discards writes, giving bindings a RowTitle path that shows no
        /// text.
        /// </summary>
        public string RowTitle
        {
            get { return null; }
            set { }
        }

        private Visibility _RowVisibility;
        public Visibility RowVisibility
        {
            get { return _RowVisibility; }
            set
            {
                // Same pattern as every setter here: an equal value returns early, so no redundant
                // PropertyChanged is raised.
                if (_RowVisibility == value) return;
                _RowVisibility = value;
                Notify("RowVisibility");
            }
        }
        #endregion

        #region 勾选
        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked == value) return;
                _IsChecked = value;
                Notify("IsChecked");
            }
        }
        #endregion

        #region 行权价
        private decimal _Price;
        public decimal Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }
        #endregion

        #region  合约
        private string _Symbol;
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }
        #endregion

        #region 希腊字母
        /// <summary>
        /// Greek values arrive as ready-made strings and are neither parsed nor checked here.
        /// </summary>
        private string _DeltaString;
        public string DeltaString
        {
            get { return _DeltaString; }
            set
            {
                if (_DeltaString == value) return;
                _DeltaString = value;
                Notify("DeltaString");
            }
        }

        private string _GammaString;
        public string GammaString
        {
            get { return _GammaString; }
            set 
            {
                if (_GammaString == value) return;
                _GammaString = value;
                Notify("GammaString");
            }
        }

        private string _ThetaString;
        public string ThetaString
        {
            get { return _ThetaString; }
            set
            {
                if (_ThetaString == value) return;
                _ThetaString = value;
                Notify("ThetaString");
            }
        }

        private string _VegaString;
        public string VegaString
        {
            get { return _VegaString; }
            set
            {
                if (_VegaString == value) return;
                _VegaString = value;
                Notify("VegaString");
            }
        }
        #endregion

        #region 成交价
        private decimal _TradingPrice;
        public decimal TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                // An unchanged price returns before any notification, including the hedge-cost
                // names raised below; the Bid and Ask setters raise the same three names in the
                // same order.
                if (_TradingPrice == value) return;
                _TradingPrice = value;
                Notify("TradingPrice");

                //如果是价格变化也要对应计算对冲价
                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }

        /// <summary>
        /// TradingPriceString is set independently of TradingPrice, so changing one neither updates
        /// nor notifies the other.
        /// </summary>
        private string _TradingPriceString;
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
        #endregion

        #region 买价(新)
        private decimal _Bid;
        public decimal Bid
        {
            get { return _Bid; }
            set
            {
                if (_Bid == value) return;
                _Bid = value;
                Notify("Bid");

                //如果是价格变化也要对应计算对冲价
                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }

        /// <summary>
        /// As with TradingPriceString, BidString and AskString are not derived from Bid and Ask.
        /// </summary>
        private string _BidString;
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
        #endregion

        #region 卖价(新)
        private decimal _Ask;
        public decimal Ask
        {
            get { return _Ask; }
            set
            {
                if (_Ask == value) return;
                _Ask = value;
                Notify("Ask");

                //如果是价格变化也要对应计算对冲价
                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }

        private string _AskString;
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
        #endregion

        #region  买量(新)
        private int _BidVolume;
        public int BidVolume
        {
            get { return _BidVolume; }
            set
            {
                if (_BidVolume == value) return;
                _BidVolume = value;
                // BidVolumeString has no backing field, so its notification is raised here
                // whenever BidVolume changes.
                Notify("BidVolume");
                Notify("BidVolumeString");
            }
        }
        public string BidVolumeString
        {
            get
            {
                // A negative volume shows as an empty cell, while zero and positive volumes show
                // as digits. Example: -1 gives "" and 0 gives "0".
                if (_BidVolume < 0)
                {
                    return "";
                }
                return _BidVolume.ToString();
            }
            // The empty setter keeps the property writable for binding but discards any value
            // written.
            set { }
        }
        #endregion

        #region 卖量(新)
        private int _AskVolume;
        public int AskVolume
        {
            get { return _AskVolume; }
            set
            {
                if (_AskVolume == value) return;
                _AskVolume = value;
                Notify("AskVolume");
                Notify("AskVolumeString");
            }
        }
        public string AskVolumeString
        {
            get
            {
                // Same rule as BidVolumeString: negative volumes display as empty.
                if (_AskVolume < 0)
                {
                    return "";
                }
                return _AskVolume.ToString();
            }
            set { }
        }
        #endregion

        #region 合约乘数
        /// <summary>
        /// Stored as int, unlike the decimal returned by Common.GetPointValue, so assigning that
        /// value here needs an explicit conversion.
        /// </summary>
        private int _PointValue;
        public int PointValue
        {
            get { return _PointValue; }
            set
            {
                if (_PointValue == value) return;
                _PointValue = value;
                Notify("PointValue");
            }
        }
        #endregion

        #region 价值

        /// <summary>
        /// The valuation strings below hold text formatted outside this class; no formatting is
        /// applied here.
        /// </summary>
        private string _IVString;
        public string IVString
        {
            get { return _IVString; }
            set
            {
                if (_IVString == value) return;
                _IVString = value;
                Notify("IVString");
            }
        }

        private string _BIVString;
        public string BIVString
        {
            get { return _BIVString; }
            set
            {
                if (_BIVString == value) return;
                _BIVString = value;
                Notify("BIVString");
            }
        }

        private string _SIVString;
        public string SIVString
        {
            get { return _SIVString; }
            set
            {
                if (_SIVString == value) return;
                _SIVString = value;
                Notify("SIVString");
            }
        }

        private string _TheoryString;
        public string TheoryString
        {
            get { return _TheoryString; }
            set
            {
                if (_TheoryString == value) return;
                _TheoryString = value;
                Notify("TheoryString");
            }
        }

        private string _TimeValue;
        public string TimeValue
        {
            get { return _TimeValue; }
            set
            {
                if (_TimeValue == value) return;
                _TimeValue = value;
                Notify("TimeValue");
            }
        }

        private string _InnerValue;
        public string InnerValue
        {
            get { return _InnerValue; }
            set
            {
                if (_InnerValue == value) return;
                _InnerValue = value;
                Notify("InnerValue");
            }
        }
        #endregion

        #region 持仓

        private int _PositionQty;
        public int PositionQty
        {
            get { return _PositionQty; }
            set
            {
                if (_PositionQty == value) return;
                _PositionQty = value;
                Notify("PositionQty");
                // PositionQtyString is computed, so it is notified together with PositionQty.
                Notify("PositionQtyString");
            }
        }

        public string PositionQtyString
        {
            get
            {
                // Unlike the volume strings, a zero position shows empty and a negative position
                // keeps its sign. Example: -3 gives "-3" and 0 gives "".
                if (PositionQty != 0)
                {
                    return PositionQty.ToString();
                }
                else
                {
                    return "";
                }
            }
            set { }
        }
        #endregion
    }
}
