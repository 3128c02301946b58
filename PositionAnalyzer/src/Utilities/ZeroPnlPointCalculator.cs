/*
 * Finds the underlying prices at which the combined profit and loss of a set of futures and option
 * legs crosses zero. The list overload treats P&L as piecewise linear between zero and each
 * distinct strike, sums the legs' slopes on each segment and extends a line from each breakpoint
 * to its root; the task overload bisects between two given prices. Both add up CalcPL over the
 * legs, which values an option at intrinsic value or, when an evaluation date is given, with a
 * Black–Scholes style formula. Point values, expiration dates and the yearly trading-day count are
 * cached per instance and reused across calls.
 */
using global::PositionAnalyzer.Model;
using global::I4Framework;
using System;
using System.Collections.Generic;
using TCoreAPI;
using System.Threading.Tasks;

namespace PositionAnalyzer.Utilities
{
    internal class ZeroPnlPointCalculator
    {

        /// <summary>
        /// Point value per symbol, stored under both the symbol and its future symbol; a value that
        /// cannot be found is stored as 1 so the lookup is not repeated.
        /// </summary>
        private readonly Dictionary<string, decimal> PointValueMap = new Dictionary<string, decimal>();
        /// <summary>
        /// Expiration date per symbol; a symbol without one is stored as null so the symbol service
        /// is asked only once.
        /// </summary>
        private readonly Dictionary<string, DateTime?> EndDateMap = new Dictionary<string, DateTime?>();
        /// <summary>
        /// -1 marks the count as not yet loaded. Once loaded it is reused for every symbol,
        /// although it was fetched for the first symbol asked.
        /// </summary>
        private decimal _yearTradeingDays = -1.0m;
        /// <summary>
        /// Standard normal distribution supplying N(d) for the option formulas.
        /// </summary>
        private readonly NormalDist NormalDist = new NormalDist(0, 1);

        /// <summary>
        /// Returns the sorted zero-P&amp;L prices for the legs, rounded to tick_size_len + 1
        /// decimals; an exception is swallowed and yields an empty or partial list instead of an
        /// error.
        /// </summary>
        public List<decimal> FindBepPrice(List<ZeroPnlCalData> list, int tick_size_len, DateTime? daEndDate, decimal Rf)
        {
            List<decimal> ret = new List<decimal>();
            try
            {
                List<decimal> arrResult = new List<decimal>();
                List<decimal> arrZeroXValue = new List<decimal>();
                Dictionary<decimal, List<decimal>> dicFormulas = new Dictionary<decimal, List<decimal>>();
                Dictionary<decimal, decimal> dicXValue = new Dictionary<decimal, decimal>();
                Dictionary<decimal, decimal> dicYFixValue = new Dictionary<decimal, decimal>();

                // Price 0 is always the first breakpoint, so the segment below the lowest strike
                // is covered; every leg's StrikePrice is added as a breakpoint below, whatever the
                // leg type.
                dicFormulas.Add(0, new List<decimal>());
                arrZeroXValue.Add(0m);
                bool fix = false;
                bool notFix = false;

                foreach (ZeroPnlCalData data in list)
                {
                    if (!dicFormulas.ContainsKey(data.StrikePrice))
                    {
                        List<decimal> formula = new List<decimal>();
                        dicFormulas[data.StrikePrice] = formula;
                        arrZeroXValue.Add(data.StrikePrice);
                    }

                    // fix marks a leg without call/put, notFix an option leg; fix && !notFix below
                    // therefore means the legs are futures only.
                    if (data.CallPut == null || data.CallPut == "")
                        fix = true;
                    else
                        if (data.CallPut == "C" || data.CallPut == "P")
                        notFix = true;
                }

                // Ascending order lets each breakpoint's segment run up to the next larger one.
                arrZeroXValue.Sort();

                foreach (decimal targetPrice in arrZeroXValue)
                {
                    decimal tempValue = 0;

                    foreach (ZeroPnlCalData data in list)
                    {
                        decimal targetPointValue;
                        // A point value that fails to parse stays 0; in a futures-only set the
                        // divisions by it below then throw and the method returns an empty list.
                        decimal.TryParse(Util.GetInstrumentInfo(data.Symbol).PointValue, out targetPointValue);
                        decimal Qty = data.Quantity;
                        // Sells count negative and Position is added as already signed, so
                        // totalQty is the net holding of the leg.
                        if (data.Side == (int)SIDE_TYPE.SEL)
                            Qty = (-1) * Qty;
                        decimal rawPosition = data.Position;
                        decimal totalQty = Qty + rawPosition;
                        decimal relative = 0;
                        var targetFutPointValue = GetTargetPointValue(data.Symbol);

                        // relative is this leg's slope, the P&L change per unit of price, on the
                        // segment starting at targetPrice. A futures leg has a constant slope; in
                        // a futures-only set it is scaled by future point value over point value,
                        // matching the division of the P&L by point value below so slope and P&L
                        // share units.
                        if (String.IsNullOrEmpty(data.CallPut))
                        {
                            if (fix && !notFix)
                            {
                                relative = (totalQty) * (targetFutPointValue / targetPointValue);
                            }
                            else
                            {
                                relative = (totalQty) * targetPointValue;
                            }
                        }
                        else if (data.CallPut == "C")
                        {
                            decimal strikePrice = data.StrikePrice;

                            // A call adds slope from its strike upward and >= counts it at the
                            // strike itself, while a put adds −qty × point value only strictly
                            // below its strike, so the slope describes the segment to the right of
                            // the breakpoint. E.g. 2 long calls, point value 50, strike 100: slope
                            // 100 at prices 100 and above, 0 below.
                            if (targetPrice >= strikePrice)
                                relative = 1m * (totalQty) * targetPointValue;
                        }
                        else
                            if (data.CallPut == "P" && targetPrice < data.StrikePrice)
                            relative = (-1m) * (totalQty) * targetPointValue;

                        dicFormulas[targetPrice].Add(relative);

                        // tmp is the leg's P&L at the breakpoint itself; daEndDate and Rf pass
                        // through, whereas the slope above uses intrinsic payoffs regardless of
                        // the date.
                        var tmp = CalcPL(targetPrice, data, daEndDate, Rf);

                        if (fix && !notFix && (String.IsNullOrEmpty(data.CallPut)))
                            tmp = tmp / targetPointValue;

                        tempValue += tmp;
                    }
                    // Total P&L of all legs at this breakpoint.
                    dicYFixValue[targetPrice] = tempValue;
                }

                //Find the y=0 formula and calc the zero x value.
                foreach (decimal targetPrice in arrZeroXValue)
                {
                    // Summing the leg slopes gives the slope of total P&L on the segment that
                    // starts at this breakpoint.
                    decimal result = 0;
                    foreach (decimal value in dicFormulas[targetPrice])
                    {
                        result += value;
                    }
                    dicXValue[targetPrice] = result;
                }

                //Final calculating the fliped signs zero x value.
                for (int index = 0; index < arrZeroXValue.Count; ++index)
                {
                    // A root lies to the right of a breakpoint when P&L and slope have opposite
                    // signs, at x + |y / slope|. E.g. at breakpoint 100 with P&L −50 and slope 10
                    // the root is 105, kept only if it does not pass the next breakpoint. A P&L of
                    // exactly 0 also counts and gives the breakpoint itself.
                    decimal currentXValue = arrZeroXValue[index];
                    decimal ySlope = dicXValue[currentXValue];
                    decimal yc = dicYFixValue[currentXValue];

                    // The last segment is unbounded, so its root is kept without a range check.
                    if (index == arrZeroXValue.Count - 1)
                    {
                        if (Math.Sign(ySlope) != Math.Sign(yc) && ySlope != 0)
                        {
                            decimal xc = currentXValue + Math.Abs(yc / ySlope);
                            // A negative tick_size_len skips rounding; e.g. 2 rounds to 3
                            // decimals.
                            if (tick_size_len >= 0)
                                xc = Math.Round(xc, tick_size_len + 1);
                            arrResult.Add(xc);
                        }
                    }
                    else
                    {
                        decimal nextXValue = arrZeroXValue[index + 1];

                        if (Math.Sign(ySlope) != Math.Sign(yc) && ySlope != 0)
                        {
                            decimal xc = currentXValue + Math.Abs(yc / ySlope);
                            if (xc <= nextXValue)
                            {
                                if (tick_size_len >= 0)
                                    xc = Math.Round(xc, tick_size_len + 1);
                                arrResult.Add(xc);
                            }
                        }
                    }
                }

                //Sort the results.
                arrResult.Sort();

                foreach (decimal value in arrResult)
                {
                    // Each result passes through double and back, which can drop low-order digits.
                    double value2 = (double)value;

                    ret.Add((decimal)value2);
                }
            }
            catch
            {
            }

            return ret;
        }

        public Task<decimal> FindBepPrice(List<ZeroPnlCalData> zeroPnlCalDataList, double x1, double x2, double y1, double y2, DateTime? daEndDate)
        {
            // Bisects between x1 and x2 on a thread-pool task; y1 and y2 are the P&L values at x1
            // and x2 as supplied by the caller and only decide which bound moves.
            return Task.Run(() =>
            {
                // The do-while tests maxIterations-- after each pass, so the loop runs up to 21
                // times, narrowing the interval to about 1/2^21 of its width.
                int maxIterations = 20;
                decimal yc, xc;
                decimal leftXValue = (decimal)x1;
                decimal rightXValue = (decimal)x2;

                do
                {
                    xc = (decimal)((leftXValue + rightXValue) / 2);
                    yc = 0;

                    foreach (ZeroPnlCalData calData in zeroPnlCalDataList)
                    {
                        try
                        {
                            // The rate is fixed at 0 here, and a failing leg is logged and left
                            // out of the sum.
                            decimal pl = CalcPL(xc, calData, daEndDate, 0);
                            yc += pl;
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(0, null, (ex.Message + Environment.NewLine + ex.StackTrace));
                        }
                    }

                    // With rising P&L (y1 < 0 < y2) a negative midpoint moves the left bound up;
                    // with falling P&L the roles swap. If y1 and y2 share a sign or either is 0,
                    // neither bound moves and every pass evaluates the same midpoint, which is
                    // then returned.
                    if ((y1 < 0) && (y2 > 0))
                    {
                        if (yc < 0)
                            leftXValue = xc;
                        else
                            rightXValue = xc;
                    }
                    else if ((y1 > 0) && (y2 < 0))
                    {
                        if (yc < 0)
                            rightXValue = xc;
                        else
                            leftXValue = xc;
                    }

                    if (yc == 0)
                        break;
                } while (maxIterations-- > 0);

                // The last midpoint is returned even if P&L there is not 0.
                return xc;
            });
        }

        /// <summary>
        /// Profit and loss of one leg if the underlying is at S: the traded Quantity plus any
        /// existing Position, each valued against AvgPrice. Errors inside the try are logged and
        /// whatever was summed so far is returned.
        /// </summary>
        public decimal CalcPL(decimal S, ZeroPnlCalData data, DateTime? daEndDate, decimal Rf)
        {
            // Futures legs are scaled by the future point value, option legs by the instrument
            // point value, which stays 0 if it does not parse.
            var targetFutPointValue = GetTargetPointValue(data.Symbol);
            decimal optionsPL = 0;
            decimal futPL = 0;
            decimal C = 0;
            decimal P = 0;

            try
            {
                decimal currPointValue;
                decimal.TryParse(Util.GetInstrumentInfo(data.Symbol).PointValue, out currPointValue);

                if (String.IsNullOrEmpty(data.CallPut))
                {
                    if (data.Side == (int)SIDE_TYPE.BUY)
                    {
                        optionsPL = S - data.AvgPrice;
                    }
                    else
                    {
                        optionsPL = data.AvgPrice - S;
                    }
                    optionsPL = optionsPL * data.Quantity * targetFutPointValue;
                }
                else
                {
                    decimal K = data.StrikePrice;

                    // With an evaluation date, options are priced from the expiration date: at
                    // intrinsic value on expiry itself, otherwise by formula. If no expiration
                    // date is known, C and P stay 0 and the option is valued as worthless.
                    if (daEndDate.HasValue)
                    {
                        var dtEnd = GetEndDate(data.Symbol);
                        //計算理論值
                        if (dtEnd != null)
                        {
                            // TM (calendar years to expiry) and TDTime are written into the leg
                            // and CalD1D2Values reads them from there, so they must be set before
                            // CalTheory. E.g. 73 days to expiry gives TM = 0.2.
                            data.TM = (decimal)((dtEnd.Value - daEndDate.Value).TotalDays / 365);
                            if (data.TM == 0)
                            {
                                C = Math.Max(S - K, 0);
                                P = Math.Max(K - S, 0);
                            }
                            else
                            {
                                // The quote service takes dates as yyyyMMdd integers.
                                int iSDate = int.Parse(daEndDate.Value.ToString("yyyyMMdd"));
                                int iEDate = int.Parse(dtEnd.Value.ToString("yyyyMMdd"));
                                decimal iDiffDay = (decimal)PositionAnalyzerModule.m_objQuoteService.GetTradeingDays(data.Symbol, iSDate, iEDate);
                                decimal iTYDay = GetThisYearTradeingDays(data.Symbol);
                                // Trading days to expiry as a share of this year's trading days;
                                // e.g. 49 of 245 gives 0.2.
                                data.TDTime = iDiffDay / iTYDay;

                                if (data.CallPut.ToLower() == "c")
                                {
                                    C = CalTheory(S, data, Rf);
                                }
                                else
                                {
                                    P = CalTheory(S, data, Rf);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without an evaluation date options are valued at intrinsic value.
                        C = Math.Max(S - K, 0);
                        P = Math.Max(K - S, 0);
                    }

                    //實際 PL
                    if (data.Side == (int)SIDE_TYPE.BUY)
                    {
                        if (data.CallPut.ToLower() == "c")
                        {
                            optionsPL = C - data.AvgPrice;
                        }
                        else
                        {
                            optionsPL = P - data.AvgPrice;
                        }
                    }
                    else
                    {
                        if (data.CallPut.ToLower() == "c")
                        {
                            optionsPL = -C + data.AvgPrice;
                        }
                        else
                        {
                            optionsPL = -P + data.AvgPrice;
                        }
                    }

                    // A bought option earns its value minus AvgPrice and a sold one the reverse;
                    // e.g. buying 2 calls at 5 with C = 8 and point value 50 gives (8 − 5) × 2 ×
                    // 50 = 300.
                    optionsPL = optionsPL * data.Quantity * currPointValue;
                }

                //計算期貨的PL
                if (data.Position != 0)
                {
                    // Position is an existing holding valued like the traded quantity: its sign
                    // picks long or short and its absolute size scales the result.
                    if (String.IsNullOrEmpty(data.CallPut))
                    {
                        if (data.Position > 0)
                        {
                            futPL = S - data.AvgPrice;
                        }
                        else
                        {
                            futPL = data.AvgPrice - S;
                        }
                        futPL = futPL * Math.Abs(data.Position) * targetFutPointValue;
                    }
                    else
                    {
                        if (data.Position > 0)
                        {
                            if (data.CallPut.ToLower() == "c")
                            {
                                futPL = C - data.AvgPrice;
                            }
                            else
                            {
                                futPL = P - data.AvgPrice;
                            }
                        }
                        else
                        {
                            if (data.CallPut.ToLower() == "c")
                            {
                                futPL = -C + data.AvgPrice;
                            }
                            else
                            {
                                futPL = -P + data.AvgPrice;
                            }
                        }
                        futPL = futPL * Math.Abs(data.Position) * currPointValue;
                    }
                }
            }
            catch (Exception ex) {
                // The exception is logged instead of rethrown, keeping whatever optionsPL and
                // futPL held when it occurred.
                I4Framework.Func.SystemLogger(0, null, (ex.Message + Environment.NewLine + ex.StackTrace));
            }
            optionsPL += futPL;

            return optionsPL;
        }


        /// <summary>
        /// Counts trading days from January 1 to December 31 of the current year, passing yyyyMMdd
        /// integers built from year × 10000 plus 101 and 1231; the result is cached at the first
        /// call.
        /// </summary>
        private decimal GetThisYearTradeingDays(string symbol)
        {
            if (_yearTradeingDays != -1.0M)
                return _yearTradeingDays;

            var today = DateTime.Now;
            int itoday = today.Year * 10000;
            int firstday = itoday + 101;
            int lastDay = itoday + 1231;

            decimal iDiffDay_2 = (decimal)PositionAnalyzerModule.m_objQuoteService.GetTradeingDays(symbol, firstday, lastDay);
            _yearTradeingDays = iDiffDay_2;

            return _yearTradeingDays;
        }

        /// <summary>
        /// Computes d1 = (ln(S/K) + rf·TM + IV²/2·TDTime) / (IV·√TDTime) and d2 = d1 − IV·√TDTime.
        /// The local rf is 0, so the Rf given to the pricing methods affects only discounting;
        /// variance uses TDTime and discounting uses TM.
        /// </summary>
        private Tuple<decimal, decimal> CalD1D2Values(decimal targetPrice, ZeroPnlCalData data)
        {
            decimal sqrtTD = (decimal)Math.Sqrt((double)data.TDTime);
            decimal rf = 0;

            decimal d1 = ((decimal)Math.Log((double)targetPrice / (double)data.StrikePrice) + rf * data.TM + (decimal)(Math.Pow((double)data.IV, 2) / 2) * data.TDTime) / data.IV / sqrtTD;
            decimal d2 = d1 - data.IV * sqrtTD;
            return Tuple.Create(d1, d2);
        }

        /// <summary>
        /// Call value S·e^(−Rf·TM)·N(d1) − K·e^(−Rf·TM)·N(d2).
        /// </summary>
        private decimal CalCallTheory(decimal targetPrice, ZeroPnlCalData data, decimal Rf)
        {
            var values = CalD1D2Values(targetPrice, data);
            decimal d1 = values.Item1;
            decimal d2 = values.Item2;

            decimal nd1 = (decimal)NormalDist.CDF((double)d1);
            decimal ert = (decimal)Math.Exp((double)Rf * (double)data.TM * (-1));
            decimal nd2 = ert * ((decimal)NormalDist.CDF((double)d2));

            return (targetPrice * ert * nd1 - data.StrikePrice * nd2);
        }

        /// <summary>
        /// Put value K·e^(−Rf·TM)·N(−d2) − S·e^(−Rf·TM)·N(−d1).
        /// </summary>
        private decimal CalPutTheory(decimal targetPrice, ZeroPnlCalData data, decimal Rf)
        {
            var values = CalD1D2Values(targetPrice, data);
            decimal d1 = values.Item1;
            decimal d2 = values.Item2;

            decimal nd1 = (decimal)NormalDist.CDF((double)-d1);
            decimal ert = (decimal)Math.Exp((double)Rf * (double)data.TM * (-1));
            decimal nd2 = ert * ((decimal)NormalDist.CDF((double)-d2));

            return (data.StrikePrice * nd2 - targetPrice * nd1 * ert);
        }

        private decimal CalTheory(decimal targetPrice, ZeroPnlCalData data, decimal Rf)
        {
            // Non-positive volatility, time, strike or price values the option at 0, which also
            // keeps the logarithm and divisions in CalD1D2Values defined.
            if (data.IV <= 0 || data.TDTime <= 0 || data.StrikePrice <= 0 || targetPrice <= 0) return 0;

            if (data.CallPut.ToLower() == "c")
            {
                return CalCallTheory(targetPrice, data, Rf);
            }
            else
            {
                return CalPutTheory(targetPrice, data, Rf);
            }
        }

        /// <summary>
        /// Looks up the symbol, then its future symbol, then parses the future symbol's info field
        /// "6". Results are cached under both keys, and when parsing fails 1 is cached, so later
        /// calls return 1 without asking again.
        /// </summary>
        private decimal GetTargetPointValue(string symbol)
        {
            if (PointValueMap.ContainsKey(symbol)) return PointValueMap[symbol];

            string futSym = Util.GetSingleInstrumentInfo("Future", symbol);
            if (PointValueMap.ContainsKey(futSym)) return PointValueMap[futSym];

            if (decimal.TryParse(Util.GetSingleInstrumentInfo("6", futSym), out decimal val))
            {
                PointValueMap[symbol] = val;
                PointValueMap[futSym] = val;
                return val;
            }

            PointValueMap[symbol] = 1m;
            PointValueMap[futSym] = 1m;
            return 1m;
        }

        /// <summary>
        /// The expiration string is read as a yyyyMMdd integer and split by division and remainder,
        /// n / 10000 for the year and n % 100 for the day. A non-numeric string throws from
        /// int.Parse and is caught in CalcPL.
        /// </summary>
        private DateTime? GetEndDate(string symbol)
        {
            if (EndDateMap.ContainsKey(symbol)) return EndDateMap[symbol];

            string dateStr = PositionAnalyzerModule.m_objSymbolInfoService.GetExpirationDate(symbol);
            if (dateStr != "")
            {
                int intDate = int.Parse(dateStr);
                int year = intDate / 10000;
                int month = (intDate / 100) % 100;
                int day = intDate % 100;

                DateTime dt = DateTime.Parse($"{year}/{month}/{day}");
                EndDateMap[symbol] = dt;
                return dt;
            }

            EndDateMap[symbol] = null;
            return null;
        }

    }
}
