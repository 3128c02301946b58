/*
 * Models one option row in the hedge view: its Greeks, market quotes, a suggested hedge side and
 * quantity, and the side and quantity actually to be ordered. Setters raise PropertyChanged only
 * on a real change. Where a value feeds a total, the setter calls back into the owning view model
 * to restart its expected-delta or order-Greeks calculation. While the row is unchecked, Side and
 * Qty follow HedgeSide and HedgeQty; checking lets them differ, and unchecking copies the hedge
 * values back. HedgeCost and HedgeCost_Order price the hedge and order quantities by the view
 * model's order-type string, and CalcHedgeQty derives HedgeQty from the view model's target and
 * expected delta.
 */
using DeltaSpiritLevel.ViewModels;
using I4Framework;
using Puzzle.Predefine.Domains;
using System;
using System.ComponentModel;
using System.Windows;

namespace DeltaSpiritLevel
{
    public class OptionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Must not be null, because most setters, the cost getters and CalcHedgeQty all call into
        /// it.
        /// </summary>
        private DeltaSpiritLevelViewModel viewModel;
        private OptionData _dataObj;
        private Visibility _RowVisibility;
        private bool _IsChecked = false;
        private decimal _Price;
        private String _Symbol;
        private long _Delta;
        private String _DeltaString;
        private long _Gamma;
        private long _Theta;
        private long _Vega;
        private long _Rho;
        private int _HedgeSide;
        private int _HedgeQty;
        /// <summary>
        /// Starts at Buy, while HedgeSide has no initializer and starts at 0.
        /// </summary>
        private int _Side = (int)Puzzle.Predefine.Domains.Side.Buy;
        private int _Qty;
        private decimal _TradingPrice;
        private String _TradingPriceString;
        private decimal _Bid;
        private String _BidString;
        private decimal _Ask;
        private String _AskString;
        private int _BidVolume;
        private int _AskVolume;
        private int _PointValue;
        private int _NetQty;
        #region protected method

        public event PropertyChangedEventHandler PropertyChanged;
        public void DoNotify(string propName)
        {
            Notify(propName);
        }
        // Create the OnPropertyChanged method to raise the event
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Public Method
        public OptionData(DeltaSpiritLevelViewModel viewModel)
        {
            this.viewModel = viewModel;
            _dataObj = this;
        }
        #endregion

        #region public property

        public OptionData dataObj
        {
            get { return _dataObj; }
            set
            {
                if (_dataObj == value) return;
                _dataObj = value;
                Notify("dataObj");
            }
        }
        public String RowTitle
        {
            get
            {
                return null;
            }
            set // not in use, however IReport requires it
            {
            }
        }
        public Visibility RowVisibility
        {
            get { return _RowVisibility; }
            set
            {
                if (_RowVisibility == value) return;
                _RowVisibility = value;
                Notify("RowVisibility");
            }
        }
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked == value) return;
                _IsChecked = value;
                Notify("IsChecked");
                // Unchecking resets the order side and quantity to the hedge suggestion. Checking
                // leaves them as they are, so they can then differ from the hedge values.
                if (!_IsChecked)
                {
                    Side = HedgeSide;
                    Qty = HedgeQty;
                }
                // Runs on every real change, checked or unchecked, after any syncing above. The
                // Side and Qty setters may each have already restarted the same calculation.
                viewModel.StartCalcExpectDelta();
            }
        }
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
        public String Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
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
                // Delta feeds both the expected total and the order Greeks, so both calculations
                // restart. Gamma, Theta, Vega and Rho restart only the order-Greeks one.
                viewModel.StartCalcExpectDelta();
                viewModel.StartCalcOrderGreeks();
            }
        }
        public String DeltaString
        {
            get { return _DeltaString; }
            set
            {
                if (_DeltaString == value) return;
                _DeltaString = value;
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
                viewModel.StartCalcOrderGreeks();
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
                viewModel.StartCalcOrderGreeks();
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
                viewModel.StartCalcOrderGreeks();
            }
        }
        public long Rho
        {
            get { return _Rho; }
            set
            {
                if (_Rho == value) return;
                _Rho = value;
                Notify("Rho");
                viewModel.StartCalcOrderGreeks();
            }
        }
        public int HedgeSide
        {
            get { return _HedgeSide; }
            set
            {
                if (_HedgeSide == value) return;
                _HedgeSide = value;
                // Side follows only while the row is unchecked, and this goes through Side's
                // setter, which restarts the expected-delta calculation.
                if (!IsChecked) Side = _HedgeSide;
                Notify("HedgeSide");
                Notify("HedgeCostString");
                Notify("HedgeSideString");
                viewModel.StartCalcOrderGreeks();
            }
        }
        public String HedgeSideString
        {
            get
            {
                // Unlike DetailData.SideString, a side that is neither Buy nor Sell gives an empty
                // string, not the sell label.
                if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy) return Func.GetResource("DeltaSpiritLevel.Buy", "买").ToString();
                if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Sell) return Func.GetResource("DeltaSpiritLevel.Sell", "卖").ToString();
                return "";
            }
            set
            {
            }
        }
        public int HedgeQty
        {
            get { return _HedgeQty; }
            set
            {
                if (_HedgeQty == value) return;
                _HedgeQty = value;
                // Qty follows only while unchecked, and its setter also refreshes HedgeCost_Order
                // and restarts both calculations.
                if (!IsChecked) Qty = _HedgeQty;
                Notify("HedgeQty");
                Notify("HedgeCost");
                Notify("HedgeCostString");
                viewModel.StartCalcOrderGreeks();
            }
        }
        /// <summary>
        /// Cost of the suggested hedge by order type. LAST uses TradingPrice. HIT uses Ask for a
        /// buy and Bid otherwise. JOIN uses Bid for a buy and Ask otherwise. Any other string falls
        /// back to TradingPrice. Example: HIT, buy, Ask 12.5, HedgeQty 4 gives 50.
        /// </summary>
        public decimal HedgeCost
        {
            get
            {
                // Comparisons are exact and case-sensitive, so a string such as lowercase last
                // reaches the TradingPrice fallback.
                if (viewModel.OrderTypeString1 == "LAST")
                {
                    return TradingPrice * HedgeQty;
                }
                else if (viewModel.OrderTypeString1 == "HIT")
                {
                    if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy) return Ask * HedgeQty;
                    else return Bid * HedgeQty;
                }
                else if (viewModel.OrderTypeString1 == "JOIN")
                {
                    if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy) return Bid * HedgeQty;
                    else return Ask * HedgeQty;
                }
                return TradingPrice * HedgeQty;
            }
            set
            {
            }
        }
        /// <summary>
        /// The same pricing as HedgeCost, but multiplied by Qty, the quantity to order, with the
        /// quote picked by HedgeSide as in HedgeCost.
        /// </summary>
        public decimal HedgeCost_Order
        {
            get
            {
                if (viewModel.OrderTypeString1 == "LAST")
                {
                    return TradingPrice * Qty;
                }
                else if (viewModel.OrderTypeString1 == "HIT")
                {
                    if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy) return Ask * Qty;
                    else return Bid * Qty;
                }
                else if (viewModel.OrderTypeString1 == "JOIN")
                {
                    if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy) return Bid * Qty;
                    else return Ask * Qty;
                }
                return TradingPrice * Qty;
            }
            set
            {
            }
        }
        public String HedgeCostString
        {
            get
            {
                // A checked row shows the order-quantity cost and an unchecked row shows the
                // hedge-quantity cost. Both use N2: two decimals with group separators in the
                // current culture.
                if (IsChecked) return HedgeCost_Order.ToString("N2");
                return HedgeCost.ToString("N2");
            }
            set
            {
            }
        }
        public int Side
        {
            get { return _Side; }
            set
            {
                if (_Side == value) return;
                _Side = value;
                Notify("Side");
                viewModel.StartCalcExpectDelta();
            }
        }
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value) return;
                _Qty = value;
                Notify("Qty");
                // A Qty change alters the order cost, so both it and the displayed string are
                // refreshed.
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
                viewModel.StartCalcExpectDelta();
                viewModel.StartCalcOrderGreeks();
            }
        }
        public decimal TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                if (_TradingPrice == value) return;
                _TradingPrice = value;
                Notify("TradingPrice");

                // Price and quote changes refresh both cost properties and the string, since the
                // order type decides which one they feed. No calculation is restarted here.
                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }
        public String TradingPriceString
        {
            get { return _TradingPriceString; }
            set
            {
                if (_TradingPriceString == value) return;
                _TradingPriceString = value;
                Notify("TradingPriceString");
            }
        }
        public decimal Bid
        {
            get { return _Bid; }
            set
            {
                if (_Bid == value) return;
                _Bid = value;
                Notify("Bid");

                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }
        public String BidString
        {
            get { return _BidString; }
            set
            {
                if (_BidString == value) return;
                _BidString = value;
                Notify("BidString");
            }
        }
        public decimal Ask
        {
            get { return _Ask; }
            set
            {
                if (_Ask == value) return;
                _Ask = value;
                Notify("Ask");

                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }
        public String AskString
        {
            get { return _AskString; }
            set
            {
                if (_AskString == value) return;
                _AskString = value;
                Notify("AskString");
            }
        }
        public int BidVolume
        {
            get { return _BidVolume; }
            set
            {
                if (_BidVolume == value) return;
                _BidVolume = value;
                Notify("BidVolume");
                Notify("BidVolumeString");
            }
        }
        public String BidVolumeString
        {
            get
            {
                // A negative volume shows as blank, while zero still shows as 0.
                if (_BidVolume < 0) return "";
                return _BidVolume.ToString();
            }
            set { }
        }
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
        public String AskVolumeString
        {
            get
            {
                if (_AskVolume < 0) return "";
                return _AskVolume.ToString();
            }
            set { }
        }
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
        public int NetQty
        {
            get { return _NetQty; }
            set
            {
                if (_NetQty == value) return;
                _NetQty = value;
                Notify("NetQty");
                Notify("NetQtyString");
            }
        }
        public String NetQtyString
        {
            get
            {
                // A zero net quantity shows as blank, and negatives keep their sign.
                if (NetQty == 0) return "";
                return NetQty.ToString();
            }
            set
            {
            }
        }
        /// <summary>
        /// A constant step of 1, and the setter discards any input.
        /// </summary>
        public int IncrementQty { get { return 1; } set { } }
        public void CalcHedgeQty()
        {
            try
            {
                // long.MinValue in TargetDelta or ExpectDelta counts as unset. If either is unset,
                // or Delta is 0 (which would divide by zero), HedgeQty becomes 0.
                if (viewModel.TargetDelta != long.MinValue && viewModel.ExpectDelta != long.MinValue && Delta != 0)
                {
                    decimal t_d = viewModel.TargetDelta;
                    // TargetDelta is used as it is. ExpectDelta here and Delta below are both
                    // divided by the same constant and Common.delta_multiple before being compared
                    // with it.
                    decimal e_d = (decimal)viewModel.ExpectDelta / 10000000000m / Common.delta_multiple;
                    decimal h_d = t_d - e_d;

                    // The int cast truncates toward zero and Math.Abs drops the sign, so only the
                    // size is set here and HedgeSide is left alone. Example with scaled values:
                    // target 100, expected 40 and per-contract delta -0.5 give h_d 60, then 60 /
                    // -0.5 = -120, so HedgeQty is 120.
                    HedgeQty = Math.Abs((int)(h_d / ((decimal)Delta / 10000000000m / Common.delta_multiple)));
                }
                else HedgeQty = 0;
            }
            catch (Exception ex) { TCoreAPI.Logger.Exception(this, ex); }
        }

        #endregion
    }
}
