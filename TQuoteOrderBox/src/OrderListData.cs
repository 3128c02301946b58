/*
 * Holds one order row bound to the UI: a symbol, side, order type, position effect, quantity,
 * quotes and option Greeks, each raised to bindings through PropertyChanged. Setters do more than
 * store. Choosing a side flips the mutually exclusive buy/sell flags and reports them to the
 * owning view model. Changing quantity, side or a Greek recomputes the row's quantity-weighted
 * Greek values in CalcOrderGreeks, and several changes then ask the view model to recompute its
 * totals through StartCalcOrderGreeks. Quantity limits and the default quantity come from the
 * selected position effect, the current PositionQty and the order list view model's
 * CalcClosePositionQty.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using TCoreAPI;
using TQuoteOrderBox.ViewModels;

namespace TQuoteOrderBox
{
    /// <summary>
    /// Each setter returns early when the value is unchanged; that guard is what ends the chains
    /// where the buy/sell setters write into each other and the order-type tag setter writes into
    /// itself.
    /// </summary>
    public class OrderListData : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning view model. It must be non-null because the IsChecked, Side, check-box,
        /// order-type, quantity and position-effect setters call into it, and CalcOrderGreeks reads
        /// its m_targetPrice.
        /// </summary>
        TQuoteOrderBoxViewModel viewModel;

        /// <param name="side">1->buy 2->sell</param>
        public OrderListData(TQuoteOrderBoxViewModel viewModel, string symbol, int side)
        {
            // Fields are assigned directly rather than through the setters, so construction raises
            // no PropertyChanged, does not call SetCheckBuySell and does not run CalcOrderGreeks.
            _dataObj = this;
            this.viewModel = viewModel;
            this._Symbol = symbol;
            this._Side = side;

            // Any side other than 1 is treated as sell for the check boxes, while _Side keeps the
            // value passed in.
            if (_Side == 1)
            {
                this._IsCheckedBuy = true;
                this._IsCheckedSell = false;
            }
            else
            {
                this._IsCheckedBuy = false;
                this._IsCheckedSell = true;
            }

            // Fills _Product and _ProductShowName by reference from the symbol; the four empty
            // strings are passed as given.
            TCoreAPI.Util.GetProductAndProductName(symbol, "", "", "", "", ref _Product, ref _ProductShowName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public wrapper so other classes can raise PropertyChanged on this row.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private OrderListData _dataObj;
        /// <summary>
        /// Starts as this row itself because the constructor assigns _dataObj = this; assigning
        /// another object replaces it and notifies.
        /// </summary>
        public OrderListData dataObj
        {
            get
            {
                return _dataObj;
            }
            set
            {
                if (_dataObj == value)
                    return;

                _dataObj = value;
                Notify(nameof(dataObj));
            }
        }

        /// <summary>
        /// Always reads null and ignores writes.
        /// </summary>
        public string RowTitle
        {
            get { return null; }
            set { }
        }

        string _Symbol;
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
                Notify(nameof(Symbol));
            }
        }


        string _TradeSymbol;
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
                Notify(nameof(TradeSymbol));
            }
        }



        string _Product;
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
                Notify(nameof(Product));
            }
        }

        string _ProductShowName;
        public string ProductShowName
        {
            get
            {
                return _ProductShowName;
            }
            set
            {
                if (_ProductShowName == value)
                    return;

                _ProductShowName = value;
                Notify(nameof(ProductShowName));
            }
        }


        /// <summary>
        /// Prices are held both as raw longs and as separate strings; these setters do not keep the
        /// two in sync.
        /// </summary>
        long _TradingPrice;
        public long TradingPrice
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
                Notify(nameof(TradingPrice));
            }
        }

        string _TradingPriceString;
        public string TradingPriceString
        {
            get
            {
                return _TradingPriceString;
            }
            set
            {
                if (_TradingPriceString == value)
                    return;

                _TradingPriceString = value;
                Notify(nameof(TradingPriceString));
            }
        }


        long _Bid;
        public long Bid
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
                Notify(nameof(Bid));
            }
        }


        string _BidString;
        public string BidString
        {
            get
            {
                return _BidString;
            }
            set
            {
                if (_BidString == value)
                    return;

                _BidString = value;
                Notify(nameof(BidString));
            }
        }

        long _Ask;
        public long Ask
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
                Notify(nameof(Ask));
            }
        }

        string _AskString;
        public string AskString
        {
            get
            {
                return _AskString;
            }
            set
            {
                if (_AskString == value)
                    return;

                _AskString = value;
                Notify(nameof(AskString));
            }
        }


        int _BidVolume;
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
                Notify(nameof(BidVolume));
                // BidVolumeString is derived from _BidVolume, so it is notified here as well; its
                // own setter ignores writes.
                Notify(nameof(BidVolumeString));
            }
        }

        public string BidVolumeString
        {
            get
            {
                // A negative volume shows as an empty cell, e.g. -1 gives "", while 0 gives "0".
                if (_BidVolume < 0)
                    return "";

                return _BidVolume.ToString();
            }
            set { }
        }

        int _AskVolume;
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
                Notify(nameof(AskVolume));
                Notify(nameof(AskVolumeString));
            }
        }

        public string AskVolumeString
        {
            get
            {
                if (_AskVolume < 0)
                    return "";

                return _AskVolume.ToString();
            }
            set { }
        }


        string _AccountName;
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
                Notify(nameof(AccountName));
            }
        }


        /// <summary>
        /// Rows start checked.
        /// </summary>
        private bool _IsChecked = true;
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                if (_IsChecked == value)
                    return;

                _IsChecked = value;
                Notify(nameof(IsChecked));

                // Checking or unchecking a row asks the view model to recompute its Greek totals.
                viewModel.StartCalcOrderGreeks();
            }
        }

        private int _Side = 1;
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
                Notify(nameof(Side));

                // Only the flag that becomes true is set; its setter clears the other flag and
                // reports the side to the view model through SetCheckBuySell.
                if (_Side == 1)
                { IsCheckedBuy = true; }
                else
                { IsCheckedSell = true; }

                // The sign of the quantity in CalcOrderGreeks depends on Side, so the row's
                // weighted Greeks are recomputed before the view model totals them.
                CalcOrderGreeks(0);

                viewModel.StartCalcOrderGreeks();

                // The default quantity is recalculated for the new side; if it differs, the
                // OrderQty setter runs CalcOrderGreeks and StartCalcOrderGreeks a second time.
                OrderQty = viewModel.view.orderListView.viewModel.CalcClosePositionQty(this);
            }
        }


        /// <summary>
        /// Buy check-box state; it and IsCheckedSell mirror each other, and neither writes back to
        /// Side.
        /// </summary>
        bool _IsCheckedBuy = false;
        public bool IsCheckedBuy
        {
            get
            {
                return _IsCheckedBuy;
            }
            set
            {
                if (_IsCheckedBuy == value)
                    return;

                _IsCheckedBuy = value;
                Notify(nameof(IsCheckedBuy));

                // Trace from sell to buy: _IsCheckedBuy becomes true, IsCheckedSell is set false,
                // whose else branch sets IsCheckedBuy true again and stops at the equality guard;
                // then SetCheckBuySell(Symbol, 1) runs once.
                if (_IsCheckedBuy)
                {
                    IsCheckedSell = false;
                    viewModel.SetCheckBuySell(Symbol, 1);
                }
                else
                {
                    // Clearing one flag sets the other, so one of the two stays true after any
                    // setter call.
                    IsCheckedSell = true;
                }
            }
        }

        bool _IsCheckedSell = false;

        public bool IsCheckedSell
        {
            get
            {
                return _IsCheckedSell;
            }
            set
            {
                if (_IsCheckedSell == value)
                    return;

                _IsCheckedSell = value;
                Notify(nameof(IsCheckedSell));

                // Same pattern as IsCheckedBuy, reporting side 2 to the view model.
                if (_IsCheckedSell)
                {
                    IsCheckedBuy = false;
                    viewModel.SetCheckBuySell(Symbol, 2);
                }
                else
                {
                    IsCheckedBuy = true;
                }
            }
        }


        /// <summary>
        /// Choice list for the order-type combo box; OrderTypeIndex indexes into it, and each
        /// item's Tag and Content feed OrderTypeTag and OrderTypeString.
        /// </summary>
        private ObservableCollection<System.Windows.Controls.ComboBoxItem> _listOrderType = new ObservableCollection<System.Windows.Controls.ComboBoxItem>();
        public ObservableCollection<System.Windows.Controls.ComboBoxItem> ListOrderType
        {
            get
            {
                return _listOrderType;
            }
            set
            {
                if (_listOrderType == value)
                    return;

                _listOrderType = value;
                Notify(nameof(ListOrderType));
            }
        }

        string _orderTypeTag;
        public string OrderTypeTag
        {
            get
            {
                return _orderTypeTag;
            }
            set
            {
                if (_orderTypeTag == value)
                    return;

                _orderTypeTag = value;
                Notify(nameof(OrderTypeTag));

                // After a direct write the tag and display string are re-derived from the item at
                // _orderTypeIndex, so the stored tag follows the selected item rather than the
                // assigned value; with no items or index -1 both become empty.
                if (ListOrderType.Count > 0 && _orderTypeIndex >= 0)
                {
                    OrderTypeTag = ListOrderType[_orderTypeIndex].Tag.ToString();
                    OrderTypeString = ListOrderType[_orderTypeIndex].Content.ToString();
                }
                else
                {
                    OrderTypeTag = "";
                    OrderTypeString = "";
                }

                // Order-type changes also trigger the view model's Greek recalculation.
                viewModel.StartCalcOrderGreeks();
            }
        }

        string _OrderTypeString;
        public string OrderTypeString
        {
            get
            {
                return _OrderTypeString;
            }
            set
            {
                if (_OrderTypeString == value)
                    return;

                _OrderTypeString = value;
                Notify(nameof(OrderTypeString));
            }
        }

        /// <summary>
        /// -1 means nothing selected; any non-negative value is used as an index, so it has to be
        /// below ListOrderType.Count.
        /// </summary>
        int _orderTypeIndex = -1;
        public int OrderTypeIndex
        {

            get
            {
                return _orderTypeIndex;
            }
            set
            {
                if (_orderTypeIndex == value)
                    return;

                _orderTypeIndex = value;
                Notify(nameof(OrderTypeIndex));

                // Example: index 0 on a list whose first item has Tag "X" and Content "Y" sets
                // OrderTypeTag to "X" and OrderTypeString to "Y"; the OrderTypeTag setter
                // re-derives the same values and also triggers StartCalcOrderGreeks.
                if (ListOrderType.Count > 0 && _orderTypeIndex >= 0)
                {
                    OrderTypeTag = ListOrderType[_orderTypeIndex].Tag.ToString();
                    OrderTypeString = ListOrderType[_orderTypeIndex].Content.ToString();
                }
                else
                {
                    OrderTypeTag = "";
                    OrderTypeString = "";
                }
            }
        }

        /// <summary>
        /// Choice list for position effect; the selected item's Tag and Content feed
        /// PositionEffectTag and PositionEffectString when PositionEffectIndex changes.
        /// </summary>
        private ObservableCollection<System.Windows.Controls.ComboBoxItem> _listPositionEffect = new ObservableCollection<System.Windows.Controls.ComboBoxItem>();
        public ObservableCollection<System.Windows.Controls.ComboBoxItem> ListPositionEffect
        {
            get
            {
                return _listPositionEffect;
            }
            set
            {
                if (_listPositionEffect == value)
                    return;

                _listPositionEffect = value;
                Notify(nameof(ListPositionEffect));
            }
        }

        /// <summary>
        /// -1 means no position effect selected; a non-negative value indexes ListPositionEffect.
        /// </summary>
        int _positionEffectIndex = -1;
        public int PositionEffectIndex
        {

            get
            {
                return _positionEffectIndex;
            }
            set
            {
                if (_positionEffectIndex == value)
                    return;

                _positionEffectIndex = value;
                Notify(nameof(PositionEffectIndex));


               // Tag and display text are copied from the selected item, or cleared when the list
               // is empty or nothing is selected.
               if(ListPositionEffect.Count>0 && _positionEffectIndex>=0)
                {
                    PositionEffectTag = ListPositionEffect[_positionEffectIndex].Tag.ToString();
                }
                else
                {
                    PositionEffectTag = "";
                }

                if (ListPositionEffect.Count > 0 && _positionEffectIndex >= 0)
                {
                    PositionEffectString = ListPositionEffect[_positionEffectIndex].Content.ToString();
                }
                else
                {
                    PositionEffectString = "";
                }


                // With tag "1" the quantity is capped at the absolute position size: PositionQty
                // -3 gives MaxQty 3, MinQty 0 and OrderQty 0, while PositionQty 5 gives MaxQty 5
                // and MinQty 1.
                if(PositionEffectTag == "1")
                {
                    MaxQty = Math.Abs(PositionQty);

                    if(PositionQty<=0)
                    {
                        MinQty = 0;
                        OrderQty = 0;
                    }
                    else
                    {
                        MinQty = 1;
                    }
                       
                }
                else
                {
                    // Any other tag, including an empty one, restores the wide defaults the fields
                    // start with.
                    MaxQty = 999999;
                    MinQty = 1;
                }

                // Whatever was set above, OrderQty ends as the value from the order list view
                // model's CalcClosePositionQty for this row; MaxQty and MinQty are not applied to
                // it here.
                OrderQty = viewModel.view.orderListView.viewModel.CalcClosePositionQty(this);

            }
        }
        string _positionEffectTag;
        public string PositionEffectTag
        {
            get
            {
                return _positionEffectTag;
            }
            set
            {
                if (_positionEffectTag == value)
                    return;

                _positionEffectTag = value;
                Notify(nameof(PositionEffectTag));
            }
        }

        string _PositionEffectString;
        public string PositionEffectString
        {
            get
            {
                return _PositionEffectString;
            }
            set
            {
                if (_PositionEffectString == value)
                    return;

                _PositionEffectString = value;
                Notify(nameof(PositionEffectString));
            }
        }

        /// <summary>
        /// The setter stores any value; it does not clamp to MinQty or MaxQty.
        /// </summary>
        private int _OrderQty = 1;
        public int OrderQty
        {
            get
            {
                return _OrderQty;
            }
            set
            {
                if (_OrderQty == value)
                    return;

                _OrderQty = value;
                Notify(nameof(OrderQty));

                // Recomputes this row's weighted Greeks first, then asks the view model to
                // recompute totals that may include them.
                CalcOrderGreeks(0);

                viewModel.StartCalcOrderGreeks();
            }

        }

        /// <summary>
        /// Default upper bound, the same value restored when the position effect tag is not "1".
        /// </summary>
        private int _MaxQty = 999999;
        public int MaxQty
        {
            get
            {
                return _MaxQty;
            }
            set
            {
                if (_MaxQty == value)
                    return;

                _MaxQty = value;
                Notify(nameof(MaxQty));

            }
        }
        private int _MinQty = 1;
        public int MinQty
        {
            get
            {
                return _MinQty;
            }
            set
            {
                if (_MinQty == value)
                    return;

                _MinQty = value;
                Notify(nameof(MinQty));

            }
        }


        int _Tick;
        public int Tick
        {
            get
            {
                return _Tick;
            }
            set
            {
                if (_Tick == value)
                    return;

                _Tick = value;
                Notify(nameof(Tick));
            }
        }

        /// <summary>
        /// Raw Greeks are stored as longs; CalcOrderGreeks divides each by 10000000000 before
        /// weighting.
        /// </summary>
        long _Delta;
        public long Delta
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
                Notify(nameof(Delta));
                Notify(nameof(DeltaString));

                // Only the delta result is recomputed; Gamma, Theta and Vega do the same with
                // types 2, 3 and 4.
                CalcOrderGreeks(1);
            }
        }

        public string DeltaString
        {
            get
            {
                // Display text is computed on each read from the raw value; the setter ignores
                // writes.
                return Common.GreeksConvertToDisplay(Delta, 1);
            }
            set { }
        }

        long _Gamma;
        public long Gamma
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
                Notify(nameof(Gamma));
                Notify(nameof(GammaString));

                CalcOrderGreeks(2);
            }
        }

        public string GammaString
        {
            get
            {
                return Common.GreeksConvertToDisplay(Gamma, 2);
            }
            set { }
        }

        long _Theta;
        public long Theta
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
                Notify(nameof(Theta));
                Notify(nameof(ThetaString));

                 CalcOrderGreeks(3);
            }
        }
        public string ThetaString
        {
            get
            {
                return Common.GreeksConvertToDisplay(Theta, 2);
            }
            set
            {

            }
        }

        long _Vega;
        public long Vega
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
                Notify(nameof(Vega));
                Notify(nameof(VegaString));
                
                CalcOrderGreeks(4);
            }
        }
        public string VegaString
        {
            get
            {
                return Common.GreeksConvertToDisplay(Vega, 2);
            }
            set
            {

            }
        }



        /// <summary>
        /// Quantity-weighted results, written only by CalcOrderGreeks; each setter also notifies
        /// its display string, which ConvertPLToDisplay formats on read.
        /// </summary>
        decimal _DDelta;
        public decimal DDelta
        {
            get
            {
                return _DDelta;
            }
            set
            {
                if (_DDelta == value)
                    return;

                _DDelta = value;
                Notify(nameof(DDelta));
                Notify(nameof(DDeltaString));
            }
        }

        public string DDeltaString
        {
            get
            {
                return Common.ConvertPLToDisplay(DDelta);
            }
            set
            {

            }
        }


        decimal _PctDGamma;
        public decimal PctDGamma
        {
            get
            {
                return _PctDGamma;
            }
            set
            {
                if (_PctDGamma == value)
                    return;

                _PctDGamma = value;
                Notify(nameof(PctDGamma));
                Notify(nameof(PctDGammaString));
            }
        }
        public string PctDGammaString
        {
            get
            {
                return Common.ConvertPLToDisplay(PctDGamma);
            }
            set
            {

            }
        }


        decimal _DVega;
        public decimal DVega
        {
            get
            {
                return _DVega;
            }
            set
            {
                if (_DVega == value)
                    return;

                _DVega = value;
                Notify(nameof(DVega));
                Notify(nameof(DVegaString));
            }
        }
        public string DVegaString
        {
            get
            {
                return Common.ConvertPLToDisplay(DVega);
            }
            set
            {

            }
        }

        decimal _DTheta;
        public decimal DTheta
        {
            get
            {
                return _DTheta;
            }
            set
            {
                if (_DTheta == value)
                    return;

                _DTheta = value;
                Notify(nameof(DTheta));
                Notify(nameof(DThetaString));
            }
        }
        public string DThetaString
        {
            get
            {
                return Common.ConvertPLToDisplay(DTheta);
            }
            set
            {

            }
        }


        /// <summary>
        /// Multiplier in every CalcOrderGreeks formula; while it is 0 all four results are 0.
        /// </summary>
        int _PointValue;
        public int PointValue
        {
            get
            {
                return _PointValue;
            }
            set
            {
                if (_PointValue == value)
                    return;

                _PointValue = value;
                Notify(nameof(PointValue));
            }
        }


        int _PositionQty;
        public int PositionQty
        {
            get
            {
                return _PositionQty;
            }
            set
            {
                if (_PositionQty == value)
                    return;

                _PositionQty = value;
                Notify(nameof(PositionQty));
                // MaxQty and MinQty are notified but not recomputed here; their values only change
                // when PositionEffectIndex changes.
                Notify(nameof(MaxQty));
                Notify(nameof(MinQty));
            }
        }

        //计算委托的Greeks值
        public void CalcOrderGreeks(int type)
        {
            // When m_targetPrice equals long.MinValue nothing is computed and the previous results
            // stay.
            if (viewModel.m_targetPrice == long.MinValue)
                return;

            // Signed quantity: Side 2 with OrderQty 3 gives d = -3, so sell rows carry the
            // opposite sign of buy rows.
            int d = (Side == 2)? -OrderQty : OrderQty;


            // Type 0 recomputes all four values, 1 to 4 one each, and any other value changes
            // nothing.
            switch (type)
            {
                case 1:
                    // Delta is divided by 10^10, then by Common.delta_multiple, then scaled by
                    // point value, signed quantity and target price.
                    DDelta = ((decimal)Delta / 10000000000) / Common.delta_multiple * PointValue * d * viewModel.m_targetPrice;
                    break;
                case 2:
                    // new decimal(1, 0, 0, false, 2) is 0.01. Example: Gamma 100000000 is 0.01
                    // after dividing; with PointValue 50, d 2 and price 100 the result is 0.01 ×
                    // 0.01 × 50 × 2 × 100 × 100 = 100.
                    PctDGamma = new decimal(1, 0, 0, false, 2) * Gamma / 10000000000 * PointValue * d * viewModel.m_targetPrice * viewModel.m_targetPrice;
                    break;
                case 3:
                    // Theta and Vega are not multiplied by the target price. Example: Theta
                    // -20000000000 is -2; with PointValue 50 and d -3, DTheta = -2 × 50 × -3 =
                    // 300.
                    DTheta = (decimal)Theta / 10000000000 * PointValue * d;
                    break;
                case 4:
                    DVega = (decimal)Vega / 10000000000 * PointValue * d;
                    break;
                // Same formulas as cases 1 to 4, used after quantity or side changes that affect
                // all four.
                case 0:
                    DDelta = ((decimal)Delta / 10000000000) / Common.delta_multiple * PointValue * d * viewModel.m_targetPrice;
                    PctDGamma = new decimal(1, 0, 0, false, 2) * Gamma / 10000000000 * PointValue * d * viewModel.m_targetPrice * viewModel.m_targetPrice;
                    DTheta = (decimal)Theta / 10000000000 * PointValue * d;
                    DVega = (decimal)Vega / 10000000000 * PointValue * d;
                    break;
            }
        }

    }
}
