using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using M2TimePicker;
using Prism.Interactivity.InteractionRequest;
using Prism.Events;
using Puzzle.Predefine.Enum;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Prism.Regions;
using TCoreAPI;
using VolatilityTrend2.Utilities;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using VolatilityTrend2.Models;
using VolatilityTrend2.Views;
using VolatilityTrend2.Charts;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using Prism.Ioc;

namespace VolatilityTrend2.ViewModels
{
    public partial class VTVolatilityGraphViewModel : BindableBase, IDisposable, IMainViewModelProperty
    {
        /// <summary>
        /// 更新Chart狀態
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateChartStatus(object obj)
        {
            WriteLog("", false);

            // The candidate list is built in saved display order on the calling thread and is then
            // handed to the dispatcher lambda below, which filters it and may adopt it as
            // TechnicalCharts.
            List<TechnicalChartViewModel> arrTechnicalChart = new List<TechnicalChartViewModel>();
            try
            {
                // 讀取Chart設定檔
                string strChartPostion = Util.ReadString("VolatilityTrend2", "ChartPosition", "", GlobalDefine.USER_SETTING_PATH);
                WriteLog(strChartPostion);

                // The setting is a JSON array of chart numbers in the GetChart numbering; for
                // example "[2,4,1]" orders UnderlyingChart, IVChart, CalculateUnderlyingChart. A
                // non-integer element makes the cast below throw, which the catch at the end logs,
                // and the partly built list is still passed on.
                JArray objList = JsonHelper.TryParseJArray(strChartPostion);
                for (int i = 0; i < objList.Count; i++)
                {
                    TechnicalChartViewModel objChart = GetChart((int)objList[i]);
                    // Numbers that GetChart does not map give null and are skipped, and the
                    // Contains check keeps a repeated number such as "[2,2]" from adding the same
                    // chart twice.
                    if (objChart != null && !arrTechnicalChart.Contains(objChart))
                    {
                        arrTechnicalChart.Add(objChart);
                    }
                }

                // 新增功能Chart時，可顯示在配置裡沒有的Chart位置，讓使用者重新設定
                for (int i = 1; i <= GlobalDefine.CHART_COUNT; i++)
                {
                    // Every number from 1 to CHART_COUNT that is missing from the saved array is
                    // appended in ascending order after the saved ones. For example, with a saved
                    // array of [3,1], chart 2 and the higher numbers follow after charts 3 and 1.
                    if (!objList.Any(objValue => ((int)objValue == i)))
                    {
                        TechnicalChartViewModel objChart = GetChart(i);
                        if (objChart != null && !arrTechnicalChart.Contains(objChart))
                        {
                            arrTechnicalChart.Add(objChart);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            // InvokeAsync queues the rest on the UI thread, so this method returns before
            // TechnicalCharts or the chart heights change.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // When percentile charts are not supported, their Visible flag is set to false
                    // on the chart objects themselves. The next loop relies on that flag to remove
                    // them from the candidates.
                    if (!IsSupportPercentileCharts)
                    {
                        foreach (TechnicalChartViewModel objChart in arrTechnicalChart)
                        {
                            if (_percentileChartType.Contains(objChart.GetType()))
                            {
                                objChart.Visible = false;
                            }
                        }
                    }

                    // This loop runs over every chart in _chartList, not just the candidates. It
                    // clears the X axis on each chart and removes the hidden ones from the
                    // candidate list, and Remove does nothing for a chart that was never added.
                    foreach (TechnicalChartViewModel objChart in _chartList)
                    {
                        // Visible=false的Chart不顯示
                        if (!objChart.Visible)
                        {
                            arrTechnicalChart.Remove(objChart);
                        }
                        objChart.IsShowXAxis = false;
                    }

                    // 最後一個Chart，才顯示X軸
                    if (arrTechnicalChart?.LastOrDefault() != null)
                    {
                        arrTechnicalChart.Last().IsShowXAxis = true;
                    }

                    // Logging has its own try so a failure while building the title strings cannot
                    // skip the comparison and reset that follow.
                    try
                    {
                        WriteLog($"TechnicalCharts Count: {TechnicalCharts.Count}, New Charts Count: {arrTechnicalChart.Count}");
                        WriteLog(string.Join(", ", TechnicalCharts.Select(i => i.Title)));
                        WriteLog(string.Join(", ", arrTechnicalChart.Select(i => i.Title)));
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }

                    // The lists are compared by reference, position by position. A reset happens
                    // only when the count differs or any position holds a different chart, so an
                    // unchanged layout leaves TechnicalCharts untouched.
                    bool bNeedReset = false;
                    if (TechnicalCharts.Count == arrTechnicalChart.Count)
                    {
                        for (int i = 0; i < TechnicalCharts.Count; i++)
                        {
                            WriteLog($"{TechnicalCharts[i].Title == arrTechnicalChart[i].Title}, title1:{TechnicalCharts[i].Title}, title2:{arrTechnicalChart[i].Title}");
                            if (TechnicalCharts[i] != arrTechnicalChart[i])
                            {
                                bNeedReset = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        bNeedReset = true;
                    }

                    if (bNeedReset)
                    {
                        WriteLog($"Reset Charts");
                        // The bound collection is cleared and refilled in place rather than
                        // replaced with a new instance.
                        TechnicalCharts.Clear();
                        TechnicalCharts.AddRange(arrTechnicalChart);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
                // This call sits outside the try, so it runs on every call, with or without a
                // reset and even after an exception. It sets all displayed charts back to equal
                // heights.
                FitAllChart();
            });
        }

        /// <summary>
        /// The check uses exact runtime-type membership in _percentileChartType, so it matches only
        /// the types listed there.
        /// </summary>
        public bool IsPercentileChart(TechnicalChartViewModel chart)
        {
            return _percentileChartType.Contains(chart.GetType());
        }

        /// <summary>
        /// This numbering is the format of the saved ChartPosition setting, and 1 to 18 each map to
        /// one chart property. Any other number returns null, which callers skip. Reassigning a
        /// number changes how existing saved layouts are read.
        /// </summary>
        public TechnicalChartViewModel GetChart(int iIndex)
        {
            switch (iIndex)
            {
                case 1: return CalculateUnderlyingChart;
                case 2: return UnderlyingChart;
                case 3: return ATMSTDChart;
                case 4: return IVChart;
                case 5: return ATMSTDTVChart;
                case 6: return CPSkewChart;
                case 7: return SpreadChart;
                case 8: return FIVChart;
                case 9: return TailChart;
                case 10: return D25STDChart;
                case 11: return D25STDTVChart;
                case 12: return CPSkewDifferenceChart;
                case 13: return CC_Chart;
                case 14: return CPIV25Chart;
                case 15: return CPSkewPercentileChart;
                case 16: return IVPercentileChart;
                case 17: return SpreadPercentileChart;
                case 18: return CPSkewDifferenceChart2;
            }
            return null;
        }

        /// <summary>
        /// 重新整理圖資料(選單)
        /// </summary>
        /// <param name="strParam"></param>
        private void OnRefreshChartData(string strParam)
        {
            try
            {
                m_bIsPinVisibleMin = false;
                // bool.Parse accepts only "True" or "False", ignoring case and surrounding
                // whitespace. Any other value throws before the screen is locked, and the catch
                // below logs it.
                bool bIsReload = bool.Parse(strParam); // 是否為強制重新整理
                WriteLog($"IsReload:{bIsReload}");
                // The screen is locked here, and this method does not unlock it.
                IsLockScreen = true;
                Task.Run(() =>
                {
                    if (bIsReload)
                    {
                        foreach (TechnicalChartViewModel objChartViewModel in _chartList)
                        {
                            // On a forced reload, the history cache is dropped for every chart
                            // whose type is not in _greeksChartType, and also for ATMSTDChart
                            // whatever that set holds.
                            if (!_greeksChartType.Contains(objChartViewModel.GetType()) || objChartViewModel is ATMSTDChart)
                            {
                                objChartViewModel.RemoveHistoryCache();
                            }
                        }
                    }
                    // The refresh event is published in the same task after the caches are
                    // cleared, so subscribers reacting to it run after the reload has removed the
                    // cached history. Exceptions thrown inside this task are not caught by the
                    // catch below.
                    m_objRefreshChartDataEventPlatform.Publish();
                });
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 輸出Excel事件
        /// </summary>
        private void OnExportData()
        {
            try
            {
                // The dialog is modal; the chart checkboxes and OutputPath are read from it only
                // after it closes with a true result.
                var objDialog = new ExportDataSelectorView(this);

                WriteLog("");

                if (objDialog.ShowDialog().GetValueOrDefault())
                {
                    // The fixed-day count is saved so it can be reapplied after the export. A
                    // non-zero value leads to a switch to 1-minute bars through OnIntervalChanged,
                    // whose fixed-days branch clears FixedDays, and the early returns in that
                    // method apply here too.
                    int iFixedDaysBak = FixedDays;
                    if (FixedDays != 0)
                    {
                        OnIntervalChanged(1, IntervalType.Minute);
                    }

                    List<ExportInfo> arrExportData = new List<ExportInfo>();
                    ExcelHelper objExcel = new ExcelHelper();

                    // These backups let the background task put the time amount or the visible
                    // index range back once the export data has loaded.
                    TimeAmount m_enumTimeAmountBak = TimeAmount;
                    int iMinBak = VisibleRange.Min;
                    int iMaxBak = VisibleRange.Max;

                    // 紀錄開始時間
                    DateTime timStart = DateTime.Now;

                    bool bCalculateUnderlying = objDialog.CB_CalculateUnderlying.IsChecked.Value;
                    bool bUnderlying = objDialog.CB_Underlying.IsChecked.Value;
                    bool bIV = objDialog.CB_IV.IsChecked.Value;
                    bool bCPSkew = objDialog.CB_CPIV.IsChecked.Value;
                    bool bCPSkewDifference = objDialog.CB_CPDifference.IsChecked.Value;
                    bool bCPSkewDifference2 = objDialog.CB_CPDifference2.IsChecked.Value;
                    bool bSpread = objDialog.CB_Spread.IsChecked.Value;
                    bool bATMSTD = objDialog.CB_ATMSTD.IsChecked.Value;
                    bool bATMSTDTV = objDialog.CB_ATMSTDTV.IsChecked.Value;
                    bool bFIV = objDialog.CB_FIV.IsChecked.Value;
                    bool bTail = objDialog.CB_Tail.IsChecked.Value;
                    bool bD25STD = objDialog.CB_D25STD.IsChecked.Value;
                    bool bD25STDTV = objDialog.CB_D25STDTV.IsChecked.Value;
                    bool bCC = objDialog.CB_CC.IsChecked.Value;
                    // Each percentile export needs both its checkbox and
                    // IsSupportPercentileCharts, so those charts are never exported when the
                    // feature is unsupported.
                    bool bCPPercentile = objDialog.CB_CPPercentile.IsChecked.Value && IsSupportPercentileCharts;
                    bool bIVPercentile = objDialog.CB_IVPercentile.IsChecked.Value && IsSupportPercentileCharts;
                    bool bSpreadPercentile = objDialog.CB_SpreadPercentile.IsChecked.Value && IsSupportPercentileCharts;

                    ExportingMessage = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.FetchData");

                    // The time amount is set by bar type for the export fetch: FiveDays for
                    // seconds and ThirtyDays for minutes. Any other interval type keeps its
                    // current time amount.
                    switch (IntervalType)
                    {
                        case IntervalType.Second:
                            TimeAmount = TimeAmount.FiveDays;
                            break;
                        case IntervalType.Minute:
                            TimeAmount = TimeAmount.ThirtyDays;
                            break;
                    }

                    // The first value of this pair is true while the export runs and false at the
                    // end. The second value becomes true only in the success message published
                    // after the workbook is written.
                    m_objIsShowExportingFormEventPlatform.Publish(new KeyValuePair<bool, bool>(true, false));
                    m_objIsShowBackgroundExportingEventPlatform.Publish(false);

                    IsExporting = true;

                    // The background task spins until this flag becomes false again, and only then
                    // reads chart data, so the data reflects the load started here.
                    m_bIsLoading = true;

                    // Passing true makes every non-greeks chart that passes the percentile-support
                    // check process insufficient data, whether or not it is visible.
                    ProcessInsufficientData(true);
                    UpdateLoadingBar();

                    Task.Run(() =>
                    {
                        try
                        {
                            WriteLog("waiting for restore complete");
                            // SpinUntil has no timeout here, so the export does not continue until
                            // m_bIsLoading is cleared.
                            SpinWait.SpinUntil(() => !m_bIsLoading);
                            WriteLog("restore complete");

                            #region 還原Chart時間範圍

                            // 如果是固定天數，還原當時顯示的固定天數
                            if (iFixedDaysBak != 0)
                            {
                                // 觸發按鈕，並重新fetch data
                                OnFixedDaysClick(iFixedDaysBak);
                            }
                            // 非固定天數
                            else
                            {
                                // The assignment restores the saved TimeAmount. Only when that
                                // saved value is None, meaning a free visible range, are the saved
                                // index bounds reapplied as well.
                                if ((TimeAmount = m_enumTimeAmountBak) == TimeAmount.None)
                                {
                                    UpdateVisibleRange(iMinBak, iMaxBak);
                                }
                            }

                            #endregion

                            // Entries are added in a fixed order, which is the order passed to
                            // ExcelHelper. Each chart's data comes from GetSourceData with the
                            // current IntervalType.
                            if (bCalculateUnderlying)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "CalculateUnderlying",
                                    Data = CalculateUnderlyingChart.GetSourceData(IntervalType)
                                });

                                WriteLog("CalculateUnderlying");
                            }

                            if (bUnderlying)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "Underlying",
                                    Data = UnderlyingChart.GetSourceData(IntervalType)
                                });

                                WriteLog("Underlying");
                            }

                            if (bATMSTD)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "ATMSTD",
                                    Data = ATMSTDChart.GetSourceData(IntervalType)
                                });

                                WriteLog("ATMSTD");
                            }

                            if (bATMSTDTV)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "ATMSTDTV",
                                    Data = ATMSTDTVChart.GetSourceData(IntervalType)
                                });

                                WriteLog("ATMSTDTV");
                            }

                            if (bIV)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "IV",
                                    Data = IVChart.GetSourceData(IntervalType)
                                });

                                WriteLog("IV");
                            }

                            // No Suffix is set for this entry, and the same holds for the Tail,
                            // D25STD and D25STDTV entries below.
                            if (bCPSkew)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Data = CPSkewChart.GetSourceData(IntervalType)
                                });

                                WriteLog("CPSkew");
                            }

                            if (bCPSkewDifference)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "PSkew - CSkew",
                                    Data = CPSkewDifferenceChart.GetSourceData(IntervalType)
                                });

                                WriteLog("CPSkewDiff");
                            }

                            if (bCPSkewDifference2)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "CSkew - PSkew",
                                    Data = CPSkewDifferenceChart2.GetSourceData(IntervalType)
                                });

                                WriteLog("CPSkewDiff2");
                            }

                            if (bSpread)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "Spread",
                                    Data = SpreadChart.GetSourceData(IntervalType)
                                });

                                WriteLog("Spread");
                            }

                            if (bFIV)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "FIV",
                                    Data = FIVChart.GetSourceData(IntervalType)
                                });

                                WriteLog("FIV");
                            }

                            if (bTail)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Data = TailChart.GetSourceData(IntervalType)
                                });

                                WriteLog("Tail");
                            }

                            if (bD25STD)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Data = D25STDChart.GetSourceData(IntervalType)
                                });

                                WriteLog("D25STD");
                            }

                            if (bD25STDTV)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Data = D25STDTVChart.GetSourceData(IntervalType)
                                });

                                WriteLog("D25STDTV");
                            }

                            if (bCC)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "CC",
                                    Data = CC_Chart.GetSourceData(IntervalType)
                                });

                                WriteLog("CC");
                            }

                            if (bCPPercentile)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "Percentile",
                                    Data = CPSkewPercentileChart.GetSourceData(IntervalType)
                                });

                                WriteLog("CPSkewPercentile");
                            }
                            
                            if (bIVPercentile)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "IV Percentile",
                                    Data = IVPercentileChart.GetSourceData(IntervalType)
                                });

                                WriteLog("IVPercentileChart");
                            }
                            
                            if (bSpreadPercentile)
                            {
                                arrExportData.Add(new ExportInfo()
                                {
                                    Suffix = "Spread Percentile",
                                    Data = SpreadPercentileChart.GetSourceData(IntervalType)
                                });

                                WriteLog("SpreadPercentileChart");
                            }

                            // The message switches from fetching to exporting only after the data
                            // for every selected chart has been collected.
                            ExportingMessage = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Exporting");

                            m_objIsShowBackgroundExportingEventPlatform.Publish(true);

                            // 保存資料
                            objExcel.Export(objDialog.OutputPath, arrExportData);
                            // 隱藏Loading條，顯示成功訊息
                            m_objIsShowExportingFormEventPlatform.Publish(new KeyValuePair<bool, bool>(false, true));

                            WriteLog($"success, cost time:{(DateTime.Now - timStart).TotalSeconds} seconds.");
                        }
                        catch (Exception e)
                        {
                            // Any failure during restore, collection or writing publishes a
                            // (false, false) pair, which hides the exporting form without the
                            // success flag.
                            m_objIsShowExportingFormEventPlatform.Publish(new KeyValuePair<bool, bool>(false, false));
                            WriteLog($"{e}", true);
                        }
                        finally
                        {
                            // IsExporting is cleared on both success and failure, which ends the
                            // export-wide processing in ProcessInsufficientData.
                            IsExporting = false;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // This catch covers only the UI-thread part: the dialog, the backups and the setup
                // before the task starts.
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Chart 屬性回寫(十字線、水平線、垂直線)
        /// </summary>
        private void OnGraphPropertyChanged(string strName)
        {
            // 垂直線是否顯示
            if (strName == "ChartVerticalLineVisible")
            {
                // Each recognised name flips its flag and stores the new value as "True" or
                // "False" in the user settings file. Any other name is ignored.
                ChartVerticalLineVisible = !ChartVerticalLineVisible;
                Util.WriteString("VolatilityTrend2", "ChartVerticalLineVisible", ChartVerticalLineVisible.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
            }
            // 水平線是否顯示
            else if (strName == "ChartHorizontalLineVisible")
            {
                ChartHorizontalLineVisible = !ChartHorizontalLineVisible;
                Util.WriteString("VolatilityTrend2", "ChartHorizontalLineVisible", ChartHorizontalLineVisible.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
            }
            // 十字線是否顯示
            else if (strName == "ChartCrossLineVisible")
            {
                ChartCrossLineVisible = !ChartCrossLineVisible;
                Util.WriteString("VolatilityTrend2", "ChartCrossLineVisible", ChartCrossLineVisible.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
            }
        }

        private void FitAllChart()
        {
            try
            {
                if (OnGetControllerSize != null && TechnicalCharts != null)
                {
                    Size objChartSize = OnGetControllerSize.Invoke();
                    // The available height is split evenly across the displayed charts; for
                    // example, 600 pixels across 3 charts gives 200 each. With no charts the loop
                    // does not run.
                    double daHeight = objChartSize.Height / TechnicalCharts.Count;
                    for (int i = 0; i < TechnicalCharts.Count; i++)
                    {
                        TechnicalCharts[i].Height = daHeight;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        public void OnChartSizeChanged(Size daSize)
        {
            try
            {
                if (OnGetControllerSize != null && TechnicalCharts != null)
                {
                    // Heights are scaled by the ratio of the new height to the last recorded
                    // height; for example, going from 400 to 500 gives 1.25, so a 200-pixel chart
                    // becomes 250.
                    double daRadio = daSize.Height / m_daLastChartSize.Height;
                    // The loop starts at index 1, so the first displayed chart keeps its current
                    // height.
                    for (int i = 1; i < TechnicalCharts.Count; i++)
                    {
                        TechnicalCharts[i].Height *= daRadio;
                    }
                }

                // The new size is recorded on every call, so the next ratio is measured from this
                // size.
                m_daLastChartSize = daSize;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnGoToLastPoint()
        {
            try
            {
                WriteLog("");

                // Setting TimeAmount to None leaves preset time spans, the same value export
                // treats as a free visible range.
                TimeAmount = TimeAmount.None;

                m_bIsPinVisibleMin = false;

                ShowLastPoint();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void ShowLastPoint()
        {
            try
            {
                m_bHadShowLastPoint = true;

                // The window is 600 bars for second intervals and 240 otherwise, clamped at index
                // 0. In fixed-days mode, the start is LowerBoundVisibleMin instead. The end lies
                // 20% of the window length past the last index. For example, 1000 minute bars give
                // a start of 760, a length of 240 and an end of 1000 + 48 = 1048. With 100 second
                // bars, the start clamps to 0 and the end is 120.
                int iLastIndex = UnderlyingChart.GetMaxSeriesCount();

                int iChartMinutes = IntervalType == IntervalType.Second ? 600 : 240;

                int iChartShowStartIndex = iLastIndex - iChartMinutes;

                if (iChartShowStartIndex < 0)
                {
                    iChartShowStartIndex = 0;
                }

                if (IsFixedDays)
                {
                    iChartShowStartIndex = LowerBoundVisibleMin;
                }

                int iLengthLastChartShowStartIndexToLastIndex = iLastIndex - iChartShowStartIndex;

                int iNextIndex = iLastIndex + Convert.ToInt32(iLengthLastChartShowStartIndexToLastIndex * 0.2);

                WriteLog($"min:{iChartShowStartIndex}, max:{iNextIndex}, c:{iLastIndex}");

                UpdateVisibleRange(iChartShowStartIndex, iNextIndex);

                ProcessInsufficientData();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke applies the range on the UI thread and blocks the caller until it is
        /// set, so the export background task can restore the range safely.
        /// </summary>
        private void UpdateVisibleRange(int iMin, int iMax)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                VisibleRange = new IndexRange(iMin, iMax);
            });
        }

        private void OnModeChanged()
        {
            try
            {
                WriteLog($"{Mode}");
                foreach (var objChartViewModel in _chartList)
                {
                    // Each chart gets its own mode. The call-put skew family (CPSkew, both
                    // difference charts and the skew percentile) gets None in place of Percentage,
                    // and CC_Chart is always set to None. For example, a Percentage request leaves
                    // IVChart in Percentage but sets CPSkewChart to None.
                    var originMode = Mode;
                    if (objChartViewModel is CPSkewChart || objChartViewModel is CPSkewDifferenceChart || objChartViewModel is CPSkewDifferenceChart2 || objChartViewModel is CPSkewPercentileChart)
                    {
                        if (originMode == ChartMode.Percentage)
                        {
                            originMode = ChartMode.None;
                        }
                    }
                    if (objChartViewModel is CC_Chart)
                    {
                        originMode = ChartMode.None;
                    }
                    objChartViewModel.SetMode(originMode);
                }


                // In Percentage mode, UpdateLine itself calls UpdateAnnotations and returns, so
                // annotations are refreshed twice on that path.
                UpdateLine(IsFixedDays);
                UpdateAnnotations();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void UpdateLine(bool bIsFixedDaysMode)
        {
            // In Percentage mode the line update is skipped and only annotations are refreshed.
            if (Mode == ChartMode.Percentage)
            {
                UpdateAnnotations();
                return;
            }
            try
            {
                // The start of the range comes from LowerBoundVisibleMin in fixed-days mode and
                // from the model's visible minimum otherwise. The end is always the model's
                // visible maximum, and hidden charts are skipped.
                int iVisibleMin = bIsFixedDaysMode ? LowerBoundVisibleMin : m_objModel.VisibleRange.Min;
                int iVisibleMax = m_objModel.VisibleRange.Max;
                foreach (var i in _chartList)
                {
                    if (i.Visible)
                    {
                        i.UpdateLine(iVisibleMin, iVisibleMax, bIsFixedDaysMode);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void UpdateAnnotations()
        {
            try
            {
                // update non-last number
                foreach (var objChartViewModel in _chartList)
                {
                    // CC_Chart is left out of this per-chart annotation update but is still
                    // included in the countdown update below.
                    if (objChartViewModel.Visible && objChartViewModel != CC_Chart)
                    {
                        objChartViewModel.UpdateAnnotations();
                    }
                }

                // update last number
                UpdateCountDownAnnotations();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void UpdateCountDownAnnotations()
        {
            try
            {
                // Nothing is updated until a next-bar start time has been set.
                if (NextBarTimeFrom == default(DateTime))
                {
                    return;
                }
                foreach (var objChartViewModel in _chartList)
                {
                    if (objChartViewModel.Visible)
                    {
                        // The countdown is cleared with default times when the bar window is
                        // inverted, when bars are 1 second long, or when trading-time info says
                        // drawing is not allowed at the current time. Otherwise each visible chart
                        // gets the next bar's start and end.
                        if (NextBarTimeFrom > NextBarTimeTo ||
                            (IntervalType == IntervalType.Second && Interval == 1) ||
                            !GlobalFunction.CanDraw(m_arrTradingTimeInfo, DateTime.Now, false))
                        {
                            objChartViewModel.UpdateCountDownAnnotations(default(DateTime), default(DateTime));
                        }
                        else
                        {
                            objChartViewModel.UpdateCountDownAnnotations(NextBarTimeFrom, NextBarTimeTo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void FitChartTime()
        {
            try
            {
                // The lock guards iteration over TechnicalCharts only against other code that
                // locks the same collection object.
                lock (TechnicalCharts)
                {
                    // 這個Chart永遠存在，因此對齊UnderlyingChart的TimeList
                    if (UnderlyingChart != null)
                    {
                        // Every displayed chart is aligned to UnderlyingChart's time list.
                        // UpdateLine, UpdateAnnotations and ProcessInsufficientData then run
                        // outside the lock.
                        List<DateTime> lstTimes = UnderlyingChart.GetMaxLineTimes();

                        foreach (var i in TechnicalCharts)
                        {
                            i.FitChartTime(lstTimes);
                        }
                    }
                }

                UpdateLine(IsFixedDays);

                UpdateAnnotations();

                ProcessInsufficientData();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Interval有變更
        /// </summary>
        /// <param name="iInterval"></param>
        /// <param name="enumIntervalType"></param>
        public void OnIntervalChanged(int iInterval, IntervalType enumIntervalType)
        {
            WriteLog($"Interval:{iInterval}, IntervalType:{enumIntervalType}");

            // Requests are ignored while the screen is locked, and a request matching the current
            // interval and type is ignored as well.
            if (IsLockScreen)
            {
                return;
            }

            // 沒有改變
            if (Interval == iInterval && IntervalType == enumIntervalType)
            {
                return;
            }

            if (m_objIGobalSetting.QuoteType == QuoteTypeEnum.Analysis)
            {
                // For the Analysis quote type, the thirty-day option is shown only for minute
                // bars.
                IsShowThirtyDay = enumIntervalType == IntervalType.Minute;
            }

            if (IntervalType != enumIntervalType)
            {
                m_bHadShowLastPoint = false;   // 因為時間間格有改變，所以把這個flag重置
            }

            // Whether the bar type changes is captured before the interval update calls below, and
            // it decides whether percentile lines are rebuilt.
            bool bIsIntervalTypeChange = IntervalType != enumIntervalType;

            // 限定年/月/來源日 -> x 秒，需關閉
            if (IsFixedDays)
            {
                // Changing the interval always leaves fixed-days mode, showing the time-amount
                // buttons again and refreshing lines over the model's own range. A request for
                // interval 1 of the current type stops here without reloading.
                IsShowTimeAmountButtons = true;
                FixedDays = 0;
                UpdateLine(false);
                UpdateAnnotations();
                if (enumIntervalType == IntervalType && iInterval == 1)
                {
                    return;
                }
            }

            // The screen is locked before the interval change is applied, and this method does not
            // unlock it.
            IsLockScreen = true;

            UpdateChartInterval(iInterval, enumIntervalType);

            UpdateCC_ChartLine(enumIntervalType, iInterval);

            if (bIsIntervalTypeChange)
            {
                // Percentile chart lines are rebuilt only when the bar type changes, not when only
                // the count changes.
                UpdatePercentileChartLine(enumIntervalType, iInterval);
            }

            ProcessInsufficientData();
            UpdateLoadingBar();
        }

        private void ProcessInsufficientData(bool bCheckAllInsufficient = false)
        {
            try
            {
                // The start index is LowerBoundVisibleMin - 1 in fixed-days mode and the visible
                // minimum otherwise, clamped at 0; for example, a lower bound of 0 gives -1, which
                // becomes 0.
                int iIndex = 0;
                if (IsFixedDays)
                {
                    iIndex = LowerBoundVisibleMin - 1;
                }
                else
                {
                    iIndex = m_objModel.VisibleRange.Min;
                }
                iIndex = iIndex < 0 ? 0 : iIndex;

                // Charts whose type is in _greeksChartType are not processed one by one. Any
                // visible one, or a check-all or export request, makes IVChart run once below, and
                // its IsLoading is then copied to every such chart.
                bool bIVChartVisible = bCheckAllInsufficient || IsExporting;
                foreach (var i in _chartList)
                {
                    if (_greeksChartType.Contains(i.GetType()))
                    {
                        bIVChartVisible |= i.Visible;
                    }
                    else if (!_percentileChartType.Contains(i.GetType()) || IsSupportPercentileCharts)
                    {
                        // Other charts are processed when check-all or export is active, when the
                        // chart is visible, or when it is UnderlyingChart. Percentile charts are
                        // skipped unless they are supported, and the second argument is true only
                        // for CC_Chart.
                        if (bCheckAllInsufficient || i is UnderlyingChart || i.Visible || IsExporting)
                        {
                            i.ProcessInsufficientData(iIndex, i is CC_Chart);
                        }
                    }
                }

                // 只有IV圖可見，判斷IV是否Insufficient
                if (bIVChartVisible)
                {
                    IVChart.ProcessInsufficientData(iIndex, false);
                    foreach (var i in _chartList)
                    {
                        if (_greeksChartType.Contains(i.GetType()))
                        {
                            i.IsLoading = IVChart.IsLoading;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnThemeColorMenuClicked(ThemeColorMenuViewModel objViewModel)
        {
            try
            {
                // Dark selects the dark colour group and any other value selects the light one.
                // Every chart then recolours from the new group.
                if (objViewModel.ThemeColorType == ThemeColor.Dark)
                {
                    m_objColorManager.SetGroup(DARK_THEME_GROUP);
                }
                else
                {
                    m_objColorManager.SetGroup(LIGHT_THEME_GROUP);
                }

                foreach (var i in _chartList)
                {
                    i.ResetColor();
                }

                // The menu acts as a single choice: all items are unchecked before the clicked one
                // is checked. The chosen theme is then stored in user settings.
                ClearThemeColorMenuItemChecked();
                objViewModel.IsChecked = true;

                ThemeColor = objViewModel.ThemeColorType;
                Util.WriteString("VolatilityTrend2", "ThemeColorType", objViewModel.ThemeColorType.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void ClearThemeColorMenuItemChecked()
        {
            for (int i = 0; i < ThemeColorMenu.Count; i++)
            {
                var obj = ThemeColorMenu[i];
                // Null menu entries are skipped.
                if (obj != null)
                {
                    obj.IsChecked = false;
                }
            }
        }
    }
}
