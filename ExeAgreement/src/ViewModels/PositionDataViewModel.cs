/*
 * Exposes one position row to the view as change-notifying properties backed by a private
 * PositionData, and derives the days left to expiry and the exercise value. Update copies a
 * Position into these properties in a fixed order. The quantity, strike and future price setters
 * recompute the exercise value before raising their own notification. Two static dictionaries
 * shared by every instance cache display names and expiry texts per symbol, so each Util lookup
 * runs once per symbol per process.
 */
using System;
using System.Collections.Generic;
using I4Framework;
using Prism.Mvvm;
using ExeAgreement.Model;
using Prism.Commands;
using TCoreAPI;

namespace ExeAgreement.ViewModels
{
    public class PositionDataViewModel : ViewModelBase
    {
        private PositionData m_objModel = new PositionData();

        /// <summary>
        /// Maps a symbol to its expiry as yyyy/MM/dd, or to empty text when Util gave no
        /// 8-character date. Entries are only added, never replaced, and an empty entry forces
        /// LeftDay and the exercise value to "0".
        /// </summary>
        static Dictionary<string, string> dictExpireDateString = new Dictionary<string, string>();
        /// <summary>
        /// Maps a symbol to the display name from Util.GetProductShowName; an entry is added the
        /// first time Update sees the symbol.
        /// </summary>
        static Dictionary<string, string> dictProductShowName = new Dictionary<string, string>();
        public PositionDataViewModel()
        {
        }

        public string Product
        {
            get { return this.m_objModel.Product; }
            set
            {
                // Every setter returns early on an equal value, so it raises no notification, and
                // the three calculating setters also skip the recalculation.
                if (this.m_objModel.Product == value) return;

                this.m_objModel.Product = value;
                OnPropertyChanged("Product");
            }
        }

        public string LeftDay
        {
            get { return this.m_objModel.LeftDay; }
            set
            {
                if (this.m_objModel.LeftDay == value) return;

                this.m_objModel.LeftDay = value;
                OnPropertyChanged("LeftDay");
            }
        }

        public int SumLongQty
        {
            get { return this.m_objModel.SumLongQty; }
            set
            {
                if (this.m_objModel.SumLongQty == value) return;

                this.m_objModel.SumLongQty = value;
                // The recalculation runs before this property's notification, and
                // ExerciseValueString raises its own notification when the result changes.
                CalcExerciseValue();
                OnPropertyChanged("SumLongQty");
            }
        }

        public int LongAvailable
        {
            get { return this.m_objModel.LongAvailable; }
            set
            {
                if (this.m_objModel.LongAvailable == value) return;

                this.m_objModel.LongAvailable = value;
                OnPropertyChanged("LongAvailable");
            }
        }

        public string ExerciseValueString
        {
            get { return this.m_objModel.ExerciseValueString; }
            set
            {
                if (this.m_objModel.ExerciseValueString == value) return;

                this.m_objModel.ExerciseValueString = value;
                OnPropertyChanged("ExerciseValueString");
            }
        }

        public string OpenPriceString
        {
            get { return this.m_objModel.OpenPriceString; }
            set
            {
                if (this.m_objModel.OpenPriceString == value) return;

                this.m_objModel.OpenPriceString = value;
                OnPropertyChanged("OpenPriceString");
            }
        }

        public string AvgPriceString
        {
            get { return this.m_objModel.AvgPriceString; }
            set
            {
                if (this.m_objModel.AvgPriceString == value) return;

                this.m_objModel.AvgPriceString = value;
                OnPropertyChanged("AvgPriceString");
            }
        }

        public string TradingPrice
        {
            get { return this.m_objModel.TradingPrice; }
            set
            {
                if (this.m_objModel.TradingPrice == value) return;

                this.m_objModel.TradingPrice = value;
                OnPropertyChanged("TradingPrice");
            }
        }

        public string Exchange
        {
            get { return this.m_objModel.Exchange; }
            set
            {
                if (this.m_objModel.Exchange == value) return;

                this.m_objModel.Exchange = value;
                OnPropertyChanged("Exchange");
            }
        }

        public string CallPut
        {
            get { return this.m_objModel.CallPut; }
            set
            {
                if (this.m_objModel.CallPut == value) return;

                this.m_objModel.CallPut = value;
                OnPropertyChanged("CallPut");
            }
        }

        public string StrikePrice
        {
            get { return this.m_objModel.StrikePrice; }
            set
            {
                if (this.m_objModel.StrikePrice == value) return;

                this.m_objModel.StrikePrice = value;
                CalcExerciseValue();
                OnPropertyChanged("StrikePrice");
            }
        }

        public string FutureTradingPrice
        {
            get { return this.m_objModel.FutureTradingPrice; }
            set
            {
                if (this.m_objModel.FutureTradingPrice == value) return;

                this.m_objModel.FutureTradingPrice = value;
                CalcExerciseValue();
                OnPropertyChanged("FutureTradingPrice");
            }
        }

        public string FutureSymbol
        {
            get { return this.m_objModel.FutureSymbol; }
            set
            {
                if (this.m_objModel.FutureSymbol == value) return;

                this.m_objModel.FutureSymbol = value;
                OnPropertyChanged("FutureSymbol");
            }
        }

        public string Symbol
        {
            get { return this.m_objModel.Symbol; }
            set
            {
                if (this.m_objModel.Symbol == value) return;

                this.m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        public int ColorTrade
        {
            get { return this.m_objModel.ColorTrade; }
            set
            {
                if (this.m_objModel.ColorTrade == value) return;

                this.m_objModel.ColorTrade = value;
                OnPropertyChanged("ColorTrade");
            }
        }

        /// <summary>
        /// For a call the exercise value is (future price - strike) times point value times
        /// SumLongQty; for a put it is strike minus future price. The sign is kept. For example, a
        /// call with strike 100, future price 105, point value 50 and quantity 2 gives 5 * 50 * 2 =
        /// 500. With an empty CallPut nothing changes; any other value than C or P leaves the
        /// amount as it was, unless the expiry check sets "0".
        /// </summary>
        private void CalcExerciseValue()
        {
            if (string.IsNullOrEmpty(CallPut)) return;

            decimal decStrikePrice = 0;
            // Strings that fail to parse count as 0; a bad point value therefore makes the whole
            // product 0.
            Decimal.TryParse(StrikePrice, out decStrikePrice);

            decimal decFutureTradingPrice = 0;
            Decimal.TryParse(FutureTradingPrice, out decFutureTradingPrice);

            decimal deciMinimumFluctuation = 0;
            // The point value comes from the instrument info of the row's own Symbol, not of
            // FutureSymbol.
            Decimal.TryParse(Util.GetInstrumentInfo(Symbol).PointValue, out deciMinimumFluctuation);

            if (CallPut == "C")
            {
                ExerciseValueString = DecimalConverttoString((decFutureTradingPrice - decStrikePrice) * deciMinimumFluctuation * (decimal)this.SumLongQty);
            }
            else if (CallPut == "P")
            {
                ExerciseValueString = DecimalConverttoString((decStrikePrice - decFutureTradingPrice) * deciMinimumFluctuation * (decimal)this.SumLongQty);
            }

            // A symbol with no cached expiry, or an empty one, shows "0" and overrides the amount
            // just computed.
            if (!dictExpireDateString.ContainsKey(Symbol) || string.IsNullOrWhiteSpace(dictExpireDateString[Symbol]))
            {
                ExerciseValueString = "0";
            }
        }

        /// <summary>
        /// long.MinValue and int.MinValue become "-". Otherwise, when ExeAgreementModule.isDecimal
        /// is "1", N0 gives grouped digits with no decimals (1234.6 shows as 1,235 in en-US), and N
        /// uses the culture's default decimal digits.
        /// </summary>
        public string DecimalConverttoString(decimal deci)
        {
            if (deci == long.MinValue || deci == int.MinValue) return "-";

            if (ExeAgreementModule.isDecimal == "1")
                return deci.ToString("N0");
            else
                return deci.ToString("N");
        }

        public void Update(Puzzle.Predefine.Domains.Services.Order.Position position)
        {
            try
            {
                // Symbol is set first because the name cache and the exercise value calculation
                // run by the later setters both key on it.
                Symbol = position.Symbol;
                StrikePrice = position.StrikeString;
                //產品中文名稱
                if (!dictProductShowName.ContainsKey(Symbol))
                {
                    dictProductShowName.Add(Symbol, Util.GetProductShowName(Symbol));
                }
                Product = dictProductShowName[Symbol];
                Exchange = position.Exchange;
                //到期日
                if (!dictExpireDateString.ContainsKey(position.Symbol))
                {
                    //格式為20190929
                    string strYYYYMMDD = Util.GetExpirationDate(position.Symbol);
                    // Only an 8-character date is split into yyyy/MM/dd; any other length is
                    // cached as empty, which later gives LeftDay "0" and an exercise value of "0".
                    if (strYYYYMMDD.Length == 8)
                    {
                        //轉成2019/09/29
                        dictExpireDateString.Add(position.Symbol, strYYYYMMDD.Substring(0, 4) + "/" + strYYYYMMDD.Substring(4, 2) + "/" + strYYYYMMDD.Substring(6, 2));
                    }
                    else
                        dictExpireDateString.Add(position.Symbol, "");
                }
                //剩餘天數
                if (!string.IsNullOrWhiteSpace(dictExpireDateString[position.Symbol]))
                {
                    // Today is cut to its date so the time of day does not shorten the count; an
                    // expiry three days ahead gives 3, and a past expiry gives a negative number.
                    DateTime dtNow = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                    DateTime expireDate = Convert.ToDateTime(dictExpireDateString[position.Symbol]);
                    var days = expireDate.Subtract(dtNow).Days;
                    LeftDay = days.ToString();
                }
                else
                    LeftDay = "0";

                //多單數量
                SumLongQty = position.SumLongQty;
                //可平量
                LongAvailable = position.LongAvailable;
                //平均開入價
                OpenPriceString = position.OpenPriceString;
                // CallPut is set after SumLongQty and StrikePrice, and its setter does not
                // recalculate, so on a new instance those earlier setters leave CalcExerciseValue
                // at once. The value then appears after a later change to quantity, strike or
                // FutureTradingPrice.
                AvgPriceString = position.AveragePriceString;
                //CallPut應由Position塞入
                CallPut = position.CallPut;
                Exchange = position.Exchange;
                FutureSymbol = position.Underlying;
            }
            catch (Exception e)
            {
                // Any failure is logged with the exception flag and swallowed; properties set
                // before the failing step keep their new values.
                WriteLog(string.Format("Update:{0}", e), true);
            }
        }

        void WriteLog(string strMsg, bool bIsException = false)
        {
            // Messages go to ExeAgreementModule.WriteLog, prefixed with this class's tag.
            ExeAgreementModule.WriteLog("[PositionDataViewModel]" + strMsg, bIsException);
            return;
        }
    }
}
