/*
 * Holds one row of an option chain for WPF binding: quote prices, Greek values, implied
 * volatilities, positions, countdowns and display state. Most properties store a field and raise
 * PropertyChanged through Notify only when the value actually changes. Several setters also
 * announce derived read-only strings, such as the volume, position, countdown, month and day
 * texts, and those getters rebuild their text on each read, often from global settings and
 * resource lookups. Price and volatility setters drive integer colour codes: the price path reads
 * ▲/▼ markers in Change, while the IV-family setters parse old and new percentages to pick an up
 * or down code. A change in the global settings alone reaches bindings only through DoNotify or a
 * rebind.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace OptionChains
{
    /// <summary>
    /// Sequential layout with Pack 1 affects only how the instance is laid out if it is marshaled;
    /// it has no effect on WPF binding. Reordering fields changes that layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class OptionData : INotifyPropertyChanged
    {
        #region ===== Members =====
        /// <summary>
        /// Used only by EndDateOrMonth, which follows it to the parent view's snapshot flag.
        /// </summary>
        private OptionChains.ViewModels.TQuoteViewModel viewModel;
        /// <summary>
        /// Set by the constructor and read by StatusString2, which searches it for ".C." or ".P."
        /// to decide which countdown suffix follows the status text.
        /// </summary>
        private string _Symbol;
        /// <summary>
        /// Held as decimal, so the StrikePrice setter's == treats 25.0 and 25.00 as the same value,
        /// and a change that only adds or drops trailing zeros raises nothing.
        /// </summary>
        private decimal _StrikePrice;
        /// <summary>
        /// Display text of the ask price. Nothing in this class converts between it and _AskLong;
        /// each is written through its own property, and either can be set without the other.
        /// </summary>
        private string _Ask;
        /// <summary>
        /// Integer companion of _Ask. Its setter stores and announces AskLong only and touches no
        /// colour code.
        /// </summary>
        private long _AskLong;
        /// <summary>
        /// -1 marks no volume yet. AskVolumeString shows blank for any negative value, so a new row
        /// stays empty until a real count arrives.
        /// </summary>
        private int _AskVolume = -1;
        /// <summary>
        /// Display text of the bid, paired with _BidLong in the same way _Ask is paired with
        /// _AskLong.
        /// </summary>
        private string _Bid;
        private long _BidLong;
        /// <summary>
        /// -1 marks no volume yet, as with _AskVolume.
        /// </summary>
        private int _BidVolume = -1;
        /// <summary>
        /// When ChangePriceColor is called with type 0, which every call in this class does, the ▲
        /// or ▼ marker inside this text is its only input.
        /// </summary>
        private string _Change;
        private string _ChangePercent;
        private string _TradingPrice;
        private string _TradingPriceChange;
        private string _TradingPriceUnderlying;
        private string _TradingPriceUnderlyingChange;
        /// <summary>
        /// Integer form of the trading price. Unlike the TradingPrice text, its setter does not
        /// rerun ChangePriceColor.
        /// </summary>
        private long _TradingPriceLong;
        private string _MidPrice;
        private string _MidPriceChange;
        private string _ReferencePrice;
        /// <summary>
        /// One of three Long fields, with the upper and lower limit, whose setters rerun
        /// ChangePriceColor after storing the new value.
        /// </summary>
        private long _ReferencePriceLong;
        private string _OpeningPrice;
        private string _HighPrice;
        private string _LowPrice;
        private string _YClosedPrice;
        private string _UpperLimitPrice;
        private long _UpperLimitPriceLong;
        private string _LowerLimitPrice;
        private long _LowerLimitPriceLong;
        /// <summary>
        /// A stored "0" is blanked by the getter but kept as "0" here, so the setter's comparison
        /// still sees the real stored text.
        /// </summary>
        private string _TradeQuantity;
        private string _TradeVolume;
        private string _YTradeVolume;
        private string _Delta;
        private string _Gamma;
        private string _ShowGamma;
        private string _Theta;
        private string _Vega;
        private string _Rho;
        private string _TimeValue;
        private string _TV;
        private string _ATV;
        private string _InnerValue;
        private string _Theory;
        private string _IV;
        /// <summary>
        /// Only stored and announced; ChangeIVColor reads _IVChange, not this field.
        /// </summary>
        private string _IVStringChange;
        /// <summary>
        /// The text ChangeIVColor scans for ▲ or ▼ whenever it takes the marker path.
        /// </summary>
        private string _IVChange;
        private string _IVChangePercent;
        private string _HV20;
        private string _SettlementPrice;
        private string _SecurityName;
        /// <summary>
        /// Read directly, with no null guard, by MonthString, MonthString2 and, in snapshot mode,
        /// EndDateOrMonth.
        /// </summary>
        private string _Month;
        private string _CallPut;
        /// <summary>
        /// Starting from "" instead of null means the IV-style setters parse the first old value as
        /// 0 and give a neutral colour on the first update.
        /// </summary>
        private string _BIV = "";
        private string _SIV = "";
        private string _CIV = "";
        private string _PIV = "";
        /// <summary>
        /// Starts as "" like the other IV fields, but MIV's setter does no parsing and drives no
        /// colour. The empty start only means that a first assignment of null counts as a change.
        /// </summary>
        private string _MIV = "";
        /// <summary>
        /// Today's figure, from which OpenInterestChange subtracts _YOpenInterest on every read.
        /// </summary>
        private int _OpenInterest;
        private int _YOpenInterest;
        private string _PreIV;
        private string _YCloseIV;
        /// <summary>
        /// Shown by WorkBuyQtyString only while above zero; the sell field below follows the same
        /// rule.
        /// </summary>
        private int _WorkBuyQty;
        private int _WorkSellQty;
        /// <summary>
        /// BarValueRatio is recomputed as _BarValue / _MaxBarValue by whichever of the two input
        /// setters changes. All three start at 0, so a new row reports a ratio of 0.
        /// </summary>
        private double _BarValue = 0;
        private double _MaxBarValue = 0;
        private double _BarValueRatio = 0;
        /// <summary>
        /// Shown by EndDateOrMonth outside snapshot mode, and appended to LeftDayToolTip after the
        /// expire-date resource text.
        /// </summary>
        private string _EndDate;
        /// <summary>
        /// Appended in brackets to EndDateString whenever it is neither null nor empty.
        /// </summary>
        private string _TDTime;
        private string _UpdateTime;
        private string _Margin;
        /// <summary>
        /// Net position, shown by PositionString only while _BuyPosition or _SellPosition is
        /// nonzero.
        /// </summary>
        private int _Position;
        private int _BuyPosition;
        private int _SellPosition;
        /// <summary>
        /// Both brushes start as the shared Transparent brush. RowBGColor and TitleColor compare by
        /// reference, so assigning that same brush again raises nothing.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _RowBGColor = System.Windows.Media.Brushes.Transparent;
        private System.Windows.Media.SolidColorBrush _TitleColor = System.Windows.Media.Brushes.Transparent;
        /// <summary>
        /// Numeric status kept apart from _StatusString; neither setter changes the other.
        /// </summary>
        private long _Status;
        /// <summary>
        /// Prefix of StatusString2, which adds a countdown suffix for call or put symbols and
        /// returns this text alone for any other symbol.
        /// </summary>
        private string _StatusString;
        private string _Leverage;
        private string _RealLeverage;
        private string _PremiumRate;
        private string _BreakEvenRate;
        private string _SellNakedRate;
        private string _TradeSymbol;
        private string _SetPRIADJ;
        private string _Charm;
        private string _Vanna;
        private string _Vomma;
        private string _Speed;
        private string _Zomma;

        /// <summary>
        /// Colour code for the trade price: 0 is neutral, 1 and 2 come from ▲ and ▼ in Change, and
        /// 3 and 4 stand for up and down ticks. This class only stores the number and never maps it
        /// to a brush.
        /// </summary>
        private int _ColorTrade;
        /// <summary>
        /// ColorTrade2, ColorTrade3 and ColorTrade4 are written only through their own setters; no
        /// method of this class computes them.
        /// </summary>
        private int _ColorTrade2;
        private int _ColorTrade3;
        private int _ColorTrade4;
        private int _ColorMidPrice;
        private int _ColorChange;
        private int _ColorAsk;
        private int _ColorBid;
        private int _ColorSettlement;
        private int _ColorDelta;
        private int _ColorGamma;
        private int _ColorTheta;
        private int _ColorVega;
        private int _ColorRho;
        private int _ColorOpeningPrice;
        private int _ColorHighPrice;
        private int _ColorLowPrice;
        private int _ColorYClosedPrice;
        private int _ColorUpperLimitPrice;
        private int _ColorLowerLimitPrice;
        private int _ColorPosition;
        /// <summary>
        /// Written by ChangeIVColor, which the IV, PreIV and YCloseIV setters call after storing
        /// their value.
        /// </summary>
        private int _ColorIV;
        private int _ColorIVStringChange;
        /// <summary>
        /// The BIV, SIV, CIV and PIV codes are each set by their own Change…Color method from the
        /// direction their setter computes, with 3 for a rise, 4 for a fall and 0 otherwise.
        /// </summary>
        private int _ColorBIV;
        private int _ColorSIV;
        private int _ColorCIV;
        private int _ColorPIV;
        /// <summary>
        /// SimQtyString hides both 0 and int.MinValue, so either value leaves the simulated
        /// quantity cell blank.
        /// </summary>
        private int _SimQty;
        private bool _EnableSimPositionEdit;
        private string _BidAskDecorations;
        /// <summary>
        /// Set to Visible by the constructor, which is also the enum default.
        /// </summary>
        private System.Windows.Visibility _BidAskTextVisibility;
        /// <summary>
        /// Left at the enum default, Visible, so a new row is shown until RowVisibility is set.
        /// </summary>
        private System.Windows.Visibility _RowVisibility;
        /// <summary>
        /// Collapsed until set, while _Visibility_path2 and _RowVisibility start at the enum
        /// default, Visible.
        /// </summary>
        private System.Windows.Visibility _Visibility_path1 = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// VisibilityDataRow derives from this flag: Visible while false and Collapsed once true.
        /// </summary>
        private bool _IsTitle = false;
        private System.Windows.Visibility _Visibility_path2;
        private System.Windows.Visibility _VisibilityTitle = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _VisibilityHOT = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _VisibilityHOT2 = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// In both EndDateString and LeftDayString, LeftDayType 0 shows this count, 1 shows
        /// _LeftDay2, and any other value shows both.
        /// </summary>
        private int _LeftDay1;
        private int _LeftDay2;
        /// <summary>
        /// Stored and announced as given; no member here derives it from the day counts.
        /// </summary>
        private string _LeftTime;
        /// <summary>
        /// Text only; ColorStraddleTradingPrice is not computed from it anywhere in this class.
        /// </summary>
        private string _StraddleTradingPrice;
        private string _StraddleTradingPriceChange;
        private int _ColorStraddleTradingPrice;

        // ===== ===== Property ===== =====
        private string _Amount;
        private string _PointValue;
        private string _EvaVol;
        private string _UserVol;
        private string _UsedMargin;
        private string _AvgPrice;
        private string _BreakRefPrice;
        private string _BreakUpperLimitPrice;
        private string _BreakLowerLimitPrice;
        /// <summary>
        /// The four buy and sell volume and quantity counts are independent of _Position and of the
        /// work quantities; no getter here combines them.
        /// </summary>
        private int _SellVolume;
        private int _BuyVolume;
        private int _SellQuantity;
        private int _BuyQuantity;
        /// <summary>
        /// Text with no parsing; the three simulation strings are stored and announced separately.
        /// </summary>
        private string _SimPrice;
        private string _SimChange;
        private string _SimChangePercent;

        /// <summary>
        /// Seconds shown by TradingCurbCountDownCallString while above zero. The put field works
        /// the same way for symbols containing ".P.".
        /// </summary>
        private int _TradingCurbCountDownCall;
        private int _TradingCurbCountDownPut;

        /// <summary>
        /// Holds the row itself after construction. See the constructor.
        /// </summary>
        private Object _dataobj;
        #endregion ===== Members =====


        #region ===== INotifyPropertyChanged =====
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event if needed.
        /// </summary>
        /// <param name="propName">The name of the changed property.</param>
        protected void Notify(string propName)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (this.PropertyChanged != null)
            {
                // The sender is this row, so one handler attached to many rows can tell which row
                // changed.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Public path for code outside the row to raise a change for derived properties whose
        /// inputs live elsewhere, such as BidAskCursor, VisibilityDataRow or the
        /// LeftDayType-dependent strings.
        /// </summary>
        public void DoNotify(string name)
        {
            // The name is passed through unchecked. A misspelt name raises an event that no
            // binding matches, and nothing refreshes.
            this.Notify(name);
        }
        #endregion

        #region ===== method =====
        /// <summary>
        /// Maps price movement to ColorTrade: 0 neutral, 1 when Change holds ▲, 2 when it holds ▼,
        /// 3 and 4 for an up or down tick. The method is private and every call in this class
        /// passes 0, so ColorTrade here always comes from the marker in Change. A type other than
        /// 0, 1 or 2 leaves ColorTrade unchanged.
        /// </summary>
        private void ChangePriceColor(int type)
        {
            // Any exception in the colour logic is caught and logged here instead of propagating
            // into the property setter that made the call.
            try
            {
                // The global UpdateChangeColor value "0" forces the marker path whatever type was
                // passed, so codes 3 and 4 are never set while it holds.
                if (type == 0 || Common.UpdateChangeColor == "0")
                {
                    // A null or empty Change gives 0 before IndexOf is reached, because IndexOf on
                    // a null string would throw.
                    if (string.IsNullOrEmpty(Change))
                    {
                        this.ColorTrade = 0;
                    }
                    else if (this.Change.IndexOf("▲")>=0)
                    {
                        // ▲ is tested before ▼, so text holding both markers gives 1.
                        this.ColorTrade = 1;
                    }
                    else if (this.Change.IndexOf("▼") >= 0)
                    {
                        this.ColorTrade = 2;
                    }
                    else
                    {
                        // Text with neither marker, such as a plain "0.00", counts as neutral.
                        this.ColorTrade = 0;
                    }
                }
                else if (type == 1)//up
                {
                    // Reached only when type is 1 and UpdateChangeColor is not "0"; no caller in
                    // this class passes 1.
                    this.ColorTrade = 3;
                }
                else if(type == 2)//dn
                {
                    this.ColorTrade = 4;
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace at error level; ColorTrade keeps whatever value
                // it had before the failure.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets ColorIV. With type 0, or when UpdateChangeColor is "0", it reads IVChange: 1 for ▲,
        /// 2 for ▼, 0 for null, empty or neither. Type 1 gives 3 and type 2 gives 4. It is public,
        /// so a caller can pass a tick direction directly.
        /// </summary>
        public void ChangeIVColor(int type)
        {
            // Errors are caught and logged as in ChangePriceColor, so a colour failure cannot
            // abort the IV, PreIV or YCloseIV setter that called this.
            try
            {
                // Type 0 is what the IV setter passes when it finds no rise or fall, so the colour
                // then falls back to the IVChange marker instead of resetting to 0. Example: equal
                // parsed values with IVChange holding ▼ give ColorIV 2.
                if (type == 0 || Common.UpdateChangeColor == "0")
                {
                    // A null or empty IVChange resets the colour to neutral instead of throwing
                    // from IndexOf.
                    if (IVChange == null || IVChange == string.Empty)
                    {
                        this.ColorIV = 0;
                    }
                    else if (this.IVChange.IndexOf("▲") >= 0)
                    {
                        // ▲ wins when both markers are present, as in ChangePriceColor.
                        this.ColorIV = 1;
                    }
                    else if (this.IVChange.IndexOf("▼") >= 0)
                    {
                        this.ColorIV = 2;
                    }
                    else
                    {
                        this.ColorIV = 0;
                    }
                }
                else if (type == 1)//up
                {
                    // Codes 3 and 4 come from the IV setter's comparison of old and new parsed
                    // values, and only while UpdateChangeColor is not "0".
                    this.ColorIV = 3;
                }
                else if (type == 2)//dn
                {
                    this.ColorIV = 4;
                }
                else
                {
                    this.ColorTrade = 0;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with its stack trace, and ColorIV is left as it was.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same scheme as ChangeIVColor, but there is no marker to read. Type 0, or
        /// UpdateChangeColor "0", resets ColorBIV to 0. Type 1 gives 3, type 2 gives 4, and any
        /// other type leaves it unchanged.
        /// </summary>
        public void ChangeBIVColor(int type)
        {
            try
            {
                // BIV has no marker field, so unlike ChangeIVColor the neutral path sets 0
                // directly. Example: BIV "20%" then "20.0%" passes the string check, parses equal,
                // and resets ColorBIV to 0.
                if (type == 0 || Common.UpdateChangeColor == "0")
                {
                    this.ColorBIV = 0;
                }
                else if (type == 1)//up
                {
                    // Example: BIV "20%" then "22%" gives type 1 and ColorBIV 3.
                    this.ColorBIV = 3;
                }
                else if (type == 2)//dn
                {
                    this.ColorBIV = 4;
                }
            }
            catch (Exception ex)
            {
                // Logged like the other colour methods; ColorBIV keeps its previous code.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same scheme as ChangeBIVColor, applied to ColorSIV.
        /// </summary>
        public void ChangeSIVColor(int type)
        {
            try
            {
                // Called from the SIV setter with 0, 1 or 2 after its parse-and-compare step.
                if (type == 0 || Common.UpdateChangeColor == "0")
                {
                    this.ColorSIV = 0;
                }
                else if (type == 1)//up
                {
                    // Example: SIV "18%" then "19.5%" gives ColorSIV 3, and "19.5%" then "17%"
                    // gives 4.
                    this.ColorSIV = 3;
                }
                else if (type == 2)//dn
                {
                    this.ColorSIV = 4;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same scheme as ChangeBIVColor, applied to ColorCIV.
        /// </summary>
        public void ChangeCIVColor(int type)
        {
            try
            {
                // Called from the CIV setter. A blank or unparsable CIV yields type 0 and so
                // resets ColorCIV to neutral.
                if (type == 0 || Common.UpdateChangeColor == "0")
                {
                    this.ColorCIV = 0;
                }
                else if (type == 1)//up
                {
                    this.ColorCIV = 3;
                }
                else if (type == 2)//dn
                {
                    this.ColorCIV = 4;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same scheme as ChangeBIVColor, applied to ColorPIV.
        /// </summary>
        public void ChangePIVColor(int type)
        {
            try
            {
                // Called from the PIV setter. While the global setting is "0", ColorPIV stays 0
                // whatever direction is passed.
                if (type == 0 || Common.UpdateChangeColor == "0")
                {
                    this.ColorPIV = 0;
                }
                else if (type == 1)//up
                {
                    this.ColorPIV = 3;
                }
                else if (type == 2)//dn
                {
                    this.ColorPIV = 4;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Symbol and strike are written to the fields directly, so construction raises no change
        /// notifications. Symbol must be non-null for StatusString2, which calls Contains on it.
        /// </summary>
        public OptionData(string symbol, decimal strikeprice, OptionChains.ViewModels.TQuoteViewModel _viewModel)
        {
            // Written to the backing fields instead of through the properties, so no
            // PropertyChanged is raised during construction.
            this._Symbol = symbol;
            this._StrikePrice = strikeprice;

            // Stored for EndDateOrMonth alone. A null view model is accepted here and only fails
            // when that getter runs.
            viewModel = _viewModel;
            // Because this is "" and not null, a later assignment of "" is treated as no change.
            this._BidAskDecorations = "";
            // Bid/ask text starts visible and without decorations; both can be changed later
            // through their properties.
            this._BidAskTextVisibility = Visibility.Visible;
            // dataobj returns this row until something assigns another object.
            this._dataobj = this;
        }

        public int TradingCurbCountDownCall
        {
            get
            {
                // Returns the raw seconds; the string form below handles the zero-or-negative
                // case.
                return _TradingCurbCountDownCall;
            }
            set
            {
                // Besides its own name, this setter also announces the string form and
                // StatusString2, which appends that string for call symbols.
                if (_TradingCurbCountDownCall == value)
                    return;
                _TradingCurbCountDownCall = value;
                this.Notify("TradingCurbCountDownCall");
                this.Notify("TradingCurbCountDownCallString");
                this.Notify("StatusString2");
            }
        }
        public int TradingCurbCountDownPut
        {
            get
            {
                return _TradingCurbCountDownPut;
            }
            set
            {
                // Besides its own name, this setter also announces the string form and
                // StatusString2, which appends that string for put symbols.
                if (_TradingCurbCountDownPut == value)
                    return;
                _TradingCurbCountDownPut = value;
                this.Notify("TradingCurbCountDownPut");
                this.Notify("TradingCurbCountDownPutString");
                this.Notify("StatusString2");
            }
        }

        public string TradingCurbCountDownCallString
        {
            get
            {
                // Zero or negative means no countdown and gives an empty string. Example: 30 gives
                // " 30" followed by the OptionChains.column.Second resource text, with a leading
                // space.
                if (TradingCurbCountDownCall > 0)
                    return " " + TradingCurbCountDownCall.ToString() + I4Framework.Func.GetResource("OptionChains.column.Second", "秒").ToString();
                // With no countdown this gives "", so StatusString2 then ends in the single
                // separating space it adds.
                return "";
            }
            // Writes are discarded; the text is derived from TradingCurbCountDownCall.
            set
            {

            }
        }

        public string TradingCurbCountDownPutString
        {
            get
            {
                // Same rule as the call countdown: blank unless the value is above zero.
                if (TradingCurbCountDownPut > 0)
                    return " " + TradingCurbCountDownPut.ToString() + I4Framework.Func.GetResource("OptionChains.column.Second", "秒").ToString();
                return "";
            }
            // Discards writes, like the call countdown string.
            set
            {

            }
        }

        /// <summary>
        /// Derived text. It is re-read by bindings only when EndDateString is announced, which the
        /// LeftDay1, LeftDay2 and TDTime setters do; a change of LeftDayType alone raises nothing
        /// here.
        /// </summary>
        public string EndDateString
        {
            get
            {
                // Rebuilt on every read; LeftDayType and the resource text are looked up each time
                // and not cached in this row.
                string strLeft = "";
                // LeftDayType is read from the global setting on every get. 0 shows LeftDay1, 1
                // shows LeftDay2, and any other value shows both as "a/b". Example: LeftDay1 12,
                // LeftDay2 17 and type 2 give "12/17" followed by the column.47 resource. A
                // non-empty TDTime is then appended as " (" + TDTime + ")".
                if (OptionChains.Views.OptionChainsView.gobalSetting.LeftDayType == 0)
                {
                    strLeft = LeftDay1.ToString() + I4Framework.Func.GetResource("OptionChains.column.47", "Day").ToString();
                }
                else if(OptionChains.Views.OptionChainsView.gobalSetting.LeftDayType == 1)
                {
                    // Type 1 uses LeftDay2, with the same day resource text appended.
                    strLeft = LeftDay2.ToString() + I4Framework.Func.GetResource("OptionChains.column.47", "Day").ToString();
                }
                else
                {
                    strLeft = LeftDay1.ToString() + "/" + LeftDay2.ToString() + I4Framework.Func.GetResource("OptionChains.column.47", "Day").ToString();
                }
                if (!string.IsNullOrEmpty(TDTime))
                {
                    // Example: LeftDayType 0, LeftDay1 12 and TDTime "13:30" give "12", then the
                    // day resource text, then " (13:30)".
                    strLeft = strLeft + " (" + TDTime + ")";
                }
                return strLeft;
            }
            set
            {

            }
        }

        /// <summary>
        /// Charm, Vanna, Vomma, Speed and Zomma are stored as text exactly as given. Each setter
        /// ignores an equal string and otherwise announces only its own name.
        /// </summary>
        public string Charm
        {
            get
            {
                return this._Charm;
            }
            set
            {
                // String == is an ordinal value comparison: "0.10" and "0.1" differ and both
                // notify, while two equal strings return early.
                if (this._Charm == value)
                    return;
                this._Charm = value;
                this.Notify("Charm");
            }
        }

        public string Vanna
        {
            get
            {
                return this._Vanna;
            }
            set
            {
                if (this._Vanna == value)
                    return;
                this._Vanna = value;
                this.Notify("Vanna");
            }
        }

        public string Vomma
        {
            get
            {
                return this._Vomma;
            }
            set
            {
                if (this._Vomma == value)
                    return;
                this._Vomma = value;
                this.Notify("Vomma");
            }
        }

        public string Speed
        {
            get
            {
                return this._Speed;
            }
            set
            {
                if (this._Speed == value)
                    return;
                this._Speed = value;
                this.Notify("Speed");
            }
        }

        public string Zomma
        {
            get
            {
                return this._Zomma;
            }
            set
            {
                if (this._Zomma == value)
                    return;
                this._Zomma = value;
                this.Notify("Zomma");
            }
        }
        #region   ==========  property  ==========
        /// <summary>
        /// Always empty; writes are discarded.
        /// </summary>
        public string RowTitle
        {
            get
            {
                // A fresh empty string on every read, independent of anything written.
                return "";
            }
            set
            {
            }
        }

        public string Symbol
        {
            get
            {
                return this._Symbol;
            }
            set
            {
                // Changing Symbol announces only Symbol. StatusString2, which reads it, refreshes
                // on the next StatusString or countdown change.
                if (this._Symbol == value)
                    return;
                this._Symbol = value;
                this.Notify("Symbol");
            }
        }

        public decimal StrikePrice
        {
            get
            {
                return this._StrikePrice;
            }
            set
            {
                // Decimal == compares numeric value, so 25.0 replacing 25.00 is ignored even
                // though the two print differently.
                if (this._StrikePrice == value)
                    return;
                this._StrikePrice = value;
                this.Notify("StrikePrice");
            }
        }

        public string Ask
        {
            get
            {
                return this._Ask;
            }
            set
            {
                // null and "" count as different values here, so switching between them raises a
                // change.
                if (this._Ask == value)
                    return;
                this._Ask = value;
                this.Notify("Ask");
            }
        }

        public long AskLong
        {
            get
            {
                return this._AskLong;
            }
            set
            {
                // Only AskLong is announced; Ask keeps its own text until it is set too.
                if (this._AskLong == value)
                    return;
                this._AskLong = value;
                this.Notify("AskLong");
            }
        }

        public string Bid
        {
            get
            {
                return this._Bid;
            }
            set
            {
                if (this._Bid == value)
                    return;
                this._Bid = value;
                this.Notify("Bid");
            }
        }

        public long BidLong
        {
            get
            {
                return this._BidLong;
            }
            set
            {
                // As with AskLong, only BidLong is announced and the Bid text is left alone.
                if (this._BidLong == value)
                    return;
                this._BidLong = value;
                this.Notify("BidLong");
            }
        }

        public int AskVolume
        {
            get
            {
                return this._AskVolume;
            }
            set
            {
                // Setting -1 again after a real count notifies both names, which blanks the
                // displayed string once more.
                if (this._AskVolume == value)
                    return;
                this._AskVolume = value;
                this.Notify("AskVolume");
                // The blank-for-negative string form is announced with the count.
                this.Notify("AskVolumeString");
            }
        }

        public string AskVolumeString
        {
            get
            {
                // Any negative count, including the initial -1, shows as blank. Zero is shown as
                // "0".
                if (this._AskVolume < 0)
                    return "";
                return this._AskVolume.ToString();
            }
            set
            {

            }
        }
        public int BidVolume
        {
            get
            {
                return this._BidVolume;
            }
            set
            {
                if (this._BidVolume == value)
                    return;
                this._BidVolume = value;
                this.Notify("BidVolume");
                // Paired announcement, as for AskVolume, so the blank-for-negative text refreshes
                // with the count.
                this.Notify("BidVolumeString");
            }
        }

        public string BidVolumeString
        {
            get
            {
                // Same rule as AskVolumeString: negative shows blank, zero shows "0".
                if (this._BidVolume < 0)
                    return "";
                return this._BidVolume.ToString();
            }
            set
            {

            }
        }

        public string Change
        {
            get
            {
                return this._Change;
            }
            set
            {
                // An unchanged Change returns here, so ColorTrade is not recomputed either.
                if (this._Change == value)
                    return;
                // Change is stored and announced before the colour update because ChangePriceColor
                // reads Change back through the property.
                this._Change = value;
                this.Notify("Change");
                ChangePriceColor(0);
            }
        }

        public string ChangePercent
        {
            get
            {
                return this._ChangePercent;
            }
            set
            {
                if (this._ChangePercent == value)
                    return;
                // Text only; no colour code reads it.
                this._ChangePercent = value;
                this.Notify("ChangePercent");
            }
        }

        public string TradingPrice
        {
            get
            {
                return this._TradingPrice;
            }
            set
            {
                if (this._TradingPrice == value)
                    return;
                this._TradingPrice = value;
                this.Notify("TradingPrice");
                // ColorTrade is recomputed from Change, not from this price. A price that arrives
                // before its matching Change string keeps the previous colour until Change is set.
                ChangePriceColor(0);
            }
        }

        public string TradingPriceChange
        {
            get
            {
                return this._TradingPriceChange;
            }
            set
            {
                // Only stored; ColorTrade reads Change, not this text.
                if (this._TradingPriceChange == value)
                    return;
                this._TradingPriceChange = value;
                this.Notify("TradingPriceChange");
            }
        }

        public string TradingPriceUnderlying
        {
            get
            {
                return this._TradingPriceUnderlying;
            }
            set
            {
                if (this._TradingPriceUnderlying == value)
                    return;
                // Underlying price text, with its own change text below; neither affects any
                // colour code.
                this._TradingPriceUnderlying = value;
                this.Notify("TradingPriceUnderlying");
            }
        }

        public string TradingPriceUnderlyingChange
        {
            get
            {
                return this._TradingPriceUnderlyingChange;
            }
            set
            {
                if (this._TradingPriceUnderlyingChange == value)
                    return;
                this._TradingPriceUnderlyingChange = value;
                this.Notify("TradingPriceUnderlyingChange");
            }
        }

        public long TradingPriceLong
        {
            get
            {
                return this._TradingPriceLong;
            }
            set
            {
                if (this._TradingPriceLong == value)
                    return;
                // Only stored and announced, unlike the TradingPrice text setter, which does rerun
                // the colour.
                this._TradingPriceLong = value;
                this.Notify("TradingPriceLong");
            }
        }

        public string MidPrice
        {
            get
            {
                return this._MidPrice;
            }
            set
            {
                if (this._MidPrice == value)
                    return;
                // ColorMidPrice is not set from this value anywhere in this class.
                this._MidPrice = value;
                this.Notify("MidPrice");
            }
        }

        public string MidPriceChange
        {
            get
            {
                return this._MidPriceChange;
            }
            set
            {
                if (this._MidPriceChange == value)
                    return;
                this._MidPriceChange = value;
                this.Notify("MidPriceChange");
            }
        }

        public string ReferencePrice
        {
            get
            {
                return this._ReferencePrice;
            }
            set
            {
                if (this._ReferencePrice == value)
                    return;
                // The text form leaves the colour alone; only ReferencePriceLong reruns
                // ChangePriceColor.
                this._ReferencePrice = value;
                this.Notify("ReferencePrice");
            }
        }

        public long ReferencePriceLong
        {
            get
            {
                return this._ReferencePriceLong;
            }
            set
            {
                if (this._ReferencePriceLong == value)
                    return;
                this._ReferencePriceLong = value;
                this.Notify("ReferencePriceLong");
                // Re-evaluates ColorTrade from the current Change marker. The reference value
                // itself plays no part in the colour.
                this.ChangePriceColor(0);
            }
        }

        public string OpeningPrice
        {
            get
            {
                return this._OpeningPrice;
            }
            set
            {
                if (this._OpeningPrice == value)
                    return;
                // Opening, high, low and previous-close texts are stored as given; their colour
                // codes change only through their own Color properties.
                this._OpeningPrice = value;
                this.Notify("OpeningPrice");
            }
        }

        public string HighPrice
        {
            get
            {
                return this._HighPrice;
            }
            set
            {
                if (this._HighPrice == value)
                    return;
                this._HighPrice = value;
                this.Notify("HighPrice");
            }
        }

        public string LowPrice
        {
            get
            {
                return this._LowPrice;
            }
            set
            {
                if (this._LowPrice == value)
                    return;
                this._LowPrice = value;
                this.Notify("LowPrice");
            }
        }

        public string YClosedPrice
        {
            get
            {
                return this._YClosedPrice;
            }
            set
            {
                if (this._YClosedPrice == value)
                    return;
                this._YClosedPrice = value;
                this.Notify("YClosedPrice");
            }
        }

        public string UpperLimitPrice
        {
            get
            {
                return this._UpperLimitPrice;
            }
            set
            {
                if (this._UpperLimitPrice == value)
                    return;
                // Text form only; UpperLimitPriceLong is the setter that reruns the colour.
                this._UpperLimitPrice = value;
                this.Notify("UpperLimitPrice");
            }
        }

        public long UpperLimitPriceLong
        {
            get
            {
                return this._UpperLimitPriceLong;
            }
            set
            {
                if (this._UpperLimitPriceLong == value)
                    return;
                this._UpperLimitPriceLong = value;
                this.Notify("UpperLimitPriceLong");
                // As with ReferencePriceLong, only the Change marker decides the colour.
                this.ChangePriceColor(0);
            }
        }

        public string LowerLimitPrice
        {
            get
            {
                return this._LowerLimitPrice;
            }
            set
            {
                if (this._LowerLimitPrice == value)
                    return;
                // Text form only; LowerLimitPriceLong is the one that reruns the colour.
                this._LowerLimitPrice = value;
                this.Notify("LowerLimitPrice");
            }
        }

        public long LowerLimitPriceLong
        {
            get
            {
                return this._LowerLimitPriceLong;
            }
            set
            {
                if (this._LowerLimitPriceLong == value)
                    return;
                this._LowerLimitPriceLong = value;
                this.Notify("LowerLimitPriceLong");
                // As with ReferencePriceLong, only the Change marker decides the colour.
                this.ChangePriceColor(0);

            }
        }

        public string TradeQuantity
        {
            get
            {
                // A stored "0" reads as blank. The field keeps "0", so setting "0" again is still
                // skipped by the equality check. Null passes through as null.
                if (this._TradeQuantity == "0")
                    return "";
                else
                    return this._TradeQuantity;
            }
            set
            {
                // The comparison uses the stored field, not the blanked getter, so replacing "0"
                // with "" still notifies although the display stays blank.
                if (this._TradeQuantity == value)
                    return;
                this._TradeQuantity = value;
                this.Notify("TradeQuantity");
            }
        }

        public string TradeVolume
        {
            get
            {
                // A stored "0" reads as blank, as in TradeQuantity.
                if (this._TradeVolume == "0")
                    return "";
                else
                    return this._TradeVolume;
            }
            set
            {
                // Same raw-field comparison as TradeQuantity, so "0" and "" are still distinct
                // values here.
                if (this._TradeVolume == value)
                    return;
                this._TradeVolume = value;
                this.Notify("TradeVolume");
            }
        }

        public string YTradeVolume
        {
            get
            {
                // A stored "0" reads as blank, as in TradeQuantity.
                if(this._YTradeVolume == "0")
                    return "";
                else
                    return this._YTradeVolume;
            }
            set
            {
                // Same raw-field comparison as TradeQuantity.
                if (this._YTradeVolume == value)
                    return;
                this._YTradeVolume = value;
                this.Notify("YTradeVolume");
            }
        }

        public string Delta
        {
            get
            {
                return this._Delta;
            }
            set
            {
                if (this._Delta == value)
                    return;
                // Greek values are kept as display text; none is parsed or compared numerically in
                // this class.
                this._Delta = value;
                this.Notify("Delta");
            }
        }

        public string Gamma
        {
            get
            {
                return this._Gamma;
            }
            set
            {
                if (this._Gamma == value)
                    return;
                this._Gamma = value;
                this.Notify("Gamma");
            }
        }

        public string ShowGamma
        {
            get
            {
                return this._ShowGamma;
            }
            set
            {
                // A field separate from Gamma; setting Gamma does not update ShowGamma.
                if (this._ShowGamma == value)
                    return;
                this._ShowGamma = value;
                this.Notify("ShowGamma");
            }
        }

        public string Theta
        {
            get
            {
                return this._Theta;
            }
            set
            {
                if (this._Theta == value)
                    return;
                this._Theta = value;
                this.Notify("Theta");
            }
        }

        public string Vega
        {
            get
            {
                return this._Vega;
            }
            set
            {
                if (this._Vega == value)
                    return;
                this._Vega = value;
                this.Notify("Vega");
            }
        }

        public string Rho
        {
            get
            {
                return this._Rho;
            }
            set
            {
                if (this._Rho == value)
                    return;
                this._Rho = value;
                this.Notify("Rho");
            }
        }

        public string TimeValue
        {
            get
            {
                return this._TimeValue;
            }
            set
            {
                // TimeValue, TV, ATV, InnerValue and Theory are independent stored texts; none is
                // computed from another here.
                if (this._TimeValue == value)
                    return;
                this._TimeValue = value;
                this.Notify("TimeValue");
            }
        }

        public string TV
        {
            get
            {
                return this._TV;
            }
            set
            {
                if (this._TV == value)
                    return;
                this._TV = value;
                this.Notify("TV");
            }
        }


        public string ATV
        {
            get
            {
                return this._ATV;
            }
            set
            {
                if (this._ATV == value)
                    return;
                this._ATV = value;
                this.Notify("ATV");
            }
        }

        public string InnerValue
        {
            get
            {
                return this._InnerValue;
            }
            set
            {
                if (this._InnerValue == value)
                    return;
                this._InnerValue = value;
                this.Notify("InnerValue");
            }
        }

        public string Theory
        {
            get
            {
                return this._Theory;
            }
            set
            {
                if (this._Theory == value)
                    return;
                this._Theory = value;
                this.Notify("Theory");
            }
        }

        public string IV
        {
            get
            {
                return this._IV;
            }
            set
            {
                if (this._IV == value)
                    return;
                // Both targets start at 0, and TryParse also writes 0 on failure, so an unparsable
                // side reads as 0 either way.
                decimal newIV = 0;
                decimal oldIV = 0;
                // Only "%" is removed before parsing. Other letters or symbols make TryParse fail,
                // and that side counts as 0.
                if (value != null)
                    decimal.TryParse(value.Replace("%", ""), out newIV);
                // Parse the stored value before it is replaced further down. If the assignment to
                // _IV moved above this line, the new value would be compared with itself and the
                // colour would always be 0.
                if (this._IV != null)
                    decimal.TryParse(this._IV.Replace("%", ""), out oldIV);
                // When colorType stays 0, ChangeIVColor takes the IVChange marker path, so an IV
                // whose parsed value did not move can still end with ColorIV 1 or 2.
                int colorType = 0;
                // A direction is taken only when both sides parsed to a nonzero number. Text that
                // fails to parse leaves 0, so a blank, a dash or the first value after startup
                // gives colorType 0. Example: "12.5%" then "13.1%" gives 1, "13.1%" then "12.8%"
                // gives 2, and "" then "13.1%" gives 0. Parsing uses the current culture.
                if (newIV != 0 && oldIV != 0)
                {
                    if (newIV > oldIV)
                    {
                        colorType = 1;
                    }
                    else if (newIV < oldIV)
                    {
                        colorType = 2;
                    }
                }
                this._IV = value;
                this.Notify("IV");
                // This runs after Notify, so bindings see the new IV before the colour changes.
                // When Common.UpdateChangeColor is "0", ChangeIVColor ignores the direction
                // computed above and takes ColorIV from the ▲/▼ marker in IVChange instead.
                ChangeIVColor(colorType);
            }
        }

        public string IVStringChange
        {
            get
            {
                return this._IVStringChange;
            }
            set
            {
                if (this._IVStringChange == value)
                    return;
                // Only stored; ChangeIVColor reads IVChange, not this text.
                this._IVStringChange = value;
                this.Notify("IVStringChange");
            }
        }

        public string IVChange
        {
            get
            {
                return this._IVChange;
            }
            set
            {
                if (this._IVChange == value)
                    return;
                // Setting IVChange alone does not recompute ColorIV. The new marker takes effect
                // on the next colour update from IV, PreIV or YCloseIV that takes the marker path.
                this._IVChange = value;
                this.Notify("IVChange");
            }
        }

        public string IVChangePercent
        {
            get
            {
                return this._IVChangePercent;
            }
            set
            {
                if (this._IVChangePercent == value)
                    return;
                // Text only; ChangeIVColor does not read the percentage form.
                this._IVChangePercent = value;
                this.Notify("IVChangePercent");
            }
        }

        public string HV20
        {
            get
            {
                return this._HV20;
            }
            set
            {
                if (this._HV20 == value)
                    return;
                this._HV20 = value;
                this.Notify("HV20");
            }
        }

        public string SettlementPrice
        {
            get
            {
                return this._SettlementPrice;
            }
            set
            {
                if (this._SettlementPrice == value)
                    return;
                this._SettlementPrice = value;
                // ColorSettlement is not derived from this price anywhere in this class.
                this.Notify("SettlementPrice");
            }
        }

        public string SecurityName
        {
            get
            {
                return this._SecurityName;
            }
            set
            {
                if (this._SecurityName == value)
                    return;
                this._SecurityName = value;
                this.Notify("SecurityName");
            }
        }

        public string Month
        {
            get
            {
                return this._Month;
            }
            set
            {
                // Month also feeds MonthString and MonthString2, so both are announced with it.
                if (_Month == value)
                    return;
                _Month = value;
                this.Notify("Month");
                this.Notify("MonthString");
                this.Notify("MonthString2");
            }
        }

        /// <summary>
        /// Drops a leading "20", for example "202409" becomes "2409". Text not starting with "20"
        /// is returned as is. It reads _Month directly, so Month must be non-null before this is
        /// bound.
        /// </summary>
        public string MonthString
        {
            get
            {
                // Example: "2409" does not start with "20" and is returned unchanged, while
                // "202409W2" becomes "2409W2".
                if (!_Month.StartsWith("20"))
                    return _Month;
                else
                    return _Month.Substring(2);
            }
            set
            {

            }
        }
        /// <summary>
        /// Returns what follows the first six characters, for example "202409W2" gives "W2". Six
        /// characters or fewer give an empty string. Month must be non-null here as well.
        /// </summary>
        public string MonthString2
        {
            get
            {
                if (_Month.Length > 6)
                    return _Month.Substring(6);
                else
                    return "";
            }
            set
            {

            }
        }

        public string CallPut
        {
            get
            {
                return this._CallPut;
            }
            set
            {
                if (this._CallPut == value)
                    return;
                // Stored text only; StatusString2 picks its suffix from Symbol, not from CallPut.
                this._CallPut = value;
                this.Notify("CallPut");
            }
        }

        public string BIV
        {
            get
            {
                return this._BIV;
            }
            set
            {
                if (this._BIV == value)
                    return;
                // Same parse-and-compare as IV. The field starts as "", which parses to 0, so the
                // first real value always lands on colour 0.
                decimal newIV = 0;
                decimal oldIV = 0;
                if (value != null)
                    decimal.TryParse(value.Replace("%", ""), out newIV);
                if (this._BIV != null)
                    decimal.TryParse(this._BIV.Replace("%", ""), out oldIV);
                int colorType = 0;
                if (newIV != 0 && oldIV != 0)
                {
                    if (newIV > oldIV)
                    {
                        colorType = 1;
                    }
                    else if (newIV < oldIV)
                    {
                        colorType = 2;
                    }
                }
                this._BIV = value;
                this.Notify("BIV");
                // Unlike IV, a colorType of 0 resets ColorBIV to 0 instead of consulting a marker.
                this.ChangeBIVColor(colorType);
            }
        }

        public string SIV
        {
            get
            {
                return this._SIV;
            }
            set
            {
                if (this._SIV == value)
                    return;
                // Same parse-and-compare as IV. The old value must be read before _SIV is
                // overwritten, and an empty start value gives colour 0 on the first update.
                decimal newIV = 0;
                decimal oldIV = 0;
                if (value != null)
                    decimal.TryParse(value.Replace("%", ""), out newIV);
                if (this._SIV != null)
                    decimal.TryParse(this._SIV.Replace("%", ""), out oldIV);
                int colorType = 0;
                if (newIV != 0 && oldIV != 0)
                {
                    if (newIV > oldIV)
                    {
                        colorType = 1;
                    }
                    else if (newIV < oldIV)
                    {
                        colorType = 2;
                    }
                }
                this._SIV = value;
                this.Notify("SIV");
                // Equal numbers written differently, such as "20%" then "20.0%", still pass the
                // string check and reset ColorSIV to 0.
                this.ChangeSIVColor(colorType);
            }
        }

        public string PreIV
        {
            get
            {
                return this._PreIV;
            }
            set
            {
                if (this._PreIV == value)
                    return;
                // A PreIV change alone can therefore move ColorIV from 3 or 4 back to the marker
                // result 0, 1 or 2.
                this._PreIV = value;
                this.Notify("PreIV");
                // Re-derives ColorIV from the IVChange marker; PreIV's own value is not compared.
                this.ChangeIVColor(0);
            }
        }

        public string YCloseIV
        {
            get
            {
                return this._YCloseIV;
            }
            set
            {
                if (this._YCloseIV == value)
                    return;
                // Same effect as PreIV: a tick colour of 3 or 4 is replaced by the result from the
                // IVChange marker.
                this._YCloseIV = value;
                this.Notify("YCloseIV");
                // Re-derives ColorIV from the IVChange marker; YCloseIV's own value is not
                // compared.
                this.ChangeIVColor(0);
            }
        }

        public string CIV
        {
            get
            {
                return this._CIV;
            }
            set
            {
                if (this._CIV == value)
                    return;

                // Same parse-and-compare as IV. It works on _CIV, whose initial "" yields a
                // neutral first colour.
                decimal newIV = 0;
                decimal oldIV = 0;
                if (value != null)
                    decimal.TryParse(value.Replace("%", ""), out newIV);
                if (this._CIV != null)
                    decimal.TryParse(this._CIV.Replace("%", ""), out oldIV);
                int colorType = 0;
                if (newIV != 0 && oldIV != 0)
                {
                    if (newIV > oldIV)
                    {
                        colorType = 1;
                    }
                    else if (newIV < oldIV)
                    {
                        colorType = 2;
                    }
                }
                this._CIV = value;
                this.Notify("CIV");
                // Passes the direction on; ChangeCIVColor maps 1 to 3 and 2 to 4.
                this.ChangeCIVColor(colorType);
            }
        }

        public string PIV
        {
            get
            {
                return this._PIV;
            }
            set
            {
                if (this._PIV == value)
                    return;
                // Same parse-and-compare as IV. It works on _PIV, whose initial "" yields a
                // neutral first colour.
                decimal newIV = 0;
                decimal oldIV = 0;
                if (value != null)
                    decimal.TryParse(value.Replace("%", ""), out newIV);
                if (this._PIV != null)
                    decimal.TryParse(this._PIV.Replace("%", ""), out oldIV);
                int colorType = 0;
                if (newIV != 0 && oldIV != 0)
                {
                    if (newIV > oldIV)
                    {
                        colorType = 1;
                    }
                    else if (newIV < oldIV)
                    {
                        colorType = 2;
                    }
                }
                this._PIV = value;
                this.Notify("PIV");
                // Same hand-off as CIV, here to ChangePIVColor.
                this.ChangePIVColor(colorType);
            }
        }

        public string MIV
        {
            get
            {
                return this._MIV;
            }
            set
            {
                if (this._MIV == value)
                    return;
                // Plain store and notify; no colour code belongs to MIV.
                this._MIV = value;
                this.Notify("MIV");
            }
        }

        public int OpenInterest
        {
            get
            {
                return this._OpenInterest;
            }
            set
            {
                if (this._OpenInterest == value)
                    return;
                this._OpenInterest = value;
                this.Notify("OpenInterest");
                // The difference is announced whenever either side changes.
                this.Notify("OpenInterestChange");
            }
        }

        public int YOpenInterest
        {
            get
            {
                return this._YOpenInterest;
            }
            set
            {
                if (this._YOpenInterest == value)
                    return;
                this._YOpenInterest = value;
                this.Notify("YOpenInterest");
                // The difference is announced whenever either side changes.
                this.Notify("OpenInterestChange");
            }
        }

        /// <summary>
        /// Derived as today minus the previous figure. Example: 1500 and 1200 give 300; a drop
        /// gives a negative value. Both input setters announce it.
        /// </summary>
        public int OpenInterestChange
        {
            // Example: YOpenInterest set alone to 200, with OpenInterest still 0, gives -200 until
            // today's figure arrives.
            get
            {
                return this.OpenInterest - this.YOpenInterest;
            }
            set
            {

            }
        }

        public int WorkBuyQty
        {
            get
            {
                return this._WorkBuyQty;
            }
            set
            {
                if (this._WorkBuyQty == value)
                    return;
                this._WorkBuyQty = value;
                this.Notify("WorkBuyQty");
                // The display string is announced with the quantity.
                this.Notify("WorkBuyQtyString");
            }
        }

        public string WorkBuyQtyString
        {
            get
            {
                // Zero or negative shows as blank.
                if (WorkBuyQty > 0)
                    return WorkBuyQty.ToString();
                else
                    return "";
            }
            // Writes through a binding are accepted and dropped; the text always follows
            // WorkBuyQty.
            set
            { }
        }

        public int WorkSellQty
        {
            get
            {
                return this._WorkSellQty;
            }
            set
            {
                if (this._WorkSellQty == value)
                    return;
                this._WorkSellQty = value;
                this.Notify("WorkSellQty");
                // The display string is announced with the quantity.
                this.Notify("WorkSellQtyString");
            }
        }

        public string WorkSellQtyString
        {
            get
            {
                // Zero or negative shows as blank.
                if (WorkSellQty > 0)
                    return WorkSellQty.ToString();
                else
                    return "";
            }
            set
            { }
        }

        public double BarValue
        {
            get
            {
                return _BarValue;
            }
            // Only BarValueRatio raises a change from here. BarValue itself is stored without
            // notification.
            set
            {
                // double.Equals treats NaN as equal to NaN, so assigning NaN twice is skipped,
                // unlike a comparison with ==.
                if (this._BarValue.Equals(value))
                    return;
                this._BarValue = value;
                // A zero maximum yields a ratio of 0 instead of the Infinity or NaN that double
                // division by zero produces. Example: 30 of 120 gives 0.25. There is no clamping,
                // so a BarValue above the maximum gives a ratio over 1 and a negative BarValue
                // gives a negative ratio.
                if (this._MaxBarValue.Equals((double)0))
                    this.BarValueRatio = 0;
                else
                    this.BarValueRatio = this._BarValue / this._MaxBarValue;
            }
        }

        /// <summary>
        /// Recomputes the same ratio as BarValue, so the two can be updated in either order and the
        /// ratio ends up consistent.
        /// </summary>
        public double MaxBarValue
        {
            get
            {
                return _MaxBarValue;
            }
            set
            {
                if (this._MaxBarValue.Equals(value))
                    return;
                this._MaxBarValue = value;
                // Example: BarValue 30 set while the maximum is 0 gives ratio 0, and setting
                // MaxBarValue to 120 afterwards gives 0.25.
                if (this._MaxBarValue.Equals((double)0))
                    this.BarValueRatio = 0;
                else
                    this.BarValueRatio = this._BarValue / this._MaxBarValue;
            }
        }

        public double BarValueRatio
        {
            get
            {
                return this._BarValueRatio;
            }
            set
            {
                if (this._BarValueRatio.Equals(value))
                    return;
                // The setter is public, so an outside write is replaced on the next BarValue or
                // MaxBarValue change.
                this._BarValueRatio = value;
                this.Notify("BarValueRatio");
            }
        }

        public string EndDate
        {
            get
            {
                return this._EndDate;
            }
            set
            {
                if (this._EndDate == value)
                    return;
                // LeftDayToolTip also reads EndDate but is not announced here; it refreshes on the
                // next LeftDay1 or LeftDay2 assignment.
                this._EndDate = value;
                // EndDateOrMonth reads EndDate outside snapshot mode, so it is announced
                // alongside.
                this.Notify("EndDate");
                this.Notify("EndDateOrMonth");
            }
        }

        public string TDTime
        {
            get
            {
                return this._TDTime;
            }
            set
            {
                if (this._TDTime == value)
                    return;
                this._TDTime = value;
                // EndDateString appends TDTime, so it is announced alongside.
                this.Notify("TDTime");
                this.Notify("EndDateString");
            }
        }

        public string EndDateOrMonth
        {
            // Month changes do not announce EndDateOrMonth, so in snapshot mode a new Month
            // appears only after the next EndDate change or a DoNotify call.
            get
            {
                // In snapshot mode this column shows Month instead of EndDate. The check follows
                // viewModel.view.parent, so the view model passed to the constructor must be
                // non-null and wired to a view before this is read.
                if (this.viewModel.view.parent.isSnapShot == true)
                    return this._Month;
                else
                {
                    // An EndDate of exactly "20" displays as "-". Any other value, including null,
                    // passes through unchanged.
                    if (!string.IsNullOrEmpty(this._EndDate) && this._EndDate == "20")
                        return "-";
                    else
                        return this._EndDate;
                }
            }
            // Discards writes; the value comes from Month or EndDate.
            set
            {

            }
        }

        public string UpdateTime
        {
            get
            {
                return this._UpdateTime;
            }
            set
            {
                if (this._UpdateTime == value)
                    return;
                this._UpdateTime = value;
                // Stored text only, unrelated to TDTime or EndDateString.
                this.Notify("UpdateTime");
            }
        }

        public string Margin
        {
            get
            {
                return this._Margin;
            }
            set
            {
                if (this._Margin == value)
                    return;
                this._Margin = value;
                // Separate from UsedMargin; neither setter announces the other.
                this.Notify("Margin");
            }
        }

        public int Position
        {
            get
            {
                return this._Position;
            }
            set
            {
                if (this._Position == value)
                    return;
                this._Position = value;
                // Position and the buy and sell sides each announce PositionString, so it
                // refreshes whichever input changes.
                this.Notify("Position");
                this.Notify("PositionString");
            }
        }

        /// <summary>
        /// Blank whenever both BuyPosition and SellPosition are zero, even if Position is not.
        /// Example: buy 3 and sell 1 with Position 2 show "2"; buy 0 and sell 0 with Position 5
        /// show "".
        /// </summary>
        public string PositionString
        {
            get
            {
                if (BuyPosition != 0 || SellPosition != 0)
                    return Position.ToString();
                else
                    return "";
            }
            set
            {

            }
        }

        public int BuyPosition
        {
            get
            {
                return this._BuyPosition;
            }
            set
            {
                if (this._BuyPosition == value)
                    return;
                this._BuyPosition = value;
                this.Notify("BuyPosition");
                // PositionString depends on this side as well as on Position, so it is
                // re-announced from all three setters.
                this.Notify("PositionString");
            }
        }

        public int SellPosition
        {
            get
            {
                return this._SellPosition;
            }
            set
            {
                if (this._SellPosition == value)
                    return;
                this._SellPosition = value;
                this.Notify("SellPosition");
                this.Notify("PositionString");
            }
        }

        public long Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                if (this._Status == value)
                    return;
                // Numeric status; StatusString and StatusString2 are not derived from it.
                this._Status = value;
                this.Notify("Status");
            }
        }

        public string StatusString
        {
            get
            {
                return _StatusString;
            }
            set
            {
                if (this._StatusString == value)
                    return;
                this._StatusString = value;
                this.Notify("StatusString");
                // StatusString2 starts with this text, so it is announced alongside.
                this.Notify("StatusString2");
            }
        }
        
        public string StatusString2
        {
            // Contains(string) is ordinal and case-sensitive, so ".c." does not match and the
            // plain StatusString is returned.
            get
            {
                // The countdown suffix is chosen by the symbol text: ".C." uses the call countdown
                // and ".P." the put countdown. Symbol must be non-null here. Example: StatusString
                // "S" with a call countdown of 30 gives "S" + " " + " 30" + the Second resource, a
                // double space. With the countdown at 0 the result is "S" followed by one trailing
                // space.
                if (this.Symbol.Contains(".C."))
                    return _StatusString + " " + TradingCurbCountDownCallString;
                else if (this.Symbol.Contains(".P."))
                    return _StatusString + " " + TradingCurbCountDownPutString;
                else
                    return _StatusString;
            }
            // Discards writes; the value is built from StatusString and the countdowns.
            set
            {

            }
        }

        public string Leverage
        {
            get
            {
                return this._Leverage;
            }
            set
            {
                if (this._Leverage == value)
                    return;
                this._Leverage = value;
                // Leverage and RealLeverage are separate texts; neither is computed here.
                this.Notify("Leverage");
            }
        }

        public string RealLeverage
        {
            get
            {
                return this._RealLeverage;
            }
            set
            {
                if (this._RealLeverage == value)
                    return;
                this._RealLeverage = value;
                this.Notify("RealLeverage");
            }
        }

        public string PremiumRate
        {
            get
            {
                return this._PremiumRate;
            }
            set
            {
                if (this._PremiumRate == value)
                    return;
                this._PremiumRate = value;
                // The rate texts are stored as given, with no parsing.
                this.Notify("PremiumRate");
            }
        }

        public string BreakEvenRate
        {
            get
            {
                return this._BreakEvenRate;
            }
            set
            {
                if (this._BreakEvenRate == value)
                    return;
                this._BreakEvenRate = value;
                this.Notify("BreakEvenRate");
            }
        }

        public string SellNakedRate
        {
            get
            {
                return this._SellNakedRate;
            }
            set
            {
                if (this._SellNakedRate == value)
                    return;
                this._SellNakedRate = value;
                this.Notify("SellNakedRate");
            }
        }

        public string TradeSymbol
        {
            get
            {
                return _TradeSymbol;
            }
            set
            {
                // Separate from Symbol; StatusString2 ignores TradeSymbol.
                if (_TradeSymbol == value)
                    return;
                _TradeSymbol = value;
                this.Notify("TradeSymbol");
            }
        }

        public string SetPRIADJ
        {
            get
            {
                return _SetPRIADJ;
            }
            set
            {
                // Stored and announced like any other text property.
                if (_SetPRIADJ == value)
                    return;
                _SetPRIADJ = value;
                this.Notify("SetPRIADJ");
            }
        }

        // ===== ===== Color ===== =====
        public int ColorTrade
        {
            get
            {
                return this._ColorTrade;
            }
            set
            {
                // Mostly written by ChangePriceColor. A direct write is replaced on the next
                // Change, TradingPrice or Long price update that reruns it.
                if (this._ColorTrade == value)
                    return;
                this._ColorTrade = value;
                this.Notify("ColorTrade");
            }
        }
        public int ColorTrade2
        {
            get
            {
                return this._ColorTrade2;
            }
            set
            {
                // The ColorTrade2 to ColorTrade4 setters only store and notify.
                if (this._ColorTrade2 == value)
                    return;

                this._ColorTrade2 = value;
                this.Notify("ColorTrade2");
            }
        }
        public int ColorTrade3
        {
            get
            {
                return this._ColorTrade3;
            }
            set
            {
                if (this._ColorTrade3 == value)
                    return;
                this._ColorTrade3 = value;
                this.Notify("ColorTrade3");
            }
        }
        public int ColorTrade4
        {
            get
            {
                return this._ColorTrade4;
            }
            set
            {
                if (this._ColorTrade4 == value)
                    return;
                this._ColorTrade4 = value;
                this.Notify("ColorTrade4");
            }
        }
        public int ColorMidPrice
        {
            get
            {
                return this._ColorMidPrice;
            }
            set
            {
                if (this._ColorMidPrice == value)
                    return;
                this._ColorMidPrice = value;
                this.Notify("ColorMidPrice");
            }
        }
        public int ColorChange
        {
            get
            {
                return this._ColorChange;
            }
            set
            {
                if (this._ColorChange == value)
                    return;
                // Separate from ColorTrade; ChangePriceColor does not write it.
                this._ColorChange = value;
                this.Notify("ColorChange");
            }
        }

        public int ColorAsk
        {
            get
            {
                return this._ColorAsk;
            }
            set
            {
                if (this._ColorAsk == value)
                    return;
                // ColorAsk and ColorBid are set only through their own setters, not from the Ask
                // or Bid values.
                this._ColorAsk = value;
                this.Notify("ColorAsk");
            }
        }

        public int ColorBid
        {
            get
            {
                return this._ColorBid;
            }
            set
            {
                if (this._ColorBid == value)
                    return;
                this._ColorBid = value;
                this.Notify("ColorBid");
            }
        }
        public int ColorSettlement
        {
            get
            {
                return this._ColorSettlement;
            }
            set
            {
                if (this._ColorSettlement == value)
                    return;
                this._ColorSettlement = value;
                this.Notify("ColorSettlement");
            }
        }
        public int ColorDelta
        {
            get
            {
                return this._ColorDelta;
            }
            set
            {
                if (this._ColorDelta == value)
                    return;
                // The Greek colour codes are stored only; nothing in this class computes them.
                this._ColorDelta = value;
                this.Notify("ColorDelta");
            }
        }
        public int ColorGamma
        {
            get
            {
                return this._ColorGamma;
            }
            set
            {
                if (this._ColorGamma == value)
                    return;
                this._ColorGamma = value;
                this.Notify("ColorGamma");
            }
        }
        public int ColorTheta
        {
            get
            {
                return this._ColorTheta;
            }
            set
            {
                if (this._ColorTheta == value)
                    return;
                this._ColorTheta = value;
                this.Notify("ColorTheta");
            }
        }
        public int ColorVega
        {
            get
            {
                return this._ColorVega;
            }
            set
            {
                if (this._ColorVega == value)
                    return;
                this._ColorVega = value;
                this.Notify("ColorVega");
            }
        }
        public int ColorRho
        {
            get
            {
                return this._ColorRho;
            }
            set
            {
                if (this._ColorRho == value)
                    return;
                this._ColorRho = value;
                this.Notify("ColorRho");
            }
        }
        public int ColorOpeningPrice
        {
            get
            {
                return this._ColorOpeningPrice;
            }
            set
            {
                if (this._ColorOpeningPrice == value)
                    return;
                this._ColorOpeningPrice = value;
                this.Notify("ColorOpeningPrice");
            }
        }
        public int ColorHighPrice
        {
            get
            {
                return this._ColorHighPrice;
            }
            set
            {
                if (this._ColorHighPrice == value)
                    return;
                this._ColorHighPrice = value;
                this.Notify("ColorHighPrice");
            }
        }
        public int ColorLowPrice
        {
            get
            {
                return this._ColorLowPrice;
            }
            set
            {
                if (this._ColorLowPrice == value)
                    return;
                this._ColorLowPrice = value;
                this.Notify("ColorLowPrice");
            }
        }

        public int ColorYClosedPrice
        {
            get
            {
                return this._ColorYClosedPrice;
            }
            set
            {
                if (this._ColorYClosedPrice == value)
                    return;
                this._ColorYClosedPrice = value;
                this.Notify("ColorYClosedPrice");
            }
        }

        public int ColorUpperLimitPrice
        {
            get
            {
                return this._ColorUpperLimitPrice;
            }
            set
            {
                if (this._ColorUpperLimitPrice == value)
                    return;
                this._ColorUpperLimitPrice = value;
                this.Notify("ColorUpperLimitPrice");
            }
        }

        public int ColorLowerLimitPrice
        {
            get
            {
                return this._ColorLowerLimitPrice;
            }
            set
            {
                if (this._ColorLowerLimitPrice == value)
                    return;
                this._ColorLowerLimitPrice = value;
                this.Notify("ColorLowerLimitPrice");
            }
        }

        public int ColorPosition
        {
            get
            {
                return this._ColorPosition;
            }
            set
            {
                if (this._ColorPosition == value)
                    return;
                // Not derived from Position in this class.
                this._ColorPosition = value;
                this.Notify("ColorPosition");
            }
        }

        public int ColorIV
        {
            get
            {
                return this._ColorIV;
            }
            set
            {
                if (this._ColorIV == value)
                    return;
                // A direct write is replaced by the next ChangeIVColor call from IV, PreIV or
                // YCloseIV.
                this._ColorIV = value;
                this.Notify("ColorIV");
            }
        }

        public int ColorIVStringChange
        {
            get
            {
                return this._ColorIVStringChange;
            }
            set
            {
                if (this._ColorIVStringChange == value)
                    return;
                // ChangeIVColor does not touch ColorIVStringChange.
                this._ColorIVStringChange = value;
                this.Notify("ColorIVStringChange");
            }
        }

        public int ColorBIV
        {
            get
            {
                return this._ColorBIV;
            }
            set
            {
                if (this._ColorBIV == value)
                    return;
                // Written by ChangeBIVColor after each BIV change that passes the string check.
                this._ColorBIV = value;
                this.Notify("ColorBIV");
            }
        }

        public int ColorSIV
        {
            get
            {
                return this._ColorSIV;
            }
            set
            {
                if (this._ColorSIV == value)
                    return;
                this._ColorSIV = value;
                this.Notify("ColorSIV");
            }
        }

        public int ColorCIV
        {
            get
            {
                return this._ColorCIV;
            }
            set
            {
                if (this._ColorCIV == value)
                    return;
                this._ColorCIV = value;
                this.Notify("ColorCIV");
            }
        }

        public int ColorPIV
        {
            get
            {
                return this._ColorPIV;
            }
            set
            {
                if (this._ColorPIV == value)
                    return;
                this._ColorPIV = value;
                this.Notify("ColorPIV");
            }
        }

        public int SimQty
        {
            get
            {
                return this._SimQty;
            }
            set
            {
                if (this._SimQty == value)
                    return;
                this._SimQty = value;
                this.Notify("SimQty");
                // The display string is announced with the quantity.
                this.Notify("SimQtyString");
            }
        }

        public string SimQtyString
        {
            // Example: SimQty -3 shows "-3", while int.MinValue shows "" just as 0 does.
            get
            {
                // Both 0 and int.MinValue show as blank; every other value, including negatives,
                // is printed.
                if (this.SimQty == 0 || this.SimQty == int.MinValue)
                    return "";
                else
                    return this.SimQty.ToString();
            }
            set
            {

            }
        }

        public bool EnableSimPositionEdit
        {
            get
            {
                return this._EnableSimPositionEdit;
            }
            set
            {
                if (this._EnableSimPositionEdit == value)
                    return;
                // A plain flag; no other member here reads it.
                this._EnableSimPositionEdit = value;
                this.Notify("EnableSimPositionEdit");
            }
        }
        #region ===== ===== UI View ===== ===== 
        public System.Windows.Input.Cursor BidAskCursor
        {
            get
            {
                // The cursor comes from the global OrderBoxClickType at each get: Hand for
                // double-click mode, Arrow otherwise. No setter here announces it, so a setting
                // change appears only after DoNotify("BidAskCursor") or a rebind.
                if (OptionChains.Views.OptionChainsView.gobalSetting.OrderBoxClickType == Puzzle.Predefine.Enum.OrderBoxClickTypeEnum.Double)
                    return System.Windows.Input.Cursors.Hand;
                else
                    return System.Windows.Input.Cursors.Arrow;
            }
            // Discards writes; the cursor is read from the global setting.
            set
            {

            }
        }

        /// <summary>
        /// 委託價 & 委託量 底線
        /// </summary>
        [DisplayName("委託價 & 委託量 底線")]
        [Description("true: 加上底線")]
        public string BidAskDecorations
        {
            get
            {
                return this._BidAskDecorations;
            }
            set
            {
                // Starts as "" from the constructor, so setting "" raises nothing; the text is
                // stored unchanged.
                if (this._BidAskDecorations == value)
                    return;
                this._BidAskDecorations = value;
                this.Notify("BidAskDecorations");
            }
        }

        /// <summary>
        /// 委託價 & 委託量 顯示狀態
        /// </summary>
        [DisplayName("委託價 & 委託量 顯示狀態")]
        [Description("Collapsed: 不顯示文字")]
        public Visibility BidAskTextVisibility
        {
            get
            {
                return this._BidAskTextVisibility;
            }
            set
            {
                if (this._BidAskTextVisibility == value)
                    return;
                this._BidAskTextVisibility = value;
                this.Notify("BidAskTextVisibility");
            }
        }

        /// <summary>
        /// row畫面狀態
        /// </summary>
        [DisplayName("列是否顯示")]
        [Description("Collapsed: 不顯示列")]
        public Visibility RowVisibility
        {
            get
            {
                return this._RowVisibility;
            }
            set
            {
                // Visibility is an enum, so this is a value comparison, unlike the reference
                // checks on the brushes below.
                if (this._RowVisibility == value)
                    return;
                this._RowVisibility = value;
                this.Notify("RowVisibility");
            }
        }

        /// <summary>
        /// 列背景色
        /// </summary>
        [DisplayName("列背景色")]
        public SolidColorBrush RowBGColor
        {
            get
            {
                return this._RowBGColor;
            }
            set
            {
                // SolidColorBrush has no value equality here, so this compares references. A new
                // brush of the same colour still raises a change; the same instance does not.
                if (this._RowBGColor == value)
                    return;
                this._RowBGColor = value;
                this.Notify("RowBGColor");
            }
        }

        public bool IsTitle
        {
            get
            {
                return _IsTitle;
            }
            set
            {
                if (this._IsTitle == value)
                    return;
                this._IsTitle = value;
                this.Notify("IsTitle");
            }
        }

        [DisplayName("顯示列禁用色")]
        public SolidColorBrush TitleColor
        {
            get
            {
                return this._TitleColor;
            }
            set
            {
                if (this._TitleColor == value)
                    return;
                this._TitleColor = value;
                this.Notify("TitleColor");
            }
        }

        public Visibility Visibility_path1
        {
            get
            {
                return this._Visibility_path1;
            }
            set
            {
                if (this._Visibility_path1 == value)
                    return;
                // Starts Collapsed, so the first assignment of Visible notifies.
                this._Visibility_path1 = value;
                this.Notify("Visibility_path1");
            }
        }
        public Visibility Visibility_path2
        {
            get
            {
                return this._Visibility_path2;
            }
            set
            {
                if (this._Visibility_path2 == value)
                    return;
                // Starts Visible, so assigning Visible is ignored until another value has been
                // set.
                this._Visibility_path2 = value;
                this.Notify("Visibility_path2");
            }
        }
        public Visibility VisibilityTitle
        {
            get
            {
                return this._VisibilityTitle;
            }
            set
            {
                if (this._VisibilityTitle == value)
                    return;
                // Independent of IsTitle; VisibilityDataRow is the member derived from that flag.
                _VisibilityTitle = value;
                this.Notify("VisibilityTitle");
            }
        }

        public Visibility VisibilityDataRow
        {
            get
            {
                // Derived from IsTitle. The IsTitle setter announces only IsTitle, so this value
                // is refreshed through DoNotify("VisibilityDataRow") or a rebind.
                if (IsTitle == false)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            // Discards writes; the value always follows IsTitle.
            set
            {

            }
        }

        public Visibility VisibilityHOT
        {
            get
            {
                return this._VisibilityHOT;
            }
            set
            {
                if (this._VisibilityHOT == value)
                    return;
                // VisibilityHOT and VisibilityHOT2 both start Collapsed and are set independently.
                this._VisibilityHOT = value;
                this.Notify("VisibilityHOT");
            }
        }

        public Visibility VisibilityHOT2
        {
            get
            {
                return this._VisibilityHOT2;
            }
            set
            {
                if (this._VisibilityHOT2 == value)
                    return;
                this._VisibilityHOT2 = value;
                this.Notify("VisibilityHOT2");
            }
        }

        /// <summary>
        /// There is no equality guard, so every assignment raises all four notifications even when
        /// the value is unchanged. The three derived names are raised because they all read
        /// LeftDay1.
        /// </summary>
        public int LeftDay1
        {
            get
            {
                return this._LeftDay1;
            }
            set
            {
                _LeftDay1 = value;
                this.Notify("LeftDay1");
                this.Notify("LeftDayString");
                this.Notify("EndDateString");
                this.Notify("LeftDayToolTip");
            }
        }
        /// <summary>
        /// Like LeftDay1: no equality guard, and the same derived names are raised on each
        /// assignment.
        /// </summary>
        public int LeftDay2
        {
            get
            {
                return this._LeftDay2;
            }
            set
            {
                _LeftDay2 = value;
                this.Notify("LeftDay2");
                this.Notify("LeftDayString");
                this.Notify("EndDateString");
                this.Notify("LeftDayToolTip");
            }
        }

        /// <summary>
        /// Same LeftDayType rule as EndDateString, without the day text or TDTime. Example: 12 and
        /// 17 with type 2 give "12/17".
        /// </summary>
        public string LeftDayString
        {
            get
            {
                // Example: LeftDayType 0 with LeftDay1 12 gives "12", and type 1 with LeftDay2 17
                // gives "17".
                if(OptionChains.Views.OptionChainsView.gobalSetting.LeftDayType == 0)
                {
                    return LeftDay1.ToString();
                }
                else if (OptionChains.Views.OptionChainsView.gobalSetting.LeftDayType == 1)
                {
                    return LeftDay2.ToString();
                }
                else
                {
                    return LeftDay1.ToString()+"/"+ LeftDay2.ToString();
                }
            }
            // Discards writes; the text is derived from the day counts.
            set
            {

            }
        }

        /// <summary>
        /// The first line is picked by LeftDayType: trading-day, calendar-day or combined resource.
        /// It is followed by a new line, the ExpireDate resource and EndDate. A null EndDate
        /// appends nothing, because string concatenation treats null as empty.
        /// </summary>
        public string LeftDayToolTip
        {
            get
            {
                string strLeft = "";
                if (OptionChains.Views.OptionChainsView.gobalSetting.LeftDayType == 0)
                {
                    // Each read looks the resource text up again; nothing is cached on the row.
                    strLeft = I4Framework.Func.GetResource("OptionChains.TDateLeftDay", "交易日剩余天数").ToString();
                }
                else if (OptionChains.Views.OptionChainsView.gobalSetting.LeftDayType == 1)
                {
                    strLeft = I4Framework.Func.GetResource("OptionChains.CDateLeftDay", "日历日剩余天数").ToString();
                }
                else
                {
                    strLeft = I4Framework.Func.GetResource("OptionChains.TDateCDateLeftDay", "交易日/日历日剩余天数").ToString();
                }
                // Example: type 1 gives the calendar-day resource line, a new line, then the
                // expire-date resource text followed directly by EndDate, with no space added.
                strLeft = strLeft + Environment.NewLine + I4Framework.Func.GetResource("OptionChains.ExpireDate", "到期日:").ToString() + EndDate;
                return strLeft;
            }
            set
            {

            }
        }

        public string LeftTime
        {
            get
            {
                return this._LeftTime;
            }
            set
            {
                // Stored text only, not derived from the day counts.
                if (this._LeftTime == value)
                    return;
                this._LeftTime = value;
                this.Notify("LeftTime");
            }
        }

        public string StraddleTradingPrice
        {
            get
            {
                return this._StraddleTradingPrice;
            }
            set
            {
                // ColorStraddleTradingPrice is not derived from this text.
                if (this._StraddleTradingPrice == value)
                    return;
                this._StraddleTradingPrice = value;
                this.Notify("StraddleTradingPrice");
            }
        }

        public string StraddleTradingPriceChange
        {
            get
            {
                return this._StraddleTradingPriceChange;
            }
            set
            {
                if (this._StraddleTradingPriceChange == value)
                    return;
                this._StraddleTradingPriceChange = value;
                this.Notify("StraddleTradingPriceChange");
            }
        }

        public int ColorStraddleTradingPrice
        {
            get
            {
                return this._ColorStraddleTradingPrice;
            }
            set
            {
                if (this._ColorStraddleTradingPrice == value)
                    return;
                this._ColorStraddleTradingPrice = value;
                this.Notify("ColorStraddleTradingPrice");
            }
        }
        #endregion
        // ===== ===== 部位 ===== =====
        public string Amount
        {
            get
            {
                return this._Amount;
            }
            set
            {
                // The position-section texts from here down are stored as given; none is parsed or
                // combined with another.
                if (this._Amount == value)
                    return;
                this._Amount = value;
                this.Notify("Amount");
            }
        }

        public string PointValue
        {
            get
            {
                return this._PointValue;
            }
            set
            {
                if (this._PointValue == value)
                    return;
                this._PointValue = value;
                this.Notify("PointValue");
            }
        }

        public string EvaVol
        {
            get
            {
                return this._EvaVol;
            }
            set
            {
                if (this._EvaVol == value)
                    return;
                this._EvaVol = value;
                this.Notify("EvaVol");
            }
        }

        public string UserVol
        {
            get
            {
                return this._UserVol;
            }
            set
            {
                if (this._UserVol == value)
                    return;
                this._UserVol = value;
                this.Notify("UserVol");
            }
        }

        public string UsedMargin
        {
            get
            {
                return this._UsedMargin;
            }
            set
            {
                if (this._UsedMargin == value)
                    return;
                // Separate from Margin; neither setter announces the other.
                this._UsedMargin = value;
                this.Notify("UsedMargin");
            }
        }

        public string AvgPrice
        {
            get
            {
                return this._AvgPrice;
            }
            set
            {
                if (this._AvgPrice == value)
                    return;
                this._AvgPrice = value;
                this.Notify("AvgPrice");
            }
        }

        public string BreakRefPrice
        {
            get
            {
                return this._BreakRefPrice;
            }
            set
            {
                if (this._BreakRefPrice == value)
                    return;
                this._BreakRefPrice = value;
                this.Notify("BreakRefPrice");
            }
        }

        public string BreakUpperLimitPrice
        {
            get
            {
                return this._BreakUpperLimitPrice;
            }
            set
            {
                if (this._BreakUpperLimitPrice == value)
                    return;
                this._BreakUpperLimitPrice = value;
                this.Notify("BreakUpperLimitPrice");
            }
        }

        public string BreakLowerLimitPrice
        {
            get
            {
                return this._BreakLowerLimitPrice;
            }
            set
            {
                if (this._BreakLowerLimitPrice == value)
                    return;
                this._BreakLowerLimitPrice = value;
                this.Notify("BreakLowerLimitPrice");
            }
        }

        public int SellVolume
        {
            get
            {
                return this._SellVolume;
            }
            set
            {
                // The buy and sell counts are stored and announced one by one; no derived total
                // exists here.
                if (this._SellVolume == value)
                    return;
                this._SellVolume = value;
                this.Notify("SellVolume");
            }
        }

        public int BuyVolume
        {
            get
            {
                return this._BuyVolume;
            }
            set
            {
                if (this._BuyVolume == value)
                    return;
                this._BuyVolume = value;
                this.Notify("BuyVolume");
            }
        }

        public int SellQuantity
        {
            get
            {
                return this._SellQuantity;
            }
            set
            {
                if (this._SellQuantity == value)
                    return;
                this._SellQuantity = value;
                this.Notify("SellQuantity");
            }
        }

        public int BuyQuantity
        {
            get
            {
                return this._BuyQuantity;
            }
            set
            {
                if (this._BuyQuantity == value)
                    return;
                this._BuyQuantity = value;
                this.Notify("BuyQuantity");
            }
        }

        // 模擬成交
        public string SimPrice
        {
            get
            {
                return _SimPrice;
            }
            set
            {
                // The simulation price texts are stored as given; none drives a colour code here.
                if (_SimPrice == value)
                    return;
                _SimPrice = value;
                this.Notify("SimPrice");
            }
        }
        public string SimChange
        {
            get
            {
                return _SimChange;
            }
            set
            {
                if (_SimChange == value)
                    return;
                _SimChange = value;
                this.Notify("SimChange");
            }
        }
        public string SimChangePercent
        {
            get
            {
                return _SimChangePercent;
            }
            set
            {
                if (_SimChangePercent == value)
                    return;
                _SimChangePercent = value;
                this.Notify("SimChangePercent");
            }
        }

        public Object dataobj
        {
            get
            {
                // Returns the row itself unless something has assigned another object.
                return this._dataobj;
            }
            // No equality check and no notification; a binding to dataobj does not see a
            // reassignment.
            set
            {
                this._dataobj = value;
            }
        }
        #endregion   ==========  property  ==========
    }
}
