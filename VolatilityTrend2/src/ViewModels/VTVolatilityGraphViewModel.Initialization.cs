/*
 * Sets up the volatility chart view-model for one product and instance key. Initial resets mode
 * and colours and resolves the underlying symbol, then loads the trading sessions and waits for
 * the SciChart flag. It then builds every technical chart on the UI thread, each fed the same
 * NaN-filled blank time grids. Only after that does it subscribe to chart, quote-service and
 * event-platform events, all named with UniKey. The CC and percentile rebuild methods snapshot
 * each chart's line settings, recreate the per-month lines under m_objMonthBakLock, and restore
 * the settings by position.
 */
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace VolatilityTrend2.ViewModels
{
    public partial class VTVolatilityGraphViewModel : BindableBase, IDisposable,
        Interfaces.IMainViewModelProperty
    {
        #region 初始化 Method

        #region Initial
        /// <summary>
        /// Order matters: UpdateSession fills m_arrTradingTimeInfo, which CreateBlankSpace and
        /// CreateCharts both read, and every event subscription below needs the chart objects that
        /// CreateCharts creates. Any exception stops the sequence where it occurs and is only
        /// logged, leaving initialization partly done.
        /// </summary>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            try
            {
                CreateMonthAlias(objInfo.MonthList);
                // 初始化月份顏色相關設定
                m_objColorManager = new VolatilityTrend2.Utilities.SeriesColorManager(objInfo.MonthList);
                // A ThemeColor of 0 selects the dark colour group; any other value selects the
                // light group.
                m_objColorManager.SetGroup(ThemeColor == 0 ? DARK_THEME_GROUP : LIGHT_THEME_GROUP);
                m_bHadShowLastPoint = false;  // 重新Initial，代表要開始showLastPoint(避免換盤時 第一次初始化有問題)
                // The mode is forced to None and OnModeChanged runs before the notification, so
                // bindings read the already-reset mode.
                m_objModel.Mode = Enums.ChartMode.None;
                OnModeChanged();
                RaisePropertyChanged(nameof(Mode));
                // 表示是否支援繪圖
                IsSupportPercentileCharts = ((ClassificationsGroupInfo)objInfo.ExchangeInfo).Code == "SSE" ||
                                            ((ClassificationsGroupInfo)objInfo.ExchangeInfo).Code == "SZSE";
                // The incoming info is kept so later code can reach the product that was last
                // initialized.
                m_objInfoBak = objInfo;
                m_strVarietyNameCode = ((ClassificationsGroupInfo)objInfo).Code;
                UniKey = iUniKey;
                // The month list is replaced with an empty list, not null, so the Update*Line
                // methods pass their null check and loop over nothing until months are added.
                m_arrMonthBak = new List<string>();

                string strTxt = "";
                WriteLog(strTxt, false, "Initial");
                // With no symbols, Initial returns here after only the mode and colour reset: no
                // charts, tasks or event subscriptions are created, and IsLockScreen and
                // m_bIsLoading keep their earlier values.
                if (objInfo.SymbolInfoHashSet.Count == 0)
                {
                    WriteLog("SymbolInfoHashSet is empty", false, "Initial");
                    return;
                }

                // The first element of the hash set's enumeration is used as the representative
                // symbol. If it is not a SettlementSymbolInfo, `as` yields null and the next line
                // throws, which the outer catch logs.
                SettlementSymbolInfo symbolInfo = objInfo.SymbolInfoHashSet.ToList()[0] as SettlementSymbolInfo;
                m_strUnderlyingSymbol = TCoreAPI.Util.GetUnderlying(symbolInfo.Symbol);
                SendStatisticsData(m_strUnderlyingSymbol);
                InitialMonthSymbol(objInfo);
                UpdateSession();
                // This busy-waits with no timeout until m_bIsSciChartInitialized is set, so
                // Initial cannot continue to CreateCharts before that flag becomes true.
                SpinWait.SpinUntil(() => m_bIsSciChartInitialized);
                // The blank grids must exist before CreateCharts, because each chart constructor
                // receives m_blankData.
                m_blankData = CreateBlankSpace();
                CreateCharts(objInfo);

                // These handlers attach to the chart instances that CreateCharts has just built.
                CC_Chart.OnParamChanged += CC_Chart_OnParamChanged;
                // Multicast delegates run in subscription order, so ProcessInsufficientData runs
                // before IVChart_OnParamChanged on each IVChart parameter change.
                IVChart.OnParamChanged += ProcessInsufficientData;
                IVChart.OnParamChanged += IVChart_OnParamChanged;
                IVChart.FilterIVOut = m_objChartSetting.FilterIVOut;

                IsLockScreen = true;
                m_bIsLoading = false;

                // All charts share one colour manager instance, built from the product's month
                // list.
                foreach (var objChart in _chartList)
                {
                    objChart.SetColorManager(m_objColorManager);
                }

                // Visibility is applied only after _chartList is filled, because
                // InitialChartVisible iterates it.
                InitialChartVisible();
                InitialGraphProperty();
                // 清除Status Chart資料
                UpdateChartStatus(null);
                // InvokeAsync queues this on the UI thread without waiting. Titles are joined with
                // "+", so charts titled "IV" and "Spread" send "IV+Spread".
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (TechnicalCharts.Count > 0)
                    {
                        SendStatisticsData(string.Join("+", TechnicalCharts.Select(c => c.Title)));
                    }
                });

                // Last() throws when the session list is empty; the outer catch then logs it and
                // the remaining steps are skipped.
                DateTime lastClosingTime = m_arrTradingTimeInfo.Last().CloseTime;
                foreach (TechnicalChartViewModel chart in _chartList)
                {
                    chart.SettingChanged += OnChartSettingChanged;
                    chart.SetCloseTime(lastClosingTime);
                }

                // The tasks are created before the quote-service subscriptions below, which can
                // start delivering data at any time.
                CreateTasks();

                m_objQuoteService.On1SecGreeksData += On1SecGreeksData;
                m_objQuoteService.OnMinGreeksData += OnMinGreeksData;
                m_objQuoteService.On1SecData += On1SecData;
                m_objQuoteService.OnMinKData += OnMinKData;
                m_objQuoteService.OnGreeksData += OnGreeksData;
                m_objQuoteService.OnQuoteData += OnQuoteData; // 報價為了更新IV BreakEven VIX

                // The menu entry whose type matches ThemeColor is checked, and all chart colours
                // are reset. Only the first match is handled, and if nothing matches, no entry is
                // checked.
                for (int i = 0; i < ThemeColorMenu.Count; i++)
                {
                    if (ThemeColorMenu[i].ThemeColorType == ThemeColor)
                    {
                        ThemeColorMenu[i].IsChecked = true;
                        foreach (TechnicalChartViewModel chart in _chartList)
                        {
                            chart.ResetColor();
                        }
                        break;
                    }
                }

                // Each platform name ends with UniKey, so every view-model instance fetches its
                // own channel. The product-info name also includes the variety code, e.g.
                // "...Visible-CODE-3".
                m_objRefreshChartDataEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform(
                    string.Format("VolatilityTrend2.VTVolatilityGraph.RefreshChartData-{0}", UniKey));
                m_objIsShowExportingFormEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform(
                    string.Format("VolatilityTrend2.VTVolatilityGraph.IsShowExportingForm-{0}", UniKey));
                m_objIsShowBackgroundExportingEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform(
                    string.Format("VolatilityTrend2.VTVolatilityGraph.IsShowBackgroundExporting-{0}", UniKey));
                m_objProductInfoVisibleEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform(
                    string.Format("VolatilityTrend2.ToolbarProductInfo.Visible-{0}-{1}",
                        m_strVarietyNameCode, iUniKey));
            }
            catch (Exception objEx)
            {
                // Errors are logged with the error flag set; nothing is rethrown, so callers
                // cannot tell that initialization failed.
                WriteLog(string.Format("{0}", objEx), true, "Initial");
            }
        }

        /// <summary>
        /// Both the default and the current time range in the chart settings are reset to the
        /// defaults. A custom session, when present, is then filtered against those defaults;
        /// otherwise a new list copied from the defaults is used, so changing m_arrTradingTimeInfo
        /// does not change arrDefaultTradingTimeBak.
        /// </summary>
        private void UpdateSession()
        {
            string strSession = m_objChartSetting.GetSession(); //讀取Session
            List<Models.TradingTimeInfo> arrDefaultTradingTimeBak = GetDefaultTradingTime();
            m_objChartSetting.SetDefaultTimeRange(arrDefaultTradingTimeBak);
            m_objChartSetting.SetTimeRange(arrDefaultTradingTimeBak);
            List<Models.TradingTimeInfo> tempList = GetCustomTradingTime(strSession);
            if (tempList != null)
            {
                m_arrTradingTimeInfo = FilterTradingTimeByDefault(tempList, arrDefaultTradingTimeBak);
            }
            else
            {
                m_arrTradingTimeInfo = arrDefaultTradingTimeBak.ToList();
            }
        }

        /// <summary>
        /// The tick size is computed on the calling thread, then Dispatcher.Invoke builds the
        /// charts synchronously on the UI thread and blocks until done. Price-type charts use the
        /// spread tick size, most Greeks charts use 2, and the percentile charts use 4.
        /// </summary>
        private void CreateCharts(ClassTypeInfo classTypeInfo)
        {
            int iTickSize = GetSpreadTickSize(classTypeInfo);
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    TechnicalCharts = new System.Collections.ObjectModel.ObservableCollection<TechnicalChartViewModel>();
                    // A display type of 1 gives 4 decimals; any other value gives 2.
                    int iIvDigit = m_objIGobalSetting.IVDisplayType == 1 ? 4 : 2;
                    int iAtmDigit = m_objIGobalSetting.ATMStraddleDisplayType == 1 ? 4 : 2;
                    CalculateUnderlyingChart = new Charts.CalculateUnderlyingChart(m_strVarietyNameCode, UniKey, iTickSize, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Normal, IntervalType, m_blankData);
                    UnderlyingChart = new Charts.UnderlyingChart(m_strVarietyNameCode, UniKey, iTickSize, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Normal, IntervalType, m_blankData);
                    CPSkewChart = new Charts.CPSkewChart(m_strVarietyNameCode, UniKey, 2, this, m_arrTradingTimeInfo,
                        Enums.ChartDataType.Greeks, IntervalType, m_blankData);
                    CPIV25Chart = new Charts.CPIV25Chart(m_strVarietyNameCode, UniKey, 2, this, m_arrTradingTimeInfo,
                        Enums.ChartDataType.Greeks, IntervalType, m_blankData);
                    TailChart = new Charts.TailChart(m_strVarietyNameCode, UniKey, 2, this, m_arrTradingTimeInfo,
                        Enums.ChartDataType.Greeks, IntervalType, m_blankData);

                    SpreadChart = new Charts.SpreadChart(m_strVarietyNameCode, UniKey, iTickSize, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Normal, IntervalType, m_blankData);

                    CPSkewDifferenceChart = new Charts.CPSkewDifferenceChart(m_strVarietyNameCode, UniKey, 2, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Greeks, IntervalType, m_blankData);
                    CPSkewDifferenceChart2 = new Charts.CPSkewDifferenceChart2(m_strVarietyNameCode, UniKey, 2, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Greeks, IntervalType, m_blankData);
                    CC_Chart = new Charts.CC_Chart(m_strVarietyNameCode, UniKey, 2, this, m_arrTradingTimeInfo,
                        Enums.ChartDataType.Normal, IntervalType, m_blankData);

                    FIVChart = new Charts.FIVChart(m_strVarietyNameCode, UniKey, iIvDigit, this, m_arrTradingTimeInfo,
                        Enums.ChartDataType.Greeks, IntervalType, m_blankData);

                    IVChart = new Charts.IVChart(m_strVarietyNameCode, UniKey, iIvDigit, this, m_arrTradingTimeInfo,
                        Enums.ChartDataType.Greeks, IntervalType, m_blankData);

                    ATMSTDChart = new Charts.ATMSTDChart(m_strVarietyNameCode, UniKey, iAtmDigit, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Greeks, IntervalType, m_blankData);

                    ATMSTDTVChart = new Charts.ATMSTDTVChart(m_strVarietyNameCode, UniKey, iAtmDigit, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Greeks, IntervalType, m_blankData);

                    D25STDChart = new Charts.D25STDChart(m_strVarietyNameCode, UniKey, iAtmDigit, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Greeks, IntervalType, m_blankData);
                    D25STDTVChart = new Charts.D25STDTVChart(m_strVarietyNameCode, UniKey, iAtmDigit, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Greeks, IntervalType, m_blankData);

                    // Percentile Charts
                    IVPercentileChart = new Charts.IVPercentileChart(m_strVarietyNameCode, UniKey, 4, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Normal, IntervalType, m_blankData);
                    SpreadPercentileChart = new Charts.SpreadPercentileChart(m_strVarietyNameCode, UniKey, 4, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Normal, IntervalType, m_blankData);
                    CPSkewPercentileChart = new Charts.CPSkewPercentileChart(m_strVarietyNameCode, UniKey, 4, this,
                        m_arrTradingTimeInfo, Enums.ChartDataType.Normal, IntervalType, m_blankData);
                    // The order of this array is the order used for colour setup, visibility
                    // loading, setting subscriptions and property notifications.
                    _chartList = new TechnicalChartViewModel[] {
                CalculateUnderlyingChart,
                UnderlyingChart,
                SpreadChart,
                CC_Chart,
                IVChart,
                CPSkewChart,
                CPIV25Chart,
                ATMSTDChart,
                ATMSTDTVChart,
                FIVChart,
                TailChart,
                D25STDChart,
                D25STDTVChart,
                CPSkewDifferenceChart,
                IVPercentileChart,
                SpreadPercentileChart,
                CPSkewPercentileChart,
                CPSkewDifferenceChart2};

                    RaiseChartPropertyChanged();

                }
                catch (Exception objEx)
                {
                    // A failure here is only logged, so Initial carries on with whichever chart
                    // properties were assigned before the exception.
                    WriteLog(string.Format("{0}", objEx), true, "CreateCharts");
                }
            });
        }

        /// <summary>
        /// Each notification uses the chart's runtime type name, so it reaches a binding only where
        /// the property name equals the type name, as with IVChart and Charts.IVChart.
        /// </summary>
        private void RaiseChartPropertyChanged()
        {
            foreach (var item in _chartList)
            {
                RaisePropertyChanged(item.GetType().Name);
            }
        }

        /// <summary>
        /// The bool argument is ignored; lines are redrawn for the current IsFixedDays value and
        /// then annotations are refreshed.
        /// </summary>
        private void IVChart_OnParamChanged(bool obj)
        {
            UpdateLine(IsFixedDays);
            UpdateAnnotations();
        }

        /// <summary>
        /// Only the one named line is rebuilt with the new interval. The loading and lock flags are
        /// set first; ProcessInsufficientData runs after the synchronous UI-thread work has
        /// returned.
        /// </summary>
        private void CC_Chart_OnParamChanged(string strName, Enums.IntervalType intervalType, int interval)
        {
            m_bIsLoading = true;
            IsLockScreen = true;
            WriteLog($"name:{strName}, IntervalType:{IntervalType}, Interval:{interval}", false, "CC_Chart_OnParamChanged");
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // The old status item is taken before DeleteLine removes it, so its visibility
                    // and style can be copied to the recreated line.
                    var chartBackup = CC_Chart.LineStatusItem.Where(i => i.Name == strName).FirstOrDefault();
                    CC_Chart.DeleteLine(strName, false);
                    // The G and F maps must both contain strName; a missing key throws and is only
                    // logged by the catch below.
                    CC_Chart.CreateLine(m_mapUnderlyingG[strName], m_mapUnderlyingF[strName], strName, intervalType, interval);
                    var newChart = CC_Chart.LineStatusItem.Where(i => i.Name == strName).FirstOrDefault();
                    if (chartBackup != null && newChart != null)
                    {
                        newChart.SetLineVisible(chartBackup.IsLineVisible, chartBackup.YAxisDisplayType);
                        newChart.SetLineStyle(chartBackup.LineColor.Color, chartBackup.LineThickness, chartBackup.LineType);
                    }

                    // The recreated line is re-sorted among the others.
                    CC_Chart.SortLine();
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), false, "CC_Chart_OnParamChanged");
                }
            });
            ProcessInsufficientData(false);
        }

        /// <summary>
        /// Every month line of CC_Chart is rebuilt with the given interval. The lock is released
        /// after the null check and taken again inside the UI-thread work.
        /// </summary>
        private void UpdateCC_ChartLine(Enums.IntervalType intervalType, int interval)
        {
            lock (m_objMonthBakLock)
            {
                if (m_arrMonthBak == null) return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A copy of the legend list is taken before deletion, because the live list
                // changes as lines are deleted and created.
                var legendStatus = new List<ChartLineControlViewModel>(CC_Chart.LineStatusItem);
                lock (m_objMonthBakLock)
                {
                    // All lines are deleted before any is recreated, so the new lines come back in
                    // m_arrMonthBak order.
                    foreach (string month in m_arrMonthBak)
                    {
                        CC_Chart.DeleteLine(month, false);
                    }
                    foreach (string month in m_arrMonthBak)
                    {
                        CC_Chart.CreateLine(m_mapUnderlyingG[month], m_mapUnderlyingF[month], month, intervalType, interval);
                    }
                }

                // Settings are restored by index, not by name: the i-th old entry's visibility and
                // style go to the i-th new entry, which relies on the new list having the same
                // length and order.
                for (int i = 0; i < legendStatus.Count; i++)
                {
                    var backup = legendStatus[i];
                    CC_Chart.LineStatusItem[i].SetLineVisible(backup.IsLineVisible, backup.YAxisDisplayType);
                    CC_Chart.LineStatusItem[i].SetLineStyle(backup.LineColor.Color, backup.LineThickness, backup.LineType);
                }
            });
        }

        /// <summary>
        /// The three percentile charts are rebuilt for every month. The lines are created with the
        /// IntervalType property, not with the intervalType argument.
        /// </summary>
        private void UpdatePercentileChartLine(Enums.IntervalType intervalType, int interval)
        {
            lock (m_objMonthBakLock)
            {
                if (m_arrMonthBak == null) return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Snapshot previous line settings before rebuild
                var ivLegend = new List<ChartLineControlViewModel>(IVPercentileChart.LineStatusItem);
                var spreadLegend = new List<ChartLineControlViewModel>(SpreadPercentileChart.LineStatusItem);
                var cpSkewLegend = new List<ChartLineControlViewModel>(CPSkewPercentileChart.LineStatusItem);

                lock (m_objMonthBakLock)
                {
                    // Delete all lines
                    foreach (string month in m_arrMonthBak)
                    {
                        IVPercentileChart.DeleteLine(month);
                        SpreadPercentileChart.DeleteLine(month);
                        CPSkewPercentileChart.DeleteLine(month);
                    }

                    // Rebuild lines
                    foreach (string month in m_arrMonthBak)
                    {
                        string strUnderlying = m_mapUnderlying[month];
                        string strUnderlyingF = m_mapUnderlyingF[month];
                        string strUnderlyingF_Mix = m_mapUnderlyingF_Mix[month];
                        string strAlias;
                        // A month with no alias passes a null alias to CreateLine.
                        _aliasByMonth.TryGetValue(month, out strAlias);

                        // The three maps must each hold the month; a missing key throws, and this
                        // lambda has no catch of its own.
                        CPSkewPercentileChart.CreateLine(strUnderlyingF, strUnderlying, strUnderlyingF_Mix, month, strAlias, IntervalType);
                        IVPercentileChart.CreateLine(strUnderlyingF, strUnderlying, strUnderlyingF_Mix, month, strAlias, IntervalType);
                        SpreadPercentileChart.CreateLine(strUnderlyingF, strUnderlying, strUnderlyingF_Mix, month, strAlias, IntervalType);
                    }
                }

                // Restore line visibility/style for each chart separately
                for (int i = 0; i < ivLegend.Count; i++)
                {
                    var prev = ivLegend[i];
                    var curr = IVPercentileChart.LineStatusItem[i];
                    curr.SetLineVisible(prev.IsLineVisible, prev.YAxisDisplayType);
                    curr.SetLineStyle(prev.LineColor.Color, prev.LineThickness, prev.LineType);
                }
                for (int i = 0; i < spreadLegend.Count; i++)
                {
                    var prev = spreadLegend[i];
                    var curr = SpreadPercentileChart.LineStatusItem[i];
                    curr.SetLineVisible(prev.IsLineVisible, prev.YAxisDisplayType);
                    curr.SetLineStyle(prev.LineColor.Color, prev.LineThickness, prev.LineType);
                }
                for (int i = 0; i < cpSkewLegend.Count; i++)
                {
                    var prev = cpSkewLegend[i];
                    var curr = CPSkewPercentileChart.LineStatusItem[i];
                    curr.SetLineVisible(prev.IsLineVisible, prev.YAxisDisplayType);
                    curr.SetLineStyle(prev.LineColor.Color, prev.LineThickness, prev.LineType);
                }
            });
        }

        /// <summary>
        /// The minute and second grids are merged into one dictionary. Their keys differ ("Minute"
        /// vs "1-Second", "5-Second", "15-Second", "30-Second"), so nothing is overwritten. On an
        /// exception this returns null, and that null is what the charts receive.
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> CreateBlankSpace()
        {
            try
            {
                var datas = new Dictionary<string, SortedDictionary<DateTime, double>>();
                var datas_min = CreateBlankSpaceForMinute();
                var datas_sec = CreateBlankSpaceForSecond();
                foreach (var item in datas_min) datas[item.Key] = item.Value;
                foreach (var item in datas_sec) datas[item.Key] = item.Value;
                return datas;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CreateBlankSpace");
            }
            return null;
        }

        /// <summary>
        /// Minute keys are built for 30 consecutive days, starting from default(DateTime) (day one
        /// of year 1), by replaying every session on each day. All keys hold NaN.
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> CreateBlankSpaceForMinute()
        {
            ConcurrentDictionary<DateTime, double> conMapData = new ConcurrentDictionary<DateTime, double>();
            try
            {
                DateTime currentDate = new DateTime();
                DateTime lastClosingTime = new DateTime();
                for (int day = 0; day < 30; day++)
                {
                    int iYear = currentDate.Year, iMonth = currentDate.Month, iDay = currentDate.Day;
                    foreach (var item in m_arrTradingTimeInfo)
                    {
                        DateTime openTime = new DateTime(iYear, iMonth, iDay,
                                                         item.OpenTime.Hour, item.OpenTime.Minute, item.OpenTime.Second);
                        DateTime closeTime = new DateTime(iYear, iMonth, iDay,
                                                          item.CloseTime.Hour, item.CloseTime.Minute, item.CloseTime.Second);
                        // From the second session on, the open time is pushed forward a day at a
                        // time until it is no earlier than the latest key so far, which keeps the
                        // sessions in time order.
                        if (lastClosingTime != new DateTime())
                        {
                            while (openTime < lastClosingTime) openTime = openTime.AddDays(1);
                        }
                        // A close time at or before the open time marks a session that crosses
                        // midnight, so the close moves to the next day; e.g. 21:00–02:30 closes at
                        // 02:30 the following day.
                        while (openTime >= closeTime)
                        {
                            closeTime = closeTime.AddDays(1);
                        }
                        // Because open is strictly before close and both are whole seconds, the
                        // count is at least 1. For 09:30:00–11:30:00: open becomes 09:30:01, 7199
                        // s is 119.98 min, which truncates to 119, plus 1 gives 120 minutes.
                        openTime = openTime.AddSeconds(1);
                        int iAddMins = (int)(closeTime - openTime).TotalMinutes + 1;
                        // Writes run in parallel into a ConcurrentDictionary; duplicate keys just
                        // overwrite with the same NaN.
                        Parallel.For(0, iAddMins, (index) =>
                        {
                            DateTime key = Utilities.GlobalFunction.AdjustPeriodTime(openTime.AddMinutes(index),
                                                   Enums.IntervalType.Minute, 1);
                            conMapData[key] = double.NaN;
                        });
                        // The largest key so far becomes the lower bound for the next session's
                        // open time.
                        lastClosingTime = conMapData.Keys.Max();
                    }
                    currentDate = currentDate.AddDays(1);
                }
            }
            catch (Exception ex)
            {
                // On an error, the keys collected so far are still returned.
                WriteLog(string.Format("{0}", ex), true, "CreateBlankSpaceForMinute");
            }
            return new Dictionary<string, SortedDictionary<DateTime, double>>
            {
                { $"{Enums.IntervalType.Minute}", new SortedDictionary<DateTime, double>(conMapData) },
            };
        }

        /// <summary>
        /// The same session replay as the minute grid, over 5 days instead of 30, and each second
        /// is mapped into the 1-, 5-, 15- and 30-second grids at once.
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> CreateBlankSpaceForSecond()
        {
            ConcurrentDictionary<DateTime, double> conMapData_1Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_5Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_15Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_30Sec = new ConcurrentDictionary<DateTime, double>();
            try
            {
                DateTime currentDate = new DateTime();
                DateTime lastClosingTime = new DateTime();
                for (int day = 0; day < 5; day++)
                {
                    int iYear = currentDate.Year, iMonth = currentDate.Month, iDay = currentDate.Day;
                    foreach (var item in m_arrTradingTimeInfo)
                    {
                        DateTime openTime = new DateTime(iYear, iMonth, iDay,
                                                         item.OpenTime.Hour, item.OpenTime.Minute, item.OpenTime.Second);
                        DateTime closeTime = new DateTime(iYear, iMonth, iDay,
                                                          item.CloseTime.Hour, item.CloseTime.Minute, item.CloseTime.Second);
                        if (lastClosingTime != new DateTime())
                        {
                            while (openTime < lastClosingTime) openTime = openTime.AddDays(1);
                        }
                        while (openTime >= closeTime)
                        {
                            closeTime = closeTime.AddDays(1);
                        }
                        openTime = openTime.AddSeconds(1);
                        // For 09:30:00–11:30:00 this gives 7199 + 1 = 7200 seconds, from 09:30:01
                        // to 11:30:00.
                        int iAddSecs = (int)(closeTime - openTime).TotalSeconds + 1;
                        Parallel.For(0, iAddSecs, (index) =>
                        {
                            DateTime time = openTime.AddSeconds(index);
                            DateTime key = Utilities.GlobalFunction.AdjustPeriodTime(time, Enums.IntervalType.Second, 1);
                            conMapData_1Sec[key] = double.NaN;
                            // Seconds that AdjustPeriodTime maps to the same coarser key collapse
                            // into one dictionary entry.
                            key = Utilities.GlobalFunction.AdjustPeriodTime(time, Enums.IntervalType.Second, 5);
                            conMapData_5Sec[key] = double.NaN;
                            key = Utilities.GlobalFunction.AdjustPeriodTime(time, Enums.IntervalType.Second, 15);
                            conMapData_15Sec[key] = double.NaN;
                            key = Utilities.GlobalFunction.AdjustPeriodTime(time, Enums.IntervalType.Second, 30);
                            conMapData_30Sec[key] = double.NaN;
                        });
                        // The 1-second grid serves as the reference for the latest closing key.
                        lastClosingTime = conMapData_1Sec.Keys.Max();
                    }
                    currentDate = currentDate.AddDays(1);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CreateBlankSpaceForSecond");
            }
            return new Dictionary<string, SortedDictionary<DateTime, double>>
            {
                { $"1-{Enums.IntervalType.Second}", new SortedDictionary<DateTime, double>(conMapData_1Sec) },
                { $"5-{Enums.IntervalType.Second}", new SortedDictionary<DateTime, double>(conMapData_5Sec) },
                { $"15-{Enums.IntervalType.Second}", new SortedDictionary<DateTime, double>(conMapData_15Sec) },
                { $"30-{Enums.IntervalType.Second}", new SortedDictionary<DateTime, double>(conMapData_30Sec) }
            };
        }

        /// <summary>
        /// The default comes from _chartDefaultVisible, or false if the name is absent.
        /// bool.TryParse sets the result to false when the stored text does not parse, so an
        /// unreadable value gives false, not the default.
        /// </summary>
        private bool GetChartVisibleUserSetting(string chartName)
        {
            bool visible;
            _chartDefaultVisible.TryGetValue(chartName, out visible);
            bool.TryParse(TCoreAPI.Util.ReadString("VolatilityTrend2",
                                                      chartName + "Visible",
                                                      visible.ToString(),
                                                      VolatilityTrend2.Utilities.GlobalDefine.USER_SETTING_PATH,
                                                      "utf-8", 1024), out visible);
            return visible;
        }

        private void SetChartVisibleUserSetting(string chartName, bool visible)
        {
            // The value is written as "True" or "False", which bool.TryParse reads back.
            TCoreAPI.Util.WriteString("VolatilityTrend2",
                                      chartName + "Visible",
                                      visible.ToString(),
                                      VolatilityTrend2.Utilities.GlobalDefine.USER_SETTING_PATH,
                                      "utf-8");
        }

        private void InitialChartVisible()
        {
            // The legacy step runs when the key is "1", and also when the key is missing, because
            // "1" is the default passed to the read.
            if (TCoreAPI.Util.ReadString("VolatilityTrend2", "ApplyLegacyVisible", "1",
                  VolatilityTrend2.Utilities.GlobalDefine.USER_SETTING_PATH, "utf-8", 1024) == "1")
            {
                InitialChartVisibleLegacy();
            }

            // This must run after CreateCharts, since it reads each chart's setting by its runtime
            // type name.
            foreach (var chart in _chartList)
            {
                chart.Visible = GetChartVisibleUserSetting(chart.GetType().Name);
            }
        }
        #endregion

        #endregion
    }
}
