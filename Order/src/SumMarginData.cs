/*
 * Holds summed margin and profit totals for data binding, each as a decimal property paired with a
 * formatted string property. Each decimal setter ignores an unchanged value and otherwise raises
 * PropertyChanged for both the number and its string twin, so bound views refresh both. String
 * getters format through DecimalConverttoString, which shows a sentinel value of long.MinValue as
 * a dash. The two floating-profit fields start at that sentinel, while the other totals start at
 * zero. NotifyAll re-raises change events in bulk for a full refresh.
 */
using System.ComponentModel;

namespace Order
{
    public class SumMarginData : INotifyPropertyChanged
    {
        private decimal _GrossPL;
        private decimal _Commission;
        private decimal _Dynamic;
        private decimal _OTEnPL;
        private decimal _NetLiquidityValue;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers it does
        /// nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Raises change events for the listed totals and their strings without altering any value;
        /// FloatProfitByDate and its string are not among them.
        /// </summary>
        public void NotifyAll()
        {
            Notify("GrossPLString");
            Notify("GrossPL");

            Notify("Commission");
            Notify("CommissionString");

            Notify("Dynamic");
            Notify("DynamicString");

            Notify("OTEnPL");
            Notify("OTEnPLString");

            Notify("NetLiquidityValue");
            Notify("NetLiquidityValueString");

            Notify("FloatProfitByTradeString");
            Notify("FloatProfitByTrade");
        }

        #region 逐日逐筆浮動損益(此商品的逐日逐筆損益(AccountTradeProfitData))

        /// <summary>
        /// Starts at the long.MinValue sentinel, so FloatProfitByTradeString reads "-" until a real
        /// value is assigned.
        /// </summary>
        private decimal _FloatProfitByTrade = new decimal(long.MinValue); //逐日逐筆

        #endregion

        #region 逐日逐日浮動損益(此商品的逐日損益(AccountProfitData))

        /// <summary>
        /// Same sentinel start as the trade-based field, so it shows "-" until set.
        /// </summary>
        private decimal _FloatProfitByDate = new decimal(long.MinValue); //逐日

        #endregion


        public decimal GrossPL
        {
            get { return _GrossPL; }
            set
            {
                // An equal value returns early, so repeated assignments fire no events.
                if (value == _GrossPL)
                    return;
                _GrossPL = value;
                Notify("GrossPLString");
                Notify("GrossPL");
            }
        }

        public string GrossPLString
        {
            get
            {
                return DecimalConverttoString(_GrossPL);
            }
            // The setter discards the assigned value; the string is always rebuilt from _GrossPL,
            // so the binding is read-only in effect.
            set
            {

            }
        }

        public decimal Commission
        {
            get { return _Commission; }
            set
            {
                if (value == _Commission)
                    return;
                _Commission = value;
                Notify("Commission");
                Notify("CommissionString");
            }
        }

        public string CommissionString
        {
            get
            {
                return DecimalConverttoString(_Commission);
            }
            set
            {

            }
        }

        public decimal Dynamic
        {
            get { return _Dynamic; }
            set
            {
                if (value == _Dynamic)
                    return;
                _Dynamic = value;
                Notify("Dynamic");
                Notify("DynamicString");
            }
        }

        public string DynamicString
        {
            get
            {
                return DecimalConverttoString(_Dynamic);
            }
            set
            {

            }
        }

        public decimal OTEnPL
        {
            get { return _OTEnPL; }
            set
            {
                if (value == _OTEnPL)
                    return;
                _OTEnPL = value;
                Notify("OTEnPL");
                Notify("OTEnPLString");
            }
        }

        public string OTEnPLString
        {
            get
            {
                return DecimalConverttoString(_OTEnPL);
            }
            set
            {

            }
        }

        public decimal NetLiquidityValue
        {
            get { return _NetLiquidityValue; }
            set
            {
                if (value == _NetLiquidityValue)
                    return;
                _NetLiquidityValue = value;
                Notify("NetLiquidityValue");
                Notify("NetLiquidityValueString");
            }
        }

        public string NetLiquidityValueString
        {
            get
            {
                return DecimalConverttoString(_NetLiquidityValue);
            }
            set
            {

            }
        }

        public decimal FloatProfitByTrade
        {
            get { return _FloatProfitByTrade; }
            set
            {
                // Assigning the sentinel again brings back the "-" display.
                if (value == _FloatProfitByTrade)
                    return;
                _FloatProfitByTrade = value;
                Notify("FloatProfitByTradeString");
                Notify("FloatProfitByTrade");
            }
        }

        public decimal FloatProfitByDate
        {
            get { return _FloatProfitByDate; }
            set
            {
                if (value == _FloatProfitByDate)
                    return;
                _FloatProfitByDate = value;
                Notify("FloatProfitByDateString");
                Notify("FloatProfitByDate");
            }
        }

        public string FloatProfitByTradeString
        {
            get
            {
                return DecimalConverttoString(_FloatProfitByTrade);
            }
            set
            {

            }
        }

        public string FloatProfitByDateString
        {
            get
            {
                return DecimalConverttoString(_FloatProfitByDate);
            }
            set
            {

            }
        }


        /// <summary>
        /// Turns a total into display text. The long.MinValue sentinel becomes "-". Otherwise,
        /// Common.isDecimal equal to "1" selects N0 (grouped, no fraction, e.g. 1234.4 gives
        /// "1,234" in en-US), and any other value selects N with the current culture's default
        /// decimals, e.g. "1,234.40".
        /// </summary>
        public string DecimalConverttoString(decimal deci)
        {
            if (deci == new decimal(long.MinValue))
                return "-";
            else
            {
                // Common.isDecimal is compared as a string, so only the exact text "1" gives
                // whole-number output.
                if(Common.isDecimal == "1")
                    return deci.ToString("N0");
                else
                    return deci.ToString("N");
            }
        }

    }
}
