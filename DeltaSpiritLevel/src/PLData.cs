/*
 * Bindable rows for a delta-hedging view. PLData carries profit and loss figures with greeks.
 * GreeksData carries greeks plus a stored hedge cost. UnderlyingData carries one underlying's
 * quotes, its computed hedge and the order to place. Each storing setter ignores an equal value,
 * stores the new one, then raises PropertyChanged for its own name and for strings or derived
 * values built from it, and some setters then ask the shared DeltaSpiritLevelViewModel to start
 * order-greeks or expected-delta recalculations. UnderlyingData also reads the view model's order
 * types, target delta and expected delta to price the hedge and to size it in CalcHedgeQty.
 */
using I4Framework;
using System;
using TCoreAPI;

namespace DeltaSpiritLevel
{
    /// <summary>
    /// Bound row of profit, loss and greek figures. Greek setters ask the owning view model to
    /// recalculate, so the view model passed to the constructor must not be null.
    /// </summary>
    public class PLData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Invoked directly by Notify, so every handler runs on the thread that called the setter
        /// and finishes before that setter moves on to any view-model call.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public pass-through to Notify. Code holding the row can refresh a binding by property
        /// name without changing any value, and the name is not checked against the row's
        /// properties.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        protected void Notify(string propName)
        {
            // Without subscribers, as before any binding attaches, setters still store values and
            // still call the view model; only the event is skipped.
            if (this.PropertyChanged != null)
            {
                // A new args object is built per call, and the sender is always this row, even
                // when dataObj points at another row.
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Assigned only by the constructor. Every recalculation request from this class goes
        /// through it, and PLData never reads any value from the view model.
        /// </summary>
        private ViewModels.DeltaSpiritLevelViewModel viewModel = null;
        public PLData(ViewModels.DeltaSpiritLevelViewModel viewModel)
        {
            this.viewModel = viewModel;
            // dataObj starts as the row itself, so bindings through dataObj reach these
            // properties.
            this._dataObj = this;
        }
        //数据绑定中使用
        private PLData _dataObj;
        /// <summary>
        /// Returns this row until outside code assigns another PLData or null. Bindings that go
        /// through dataObj then read the other row's values, while this row's own setters keep
        /// raising events for itself.
        /// </summary>
        public PLData dataObj
        {
            get
            {
                return this._dataObj;
            }
            set
            {
                // Reference comparison, so assigning the same row again raises nothing.
                if (_dataObj == value)
                {
                    return;
                }
                this._dataObj = (value as PLData);
                Notify("dataObj");
            }
        }
        /// <summary>
        /// Always null; the setter discards the value.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        private decimal _FloatProfitByDate_All;
        /// <summary>
        /// Each decimal figure follows the same setter shape: equality guard, store, then raise the
        /// number and its String twin. Decimal == compares values, so 1.0 and 1.00 count as equal,
        /// and the stored scale stays as first set.
        /// </summary>
        public decimal FloatProfitByDate_All
        {
            get
            {
                return this._FloatProfitByDate_All;
            }
            set
            {
                if (_FloatProfitByDate_All == value)
                {
                    return;
                }
                // Stored before any event, so a handler that reads FloatProfitByDate_All or its
                // String twin during the notification already sees the new value.
                this._FloatProfitByDate_All = value;
                // The display string is derived from this value, so its name is raised too.
                // Otherwise the bound text would stay stale.
                Notify("FloatProfitByDate_All");
                Notify("FloatProfitByDate_AllString");
            }
        }
        /// <summary>
        /// Read-only in effect: the setter ignores input and the getter formats the current
        /// decimal. The same holds for every String property in these classes.
        /// </summary>
        public string FloatProfitByDate_AllString
        {
            get
            {
                return Common.ConvertPLToDisplay(FloatProfitByDate_All);
            }
            set
            {
              
            }
        }
        private decimal _FloatProfitByDate_Option;
        /// <summary>
        /// Option part of the by-date figure. No code here adds the parts together, so
        /// FloatProfitByDate_All is set on its own and need not equal Option plus Underlying.
        /// </summary>
        public decimal FloatProfitByDate_Option
        {
            get
            {
                return this._FloatProfitByDate_Option;
            }
            set
            {
                if (_FloatProfitByDate_Option == value)
                {
                    return;
                }
                this._FloatProfitByDate_Option = value;
                Notify("FloatProfitByDate_Option");
                Notify("FloatProfitByDate_OptionString");
            }
        }
        public string FloatProfitByDate_OptionString
        {
            get
            {
                return Common.ConvertPLToDisplay(FloatProfitByDate_Option);
            }
            set
            {
               
            }
        }
        private decimal _FloatProfitByDate_Underlying;
        /// <summary>
        /// Underlying part of the by-date figure, guarded and raised the same way as the option
        /// part.
        /// </summary>
        public decimal FloatProfitByDate_Underlying
        {
            get
            {
                return this._FloatProfitByDate_Underlying;
            }
            set
            {
                if (_FloatProfitByDate_Underlying == value)
                {
                    return;
                }
                this._FloatProfitByDate_Underlying = value;
                Notify("FloatProfitByDate_Underlying");
                Notify("FloatProfitByDate_UnderlyingString");
            }
        }
        public string FloatProfitByDate_UnderlyingString
        {
            get
            {
                return Common.ConvertPLToDisplay(FloatProfitByDate_Underlying);
            }
            set
            {
               
            }
        }

        private decimal _FloatProfitByTrade_All;
        /// <summary>
        /// By-trade figures mirror the by-date set. No setter copies one figure into another, so
        /// each stays current only through whoever sets it.
        /// </summary>
        public decimal FloatProfitByTrade_All
        {
            get
            {
                return this._FloatProfitByTrade_All;
            }
            set
            {
                if (_FloatProfitByTrade_All == value)
                {
                    return;
                }
                this._FloatProfitByTrade_All = value;
                Notify("FloatProfitByTrade_All");
                Notify("FloatProfitByTrade_AllString");
            }
        }
        public string FloatProfitByTrade_AllString
        {
            get
            {
                return Common.ConvertPLToDisplay(FloatProfitByTrade_All);
            }
            set
            {
              
            }
        }
        private decimal _FloatProfitByTrade_Option;
        public decimal FloatProfitByTrade_Option
        {
            get
            {
                return this._FloatProfitByTrade_Option;
            }
            set
            {
                if (_FloatProfitByTrade_Option == value)
                {
                    return;
                }
                this._FloatProfitByTrade_Option = value;
                Notify("FloatProfitByTrade_Option");
                Notify("FloatProfitByTrade_OptionString");
            }
        }
        public string FloatProfitByTrade_OptionString
        {
            get
            {
                return Common.ConvertPLToDisplay(FloatProfitByTrade_Option);
            }
            set
            {
               
            }
        }
        private decimal _FloatProfitByTrade_Underlying;
        public decimal FloatProfitByTrade_Underlying
        {
            get
            {
                return this._FloatProfitByTrade_Underlying;
            }
            set
            {
                if (_FloatProfitByTrade_Underlying == value)
                {
                    return;
                }
                this._FloatProfitByTrade_Underlying = value;
                Notify("FloatProfitByTrade_Underlying");
                Notify("FloatProfitByTrade_UnderlyingString");
            }
        }
        public string FloatProfitByTrade_UnderlyingString
        {
            get
            {
                return Common.ConvertPLToDisplay(FloatProfitByTrade_Underlying);
            }
            set
            {
               
            }
        }
        private decimal _MarketPrice_Option;
        /// <summary>
        /// A price, yet stored and shown exactly like the profit figures, including the
        /// ConvertPLToDisplay formatting of its String twin.
        /// </summary>
        public decimal MarketPrice_Option
        {
            get
            {
                return this._MarketPrice_Option;
            }
            set
            {
                if (_MarketPrice_Option == value)
                {
                    return;
                }
                this._MarketPrice_Option = value;
                Notify("MarketPrice_Option");
                Notify("MarketPrice_OptionString");
            }
        }
        public string MarketPrice_OptionString
        {
            get
            {
                return Common.ConvertPLToDisplay(MarketPrice_Option);
            }
            set
            {

            }
        }
        #region Order Greeks

        private decimal _DDelta;
        public decimal DDelta
        {
            get
            {
                return this._DDelta;
            }
            set
            {
                if (_DDelta == value)
                {
                    return;
                }
                this._DDelta = value;
                Notify("DDelta");
                Notify("DDeltaString");
                // Each order-greek input, and each greek below, starts an order-greeks
                // recalculation after the notifications. This happens only on a real change,
                // because of the equality guard.
                viewModel.StartCalcOrderGreeks();
            }
        }
        public string DDeltaString
        {
            get
            {
                // D-prefixed values are money amounts, formatted through ConvertPLToDisplay rather
                // than the 10^10 greek scaling.
                return Common.ConvertPLToDisplay(DDelta);
            }
            set
            {
               
            }
        }
        private decimal _PctDGamma;
        /// <summary>
        /// Although not D-prefixed, its String twin also goes through ConvertPLToDisplay rather
        /// than the greek formatter.
        /// </summary>
        public decimal PctDGamma
        {
            get
            {
                return this._PctDGamma;
            }
            set
            {
                if (_PctDGamma == value)
                {
                    return;
                }
                this._PctDGamma = value;
                Notify("PctDGamma");
                Notify("PctDGammaString");
                viewModel.StartCalcOrderGreeks();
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
        private decimal _DVega;
        public decimal DVega
        {
            get
            {
                return this._DVega;
            }
            set
            {
                if (_DVega == value)
                {
                    return;
                }
                this._DVega = value;
                Notify("DVega");
                Notify("DVegaString");
                viewModel.StartCalcOrderGreeks();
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
        private decimal _DTheta;
        public decimal DTheta
        {
            get
            {
                return this._DTheta;
            }
            set
            {
                if (_DTheta == value)
                {
                    return;
                }
                this._DTheta = value;
                Notify("DTheta");
                Notify("DThetaString");
                viewModel.StartCalcOrderGreeks();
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

        #endregion

        /// <summary>
        /// Greeks are longs scaled by 10^10. long.MinValue means no value and shows as "-".
        /// </summary>
        private long _Delta;
        /// <summary>
        /// Setting long.MinValue counts as a change like any other: it is stored and raised, and it
        /// still starts both recalculations.
        /// </summary>
        public long Delta
        {
            get
            {
                return this._Delta;
            }
            set
            {
                if (_Delta == value)
                {
                    return;
                }
                this._Delta = value;
                // Both names are raised before the view model is called, so bound text is already
                // current when either recalculation starts.
                Notify("Delta");
                Notify("DeltaString");
                // Delta is the only greek that also feeds the expected-delta calculation. Both
                // recalculations are started, order greeks first.
                this.viewModel.StartCalcOrderGreeks();
                this.viewModel.StartCalcExpectDelta();
            }
        }
        public string DeltaString
        {
            get
            {
                // Type 1 also divides by Common.delta_multiple; gamma, theta, vega and rho use
                // type 2.
                return Common.GreeksConvertToDisplay(Delta, 1);
            }
            set
            {
                
            }
        }
        private long _Gamma;
        /// <summary>
        /// From Gamma on, each greek in PLData starts only the order-greeks recalculation and
        /// leaves expected delta alone.
        /// </summary>
        public long Gamma
        {
            get
            {
                return this._Gamma;
            }
            set
            {
                if (_Gamma == value)
                {
                    return;
                }
                this._Gamma = value;
                Notify("Gamma");
                Notify("GammaString");
                viewModel.StartCalcOrderGreeks();
            }
        }
        public string GammaString
        {
            get
            {
                return Common.GreeksConvertToDisplay(Gamma, 2);
            }
            set
            {
               
            }
        }
        private long _Theta;
        public long Theta
        {
            get
            {
                return this._Theta;
            }
            set
            {
                if (_Theta == value)
                {
                    return;
                }
                this._Theta = value;
                Notify("Theta");
                Notify("ThetaString");
                viewModel.StartCalcOrderGreeks();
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
        private long _Vega;
        public long Vega
        {
            get
            {
                return this._Vega;
            }
            set
            {
                if (_Vega == value)
                {
                    return;
                }
                this._Vega = value;
                Notify("Vega");
                Notify("VegaString");
                viewModel.StartCalcOrderGreeks();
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
        private long _Rho;
        public long Rho
        {
            get
            {
                return this._Rho;
            }
            set
            {
                if (_Rho == value)
                {
                    return;
                }
                this._Rho = value;
                Notify("Rho");
                Notify("RhoString");
                viewModel.StartCalcOrderGreeks();
            }
        }
        public string RhoString
        {
            get
            {
                return Common.GreeksConvertToDisplay(Rho, 2);
            }
            set
            {
                
            }
        }
    }

    /// <summary>
    /// Same layout as PLData, but here only a Delta change starts a recalculation; the other
    /// setters just notify.
    /// </summary>
    public class GreeksData : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same pass-through as PLData.DoNotify: it raises any given name without changing a value.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Used only by the Delta setter in this class, so a GreeksData built with a null view
        /// model works until Delta changes.
        /// </summary>
        private ViewModels.DeltaSpiritLevelViewModel viewModel = null;
        public GreeksData(ViewModels.DeltaSpiritLevelViewModel viewModel)
        {
            this.viewModel = viewModel;
            // Starts as the row itself, so bindings through dataObj reach this row, as in PLData.
            this._dataObj = this;
        }
        //数据绑定中使用
        private GreeksData _dataObj;
        public GreeksData dataObj
        {
            get
            {
                return this._dataObj;
            }
            set
            {
                // Reference comparison, so the same row assigned again raises nothing.
                if (_dataObj == value)
                {
                    return;
                }
                this._dataObj = (value as GreeksData);
                Notify("dataObj");
            }
        }
        /// <summary>
        /// Like PLData.RowTitle, it always returns null and the setter drops its input.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        #region Order Greeks

        private decimal _DDelta;
        /// <summary>
        /// These order-greek setters only store and notify. Unlike the same setters in PLData, no
        /// view-model call follows.
        /// </summary>
        public decimal DDelta
        {
            get
            {
                return this._DDelta;
            }
            set
            {
                if (_DDelta == value)
                {
                    return;
                }
                this._DDelta = value;
                Notify("DDelta");
                Notify("DDeltaString");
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
        private decimal _PctDGamma;
        public decimal PctDGamma
        {
            get
            {
                return this._PctDGamma;
            }
            set
            {
                if (_PctDGamma == value)
                {
                    return;
                }
                this._PctDGamma = value;
                Notify("PctDGamma");
                Notify("PctDGammaString");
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
        private decimal _DVega;
        public decimal DVega
        {
            get
            {
                return this._DVega;
            }
            set
            {
                if (_DVega == value)
                {
                    return;
                }
                this._DVega = value;
                Notify("DVega");
                Notify("DVegaString");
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
        private decimal _DTheta;
        public decimal DTheta
        {
            get
            {
                return this._DTheta;
            }
            set
            {
                if (_DTheta == value)
                {
                    return;
                }
                this._DTheta = value;
                Notify("DTheta");
                Notify("DThetaString");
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

        #endregion

        private long _Delta;
        public long Delta
        {
            get
            {
                return this._Delta;
            }
            set
            {
                if (_Delta == value)
                {
                    return;
                }
                this._Delta = value;
                // Raised before the expected-delta request, so bound text is current when that
                // recalculation starts.
                Notify("Delta");
                Notify("DeltaString");
                // Expected delta is restarted on every Delta change; order greeks are not.
                this.viewModel.StartCalcExpectDelta();
            }
        }
        public string DeltaString
        {
            get
            {
                return Common.GreeksConvertToDisplay(Delta, 1);
            }
            set
            {

            }
        }
        private long _Gamma;
        /// <summary>
        /// Gamma through Rho only store and notify here; none of them reaches the view model.
        /// </summary>
        public long Gamma
        {
            get
            {
                return this._Gamma;
            }
            set
            {
                if (_Gamma == value)
                {
                    return;
                }
                this._Gamma = value;
                Notify("Gamma");
                Notify("GammaString");
            }
        }
        public string GammaString
        {
            get
            {
                return Common.GreeksConvertToDisplay(Gamma, 2);
            }
            set
            {

            }
        }
        private long _Theta;
        public long Theta
        {
            get
            {
                return this._Theta;
            }
            set
            {
                if (_Theta == value)
                {
                    return;
                }
                this._Theta = value;
                Notify("Theta");
                Notify("ThetaString");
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
        private long _Vega;
        public long Vega
        {
            get
            {
                return this._Vega;
            }
            set
            {
                if (_Vega == value)
                {
                    return;
                }
                this._Vega = value;
                Notify("Vega");
                Notify("VegaString");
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
        private long _Rho;
        public long Rho
        {
            get
            {
                return this._Rho;
            }
            set
            {
                if (_Rho == value)
                {
                    return;
                }
                this._Rho = value;
                Notify("Rho");
                Notify("RhoString");
            }
        }
        public string RhoString
        {
            get
            {
                return Common.GreeksConvertToDisplay(Rho, 2);
            }
            set
            {

            }
        }

        /// <summary>
        /// Stored as set from outside, unlike UnderlyingData.HedgeCost, which is computed from
        /// quotes.
        /// </summary>
        private decimal _HedgeCost;
        /// <summary>
        /// 对冲成本
        /// </summary>
        public decimal HedgeCost
        {
            get
            {
                return _HedgeCost;
            }
            set
            {
                if (_HedgeCost == value)
                {
                    return;
                }
                // No other property in GreeksData reads HedgeCost, so only its own name and its
                // display string are raised.
                _HedgeCost = value;
                Notify("HedgeCost");
                Notify("HedgeCostString");
            }
        }
        public string HedgeCostString
        {
            get
            {
                return Common.ConvertPLToDisplay(HedgeCost);
            }
            set
            {

            }
        }
    }

    /// <summary>
    /// Per-underlying hedge row. HedgeSide and HedgeQty hold the computed hedge, and Side and Qty
    /// hold the order to place. While IsChecked is false the order follows the hedge. Once the row
    /// is checked, the order keeps the user's values.
    /// </summary>
    public class UnderlyingData : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises any name on request. HedgeCost and HedgeCost_Order read the view model's order
        /// types, and no setter here raises them when those types change, so within this class this
        /// is the only way to refresh them after such a change.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Read by HedgeCost, HedgeCost_Order, HedgeCostString and CalcHedgeQty, and called from
        /// the IsChecked, Delta, Side and Qty setters, so this row needs a non-null view model from
        /// construction on.
        /// </summary>
        private ViewModels.DeltaSpiritLevelViewModel viewModel = null;
        public UnderlyingData(ViewModels.DeltaSpiritLevelViewModel viewModel)
        {
            this.viewModel = viewModel;
            // dataObj starts as the row itself, as in the other two classes.
            this._dataObj = this;
        }
        //数据绑定中使用
        private UnderlyingData _dataObj;
        public UnderlyingData dataObj
        {
            get
            {
                return this._dataObj;
            }
            set
            {
                // Reference comparison, so reassigning the same row raises nothing.
                if (_dataObj == value)
                {
                    return;
                }
                this._dataObj = (value as UnderlyingData);
                Notify("dataObj");
            }
        }

        /// <summary>
        /// Always null, and the setter drops its input, as in PLData.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return null;
            }
            set
            {
            }
        }


        private bool _IsChecked;
        /// <summary>
        /// 是否选中下单复选框
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                if (_IsChecked == value)
                {
                    return;
                }
                _IsChecked = value;
                Notify("IsChecked");
                // Unchecking discards manual edits: Side and Qty snap back to the computed hedge.
                // Each of these assignments starts its own expected-delta recalculation before the
                // one below.
                if (!_IsChecked)
                {
                    // With HedgeSide still at its default 0, Side becomes 0 here too, replacing
                    // the Buy it started with.
                    Side = HedgeSide;
                    Qty = HedgeQty;
                }
                // Checking the row also lands here. Side and Qty keep their values then, so this
                // single request is the only recalculation.
                this.viewModel.StartCalcExpectDelta();
            }
        }

        private string _Symbol;
        /// <summary>
        /// Compared with ==, which is ordinal, so a symbol that differs only in letter case counts
        /// as a change.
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
                {
                    return;
                }
                _Symbol = value;
                Notify("Symbol");
                // SymbolName is raised because it is looked up from Symbol on every read.
                Notify("SymbolName");
                // IncrementQty depends on Symbol, so it is raised here.
                Notify("IncrementQty");
            }
        }

        public string SymbolName
        {
            get
            {
                // A null or empty symbol gives an empty name without calling Util.GetSymbolName.
                if (!string.IsNullOrEmpty(Symbol))
                {
                    // Looked up on every read and not cached, so it follows Symbol as soon as
                    // Symbol changes.
                    return Util.GetSymbolName(Symbol);
                }
                return "";
            }
            set
            {

            }
        }

        /// <summary>
        /// long.MinValue until the first update marks the delta as unknown. QtyDelta and
        /// QtyDeltaString pass that on.
        /// </summary>
        private long _Delta = long.MinValue;
        /// <summary>
        /// No setter in this class calls CalcHedgeQty, so after a Delta change HedgeQty keeps its
        /// last value until CalcHedgeQty runs again.
        /// </summary>
        public long Delta
        {
            get
            {
                return _Delta;
            }
            set
            {
                if (_Delta == value)
                {
                    return;
                }
                _Delta = value;
                Notify("Delta");
                Notify("QtyDelta");
                Notify("QtyDeltaString");
                // Requested after QtyDelta and its string have been raised, so bound text already
                // shows the new order delta when the recalculation starts.
                this.viewModel.StartCalcExpectDelta();
            }
        }

        private int _HedgeSide;
        /// <summary>
        /// 对冲方向
        /// </summary>
        public int HedgeSide
        {
            get
            {
                return _HedgeSide;
            }
            set
            {
                if (_HedgeSide == value)
                {
                    return;
                }
                _HedgeSide = value;
                // Copied into Side only while unchecked. Side's setter then starts an
                // expected-delta recalculation.
                if (!IsChecked)
                {
                    // Side is assigned before HedgeSide's own names are raised, so Side's
                    // notifications and its expected-delta request come first.
                    Side = _HedgeSide;
                }
                Notify("HedgeSide");
                Notify("HedgeSideString");
                // Raised because the HIT and JOIN rules choose Bid or Ask by HedgeSide.
                Notify("HedgeCostString");

            }
        }

        public string HedgeSideString
        {
            get
            {
                // 1 and 2 follow the Side convention. Anything else, including the default 0,
                // shows blank.
                if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy)
                {
                    return Func.GetResource("DeltaSpiritLevel.Buy", "买").ToString();
                }
                else if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Sell)
                {
                    return Func.GetResource("DeltaSpiritLevel.Sell", "卖").ToString();
                }
                else
                {
                    return "";
                }
            }
            set
            {

            }
        }

        private int _HedgeQty;
        /// <summary>
        /// 对冲张数
        /// </summary>
        public int HedgeQty
        {
            get
            {
                return _HedgeQty;
            }
            set
            {
                if (_HedgeQty == value)
                {
                    return;
                }
                _HedgeQty = value;
                // Copied into Qty only while unchecked, as HedgeSide is for Side.
                if (!IsChecked)
                {
                    // As with HedgeSide, Qty's setter runs and requests expected delta before
                    // HedgeQty itself is raised.
                    Qty = _HedgeQty;
                }
                Notify("HedgeQty");
                // HedgeCost multiplies by HedgeQty, so its name and the display string follow.
                // HedgeCost_Order does not use HedgeQty and is not raised.
                Notify("HedgeCost");
                Notify("HedgeCostString");
            }
        }

        public decimal HedgeCost
        {
            get
            {
                // OrderTypeString2 picks the price. LAST uses the last trade. HIT crosses the
                // spread, buying at Ask and selling at Bid. JOIN rests on the near side, buying at
                // Bid and selling at Ask. Any other value falls back to the last trade. A
                // HedgeSide other than 1 is priced as a sell. Example: HIT, buy, Ask 2.5 and
                // HedgeQty 100 give 250.
                if (viewModel.OrderTypeString2 == "LAST")
                {
                    return TradingPrice * HedgeQty;
                }
                else if (viewModel.OrderTypeString2 == "HIT")
                {
                    if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy)
                    {
                        // Example: HIT, sell, Bid 2.4 and HedgeQty 100 give 240.
                        return Ask * HedgeQty;
                    }
                    else
                    {
                        return Bid * HedgeQty;
                    }

                }
                else if (viewModel.OrderTypeString2 == "JOIN")
                {
                    if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy)
                    {
                        return Bid * HedgeQty;
                    }
                    else
                    {
                        // Example: JOIN, sell, Ask 2.6 and HedgeQty 100 give 260.
                        return Ask * HedgeQty;
                    }
                }
                else
                {
                    // A null order type also lands here, because null == "LAST" is false. Example:
                    // TradingPrice 3.1 and HedgeQty 100 give 310, the same as LAST.
                    return TradingPrice * HedgeQty;
                }
            }
            set
            {
              
            }
        }
        public decimal HedgeCost_Order
        {
            get
            {
                // Same pricing rule as HedgeCost, but keyed on OrderTypeString1 and the order Qty.
                // The direction still comes from HedgeSide.
                if (viewModel.OrderTypeString1 == "LAST")
                {
                    // Example: LAST with TradingPrice 3.1 and Qty 200 gives 620 for either side.
                    return TradingPrice * Qty;
                }
                else if (viewModel.OrderTypeString1 == "HIT")
                {
                    if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy)
                    {
                        return Ask * Qty;
                    }
                    else
                    {
                        return Bid * Qty;
                    }

                }
                else if (viewModel.OrderTypeString1 == "JOIN")
                {
                    if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy)
                    {
                        return Bid * Qty;
                    }
                    else
                    {
                        return Ask * Qty;
                    }
                }
                else
                {
                    return TradingPrice * Qty;
                }
            }
            set
            {

            }
        }
        public string HedgeCostString
        {
            get
            {
                // A checked row shows the cost of the order to place; an unchecked row shows the
                // cost of the computed hedge.
                if (IsChecked)
                {
                    // Example: a checked row with OrderTypeString1 HIT, HedgeSide buy, Ask 2.5 and
                    // Qty 300 shows the formatted 750. The same row unchecked, with
                    // OrderTypeString2 HIT and HedgeQty 100, would show 250.
                    return Common.ConvertPLToDisplay(HedgeCost_Order);
                }
                return Common.ConvertPLToDisplay(HedgeCost);
            }
            set
            {

            }
        }

        /// <summary>
        /// Starts as Buy before any hedge side is known. HedgeSide overwrites it only while the row
        /// is unchecked.
        /// </summary>
        private int _Side = (int)Puzzle.Predefine.Domains.Side.Buy;
        /// <summary>
        /// 1=Buy，2=Sell
        /// </summary>  
        public int Side
        {
            get
            {
                return this._Side;
            }
            set
            {
                if (_Side == value)
                {
                    return;
                }
                this._Side = value;
                // Raised before the view-model call, so bindings show the new side's QtyDelta sign
                // first.
                Notify("Side");
                Notify("QtyDelta");
                Notify("QtyDeltaString");
                // Side and Qty both change QtyDelta, so each starts an expected-delta
                // recalculation.
                this.viewModel.StartCalcExpectDelta();
            }
        }

        /// <summary>
        /// Starts at 0, so QtyDelta is 0 for a known Delta until a quantity is set, on either side.
        /// </summary>
        private int _Qty;
        /// <summary>
        /// 下单数量
        /// </summary>
        public int Qty
        {
            get
            {
                return this._Qty;
            }
            set
            {
                if (this._Qty == value)
                {
                    return;
                }
                this._Qty = value;
                Notify("Qty");
                Notify("QtyDelta");
                Notify("QtyDeltaString");
                this.viewModel.StartCalcExpectDelta();
            }
        }

        public long QtyDelta
        {
            get
            {
                // An unknown delta stays long.MinValue instead of being multiplied. Only the BUY
                // side keeps the sign; every other Side value negates it. Example: Delta
                // 5000000000 and Qty 100 bought give 500000000000.
                if (Delta != long.MinValue)
                {
                    if (Side == (int)Puzzle.Predefine.Enum.BsIndicatorEnum.BUY)
                    {
                        return Delta * Qty;
                    }
                    else
                    {
                        // Example: Delta 5000000000, Qty 100 and a non-BUY side give
                        // -500000000000.
                        return Delta * Qty * -1;
                    }
                }
                return long.MinValue;
            }
            set
            {

            }
        }
        public string QtyDeltaString
        {
            get
            {
                if (QtyDelta != long.MinValue)
                {
                    // Same scale as GreeksConvertToDisplay type 1: 500000000000 / 10^10 / 100
                    // prints "0.5000". F4 does the rounding; there is no Math.Round here.
                    return ((decimal)QtyDelta / (decimal)10000000000 / Common.delta_multiple).ToString("F4");
                }
                return "-";
            }
            set
            {

            }
        }
        /// <summary>
        /// There is no backing field: the value is computed from Symbol on each read, and the
        /// setter drops its input.
        /// </summary>
        public int IncrementQty
        {
            get
            {
                if (string.IsNullOrEmpty(Symbol))
                {
                    return 1;
                }
                // Symbols starting with "TC.S." step by 100. All others, and a missing symbol,
                // step by 1.
                if (this.Symbol.StartsWith("TC.S."))
                {
                    return 100;
                }
                else
                {
                    return 1;
                }
            }
            set
            {

            }
        }

        /// <summary>
        /// Numeric last price, used by LAST pricing and by the fallback for other order types. The
        /// shown text is kept separately in TradingPriceString.
        /// </summary>
        private decimal _TradingPrice;
        /// <summary>
        /// 最新价
        /// </summary>
        public decimal TradingPrice
        {
            get
            {
                return _TradingPrice;
            }
            set
            {
                if (_TradingPrice == value)
                {
                    return;
                }
                _TradingPrice = value;
                // Both costs derive from this price, so their names and the shown string are
                // raised with it. Bid and Ask do the same.
                Notify("TradingPrice");
                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }

        private string _TradingPriceString;
        /// <summary>
        /// 最新价在显示中全为字符（可能为"停牌"、"暂缺"）
        /// </summary>
        public string TradingPriceString
        {
            get
            {
                return _TradingPriceString;
            }
            set
            {
                if (_TradingPriceString == value)
                {
                    return;
                }
                // Stored without touching TradingPrice, so text can show while the numeric price
                // and both costs keep their last values.
                _TradingPriceString = value;

                Notify("TradingPriceString");
            }
        }


        /// <summary>
        /// Its backing field _Bid is declared further down. Bid feeds HIT sells and JOIN buys in
        /// both cost rules.
        /// </summary>
        public decimal Bid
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
                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }

        private string _BidString;
        /// <summary>
        /// 买一的字符部分，可以为空或"卖停"、"卖爆"
        /// </summary>
        public string BidString
        {
            get
            {
                return _BidString;
            }
            set
            {
                if (_BidString == value)
                {
                    return;
                }
                // Text only. No cost or other property reads BidString, and setting it leaves Bid
                // unchanged.
                _BidString = value;
                Notify("BidString");
            }
        }

        private decimal _Bid;
        /// <summary>
        /// 卖一的数值部分
        /// </summary> 
        public decimal Ask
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
                Notify("HedgeCost");
                Notify("HedgeCost_Order");
                Notify("HedgeCostString");
            }
        }

        private string _AskString;
        /// <summary>
        /// 卖一的字符部分，可以为空或"买停"、"买爆"
        /// </summary>
        public string AskString
        {
            get
            {
                return _AskString;
            }
            set
            {
                if (_AskString == value)
                {
                    return;
                }
                // Text only and independent of Ask, as BidString is of Bid.
                _AskString = value;
                Notify("AskString");
            }
        }
        private decimal _Ask;
        private int _BidVolume;
        /// <summary>
        /// 买一数量，为-1时显示空，显示为d
        /// </summary>
        public int BidVolume
        {
            get
            {
                return _BidVolume;
            }
            set
            {
                if (_BidVolume == value)
                {
                    return;
                }
                _BidVolume = value;
                Notify("BidVolume");
                // The String twin is raised as well, because its text depends on the sign of the
                // volume.
                Notify("BidVolumeString");
            }
        }
        public string BidVolumeString
        {
            get
            {
                // Any negative volume shows blank, not only -1.
                if (_BidVolume < 0)
                {
                    return "";
                }
                // Zero shows as "0"; only negative counts are blanked.
                return _BidVolume.ToString();
            }
            set
            {

            }
        }
        private int _AskVolume;
        /// <summary>
        /// 卖一数量，为-1时显示空，显示为d
        /// </summary>
        public int AskVolume
        {
            get
            {
                return _AskVolume;
            }
            set
            {
                if (_AskVolume == value)
                {
                    return;
                }
                _AskVolume = value;
                Notify("AskVolume");
                Notify("AskVolumeString");
            }
        }
        public string AskVolumeString
        {
            get
            {
                // Example: -1 shows blank, 0 shows 0 and 250 shows 250.
                if (_AskVolume < 0)
                {
                    return "";
                }
                return _AskVolume.ToString();
            }
            set
            {

            }
        }

        private string _PointValue;
        /// <summary>
        /// 最小报价单位，如0.0003、0.002、0.005
        /// </summary>
        public string PointValue
        {
            get
            {
                return _PointValue;
            }
            set
            {
                if (_PointValue == value)
                {
                    return;
                }
                _PointValue = value;
                Notify("PointValue");
            }
        }

        private string _UpdateTime;
        /// <summary>
        /// 更新时间，如成交日期
        /// </summary>
        public string UpdateTime
        {
            get
            {
                return _UpdateTime;
            }
            set
            {
                if (_UpdateTime == value)
                {
                    return;
                }
                _UpdateTime = value;
                Notify("UpdateTime");
            }
        }

        private int _BUnit = 1;
        /// <summary>
        /// 买amount,Delta目标为负时默认值
        /// </summary>
        public int BUnit
        {
            get
            {
                return _BUnit;
            }
            set
            {
                if (_BUnit == value)
                {
                    return;
                }
                _BUnit = value;
                Notify("BUnit");
            }
        }
        private int _SUnit = 1;
        /// <summary>
        /// 卖amount,Delta目标为正时默认值
        /// </summary>
        public int SUnit
        {
            get
            {
                return _SUnit;
            }
            set
            {
                if (_SUnit == value)
                {
                    return;
                }
                this._SUnit = value;
                Notify("SUnit");
            }
        }

        /// <summary>
        /// Divides the gap between the view model's target and expected delta by this underlying's
        /// per-unit delta, rounds down to the side's lot size, and stores the result through
        /// HedgeQty. It reads HedgeSide but never sets it, so the side must be chosen before the
        /// call.
        /// </summary>
        public void CalcHedgeQty()
        {
            // Both inputs must be known. Otherwise the hedge is reset to 0, which also clears Qty
            // while the row is unchecked.
            if (this.viewModel.TargetDelta != long.MinValue &&
                this.viewModel.ExpectDelta != long.MinValue)
            {
                decimal targetDelta = this.viewModel.TargetDelta;
                // TargetDelta is already in display units. ExpectDelta is scaled down by 10^10 and
                // delta_multiple to match.
                decimal expectDelta = (decimal)this.viewModel.ExpectDelta/(decimal)10000000000/ Common.delta_multiple;
                // Positive when the target is above expected delta. Target 10 against expected 4
                // gives 6, against 16 gives -6, and both give the same size once the sign is
                // dropped.
                decimal deltaDif = targetDelta - expectDelta;
                int buyAmount = 0;

                // HedgeSide must be 1 or 2 before this runs. Otherwise buyAmount stays 0 and the
                // integer division below throws DivideByZeroException.
                if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Buy)//买整数倍
                {
                    buyAmount = BUnit;
                }
                else if (HedgeSide == (int)Puzzle.Predefine.Domains.Side.Sell)//卖整数倍
                {
                    buyAmount = SUnit;
                    
                }
                // The sign of the difference is dropped, because the direction comes from
                // HedgeSide. The cast truncates, then integer division rounds down to a multiple
                // of buyAmount. Example: target 0, ExpectDelta 25000000000000 (25), Delta
                // 5000000000 (0.5), delta_multiple 100 give |-25 / 0.5| * 100 = 5000. With BUnit
                // 300 this becomes 4800. A zero Delta throws on the decimal division, and a result
                // beyond int range throws OverflowException.
                int qty = (int)Math.Abs((deltaDif / ((decimal)Delta / (decimal)10000000000)) * Common.delta_multiple) / buyAmount * buyAmount;
                // An equal result changes nothing. A new one raises HedgeQty and the cost names
                // and, while the row is unchecked, sets Qty, which starts another expected-delta
                // recalculation.
                HedgeQty = qty;
            }
            else
            {
                HedgeQty = 0;
            }
        }
    }
}
