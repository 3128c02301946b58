/*
 * Handles quote-service callbacks for a volatility trend widget. It turns implied volatility and
 * call/put skew values into grid text, colour signals and chart points. A volatility quote first
 * updates a global per-symbol GreeksInfo map and the target-quote grid. For subscribed symbols it
 * then feeds either the single-month grid with its Calld, Putd and IV series, or the cross-month
 * spread grid with its CrossIV series. Each chart series follows one pattern: when its underLying
 * flag is set, the gap since the stored timestamp is filled with the last value and then the new
 * point is drawn; when the flag is clear, the point is queued in a list. User-defined data fills
 * the HV20 column of the target grid, and a subscription clear for the underlying resets the chart
 * scale.
 */
#region using

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

using System.Collections.Concurrent;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;

using Newtonsoft.Json;

using Prism.Regions;

using static I4Framework.Define;

using Puzzle.Predefine;  //使用全域變數
using Puzzle.Predefine.Domains.Services.Quote;



using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;

using I4Framework;

using VolatilityTrend.Controls;
using VolatilityTrend.DataStruct;
using VolatilityTrend.Object;
using TCoreAPI;

#endregion using

namespace VolatilityTrend
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : Puzzle.Predefine.Domains.Widget, INotifyPropertyChanged
    {
        /// <summary>
        /// Quote values arrive as longs scaled by 1e8, and long.MinValue marks a missing value. For
        /// example, Volatility 2150000000 displays as "21.50%" and gives db1 = 21.5. Only the
        /// "Volatility" greeks type is processed; any other type, or a null type, is ignored.
        /// </summary>
        private void QuoteAPI_OnGreeksData(string symbol, Puzzle.Predefine.Domains.Services.Quote.GreeksData quote)
        {
            if (m_bIsDebug)
            {
                WriteLog("QuoteAPI_OnGreeksData", quote);
            }

            if (quote.GreeksType != null)
            {
                if (quote.GreeksType == "Volatility")
                {
                    // Creates the map entry the first time a symbol is seen so the lines below can
                    // assign into it. The map is global, so these values are visible outside this
                    // control.
                    if (!Global.g_mapGreeksInfo.ContainsKey(quote.Symbol))
                        Global.g_mapGreeksInfo[quote.Symbol] = new GreeksInfo();

                    // The entry is written for every volatility quote, whether or not the symbol
                    // passes the subscription check further down.
                    GreeksInfo gs = Global.g_mapGreeksInfo[quote.Symbol]; 
                    gs.PreImpVol = (decimal)quote.PreVolatility;
                    gs.Volatility = (decimal)quote.Volatility;

                    // Runs before the subscription check, so the target-grid IV columns update
                    // even for symbols missing from list_SubVolatility.
                    UpdateTargetData(quote.Symbol);

                    DateTime localTime;
                    DateTime localTime2;

                    // strMonth is the key for both grids. It must equal a single-month row's
                    // strMonth, or a spread row's front month followed by its behind month.
                    string strMonth = GetSymbolMonth(quote.Symbol);

                    // The check uses the handler's symbol argument, not quote.Symbol, which is
                    // used everywhere else.
                    if (!list_SubVolatility.Contains(symbol))
                    {
                        return;
                    }

                    
                    // Symbols containing "TC.F2." take the spread branch; all other symbols are
                    // handled as a single month.
                    if (!quote.Symbol.Contains("TC.F2."))
                    {
                        #region 單邊

                        ObservableCollection<MonthData> collection = this.monthAnalysisGrid.Collection_MonthData;

                        // Only the first row whose month matches is updated, because the break at
                        // the end of the match stops the scan.
                        for (int i = 0; i < collection.Count; i++)
                        {
                            if (collection[i].strMonth == strMonth)
                            {
                                // IV is kept in its raw scaled form here, so the skew ratios below
                                // can divide by it directly.
                                long nVolatility = quote.Volatility;

                                double db1;
                                decimal decCalld;
                                decimal decPutd;
                                decimal dec1;
                                decimal dec2;

                                db1 = 0;
                                decCalld = quote.CallD;
                                decPutd = quote.PutD;
                                dec1 = 0;
                                dec2 = 0;

                                if (nVolatility != long.MinValue)
                                {
                                    // For example, 2150000000 / 100000000 = 21.5, which displays
                                    // as "21.50%". decIV stores the raw scaled long, whereas the
                                    // spread grid stores the unscaled value.
                                    collection[i].StrIV = (nVolatility / 100000000M).ToString("F2") + "%";
                                    collection[i].decIV = nVolatility;

                                    // db1 is the IV in percent units, plotted on MonthIV or
                                    // Month2IV. The string round-trip parses the decimal into a
                                    // double.
                                    double.TryParse((nVolatility / 100000000M).ToString(), out db1);
                                }
                                else
                                {
                                    // A missing IV displays "-" and plots as NaN.
                                    collection[i].StrIV = "-";
                                    collection[i].decIV = nVolatility;
                                    nVolatility = long.MinValue;
                                    db1 = Double.NaN;
                                }
                                
                                // Each skew ratio is CallD or PutD divided by IV. Both are scaled
                                // by 1e8, so the scale cancels: CallD 430000000 over IV 2150000000
                                // gives 0.2. A zero or missing IV, or a missing leg, leaves that
                                // ratio at 0.
                                if (nVolatility != 0 && nVolatility != long.MinValue)
                                {
                                    if (quote.CallD != long.MinValue)
                                    {
                                        dec1 = decCalld / nVolatility;
                                    }
                                    if (quote.PutD != long.MinValue)
                                    {
                                        dec2 = decPutd / nVolatility;
                                    }
                                }

                                double db1_1 = 0;
                                double db2 = 0;
                                // These doubles are the values compared with the colour thresholds
                                // and passed to the chart.
                                double.TryParse((dec1).ToString(), out db1_1);
                                double.TryParse((dec2).ToString(), out db2);

                                // Call colours are set here only when settings exist for this
                                // month. A zero or missing IV forces neutral colours instead of
                                // comparing a 0 ratio.
                                if (dic_Month2MonthSettingData.ContainsKey(strMonth))
                                {
                                    if (nVolatility == 0 || nVolatility == long.MinValue)
                                    {
                                        collection[i].SGBCallBackGround = BackTrensolidColorBrush;
                                        collection[i].SGBCallForeGround = ForeNormalsolidColorBrush;
                                    }
                                    else
                                    {
                                        double dbInput1;
                                        // Thresholds are entered as percentages and divided by 100
                                        // to match the ratio. For example, "25" becomes 0.25, so a
                                        // ratio of 0.2 falls below it. A setting that does not
                                        // parse becomes 0.
                                        double.TryParse(dic_Month2MonthSettingData[strMonth].strCalldUp, out dbInput1);
                                        dbInput1 = dbInput1 / 100;

                                        double dbInput2;
                                        double.TryParse(dic_Month2MonthSettingData[strMonth].strCalldDown, out dbInput2);
                                        dbInput2 = dbInput2 / 100;

                                        // A ratio above the upper bound is green, below the lower
                                        // bound red, and otherwise neutral.
                                        if (db1_1 > dbInput1)
                                        {
                                            collection[i].SGBCallBackGround = BackGreensolidColorBrush;
                                            collection[i].SGBCallForeGround = ForeWhitesolidColorBrush;
                                        }
                                        else if (db1_1 < dbInput2)
                                        {
                                            collection[i].SGBCallBackGround = BackRedsolidColorBrush;
                                            collection[i].SGBCallForeGround = ForeWhitesolidColorBrush;
                                        }
                                        else
                                        {
                                            collection[i].SGBCallBackGround = BackTrensolidColorBrush;
                                            collection[i].SGBCallForeGround = ForeNormalsolidColorBrush;
                                        }
                                    }

                                }

                                // A missing CallD or IV displays "-" and plots NaN. The neutral
                                // colours set here override any colour chosen above.
                                if (quote.CallD != long.MinValue && nVolatility != long.MinValue)
                                {
                                    if (nVolatility != 0 && quote.CallD != long.MinValue)
                                    {
                                        // For example, a ratio of 0.2 and CallD 430000000 display
                                        // as "20.00% (4.30)".
                                        collection[i].strCalld = (dec1 * 100).ToString("F2") + "% (" +
                                                                 (quote.CallD / 100000000M).ToString("F2") + ")";
                                        collection[i].decCalld = quote.CallD;
                                    }
                                    else
                                    {
                                        // This branch is reached when IV is zero. The text shows
                                        // the raw scaled CallD in brackets and the point plots as
                                        // NaN.
                                        collection[i].strCalld = "- (" + quote.CallD + ")";
                                        collection[i].decCalld = quote.CallD;
                                        db1_1 = Double.NaN;
                                        collection[i].SGBCallBackGround = BackTrensolidColorBrush;
                                        collection[i].SGBCallForeGround = ForeNormalsolidColorBrush;
                                    }

                                }
                                else
                                {
                                    db1_1 = Double.NaN;

                                    collection[i].strCalld = "-";
                                    collection[i].decCalld = quote.CallD;
                                    collection[i].SGBCallBackGround = BackTrensolidColorBrush;
                                    collection[i].SGBCallForeGround = ForeNormalsolidColorBrush;
                                }


                                // The put colours do not check for a zero or missing IV first. In
                                // that case db2 is still 0 here. The branches below overwrite it
                                // with the neutral colours.
                                if (dic_Month2MonthSettingData.ContainsKey(strMonth))
                                {
                                    double dbInput1;
                                    double.TryParse(dic_Month2MonthSettingData[strMonth].strPutdUp, out dbInput1);
                                    dbInput1 = dbInput1 / 100;

                                    double dbInput2;
                                    double.TryParse(dic_Month2MonthSettingData[strMonth].strPutdDown, out dbInput2);
                                    dbInput2 = dbInput2 / 100;

                                    if (db2 > dbInput1)
                                    {
                                        collection[i].SGBPutBackGround = BackGreensolidColorBrush;
                                        collection[i].SGBPutForeGround = ForeWhitesolidColorBrush;
                                    }
                                    else if (db2 < dbInput2)
                                    {
                                        collection[i].SGBPutBackGround = BackRedsolidColorBrush;
                                        collection[i].SGBPutForeGround = ForeWhitesolidColorBrush;
                                    }
                                    else
                                    {
                                        collection[i].SGBPutBackGround = BackTrensolidColorBrush;
                                        collection[i].SGBPutForeGround = ForeNormalsolidColorBrush;
                                    }
                                }

                                // The put text follows the same rules as the call text, using PutD
                                // and db2.
                                if (quote.PutD != long.MinValue && nVolatility != long.MinValue)
                                {
                                    if (nVolatility != 0 && quote.PutD != long.MinValue)
                                    {
                                        collection[i].strPutd = (dec2 * 100).ToString("F2") + "% (" +
                                                                 (quote.PutD / 100000000M).ToString("F2") + ")";
                                        collection[i].decPutd = quote.PutD;
                                    }
                                    else
                                    {
                                        collection[i].strPutd = "- (" + quote.PutD + ")";
                                        collection[i].decPutd = quote.PutD;
                                        db2 = Double.NaN;
                                        collection[i].SGBPutBackGround = BackTrensolidColorBrush;
                                        collection[i].SGBPutForeGround = ForeNormalsolidColorBrush;
                                    }
                                }
                                else
                                {
                                    db2 = Double.NaN;

                                    collection[i].strPutd = "-";
                                    collection[i].decPutd = quote.PutD;
                                    collection[i].SGBPutBackGround = BackTrensolidColorBrush;
                                    collection[i].SGBPutForeGround = ForeNormalsolidColorBrush;
                                }

                                // The grid cells are already updated at this point. A failed
                                // conversion of trading day and hours skips only the chart steps
                                // below and logs a warning.
                                if (!GetLocalTime(quote.TradingDay, quote.TradingHours, out localTime))
                                {
                                    Func.SystemLogger(LogStatus.WARNING, this, string.Format("Symbol:{0}, TradeDay:{1}, TradingHours:{2}", quote.Symbol, quote.TradingDay, quote.TradingHours));
                                    return;
                                }

                                // Chart points are stamped one minute after the converted trading
                                // time.
                                localTime2 = localTime.AddMinutes(1);

                                // The primary chart month draws Calld, Putd and MonthIV. The
                                // second chart month draws only Month2IV. Any other month updates
                                // the grid only.
                                if (m_strMonth == strMonth)
                                {
                                    // The Y-axis IV reference uses the previous-day IV divided by
                                    // 1e8. It is skipped when that IV's text is "-".
                                    if (quote.PreImpVolString != "-")
                                    {
                                        this.chartGrid.SetYIV((double)((decimal)quote.PreImpVol / 100000000M));
                                    }
                                    // When the flag is set, minutes missing between the stored
                                    // timestamp and this point are filled with the last call
                                    // ratio, and then the point is drawn. When the flag is clear,
                                    // the point goes into list_Calld and nothing is drawn.
                                    if (underLyingIV.bUnderLyingCall)
                                    {
                                        if (!IsSameTime(localTime2, underLyingIV.UnderLyingIVdateTime))
                                        {
                                            this.IsReplenishTime(localTime2, underLyingIV.UnderLyingIVdateTime, "Calld", 0, underLyingIV.dbUnderLyingCall);
                                        }

                                        DoDraw("Calld", localTime2, 0, db1_1, (double)(quote.CallD / 100000000M));
                                        
                                        // The value is kept for the next gap fill. It can be NaN,
                                        // which is then what fills the gap.
                                        underLyingIV.dbUnderLyingCall = db1_1;
                                    }
                                    else
                                    {
                                        DataType dt = new DataType();

                                        dt.DatetimeValue = localTime2;
                                        dt.DoubleValue = db1_1;
                                        dt.DoubleValue1 = (double)(quote.CallD / 100000000M);
                                        // A queued point holds the ratio in DoubleValue and the
                                        // unscaled CallD in DoubleValue1, the same pair that
                                        // DoDraw receives.
                                        this.list_Calld.Add(dt);
                                    }

                                    if (underLyingIV.bUnderLyingPut)
                                    {
                                        // The put series fills its gaps against the same shared
                                        // underLyingIV timestamp as the call and IV series.
                                        if (!IsSameTime(localTime2, underLyingIV.UnderLyingIVdateTime))
                                        {
                                            this.IsReplenishTime(localTime2, underLyingIV.UnderLyingIVdateTime, "Putd", 0, underLyingIV.dbUnderLyingPut);
                                        }
                                        DoDraw("Putd", localTime2, 0, db2, (double)(quote.PutD / 100000000M));
                                        underLyingIV.dbUnderLyingPut = db2;
                                    }
                                    else
                                    {
                                        DataType dt = new DataType();

                                        dt.DatetimeValue = localTime2;
                                        dt.DoubleValue = db2;
                                        dt.DoubleValue1 = (double)(quote.PutD / 100000000M);
                                        // Put points wait in list_Putd while bUnderLyingPut is
                                        // clear.
                                        this.list_Putd.Add(dt);
                                    }

                                    // UpdateIVHighLow receives each IV value before it is drawn,
                                    // including NaN when IV is missing.
                                    if (underLyingIV.bUnderLyingIV)
                                    {
                                        if (!IsSameTime(localTime2, underLyingIV.UnderLyingIVdateTime))
                                        {
                                            this.IsReplenishTime(localTime2, underLyingIV.UnderLyingIVdateTime, "MonthIV", 0, underLyingIV.dbUnderLyingIV);
                                        }
                                        UpdateIVHighLow(localTime2, db1);
                                        DoDraw("MonthIV", localTime2, 0, db1, 0);
                                        underLyingIV.dbUnderLyingIV = db1;
                                    }
                                    else
                                    {
                                        DataType dt = new DataType();

                                        dt.DatetimeValue = localTime2;
                                        dt.DoubleValue = db1;
                                        // While bUnderLyingIV is clear, IV points are queued and
                                        // the shared timestamp does not move.
                                        this.list_UnderLyingIV.Add(dt);
                                    }
                                    if (underLyingIV.bUnderLyingIV)
                                    {
                                        // The shared timestamp is moved here, after the IV block
                                        // above. Call, put and IV fill gaps against the timestamp
                                        // left by the previous quote.
                                        underLyingIV.UnderLyingIVdateTime = localTime2;
                                    }

                                }
                                else if (m_strMonth2 == strMonth)
                                {
                                    // The second month keeps its own timestamp and last value in
                                    // underLying2IV, both refreshed right after each draw.
                                    if (underLying2IV.bUnderLyingIV)
                                    {
                                        if (!IsSameTime(localTime2, underLying2IV.UnderLyingIVdateTime))
                                        {
                                            this.IsReplenishTime(localTime2, underLying2IV.UnderLyingIVdateTime, "Month2IV", 0, underLying2IV.dbUnderLyingIV);
                                        }
                                        DoDraw("Month2IV", localTime2, 0, db1, 0);

                                        underLying2IV.UnderLyingIVdateTime = localTime2;
                                        underLying2IV.dbUnderLyingIV = db1;
                                    }
                                    else
                                    {
                                        DataType dt = new DataType();

                                        dt.DatetimeValue = localTime2;
                                        dt.DoubleValue = db1;
                                        this.list_UnderLying2IV.Add(dt);
                                    }
                                }

                                break;
                            }
                        }

                        #endregion 單邊
                    }
                    else
                    {
                        #region 價差

                        // Here the time conversion comes before any grid change, so a failed
                        // conversion leaves the spread row untouched.
                        if (!GetLocalTime(quote.TradingDay, quote.TradingHours, out localTime))
                        {
                            Func.SystemLogger(LogStatus.WARNING, this, string.Format("Symbol:{0}, TradeDay:{1}, TradingHours:{2}", quote.Symbol, quote.TradingDay, quote.TradingHours));
                            return;
                        }

                        localTime2 = localTime.AddMinutes(1);

                        ObservableCollection<CrossMonthData> collection2 = this.xMonthAnalysisGrid.Collection_CrossMonthData;

                        for (int j = 0; j < collection2.Count; j++)
                        {
                            // A row with front month A and behind month B matches when strMonth
                            // equals "AB".
                            if ((collection2[j].strForntMonth + collection2[j].strBehindMonth) == strMonth)
                            {
                                double nIV;

                                long nVolatility = quote.Volatility;
                                // A missing spread IV stops processing and leaves both the row and
                                // the chart unchanged.
                                if (nVolatility == long.MinValue)
                                    break;

                                nIV = Double.NaN;
                                collection2[j].StrIV = (nVolatility / 100000000M).ToString("F2") + "%";
                                // decIV is stored already divided by 1e8 here. For example,
                                // 150000000 becomes 1.5 and displays as "1.50%".
                                collection2[j].decIV = nVolatility / 100000000M;

                                double.TryParse(collection2[j].decIV.ToString(), out nIV);

                                double up;
                                double down;
                                // Spread thresholds are compared in percent units without dividing
                                // by 100. For example, strIVUp "2" with nIV 2.5 takes the red
                                // branch. Settings that do not parse become 0.
                                if (dic_Month2CrossMonthSettingData.ContainsKey(strMonth))
                                {
                                    double.TryParse(dic_Month2CrossMonthSettingData[strMonth].strIVUp, out up);
                                    double.TryParse(dic_Month2CrossMonthSettingData[strMonth].strIVDown, out down);

                                    // Spread IV above the upper bound is red and below the lower
                                    // bound is green, the reverse of the skew cells. The branches
                                    // build opposite buy and sell texts.
                                    if (nIV > up)
                                    {
                                        collection2[j].SGBIVBackGround = BackRedsolidColorBrush;
                                        collection2[j].SGBIVForeGround = ForeWhitesolidColorBrush;

                                        collection2[j].SGBStrategyBackGround = BackRedsolidColorBrush;
                                        collection2[j].SGBStrategyForeGround = ForeWhitesolidColorBrush;
                                        // The red strategy text is strBuy with the front month,
                                        // then strSell with the behind month. The green branch
                                        // swaps the two months.
                                        collection2[j].strStrategy = strBuy + collection2[j].strForntMonth + "，" + strSell + collection2[j].strBehindMonth;
                                    }
                                    else if (nIV < down)
                                    {
                                        collection2[j].SGBIVBackGround = BackGreensolidColorBrush;
                                        collection2[j].SGBIVForeGround = ForeWhitesolidColorBrush;

                                        collection2[j].SGBStrategyBackGround = BackGreensolidColorBrush;
                                        collection2[j].SGBStrategyForeGround = ForeWhitesolidColorBrush;
                                        collection2[j].strStrategy = strBuy + collection2[j].strBehindMonth + "，" +
                                                                     strSell + collection2[j].strForntMonth;
                                    }
                                    else
                                    {
                                        collection2[j].SGBIVBackGround = BackTrensolidColorBrush;
                                        collection2[j].SGBIVForeGround = ForeNormalsolidColorBrush;

                                        collection2[j].SGBStrategyBackGround = BackTrensolidColorBrush;
                                        // In the neutral case the strategy cell keeps a white
                                        // foreground, while the IV cell uses the normal
                                        // foreground.
                                        collection2[j].SGBStrategyForeGround = ForeWhitesolidColorBrush;
                                        collection2[j].strStrategy = "-";
                                    }
                                }

                                // The spread is charted only when strMonth equals the first chart
                                // month followed by the second, in that order.
                                if ((m_strMonth + m_strMonth2) == strMonth)
                                {
                                    if (underLyingCrossIV.bUnderLyingIV)
                                    {
                                        if (!IsSameTime(localTime2, underLyingCrossIV.UnderLyingIVdateTime))
                                        {
                                            // Gap filling follows the single-month pattern, using
                                            // the spread's own timestamp and last value.
                                            this.IsReplenishTime(localTime2, underLyingCrossIV.UnderLyingIVdateTime, "CrossIV", 0, underLyingCrossIV.dbUnderLyingIV);
                                        }
                                        DoDraw("CrossIV", localTime2, 0, nIV, 0);
                                        underLyingCrossIV.dbUnderLyingIV = nIV;
                                        underLyingCrossIV.UnderLyingIVdateTime = localTime2;
                                    }
                                    else
                                    {
                                        // Until bUnderLyingIV is set on underLyingCrossIV, spread
                                        // points are queued in list_IV.
                                        DataType dt = new DataType();

                                        dt.DatetimeValue = localTime2;
                                        dt.DoubleValue = nIV;
                                        this.list_IV.Add(dt);
                                    }
                                }
                                break;
                            }
                        }

                        #endregion 價差
                    }
                }
            }
       }

        /// <summary>
        /// Copies the stored previous and current IV of strSymbol into the target-grid rows that
        /// refer to it. The loop does not stop at a match, so every matching row is updated. An
        /// unknown symbol changes nothing.
        /// </summary>
        private void UpdateTargetData(string strSymbol)
        {
            if (Global.g_mapGreeksInfo.ContainsKey(strSymbol))
            {
                GreeksInfo gs = Global.g_mapGreeksInfo[strSymbol];

                foreach (TargetData item in simpleQuoteGrid.Collection_TargerData)
                {
                    string underlyingSymbol;

                    // A row holding a ".HOT" symbol is resolved to the HotMonth from TCoreAPI
                    // instrument info before it is compared.
                    if (item.strSymbol.Contains(".HOT"))
                    {
                        underlyingSymbol = TCoreAPI.Util.GetInstrumentInfo(item.strSymbol).HotMonth;
                    }
                    else
                        underlyingSymbol = item.strSymbol;


                    // A row matches when its resolved symbol equals strSymbol. It also matches
                    // when strSymbol is m_strHotUnderlyingSymbol_F and the row resolves to
                    // m_strUnderlyingSymbol.
                    if ((m_strHotUnderlyingSymbol_F == strSymbol && underlyingSymbol == m_strUnderlyingSymbol) || underlyingSymbol == strSymbol)
                    {
                        item.decPreIV = gs.PreImpVol;
                        item.decIV = gs.Volatility;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only symbols whose third dot-separated part is "VolatilityTrend". For example,
        /// "X.Y.VolatilityTrend" passes and "X.Y" returns early. It then writes RTHV1String into
        /// the HV20 column of the first row whose symbol equals TargetSymbol.
        /// </summary>
        private void QuoteService_OnUserDefineData(string symbol, UserDefineData quoteData)
        {
            try
            {
                string[] arrayStr = symbol.Split('.');

                if (arrayStr.Length < 3 || arrayStr[2] != "VolatilityTrend")
                {
                    return;
                }

                foreach (TargetData item in simpleQuoteGrid.Collection_TargerData)
                {
                    if (item.strSymbol == quoteData.TargetSymbol)
                    {
                        item.strHV20 = quoteData.RTHV1String;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as one from splitting a null symbol, are logged at error level
                // and do not propagate out of the callback.
                Func.SystemLogger(LogStatus.ERROR, this, string.Format("QuoteService_OnUserDefineData() {0}", e));
            }
        }

        #region On Sub Event
        /// <summary>
        /// OnSubSecurityClear事件
        /// </summary>
        private void QuoteAPI_OnSubSecurityClear(string symbol)
        {
            WriteLog("QuoteAPI_OnSubSecurityClear(" + symbol + ")", false);

            // When m_strUnderlying contains the cleared symbol, the reset-scale click handler is
            // reused with a null sender and null arguments.
            if (this.m_strUnderlying.Contains(symbol))
            {
                ResetScale_MouseLeftButtonUp(null, null);
            }
        }
        #endregion On Sub Event

    }
}
