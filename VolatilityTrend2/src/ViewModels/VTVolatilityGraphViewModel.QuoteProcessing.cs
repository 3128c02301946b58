/*
 * Routes live market data into a set of chart view models and keeps their shared visible index
 * range in step. Quote callbacks copy each quote and push it onto one of two blocking queues
 * chosen by parsed symbol type. CreateTasks starts one consumer per queue once a start condition
 * holds, and DisposeTasks cancels them and closes the queues. Greeks records are parsed field by
 * field into doubles, NaN when absent, and handed to every chart. Interval changes, fixed-day
 * presets and mouse or scroll events recompute VisibleRange, set the loading and lock flags, and
 * call ProcessInsufficientData.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using SciChart.Data.Model;
using VolatilityTrend2.Charts;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Utilities;

namespace VolatilityTrend2.ViewModels
{
    // View 與 ViewModel 之間的橋接。負責處理繫結、推送資料及控制項際互動、屬效通知
    public partial class VTVolatilityGraphViewModel : BindableBase, IDisposable, IMainViewModelProperty
    {
        #region Event Handlers

        private void ProcessGreeksData(GreeksData greeksData)
        {
            // Runs before the symbol and time checks and outside the try block, so it sees every
            // record, including ones rejected below, and an exception it throws is not caught
            // here.
            ProcessPercentileGreeksData(greeksData);
            try
            {
                string symbol = greeksData.Symbol;
                // IVChart's symbol list alone gates all the charts fed below, so a symbol IVChart
                // rejects reaches none of them.
                if (!IVChart.CheckAcceptSymbol(symbol))
                {
                    return;
                }

                // A record whose trading day and hours cannot be turned into a local time is
                // logged and dropped.
                if (!GlobalFunction.GetLocalTime(greeksData.TradingDay, greeksData.TradingHours, out DateTime dateTime))
                {
                    WriteLog(
                        $"time error!! Symbol:{symbol}, TradingDay:{greeksData.TradingDay}, TradingHours:{greeksData.TradingHours}");
                    return;
                }

                // The normalized time replaces dateTime in place; a false result drops the record
                // without logging here.
                if (!TryFromatRealTime(symbol, dateTime, out dateTime))
                {
                    return;
                }

                if (VolatilityTrend2Module.m_bIsDebugMode)
                {
                    WriteLog(
                        $"Symbol:{symbol}, Date:{greeksData.TradingDay}, Time:{greeksData.TradingHours}, Volatility:{greeksData.Volatility}, CallD:{greeksData.CallD}, PutD:{greeksData.PutD}, " +
                        $"VolatilityString:{greeksData.VolatilityString}, CSkewString:{greeksData.CSkewString}, PSkewString:{greeksData.PSkewString}, " +
                        $"RCTRString:{greeksData.RCTRString}, RPTRString:{greeksData.RPTRString}, FIVString:{greeksData.FIVString}, " +
                        $"D25CStraddleString:{greeksData.D25CStraddleString}, D25PStraddleString:{greeksData.D25PStraddleString}, D25CTVString:{greeksData.D25CTVString}, D25PTVString:{greeksData.D25PTVString}, " +
                        $"Straddle:{greeksData.StraddleDollarString}, ATV:{greeksData.ATVDollarString}");
                }

                // Every metric starts as NaN, so a field that cannot be read is still passed to
                // its chart as NaN rather than being skipped.
                double volatility = double.NaN;
                double cSkew = double.NaN;
                double pSkew = double.NaN;
                double callTailRisk = double.NaN;
                double putTailRisk = double.NaN;
                double forwardImpliedVolatility = double.NaN;
                double straddle25DC = double.NaN;
                double straddle25DP = double.NaN;
                double tv25DC = double.NaN;
                double tv25DP = double.NaN;
                double cIV25D = double.NaN;
                double pIV25D = double.NaN;
                double atmStraddleDollar = double.NaN;
                double atvDollar = double.NaN;

                // Each field follows the same pattern. If it parses, using the current culture's
                // number format, the value is taken. A "-" means no value and leaves NaN silently.
                // Any other text leaves NaN and is logged next to the numeric property for
                // comparison.
                if (double.TryParse(greeksData.VolatilityString, out double dParse))
                {
                    volatility = dParse;
                }
                else if (greeksData.VolatilityString != "-")
                {
                    WriteLog($"VolatilityString:{greeksData.VolatilityString}, Volatility:{greeksData.Volatility}");
                }

                if (double.TryParse(greeksData.CSkewString, out dParse))
                {
                    cSkew = dParse;
                }
                else if (greeksData.CSkewString != "-")
                {
                    WriteLog($"CSkewString:{greeksData.CSkewString}, CSkew:{greeksData.CSkew}");
                }

                if (double.TryParse(greeksData.PSkewString, out dParse))
                {
                    pSkew = dParse;
                }
                else if (greeksData.PSkewString != "-")
                {
                    WriteLog($"PSkewString:{greeksData.PSkewString}, PSkew:{greeksData.PSkew}");
                }

                if (double.TryParse(greeksData.RCTRString, out dParse))
                {
                    callTailRisk = dParse;
                }
                else if (greeksData.RCTRString != "-")
                {
                    WriteLog($"RCTRString:{greeksData.RCTRString}, RCTR:{greeksData.RCTR}");
                }

                if (double.TryParse(greeksData.RPTRString, out dParse))
                {
                    putTailRisk = dParse;
                }
                else if (greeksData.RPTRString != "-")
                {
                    WriteLog($"RPTRString:{greeksData.RPTRString}, RPTR:{greeksData.RPTR}");
                }

                if (double.TryParse(greeksData.FIVString, out dParse))
                {
                    forwardImpliedVolatility = dParse;
                }
                else if (greeksData.FIVString != "-")
                {
                    WriteLog($"FIVString:{greeksData.FIVString}, FIV:{greeksData.FIV}");
                }

                if (double.TryParse(greeksData.D25CStraddleString, out dParse))
                {
                    straddle25DC = dParse;
                }
                else if (greeksData.D25CStraddleString != "-")
                {
                    WriteLog($"D25CStraddleString:{greeksData.D25CStraddleString}, D25CStraddle:{greeksData.D25CStraddle}");
                }

                if (double.TryParse(greeksData.D25PStraddleString, out dParse))
                {
                    straddle25DP = dParse;
                }
                else if (greeksData.D25PStraddleString != "-")
                {
                    WriteLog($"D25PStraddleString:{greeksData.D25PStraddleString}, D25PStraddle:{greeksData.D25PStraddle}");
                }

                if (double.TryParse(greeksData.D25CTVString, out dParse))
                {
                    tv25DC = dParse;
                }
                else if (greeksData.D25CTVString != "-")
                {
                    WriteLog($"D25CTVString:{greeksData.D25CTVString}, D25CTV:{greeksData.D25CTV}");
                }

                if (double.TryParse(greeksData.D25PTVString, out dParse))
                {
                    tv25DP = dParse;
                }
                else if (greeksData.D25PTVString != "-")
                {
                    WriteLog($"D25PTVString:{greeksData.D25PTVString}, D25PTV:{greeksData.D25PTV}");
                }

                if (double.TryParse(greeksData.CIV25DString, out dParse))
                {
                    cIV25D = dParse;
                }
                else if (greeksData.CIV25DString != "-")
                {
                    WriteLog($"CIV25DString:{greeksData.CIV25DString}, CIV25D:{greeksData.CIV25D}");
                }

                if (double.TryParse(greeksData.PIV25DString, out dParse))
                {
                    pIV25D = dParse;
                }
                else if (greeksData.PIV25DString != "-")
                {
                    WriteLog($"PIV25DString:{greeksData.PIV25DString}, PIV25D:{greeksData.PIV25D}");
                }

                if (double.TryParse(greeksData.D25PTVString, out dParse))
                {
                    tv25DP = dParse;
                }
                else if (greeksData.D25PTVString != "-")
                {
                    WriteLog($"D25PTVString:{greeksData.D25PTVString}, D25PTV:{greeksData.D25PTV}");
                }

                // Dollar
                if (m_objIGobalSetting.ATMStraddleDisplayType == 0)
                {
                    if (double.TryParse(greeksData.StraddleDollarString, out dParse))
                    {
                        atmStraddleDollar = dParse;
                    }
                    else if (greeksData.StraddleDollarString != "-")
                    {
                        WriteLog("StraddleDollarString:" + greeksData.StraddleDollarString);
                    }

                    if (double.TryParse(greeksData.ATVDollarString, out dParse))
                    {
                        atvDollar = dParse;
                    }
                    else if (greeksData.ATVDollarString != "-")
                    {
                        WriteLog("ATVDollarString:" + greeksData.ATVDollarString);
                    }
                }
                else if (m_objIGobalSetting.ATMStraddleDisplayType == 1)// Percentage
                {
                    // In this branch atmStraddleDollar and atvDollar hold the percentage-form
                    // values, despite their names.
                    if (double.TryParse(greeksData.StraddleString, out dParse))
                    {
                        atmStraddleDollar = dParse;
                    }
                    else if (greeksData.StraddleString != "-")
                    {
                        WriteLog("StraddleString:" + greeksData.StraddleString);
                    }

                    if (double.TryParse(greeksData.ATVString, out dParse))
                    {
                        atvDollar = dParse;
                    }
                    else if (greeksData.ATVString != "-")
                    {
                        WriteLog("ATVString:" + greeksData.ATVString);
                    }
                }

                // IVChart
                IVChart.AddRealtimeData(symbol, dateTime, volatility);

                // CPSkewChart
                CPSkewChart.AddRealtimeData(symbol, dateTime, cSkew, pSkew);

                // FIVChart
                FIVChart.AddRealtimeData(symbol, dateTime, forwardImpliedVolatility);

                // TailChart
                TailChart.AddRealtimeData(symbol, dateTime, callTailRisk, putTailRisk);

                // D25STDChart
                D25STDChart.AddRealtimeData(symbol, dateTime, straddle25DC, straddle25DP);

                // D25STDTVChart
                D25STDTVChart.AddRealtimeData(symbol, dateTime, tv25DC, tv25DP);

                // CPSkewDifferenceChart
                CPSkewDifferenceChart.AddRealtimeData(symbol, dateTime, pSkew - cSkew);
                // The two difference charts get opposite signs. With cSkew 5 and pSkew 3 the first
                // gets -2 and this one 2. If either skew is NaN, both get NaN.
                CPSkewDifferenceChart2.AddRealtimeData(symbol, dateTime, cSkew - pSkew);

                // ATMSTDChart
                ATMSTDChart.AddRealtimeData(symbol, dateTime, atmStraddleDollar);

                // ATMSTDTVChart
                ATMSTDTVChart.AddRealtimeData(symbol, dateTime, atvDollar);

                // CPIV25Chart
                CPIV25Chart.AddRealtimeData(symbol, dateTime, cIV25D, pIV25D);
            }
            catch (Exception ex)
            {
                // Any exception drops the rest of this record, and charts not yet updated miss
                // this point.
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Builds a new QuoteData that carries only Symbol, TradeDate, FilledTime and TradingPrice,
        /// and queues that object instead of the incoming one.
        /// </summary>
        private void OnQuoteData(string strSymbol, QuoteData objData)
        {
            try
            {
                QuoteData tempData = new QuoteData(objData.Symbol, SymbolType.Quote)
                {
                    Symbol = objData.Symbol,
                    TradeDate = objData.TradeDate,
                    FilledTime = objData.FilledTime,
                    TradingPrice = objData.TradingPrice,
                };

                // Types "S" and "F" go to the main quote queue and "SP" to the spread queue; every
                // other type is dropped. Once DisposeTasks has completed adding, Add throws
                // InvalidOperationException, which the catch below logs.
                switch (GlobalFunction.ParseTCoreSymbol(objData.Symbol).Type)
                {
                    case "S":
                    case "F":
                        m_quoteQueue.Add(tempData);
                        break;

                    case "SP":
                        m_spreadQuoteQueue.Add(tempData);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Blocks on the queue and handles quotes one at a time in arrival order on a single task.
        /// Cancellation stops the loop even if items remain. A completed, drained queue ends the
        /// loop normally.
        /// </summary>
        private void ProcessQuotes(CancellationToken cancellationToken)
        {
            try
            {
                foreach (QuoteData data in m_quoteQueue.GetConsumingEnumerable(cancellationToken))
                {
                    ProcessQuote(data);
                }
            }
            catch (OperationCanceledException)
            {
                WriteLog($"Processing was canceled.");
            }
        }
        /// <summary>
        /// Sends a quote to UnderlyingChart, CalculateUnderlyingChart or both, depending on which
        /// accepts the symbol. The time is normalized as in ProcessGreeksData.
        /// </summary>
        private void ProcessQuote(QuoteData quoteData)
        {
            try
            {
                string symbol = quoteData.Symbol;
                // The quote is dropped only when neither chart accepts the symbol.
                if (!UnderlyingChart.CheckAcceptSymbol(symbol) && !CalculateUnderlyingChart.CheckAcceptSymbol(symbol))
                {
                    return;
                }

                if (!GlobalFunction.GetLocalTime(quoteData.TradeDate, quoteData.FilledTime, out DateTime dateTime))
                {
                    WriteLog($"time error!! Symbol:{symbol}, TradeDate:{quoteData.TradeDate}, FilledTime:{quoteData.FilledTime}");
                    return;
                }

                if (!TryFromatRealTime(symbol, dateTime, out dateTime))
                {
                    return;
                }

                if (VolatilityTrend2Module.m_bIsDebugMode)
                {
                    WriteLog($"Symbol:{symbol}, Date:{quoteData.TradeDate}, Time:{quoteData.FilledTime}, TradingPrice:{quoteData.TradingPrice}");
                }

                double newPrice = double.NaN;
                // long.MinValue marks a quote without a price; the price stays NaN and is still
                // passed to the charts.
                if (quoteData.TradingPrice != long.MinValue)
                {
                    // TradingPrice is a fixed-point long scaled by 10^10, so dividing by the
                    // decimal GlobalDefine.TCORE_PRICE keeps full precision before the double cast; for
                    // example 1234500000000 becomes 123.45.
                    newPrice = (double)(quoteData.TradingPrice / GlobalDefine.TCORE_PRICE);
                }

                // Only the first sub-symbol of UnderlyingChart advances the next-bar time, so bar
                // timing follows that one symbol.
                if (UnderlyingChart.IsFirstSubSymbol(symbol))
                {
                    UpdateNextBarTime(dateTime, false);
                }

                if (UnderlyingChart.CheckAcceptSymbol(symbol))
                {
                    // The series count is captured before the add so AutoMoveVisibleRange can
                    // shift the range by the number of bars this tick created.
                    int maxSeriesCountBak = UnderlyingChart.GetMaxSeriesCount();

                    // 去判斷是否和最後/區間一筆時間相同，一樣就繼續串回去，否則只要是新的一根 bar 就自動捲軸
                    bool isAppendedData = UnderlyingChart.IsAppendedData(symbol, dateTime);

                    // Both isAppendedData and ProcessNewDay are evaluated before AddRealtimeData,
                    // so they see the chart as it was without this tick.
                    bool isNewDay = ProcessNewDay(symbol, dateTime);

                    UnderlyingChart.AddRealtimeData(symbol, dateTime, newPrice);

                    int maxSeriesCount = UnderlyingChart.GetMaxSeriesCount();
                    // While m_bIsLoading is set, for example after a mouse-up or a time-amount
                    // change, new bars do not scroll the view.
                    if (isAppendedData && !m_bIsLoading)
                    {
                        AutoMoveVisibleRange(maxSeriesCountBak, maxSeriesCount);
                    }

                    if (isNewDay)
                    {
                        string displayName = UnderlyingChart.GetDisplayName(symbol);
                        // On a new day the point at the left edge of the visible range is logged,
                        // then FitChartTime refits the view.
                        int iFirstPoint = m_objModel.VisibleRange.Min;
                        if (UnderlyingChart.GetValueByIndex(iFirstPoint, displayName, out KeyValuePair<DateTime, double> lineData))
                        {
                            WriteLog($"StartIndex:{iFirstPoint}, Time:{lineData.Key}, Value:{lineData.Value}");
                        }

                        FitChartTime();
                    }
                }

                // This check is independent of the one above, so a symbol accepted by both charts
                // updates both.
                if (CalculateUnderlyingChart.CheckAcceptSymbol(symbol))
                {
                    CalculateUnderlyingChart.AddRealtimeData(symbol, dateTime, newPrice);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        private void ProcessSpreadQuotes(CancellationToken cancellationToken)
        {
            try
            {
                // Same consumption pattern as ProcessQuotes, but for the spread queue and on its
                // own task.
                foreach (QuoteData data in m_spreadQuoteQueue.GetConsumingEnumerable(cancellationToken))
                {
                    ProcessSpreadQuote(data);
                }
            }
            catch (OperationCanceledException)
            {
                WriteLog($"Processing was canceled.");
            }
        }
        /// <summary>
        /// Picks the spread chart that accepts the symbol. CC_Chart is checked second, so it wins
        /// when both accept. Quotes neither accepts are dropped before any time conversion.
        /// </summary>
        private void ProcessSpreadQuote(QuoteData quoteData)
        {
            try
            {
                string symbol = quoteData.Symbol;
                double lastPrice = double.NaN;

                TechnicalChartViewModel chart = null;
                if (SpreadChart.CheckAcceptSymbol(symbol))
                {
                    chart = SpreadChart;
                }

                if (CC_Chart.CheckAcceptSymbol(symbol))
                {
                    chart = CC_Chart;
                }

                if (chart == null)
                {
                    return;
                }

                if (!GlobalFunction.GetLocalTime(quoteData.TradeDate, quoteData.FilledTime, out DateTime dateTime))
                {
                    WriteLog($"time error!! Symbol:{symbol}, TradeDate:{quoteData.TradeDate}, FilledTime:{quoteData.FilledTime}");
                    return;
                }

                if (!TryFromatRealTime(symbol, dateTime, out dateTime))
                {
                    return;
                }

                if (VolatilityTrend2Module.m_bIsDebugMode)
                {
                    WriteLog($"Symbol:{symbol}, Date:{quoteData.TradeDate}, Time:{quoteData.FilledTime}, TradingPrice:{quoteData.TradingPrice}");
                }

                if (quoteData.TradingPrice != long.MinValue)
                {
                    // Same fixed-point conversion as in ProcessQuote; long.MinValue leaves
                    // lastPrice NaN.
                    lastPrice = (double)(quoteData.TradingPrice / GlobalDefine.TCORE_PRICE);
                }

                // Casts back to the concrete chart type before calling AddRealtimeData.
                switch (chart)
                {
                    case SpreadChart spreadChart:
                        spreadChart.AddRealtimeData(symbol, dateTime, lastPrice);
                        break;

                    case CC_Chart ccChart:
                        ccChart.AddRealtimeData(symbol, dateTime, lastPrice);
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Reports whether the underlying series has grown to a full template of bars, and if so
        /// how many bars make up one day to remove. The check runs only when IsAppendedData is true
        /// for this time; otherwise, for a rejected symbol, or on any exception, it returns false
        /// with a count of 0.
        /// </summary>
        private bool CheckIsNewDay(string strSymbol, DateTime daTime, out int oneDayDataCount)
        {
            try
            {
                if (!UnderlyingChart.CheckAcceptSymbol(strSymbol))
                {
                    oneDayDataCount = 0;
                    return false;
                }

                // 區間數
                int iCount = UnderlyingChart.GetSeriesCount(strSymbol);

                // 確認是新一天
                if (UnderlyingChart.IsAppendedData(strSymbol, daTime))
                {
                    int iOneDayCount;
                    int expectedCount;
                    if (IntervalType == IntervalType.Minute)
                    {
                        // For minutes the template count is divided by the interval, with 0
                        // treated as 1. For example, 9000 template entries at interval 5 give 1800
                        // expected bars and 1800 / 30 = 60 per day.
                        int iInterval = Interval == 0 ? 1 : Interval;
                        expectedCount = m_blankData[$"{IntervalType}"].Count / iInterval;
                        iOneDayCount = expectedCount / 30;
                    }
                    else
                    {
                        // For other interval types the template is keyed by
                        // "Interval-IntervalType" and already holds bars at that size; one day is
                        // a fifth of it. A missing key throws and is caught, returning false.
                        expectedCount = m_blankData[$"{Interval}-{IntervalType}"].Count;
                        iOneDayCount = expectedCount / 5;
                    }

                    // 差太遠
                    if (iCount >= expectedCount)
                    {
                        WriteLog($"SeriesCount:{iCount}, ExpectedCount:{expectedCount}, RemoveCount:{iOneDayCount}");

                        oneDayDataCount = iOneDayCount;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            oneDayDataCount = 0;
            return false;
        }
        /// <summary>
        /// Removes the same number of leading bars from every chart, then shifts the visible range
        /// left by that number so the same bars stay in view. For example, Min 100 and Max 200 with
        /// 60 removed become 40 and 140.
        /// </summary>
        private void RemoveDataByCount(int iRemoveCount)
        {
            foreach (TechnicalChartViewModel objChart in _chartList)
            {
                objChart.RemoveDataByCount(iRemoveCount);
            }

            int iVisibleRangeMin = m_objModel.VisibleRange.Min - iRemoveCount;
            int iVisibleRangeMax = m_objModel.VisibleRange.Max - iRemoveCount;
            WriteLog($"Min:{m_objModel.VisibleRange.Min}, Max:{m_objModel.VisibleRange.Max}, RemoveCount:{iRemoveCount}");
            UpdateVisibleRange(iVisibleRangeMin, iVisibleRangeMax);
            WriteLog($"Min:{m_objModel.VisibleRange.Min}, Max:{m_objModel.VisibleRange.Max}");
        }

        #endregion

        #region Others

        /// <summary>
        /// The queues are created synchronously, so OnQuoteData can enqueue at once. The consumers
        /// start only after the spin-wait sees m_bHadShowLastPoint true and IsLockScreen false, and
        /// items pile up in the queues until then. Each queue gets its own task, so the three
        /// streams run concurrently but each stays in order.
        /// </summary>
        private void CreateTasks()
        {
            WriteLog($"");

            m_spreadQuoteQueue = new BlockingCollection<QuoteData>();
            m_quoteQueue = new BlockingCollection<QuoteData>();
            m_greeksQueue = new BlockingCollection<GreeksData>();
            Task.Run(() =>
            {
                SpinWait.SpinUntil(() => m_bHadShowLastPoint && !IsLockScreen);

                WriteLog($"Start processing data.");

                // The token sources are created inside the background task. A DisposeTasks call
                // before the wait ends finds them null and only completes the queues, and
                // consumers started later then drain what is left and exit.
                spreadQuoteTokenSource = new CancellationTokenSource();
                Task.Run(() =>
                {
                    ProcessSpreadQuotes(spreadQuoteTokenSource.Token);
                });

                quoteTokenSource = new CancellationTokenSource();
                Task.Run(() =>
                {
                    ProcessQuotes(quoteTokenSource.Token);
                });

                greeksTokenSource = new CancellationTokenSource();
                Task.Run(() =>
                {
                    ProcessGreeks(greeksTokenSource.Token);
                });
            });
        }
        /// <summary>
        /// Cancelling first makes each consumer's GetConsumingEnumerable throw
        /// OperationCanceledException and stop. Completing adding afterwards makes later enqueues
        /// fail. The null-conditional calls allow this to run before CreateTasks or before the
        /// consumers have started.
        /// </summary>
        private void DisposeTasks()
        {
            // 取消 Processing()
            spreadQuoteTokenSource?.Cancel();
            quoteTokenSource?.Cancel();
            greeksTokenSource?.Cancel();

            // Signal that no more items will be added to the collection
            m_spreadQuoteQueue?.CompleteAdding();
            m_quoteQueue?.CompleteAdding();
            m_greeksQueue?.CompleteAdding();
        }

        /// <summary>
        /// 如果有新增資料，要讓顯示範圍隨新資料往前延伸
        /// </summary>
        private void AutoMoveVisibleRange(int maxSeriesCountBak, int maxSeriesCount)
        {
            // Does nothing when no bars were added or when IsShowGoToLastPoint is set. With fewer
            // bars than m_iMinVisibleRange, the range resets to 0..m_iMinVisibleRange. In
            // fixed-day, time-amount or pinned mode only Max grows, so Min 100 and Max 200 with 1
            // new bar give 100..201. Otherwise the whole window slides to 101..201.
            int addsCount = maxSeriesCount - maxSeriesCountBak;
            if (addsCount <= 0 || IsShowGoToLastPoint)
            {
                return;
            }

            int iMin, iMax;
            if (maxSeriesCount < m_iMinVisibleRange)
            {
                // 資料量不夠的時候跳回顯示區間的最小值
                iMin = 0;
                iMax = m_iMinVisibleRange;
            }
            else if (IsFixedDays || TimeAmount != TimeAmount.None || m_bIsPinVisibleMin)
            {
                // 如果「設定幾天固定幾天顯示」、「釘選開/關」或功能選項是特定區間，就當新點插入到最後時統一往後移
                iMin = m_objModel.VisibleRange.Min;
                iMax = m_objModel.VisibleRange.Max + addsCount;
            }
            else
            {
                iMin = m_objModel.VisibleRange.Min + addsCount;
                iMax = m_objModel.VisibleRange.Max + addsCount;
            }

            // The model's range is set directly rather than through UpdateVisibleRange, and the
            // change is raised for the bound VisibleRange property.
            m_objModel.VisibleRange = new IndexRange(iMin, iMax);
            RaisePropertyChanged(nameof(VisibleRange));
        }
        /// <summary>
        /// Toggles the chart of the given type and saves its visibility under its class name. If
        /// several charts share the type, the last one in _chartList is toggled. An unknown type
        /// still refreshes status and statistics.
        /// </summary>
        private void OnGraphVisibleChanged(Enums.Chart enumChart)
        {
            TechnicalChartViewModel objChart = null;
            foreach (TechnicalChartViewModel chart in _chartList)
            {
                if (chart.ChartType == enumChart)
                {
                    objChart = chart;
                }
            }

            if (objChart != null)
            {
                objChart.Visible = !objChart.Visible;
                SetChartVisibleUserSetting(objChart.GetType().Name, objChart.Visible);
            }

            UpdateChartStatus(null);
            // The statistics text joins the titles of the current TechnicalCharts with "+" and is
            // built later on the UI dispatcher, after UpdateChartStatus has run.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (TechnicalCharts.Count > 0)
                {
                    SendStatisticsData($"{string.Join("+", TechnicalCharts.Select(c => c.Title))}");
                }
            });

            if (objChart?.Visible == true)
            {
                FitChartTime();
            }
        }
        /// <summary>
        /// Applies a fixed-day preset. A value of 0 is ignored. The day count is cast directly to
        /// TimeAmount, so it must match a TimeAmount value. Interval is reset to 0 only after the
        /// range and data work is done.
        /// </summary>
        private void OnFixedDaysClick(int iDays)
        {
            WriteLog($"{iDays}");
            if (iDays == 0)
            {
                return;
            }

            // Intervals 0 and 1 both count as one-minute, so re-bucketing every chart is skipped
            // when a minute view at either value is already shown.
            bool isNeedChangeIntervalType = (Interval != 1 && Interval != 0) || IntervalType != IntervalType.Minute;

            bool isNeedChangeGraph = IntervalType != IntervalType.Minute;

            IsShowTimeAmountButtons = false;
            m_objModel.IntervalType = IntervalType.Minute;
            if (isNeedChangeGraph)
            {
                UpdatePercentileChartLine(IntervalType.Minute, 1);
            }

            if (isNeedChangeIntervalType)
            {
                UpdateCC_ChartLine(IntervalType.Minute, 1);
                foreach (TechnicalChartViewModel chart in _chartList)
                {
                    chart.SetDisplayInterval(1, IntervalType.Minute);
                }
            }

            FixedDays = iDays;
            LowerBoundVisibleMin = UnderlyingChart.GetStartIndexByDays((TimeAmount)FixedDays);
            m_objModel.TimeAmount = (TimeAmount)FixedDays;

            OnTimeAmount();

            ProcessInsufficientData(false);

            RaisePropertyChanged(nameof(TimeAmount));
            Interval = 0;
        }
        /// <summary>
        /// Re-buckets every chart to a new interval and maps the old visible range onto the new
        /// bars. It returns early until trading-time info has arrived. Old bar times and range
        /// indices are captured before re-bucketing because SetDisplayInterval replaces them.
        /// </summary>
        private void UpdateChartInterval(int iInterval, IntervalType enumIntervalType)
        {
            try
            {
                WriteLog($"Interval:{iInterval}, IntervalType:{enumIntervalType}");

                if (m_objIGobalSetting.QuoteType == QuoteTypeEnum.FiveDayDime)
                {
                    IsShowThirtyDay = enumIntervalType == IntervalType.Minute;
                }

                if (m_arrTradingTimeInfo.Count == 0)
                {
                    return; // 市場的報價場次設定尚未取得
                }

                int iStart = 0;
                int iEnd = 0;
                List<DateTime> maxTimeBak = UnderlyingChart.GetMaxLineTimes();
                int visibleIndex = VisibleRange.Min;
                int visibleIndexMax = VisibleRange.Max;

                // 更新區間數及形態
                foreach (TechnicalChartViewModel objChart in _chartList)
                {
                    // 可見圖表 先跑UI再跑其他會快一點，所以可見圖表要先跑	
                    if (objChart.Visible || objChart is UnderlyingChart)
                    {
                        objChart.SetDisplayInterval(iInterval, enumIntervalType);
                    }
                    else
                    {
                        Task.Run(() =>
                        {
                            objChart.SetDisplayInterval(iInterval, enumIntervalType);
                        });
                    }
                }

                #region Calculate VisibleRange

                List<DateTime> maxTime = UnderlyingChart.GetMaxLineTimes();
                // The charts are already re-bucketed at this point, so returning here leaves the
                // new data with the old index range.
                if (maxTimeBak == null)
                {
                    WriteLog($"Invaild MaxTimeBak");
                    return;
                }

                bool isFind = false;

                // 計算 Start
                if (visibleIndex < maxTimeBak.Count)
                {
                    int iLeft = 0;
                    int iRight = maxTime.Count - 1;
                    DateTime time = GlobalFunction.AdjustPeriodTime(maxTimeBak[visibleIndex], enumIntervalType, iInterval);
                    while (iLeft <= iRight)
                    {
                        int iMiddle = (iLeft + iRight) / 2;
                        if (maxTime[iMiddle] >= time)
                        {
                            iStart = iMiddle;
                            iRight = iMiddle - 1;
                            if (maxTime[iMiddle] == time)
                            {
                                isFind = true;
                                break;
                            }
                        }
                        else if (maxTime[iMiddle] < time)
                        {
                            iLeft = iMiddle + 1;
                        }
                    }
                }

                // 計算 iEnd
                if (visibleIndexMax >= 0 && visibleIndexMax < maxTimeBak.Count)
                {
                    int iLeft = 0;
                    int iRight = maxTime.Count - 1;
                    DateTime time = maxTimeBak[visibleIndexMax];
                    while (iLeft <= iRight)
                    {
                        int iMiddle = (iLeft + iRight) / 2;
                        if (maxTime[iMiddle] <= time)
                        {
                            iEnd = iMiddle;
                            iLeft = iMiddle + 1;
                            if (maxTime[iMiddle] == time)
                            {
                                break;
                            }
                        }
                        else if (maxTime[iMiddle] > time)
                        {
                            iRight = iMiddle - 1;
                        }
                    }
                }
                else if (isFind) // 顯示區間「結束日」超出資料量範圍時，需要往後延伸
                {
                    iEnd = maxTime.Count;
                    int iDiff = iEnd - iStart;
                    iEnd += Convert.ToInt32(iDiff * 0.2);
                }
                else
                {
                    ShowLastPoint();
                    return;
                }

                #endregion Calculate VisibleRange

                // Both indexes still 0 means neither search found a position, for example with no
                // new bars, and the range is left as it is.
                if (iStart == 0 && iEnd == 0)
                {
                    return;
                }

                WriteLog($"MaxTimeBakCount:{maxTimeBak.Count}, MaxTimeNew:{maxTime.Count}, iStart:{iStart}, iEnd:{iEnd}");

                UpdateVisibleRange(iStart, iEnd);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Sets the loading and lock flags before reapplying the current range under the new
        /// TimeAmount; while loading is set, ProcessQuote does not auto-scroll.
        /// </summary>
        private void OnTimeAmount()
        {
            WriteLog($"{TimeAmount}");
            m_bIsLoading = true;
            IsLockScreen = true;
            m_bIsMouseDown = false;
            UpdateVisibleRange(m_objModel.VisibleRange.Min, m_objModel.VisibleRange.Max);
            ProcessInsufficientData(false);
            UpdateLoadingBar();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only visible charts receive the mouse-leave notice.
        /// </summary>
        private void OnChartMouseLeave()
        {
            foreach (TechnicalChartViewModel objChart in _chartList)
            {
                if (objChart.Visible)
                {
                    objChart.OnChartMouseLeave();
                }
            }
        }
        /// <summary>
        /// Only visible charts receive the mouse-move notice.
        /// </summary>
        private void OnChartMouseMove()
        {
            foreach (TechnicalChartViewModel objChart in _chartList)
            {
                if (objChart.Visible)
                {
                    objChart.OnChartMouseMove();
                }
            }
        }
        private void OnChartMouseDown()
        {
            m_bIsMouseDown = true;
        }
        /// <summary>
        /// Ends a drag with the same loading, lock and data check sequence as OnTimeAmount, without
        /// reapplying the range, then hides the IV out-of-range annotations.
        /// </summary>
        private void OnChartMouseUp()
        {
            m_bIsLoading = true;
            IsLockScreen = true;
            m_bIsMouseDown = false;
            ProcessInsufficientData(false);
            UpdateLoadingBar();

            IVChart?.HideAllIvOutAnnotationInfos();
        }
        /// <summary>
        /// Marks a scroll in progress; the data check waits until OnChartScrolled.
        /// </summary>
        public void OnChartScrolling()
        {
            m_bIsMouseScrolling = true;
        }
        /// <summary>
        /// Clears the scrolling flag before the data check, so the check runs once per scroll
        /// rather than on each step.
        /// </summary>
        public void OnChartScrolled()
        {
            m_bIsMouseScrolling = false;
            ProcessInsufficientData(false);
        }

        #endregion
    }
}
