/*
 * Holds one symbol's quote snapshot for data binding. It keeps display strings for prices, volume,
 * IV and theory value, long-typed numeric copies of the main prices and limits, and integer color
 * codes derived from those numbers. Each setter returns early when the value is unchanged;
 * otherwise it stores the value and raises PropertyChanged through Notify. Setters for values that
 * feed a color code also raise the matching Color* property names, so bindings re-read the derived
 * codes. long.MinValue marks a numeric field as having no data, and ClearData puts the fields it
 * covers back into that empty state.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TCoreAPI;

namespace FlashOrderBox.DataModels
{
    //报价接收的数据结构(Base)
    public class QuoteSummaryDataViewModel : INotifyPropertyChanged
    {
        //更新数据的event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name when no argument is passed, which
        /// is how each setter announces itself. Derived properties are announced by passing
        /// nameof(...) explicitly.
        /// </summary>
        protected void Notify([CallerMemberName] string propName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The constructor assigns the backing field directly, bypassing the setter. No
        /// notification is raised and Underlying is not derived, so Underlying stays "" until
        /// Symbol is later set to a different value through the property. Setting the same symbol
        /// again returns at the equality check.
        /// </summary>
        public QuoteSummaryDataViewModel(string symbol)
        {
            _Symbol = symbol;
        }

        /// <summary>
        /// Resets the quote by going through the public setters, so every field that actually
        /// changes raises its own notification. Setting lUpper, lLower and lReference back to
        /// long.MinValue also re-raises the price color codes, which then evaluate to 0. IV,
        /// IVChange and Theory are not touched here.
        /// </summary>
        public void ClearData()
        {
            // Setting Symbol to "" skips the Underlying derivation, because the setter only
            // derives it for non-empty symbols. That is why Underlying is cleared explicitly on
            // the next line.
            Symbol = "";
            Underlying = "";
            Delta = "";
            Last = "";
            UnderlyingLast = "";
            Spread = "";
            Change = "";
            Open = "";
            High = "";
            Low = "";
            PreClose = "";
            TradeVolume = "";
            // long.MinValue is the no-data marker that GetColorType and ColorDelta map to color
            // code 0.
            lUnderlyingLast = long.MinValue;
            lLast = long.MinValue;
            lOpen = long.MinValue;
            lHigh = long.MinValue;
            lLow = long.MinValue;
            lUpper = long.MinValue;
            lLower = long.MinValue;
            lReference = long.MinValue;
            lDelta = long.MinValue;
            Bid = "";
            Ask = "";
            lBid = long.MinValue;
            lAsk = long.MinValue;
            // The volumes are ints with no no-data marker, so 0 represents the cleared state.
            BidVolume = 0;
            AskVolume = 0;
        }


        #region Value

        /// <summary>
        /// These initial values match what ClearData writes, so a new instance and a cleared one
        /// look the same apart from Symbol.
        /// </summary>
        private string _Symbol = "";
        private string _Underlying = "";
        private string _Delta = "";
        private long _lDelta = long.MinValue;
        private string _UnderlyingLast = "";
        private string _Last = "";
        private long _lUnderlyingLast = long.MinValue;
        private long _lLast = long.MinValue;
        private string _Spread = "";
        private string _Change = "";
        private string _Open = "";
        private string _High = "";
        private string _Low = "";
        private long _lOpen = long.MinValue;
        private long _lHigh = long.MinValue;
        private long _lLow = long.MinValue;
        private long _lUpper = long.MinValue;
        private long _lLower = long.MinValue;
        private long _lReference = long.MinValue;
        private string _PreClose = "";
        private string _TradeVolume = "";

        private string _Bid = "";
        private string _Ask = "";
        private long _lBid = long.MinValue;
        private long _lAsk = long.MinValue;
        private int _BidVolume = 0;
        private int _AskVolume = 0;

        private string _IV = "";            //隐波
        private string _IVChange = "";      //IV Change
        private string _Theory = "";     //理论值

        #endregion Value

        #region Property

        //Symbol
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (this._Symbol == value)
                {
                    return;
                }
                this._Symbol = value;
                // Symbol is announced before Underlying is updated, so a handler reacting to the
                // Symbol change still reads the previous Underlying value.
                Notify();

                // Only non-empty symbols derive an underlying. Assigning null or "" leaves
                // Underlying at whatever it held before.
                if (!string.IsNullOrEmpty(this._Symbol))
                    this.Underlying = Util.GetUnderlying(this._Symbol);
            }
        }

        public string Underlying
        {
            get
            {
                return _Underlying;
            }
            set
            {
                if (this._Underlying == value)
                {
                    return;
                }
                this._Underlying = value;
                Notify();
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
                if (this._Delta == value)
                {
                    return;
                }

                this._Delta = value;
                Notify();
            }
        }

        public long lDelta
        {
            get
            {
                return _lDelta;
            }

            set
            {
                if (this._lDelta == value)
                {
                    return;
                }

                this._lDelta = value;
                Notify();
                // ColorDelta depends only on lDelta, so it is re-raised here and in no other
                // setter.
                Notify(nameof(ColorDelta));
            }
        }

        public string Last
        {
            get
            {
                return _Last;
            }

            set
            {
                if (this._Last == value)
                {
                    return;
                }

                this._Last = value;
                Notify();
            }
        }

        public long lLast
        {
            get
            {
                return _lLast;
            }

            set
            {
                if (this._lLast == value)
                {
                    return;
                }

                this._lLast = value;
                Notify();
                // ColorLast is recomputed from lLast through GetColorType, so it must be
                // re-announced whenever lLast changes.
                Notify(nameof(ColorLast));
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
                if (this._Bid == value)
                {
                    return;
                }

                this._Bid = value;
                Notify();
            }
        }

        public string Ask
        {
            get
            {
                return _Ask;
            }

            set
            {
                if (this._Ask == value)
                {
                    return;
                }

                this._Ask = value;
                Notify();
            }
        }

        /// <summary>
        /// No color code reads the bid or ask numbers, so these setters raise only their own name.
        /// </summary>
        public long lBid
        {
            get
            {
                return _lBid;
            }

            set
            {
                if (this._lBid == value)
                {
                    return;
                }

                this._lBid = value;
                Notify();
            }
        }

        public long lAsk
        {
            get
            {
                return _lAsk;
            }

            set
            {
                if (this._lAsk == value)
                {
                    return;
                }

                this._lAsk = value;
                Notify();
            }
        }

        public int BidVolume
        {
            get
            {
                return _BidVolume;
            }

            set
            {
                if (this._BidVolume == value)
                {
                    return;
                }

                this._BidVolume = value;
                Notify();
            }
        }

        public int AskVolume
        {
            get
            {
                return _AskVolume;
            }
            set
            {
                if (this._AskVolume == value)
                {
                    return;
                }

                this._AskVolume = value;
                Notify();
            }
        }

     

        public string UnderlyingLast
        {
            get
            {
                return _UnderlyingLast;
            }

            set
            {
                if (this._UnderlyingLast == value)
                {
                    return;
                }

                this._UnderlyingLast = value;
                Notify();
            }
        }

        public long lUnderlyingLast
        {
            get
            {
                return _lUnderlyingLast;
            }

            set
            {
                if (this._lUnderlyingLast == value)
                {
                    return;
                }

                this._lUnderlyingLast = value;
                Notify();
                Notify(nameof(ColorUnderlyingLast));
            }
        }

        public string Spread
        {
            get
            {
                return _Spread;
            }

            set
            {
                if (this._Spread == value)
                {
                    return;
                }

                this._Spread = value;
                Notify();
            }
        }

        public string Change
        {
            get
            {
                return _Change;
            }

            set
            {
                if (this._Change == value)
                {
                    return;
                }

                this._Change = value;
                Notify();
            }
        }

        public string Open
        {
            get
            {
                return _Open;
            }

            set
            {
                if (this._Open == value)
                {
                    return;
                }

                this._Open = value;
                Notify();
            }
        }

        public long lOpen
        {
            get
            {
                return _lOpen;
            }

            set
            {
                if (this._lOpen == value)
                {
                    return;
                }

                this._lOpen = value;
                Notify();
                Notify(nameof(ColorOpen));
            }
        }

        public string High
        {
            get
            {
                return _High;
            }

            set
            {
                if (this._High == value)
                {
                    return;
                }

                this._High = value;
                Notify();
            }
        }

        public long lHigh
        {
            get
            {
                return _lHigh;
            }

            set
            {
                if (this._lHigh == value)
                {
                    return;
                }

                this._lHigh = value;
                Notify();
                Notify(nameof(ColorHigh));
            }
        }

        public string Low
        {
            get
            {
                return _Low;
            }

            set
            {
                if (this._Low == value)
                {
                    return;
                }

                this._Low = value;
                Notify();
            }
        }

        public long lLow
        {
            get
            {
                return _lLow;
            }

            set
            {
                if (this._lLow == value)
                {
                    return;
                }

                this._lLow = value;
                Notify();
                Notify(nameof(ColorLow));
            }
        }

        public string PreClose
        {
            get
            {
                return _PreClose;
            }

            set
            {
                if (this._PreClose == value)
                {
                    return;
                }

                this._PreClose = value;
                Notify();
            }
        }

        /// <summary>
        /// The reference price is compared against every price in GetColorType, so a change here
        /// re-announces all five price color codes. ColorDelta and ColorIVChange do not use it and
        /// are not raised.
        /// </summary>
        public long lReference
        {
            get
            {
                return _lReference;
            }

            set
            {
                if (this._lReference == value)
                {
                    return;
                }

                this._lReference = value;
                Notify();
                Notify(nameof(ColorUnderlyingLast));
                Notify(nameof(ColorLast));
                Notify(nameof(ColorOpen));
                Notify(nameof(ColorHigh));
                Notify(nameof(ColorLow));
            }
        }

        public string TradeVolume
        {
            get
            {
                return _TradeVolume;
            }

            set
            {
                if (this._TradeVolume == value)
                {
                    return;
                }

                this._TradeVolume = value;
                Notify();
            }
        }

        /// <summary>
        /// The upper limit takes part in every price color decision, so the same five color codes
        /// are re-announced as for lReference.
        /// </summary>
        public long lUpper
        {
            get
            {
                return _lUpper;
            }

            set
            {
                if (this._lUpper == value)
                {
                    return;
                }

                this._lUpper = value;
                this.Notify();
                this.Notify(nameof(ColorUnderlyingLast));
                this.Notify(nameof(ColorLast));
                this.Notify(nameof(ColorOpen));
                this.Notify(nameof(ColorHigh));
                this.Notify(nameof(ColorLow));
            }
        }

        /// <summary>
        /// The lower limit is checked in GetColorType right after the upper one, so the five price
        /// color codes are re-announced here as well.
        /// </summary>
        public long lLower
        {
            get
            {
                return _lLower;
            }

            set
            {
                if (this._lLower == value)
                {
                    return;
                }

                this._lLower = value;
                this.Notify();
                this.Notify(nameof(ColorUnderlyingLast));
                this.Notify(nameof(ColorLast));
                this.Notify(nameof(ColorOpen));
                this.Notify(nameof(ColorHigh));
                this.Notify(nameof(ColorLow));
            }
        }

        public string IV
        {
            set
            {
                if (this._IV == value)
                {
                    return;
                }

                this._IV = value;
                Notify();
            }

            get
            {
                return _IV;
            }
        }

        public string IVChange
        {
            set
            {
                if (this._IVChange == value)
                {
                    return;
                }

                this._IVChange = value;
                Notify();
                // ColorIVChange parses this string, so it is re-announced on every change.
                Notify(nameof(ColorIVChange));
            }

            get
            {
                return _IVChange;
            }
        }

        //理论价值
        public string Theory
        {
            set
            {
                if (_Theory == value)
                {
                    return;
                }

                _Theory = value;
                Notify();
            }

            get
            {
                return _Theory;
            }
        }

        #endregion Property

        #region View Property

        /// <summary>
        /// The getter always recomputes the code from lUnderlyingLast. The empty setter accepts an
        /// assignment and discards the value, so the code cannot be overridden from outside.
        /// </summary>
        public int ColorUnderlyingLast
        {
            get
            {
                return this.GetColorType(this.lUnderlyingLast);
            }

            set
            {
            }
        }

        public int ColorLast
        {
            get
            {
                return this.GetColorType(this.lLast);
            }

            set
            {
            }
        }

        public int ColorOpen
        {
            get
            {
                return this.GetColorType(this.lOpen);
            }

            set
            {
            }
        }

        public int ColorHigh
        {
            get
            {
                return this.GetColorType(this.lHigh);
            }

            set
            {
            }
        }

        public int ColorLow
        {
            get
            {
                return this.GetColorType(this.lLow);
            }

            set
            {
            }
        }

        /// <summary>
        /// Uses only the sign of lDelta and ignores the reference and the limits. For example,
        /// lDelta = 7 gives 1, lDelta = -5 gives 2, and 0 or long.MinValue gives 0.
        /// </summary>
        public int ColorDelta
        {
            get
            {
                if (this.lDelta != 0 && this.lDelta != long.MinValue)
                {
                    return this.lDelta > 0 ? 1 : 2;
                }
                else
                {
                    return 0;
                }
            }

            set
            {
            }
        }

        /// <summary>
        /// Parses IVChange with decimal.TryParse under the current culture and maps its sign to a
        /// code. For example, "0.5" gives 1, "-1.2" gives 2, and "0" gives 0. An empty string, or
        /// text that does not parse (such as "1.5%", since the percent sign is not accepted), gives
        /// 0.
        /// </summary>
        public int ColorIVChange
        {
            get
            {
                if (string.IsNullOrEmpty(this.IVChange))
                {
                    return 0;
                }
                else if  (decimal.TryParse(this.IVChange, out decimal v))
                {
                    if (v == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return v > 0 ? 1 : 2;
                    }
                }
                else
                {
                    return 0;
                }
            }

            set
            {
            }
        }

        #endregion

        /// <summary>
        /// Maps a price to a color code. The code is 0 for no data or zero, 3 at or above the upper
        /// limit, 4 at or below the lower limit, 1 above the reference, 2 below it, and 0 when
        /// equal to the reference or when no reference is known. The order matters: the limits win
        /// over the reference comparison. A limit or reference that is 0 or long.MinValue counts as
        /// unset and is skipped. For example, with reference 100, upper 110 and lower 90: 112 gives
        /// 3, 88 gives 4, 100 gives 0, 105 gives 1 and 95 gives 2.
        /// </summary>
        private int GetColorType(long value)
        {
            if (value == long.MinValue)
            {
                return 0;
            }
            else if (value == 0)
            {
                return 0;
            }
            else if (value >= this.lUpper && this.lUpper != long.MinValue && this.lUpper != 0)
            {
                return 3;
            }
            else if (value <= this.lLower && this.lLower != long.MinValue && this.lLower != 0)
            {
                return 4;
            }
            else if (value == this.lReference && this.lReference != long.MinValue && this.lReference != 0)
            {
                // Equality with the reference is tested before the greater-than and less-than
                // tests, so an unchanged price is shown as neutral.
                return 0;
            }
            else if (value > this.lReference && this.lReference != long.MinValue && this.lReference != 0)
            {
                return 1;
            }
            else if (value < this.lReference && this.lReference != long.MinValue && this.lReference != 0)
            {
                return 2;
            }
            else
            {
                // This branch is reached when no limit applies and the reference is unset. For
                // example, a price of 105 with lReference still at long.MinValue gives 0, even
                // though the price itself is known.
                return 0;
            }
        }
    }
}
