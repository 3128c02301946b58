/*
 * Feeds implied-volatility series to the time-line chart and marks points flagged as IV outliers
 * with arrow annotations. Initial builds the menu months and a lookup from "month.suffix" keys to
 * symbols. The subscription overrides send history requests to the 1-second or minute IV feeds and
 * real-time requests to the "Volatility" greeks feed. When FilterIVOut is on, FilterIvOut caches
 * cloned flagged points by interval type and line name, redraws arrows from that cache, then sets
 * each flagged point's Value to its IvOutValue. Chart handlers attached in the constructor keep
 * the arrows in step with interval changes, mode changes and mouse leave; Refresh empties the
 * cache and Dispose detaches the handlers.
 */
using M2UIControl.Enums;
using M2UIControl.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Utilities;
using QuikVol.Models;
using QuikVol.Utilities;
using QuikVol.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace QuikVol.Adapters
{
    class AdapterForIV : AdapterBase, Interfaces.ISelectionMenu, IDisposable
    {
        /// <summary>
        /// When false, the clear, restore, hide-info and filter paths all return at once, so no
        /// arrows are drawn or removed and point values stay as received.
        /// </summary>
        public bool FilterIVOut { get; set; } = false;
        /// <summary>
        /// _intervalType and _interval are seeded from the chart in the constructor and updated by
        /// TimeLineChart_OnIntervalChanging; RestoreIvOutAnnotations uses both to choose which
        /// cached points to draw and where to place them.
        /// </summary>
        IntervalType _intervalType;
        int _interval;
        /// <summary>
        /// Filled in Initial with one key per display month per entry of _symbolTypes, so every
        /// suffix of a month maps to that month's symbol; read by GetSymbolByKey.
        /// </summary>
        readonly Dictionary<string, string> _symbolByKey = new Dictionary<string, string>();
        readonly List<string> _displayMonths = new List<string>();
        /// <summary>
        /// Shown as the items under every month in the selection menu and joined to each display
        /// month to build the _symbolByKey keys, so each entry must stay unique. Fixed labels are
        /// mixed with localized text from GlobalFunctions.T.
        /// </summary>
        readonly List<string> _symbolTypes = new List<string>
        {
            $"10D Put",
            $"{Utilities.GlobalFunctions.T("QuikVol", "PIIV3")}",
            $"{Utilities.GlobalFunctions.T("QuikVol", "CRIV2")}",
            $"25D Put",
            $"{Utilities.GlobalFunctions.T("QuikVol", "PIIV2")}",
            $"{Utilities.GlobalFunctions.T("QuikVol", "CRIV1")}",
            $"ATM",
            $"{Utilities.GlobalFunctions.T("QuikVol", "PIIV1")}",
            $"{Utilities.GlobalFunctions.T("QuikVol", "CIIV1")}",
            $"25D Call",
            $"{Utilities.GlobalFunctions.T("QuikVol", "PRIV1")}",
            $"{Utilities.GlobalFunctions.T("QuikVol", "CIIV2")}",
            $"10D Call",
            $"{Utilities.GlobalFunctions.T("QuikVol", "PRIV2")}",
            $"{Utilities.GlobalFunctions.T("QuikVol", "CIIV3")}",
        };

        /// <summary>
        /// Outlier points kept per interval type and then per line name, so an interval switch can
        /// redraw arrows without new data; only Refresh empties it. Both dictionary levels are
        /// concurrent, but the innermost lists are plain List instances.
        /// </summary>
        readonly ConcurrentDictionary<IntervalType, ConcurrentDictionary<string, List<IvLineData>>> _ivOutDataCacheByIntervalType = new ConcurrentDictionary<IntervalType, ConcurrentDictionary<string, List<IvLineData>>>();

        public AdapterForIV(QuikVolViewModel vm) : base(vm, nameof(AdapterForIV))
        {
            // The day-interval button is shown only when the global BDMode setting is 1.
            IsShowIntervalTypeDayButton = QuikVolModule.GobalSetting.BDMode == 1;
            _intervalType = vm.View.TimeLineChart.IntervalType;
            _interval = vm.View.TimeLineChart.Interval;

            // All four handlers must be removed again in Dispose, since the chart's events hold a
            // reference to this adapter for as long as they are attached.
            vm.View.TimeLineChart.OnChartAnnotationsCollectionChanged += TimeLineChart_OnChartAnnotationsCollectionChanged;
            vm.View.TimeLineChart.OnChartMouseEvent += TimeLineChart_OnChartMouseEvent;
            vm.View.TimeLineChart.OnModeChanged += TimeLineChart_OnModeChanged;
            vm.View.TimeLineChart.OnIntervalChanging += TimeLineChart_OnIntervalChanging;
        }

        /// <summary>
        /// Removes every ArrowAnnotationViewModel from every line of the current variety and leaves
        /// other annotation types in place. Dispatcher.Invoke blocks the caller until the UI thread
        /// has finished, so a following RestoreIvOutAnnotations never races with the removal.
        /// </summary>
        void ClearIvOutAnnotations()
        {
            if (FilterIVOut is false)
            {
                return;
            }

            // Line names are read on the calling thread before switching to the dispatcher.
            var lineNames = VM.ChartController.GetAllLineName(VM.VarietyName);
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (var lineName in lineNames)
                    {
                        var annos = VM.ChartController.GetSeriesAnnotations(VM.VarietyName, lineName);
                        foreach (var a in annos)
                        {
                            if (a is ArrowAnnotationViewModel anno)
                            {
                                VM.ChartController.RemoveSeriesAnnotation(VM.VarietyName, lineName, anno);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        /// <summary>
        /// Redraws arrows for the current interval from the cache; nothing is drawn at the Day
        /// interval. A point is kept only if its second (Second interval) or minute (any other
        /// type) is a multiple of _interval. For example, with a 5-minute interval a point at 10:15
        /// is kept and one at 10:17 is skipped. Each kept point is cloned and its time snapped with
        /// AdjustPeriodTime before drawing.
        /// </summary>
        void RestoreIvOutAnnotations()
        {
            if (FilterIVOut is false || _intervalType == IntervalType.Day)
            {
                return;
            }

            foreach (var lineName in VM.ChartController.GetAllLineName(VM.VarietyName))
            {
                if (_ivOutDataCacheByIntervalType.TryGetValue(_intervalType, out var dataByLineName)
                    && dataByLineName.TryGetValue(lineName, out var allArrData))
                {
                    var list = new List<IvLineData>();
                    foreach (var data in allArrData)
                    {
                        if (_intervalType == IntervalType.Second)
                        {
                            if (data.TradeingTime.Second % _interval != 0)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (data.TradeingTime.Minute % _interval != 0)
                            {
                                continue;
                            }
                        }
                        // Cloning keeps the cached entry's raw time unchanged, so a later switch
                        // to another interval can still filter and snap from the original time.
                        var newData = data.Clone() as IvLineData;
                        newData.TradeingTime = M2UIControl.Utilities.GlobalFunction.AdjustPeriodTime(newData.TradeingTime, _intervalType, _interval);
                        list.Add(newData);
                    }

                    // Each line is drawn by its own DrawIvOutAnnotations call, which makes its own
                    // dispatcher call.
                    DrawIvOutAnnotations(lineName, list, _intervalType);
                }
            }
        }

        /// <summary>
        /// The fields are updated first so that RestoreIvOutAnnotations filters by the new
        /// interval. The old arrows are cleared before the new ones are drawn, so arrows for two
        /// intervals never appear together.
        /// </summary>
        void TimeLineChart_OnIntervalChanging(int arg1, IntervalType arg2)
        {
            _interval = arg1;
            _intervalType = arg2;
            ClearIvOutAnnotations();
            RestoreIvOutAnnotations();
        }

        /// <summary>
        /// Walks every annotation on every line of the current variety, not only the arrows, and
        /// sets each one's visibility from the new mode.
        /// </summary>
        void TimeLineChart_OnModeChanged(ChartMode mode)
        {
            try
            {
                foreach (var lineName in VM.ChartController.GetAllLineName(VM.VarietyName))
                {
                    var annos = VM.ChartController.GetSeriesAnnotations(VM.VarietyName, lineName);
                    foreach (var a in annos)
                    {
                        // Arrows sit at raw IV values, so they are shown only in the plain (None)
                        // mode and hidden where the lines are rescaled.
                        a.IsHidden = mode != ChartMode.None;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Leaving the chart closes any open arrow detail popup; other mouse events are ignored.
        /// </summary>
        void TimeLineChart_OnChartMouseEvent(ChartMouseEvent obj)
        {
            if (obj == ChartMouseEvent.Leave)
            {
                HideAllIvOutAnnotationInfos();
            }
        }

        /// <summary>
        /// Keeps exactly one PropertyChanged handler on each arrow that is on the chart. Removed
        /// items are unsubscribed before added items are subscribed, so an arrow that is removed
        /// and re-added, as in Anno_PropertyChanged, ends up with a single handler. The chartName
        /// argument is not used.
        /// </summary>
        void TimeLineChart_OnChartAnnotationsCollectionChanged(string chartName, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is ArrowAnnotationViewModel anno)
                    {
                        anno.PropertyChanged -= Anno_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is ArrowAnnotationViewModel anno)
                    {
                        anno.PropertyChanged += Anno_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Default symbols are never expired. For other symbols split on '.' into more than four
        /// parts, part 3 is the variety and the month comes from GetSymbolMonth. For a weekly TX
        /// variety the month gets "W" plus the variety's third character. If that month is not in
        /// monthList, the method returns true with msg "variety.month". Symbols with four or fewer
        /// parts count as not expired.
        /// </summary>
        public override bool CheckSymbolExpired(string symbol, List<string> monthList, out string msg)
        {
            if (IsDefaultSymbol(symbol))
            {
                msg = "";
                return false;
            }

            var infos = symbol.Split('.');
            if (infos.Length > 4)
            {
                string varietyName = infos[3];
                string month = GetSymbolMonth(symbol);
                if (varietyName.CheckVarietyIsTXWeek())
                {
                    month += $"W{varietyName[2]}";
                }

                if (monthList.Contains(month) == false)
                {
                    msg = varietyName + "." + month;
                    WriteLog("Expired Symbol: " + msg, false);
                    return true;
                }
            }
            msg = "";
            return false;
        }

        /// <summary>
        /// Builds the month display text, then a space and the suffix, then " *" when isHot is
        /// true. Known default symbols use the month stored in Initial; other symbols use part 4,
        /// adding "W" plus the third variety character for weekly TX varieties or "MS" when the
        /// variety contains "_MS". An empty suffix becomes "ATM", so for a month displayed as "X",
        /// an empty suffix and isHot true give "X ATM *". Symbols with fewer than five parts come
        /// back unchanged, with no suffix and no star.
        /// </summary>
        public override string GetSymbolDisplayName(string symbol, bool isHot, string suffix = "")
        {
            string strResult;
            if (_monthBySymbol.TryGetValue(symbol, out string reverseMonth))
            {
                string displayName = reverseMonth.ConvertMonthDisplay();
                if (string.IsNullOrEmpty(suffix)) suffix = "ATM";
                strResult = displayName;
            }
            else
            {
                var sourceArray = symbol.Split('.');
                if (sourceArray.Length < 5)
                {
                    return symbol;
                }
                var displayName = sourceArray[4].ConvertMonthDisplay();
                if (string.IsNullOrEmpty(suffix))
                {
                    suffix = "ATM";
                }
                if (sourceArray[3].CheckVarietyIsTXWeek())
                {
                    displayName = $"{displayName}W{sourceArray[3][2]}";
                }
                else if (sourceArray[3].Contains("_MS"))
                {
                    displayName += $"MS";
                }
                strResult = displayName;
            }
            if (!string.IsNullOrEmpty(suffix))
            {
                strResult += " " + suffix;
            }
            if (isHot)
            {
                strResult += " *";
            }

            return strResult;
        }

        /// <summary>
        /// For each mix symbol, adds the display month once, adds the symbol to DefaultSymbols,
        /// records its month, and adds one key per suffix. Dictionary.Add throws on a repeated key,
        /// for example when two symbols share a display month. The catch then logs the error, and
        /// the remaining symbols are not loaded.
        /// </summary>
        public override void Initial(ClassTypeInfo typeInfo)
        {
            try
            {
                foreach (MixSymbolInfo info in Utility.GetMixSymbolList(typeInfo))
                {
                    string displayMonth = info.Month.ConvertMonthDisplay();
                    if (!_displayMonths.Contains(displayMonth)) _displayMonths.Add(displayMonth);
                    DefaultSymbols.Add(info.Symbol);
                    _monthBySymbol[info.Symbol] = info.Month;

                    foreach (var suffix in _symbolTypes)
                    {
                        string key = displayMonth + "." + suffix;
                        _symbolByKey.Add(key, info.Symbol);
                    }
                }
                WriteLog(string.Join(", ", DefaultSymbols), false);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Second intervals use the 1-second IV feed; every other interval type uses the minute IV
        /// feed. QueryIndex and PiecewiseKey are passed through unchanged.
        /// </summary>
        public override void SubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            if (intervalType == IntervalType.Second)
            {
                WriteLog($"Sub1SecIv symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}");
                QuoteService.Sub1SecIv(symbol, (int)SubscribeModeEnum.OnlySource, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            }
            else
            {
                WriteLog($"SubMinIv symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}");
                QuoteService.SubMinIv(symbol, (int)SubscribeModeEnum.OnlySource, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            }
        }

        public override void SubRealTimeData(string symbol)
        {
            WriteLog("SubGreeks symbol:[" + symbol + "]");
            QuoteService.SubGreeks(symbol, "Volatility");
            base.SubRealTimeData(symbol);
        }

        /// <summary>
        /// After unsubscribing, QueryIndex is incremented, so the next subscription made with this
        /// historyInfo sends a different index.
        /// </summary>
        public override void UnsubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            if (intervalType == IntervalType.Second)
            {
                WriteLog($"UnSub1SecIv symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}");
                QuoteService.UnSub1SecIv(symbol, (int)SubscribeModeEnum.OnlySource, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            }
            else
            {
                WriteLog($"UnSubMinIv symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}");
                QuoteService.UnSubMinIv(symbol, (int)SubscribeModeEnum.OnlySource, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            }

            historyInfo.QueryIndex++;
        }

        /// <summary>
        /// The tickSize argument is ignored; the chart is created with 4 when IVDisplayType is 1
        /// and with 2 otherwise.
        /// </summary>
        public override void CreateChart(string chartName, int? tickSize = null)
        {
            if (QuikVolModule.GobalSetting.IVDisplayType == 1)
            {
                base.CreateChart(chartName, 4);
            }
            else
            {
                base.CreateChart(chartName, 2);
            }
        }

        /// <summary>
        /// Reverses SubRealTimeData: the greeks feed is released before the base class's own
        /// unsubscribe runs.
        /// </summary>
        public override void UnsubRealTimeData(string symbol)
        {
            QuoteService.UnSubGreeks(symbol, "Volatility");
            WriteLog("UnSubGreeks symbol:[" + symbol + "]");
            base.UnsubRealTimeData(symbol);
        }


        /// <summary>
        /// The explicit interface member only forwards to the public method.
        /// </summary>
        void Interfaces.ISelectionMenu.InitializeSelectionMenuInfos(in ObservableCollection<SelectionMenuInfo> selectionMenuInfos)
        {
            InitializeSelectionMenuInfos(in selectionMenuInfos);
        }

        /// <summary>
        /// Adds one unchecked entry per display month, each with its own copy of the suffix list.
        /// The in parameter is first copied to a local because C# lambdas cannot capture in
        /// parameters.
        /// </summary>
        public void InitializeSelectionMenuInfos(in ObservableCollection<SelectionMenuInfo> in_MenuInfos)
        {
            var MenuInfos = in_MenuInfos;
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (string Month in _displayMonths)
                    {
                        MenuInfos.Add(
                            new SelectionMenuInfo()
                            {
                                DisplayName = Month,
                                Items = new ObservableCollection<string>(_symbolTypes),
                                IsChecked = false
                            });
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        /// <summary>
        /// Keys have the form "displayMonth.suffix" as built in Initial; an unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        public string GetSymbolByKey(string key)
        {
            return _symbolByKey[key];
        }

        /// <summary>
        /// Appends a clone of every flagged point to the cache for this interval and line, and
        /// returns whether any point was flagged. Entries are not deduplicated, so the same batch
        /// passed twice is cached twice. Cloning keeps the cached copy's original Value after
        /// FilterIvOut overwrites the caller's items.
        /// </summary>
        public bool CacheIvOutData(string strName, List<IvLineData> arrData, IntervalType intervalType)
        {
            if (arrData == null || arrData.Count == 0)
            {
                return false;
            }

            bool bHasIvOut = false;
            try
            {
                foreach (var item in arrData)
                {
                    if (item.IsIvOut)
                    {
                        bHasIvOut = true;
                        var newData = item.Clone() as IvLineData;
                        if (_ivOutDataCacheByIntervalType.TryGetValue(intervalType, out var dataByStrName))
                        {
                            if (dataByStrName.TryGetValue(strName, out var list))
                            {
                                list.Add(newData);
                            }
                            else
                            {
                                dataByStrName[strName] = new List<IvLineData> { newData };
                            }
                        }
                        else
                        {
                            // The first flagged point for a new interval type creates that type's
                            // inner dictionary.
                            _ivOutDataCacheByIntervalType[intervalType] = new ConcurrentDictionary<string, List<IvLineData>>();
                            _ivOutDataCacheByIntervalType[intervalType][strName] = new List<IvLineData> { newData };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return bHasIvOut;
        }

        /// <summary>
        /// Does nothing unless FilterIVOut is on and the list has items. It caches first, then
        /// redraws the arrows, and only then writes IvOutValue into Value. Because of this order,
        /// the cache and the arrows keep the raw number. For example, a point with Value 0.80 and
        /// IvOutValue 0.35 gets an arrow at 0.35 with source 0.80, and the line itself is plotted
        /// at 0.35. At the Day interval values are still replaced, but RestoreIvOutAnnotations
        /// draws no arrows.
        /// </summary>
        public void FilterIvOut(string strName, List<IvLineData> arrData, IntervalType intervalType)
        {
            if (arrData == null || arrData.Count == 0 || FilterIVOut is false)
            {
                return;
            }

            var bHasIvOut = CacheIvOutData(strName, arrData, intervalType);
            if (bHasIvOut)
            {
                ClearIvOutAnnotations();
                RestoreIvOutAnnotations();

                try
                {
                    foreach (var item in arrData)
                    {
                        if (item.IsIvOut)
                        {
                            item.Value = item.IvOutValue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }
        }

        /// <summary>
        /// Adds one arrow per flagged point on the UI thread. The line's colour and axis ids are
        /// looked up once, at the first flagged point, and reused for the rest. Red is used when
        /// GetLineStyle returns false.
        /// </summary>
        public void DrawIvOutAnnotations(string strName, List<IvLineData> arrData, IntervalType intervalType)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    var bHasIvOut = false;
                    var brush = new SolidColorBrush(Colors.Red);
                    var xAxisId = "";
                    var yAxisId = "";
                    foreach (var item in arrData)
                    {
                        if (item.IsIvOut)
                        {
                            if (!bHasIvOut)
                            {
                                bHasIvOut = true;
                                if (VM.ChartController.GetLineStyle(VM.VarietyName, strName, out var color, out int thickness))
                                {
                                    brush = new SolidColorBrush(color);
                                }
                                xAxisId = VM.ChartController.GetLineAxisId(VM.VarietyName, strName, "x");
                                yAxisId = VM.ChartController.GetLineAxisId(VM.VarietyName, strName, "y");
                            }

                            var anno = CreateIvOutAnnotation(strName, item.Value, item.IvOutValue, item.TradeingTime, brush, xAxisId, yAxisId);
                            VM.ChartController.AddSeriesAnnotation(VM.VarietyName, strName, anno);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }

        /// <summary>
        /// The arrow is placed at the filtered value; both values are kept on it for its detail
        /// display.
        /// </summary>
        ArrowAnnotationViewModel CreateIvOutAnnotation(string strName, double sourceValue, double filteredValue, DateTime time, SolidColorBrush fill, string xAxisId, string yAxisId)
        {
            ArrowAnnotationViewModel annotation = new ArrowAnnotationViewModel(strName)
            {
                X1 = time,
                Y1 = filteredValue,
                Fill = fill,
                SourceValue = sourceValue,
                FilteredValue = filteredValue,
                XAxisId = xAxisId,
                YAxisId = yAxisId,
            };
            return annotation;
        }


        /// <summary>
        /// Acts only when ShowDetailInfo turns true; the arrow is removed from its series and added
        /// back through the chart controller. Turning it false, as HideAllIvOutAnnotationInfos
        /// does, leaves the arrow where it is.
        /// </summary>
        private void Anno_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ArrowAnnotationViewModel.ShowDetailInfo))
            {
                if (sender is ArrowAnnotationViewModel anno)
                {
                    if (anno.ShowDetailInfo)
                    {
                        VM.ChartController.RemoveSeriesAnnotation(VM.VarietyName, anno.SeriesName, anno);
                        VM.ChartController.AddSeriesAnnotation(VM.VarietyName, anno.SeriesName, anno);
                    }
                }
            }
        }

        /// <summary>
        /// Turns off the detail info of every arrow on every line of the current variety; this does
        /// nothing when filtering is off.
        /// </summary>
        void HideAllIvOutAnnotationInfos()
        {
            if (FilterIVOut is false)
            {
                return;
            }

            WriteLog("");
            foreach (var lineName in VM.ChartController.GetAllLineName(VM.VarietyName))
            {
                var annos = VM.ChartController.GetSeriesAnnotations(VM.VarietyName, lineName);
                foreach (var a in annos)
                {
                    if (a is ArrowAnnotationViewModel anno)
                    {
                        anno.ShowDetailInfo = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears each inner list and dictionary before the outer one, then runs the base refresh.
        /// After this, RestoreIvOutAnnotations has nothing to draw until FilterIvOut caches new
        /// data.
        /// </summary>
        public override void Refresh()
        {
            foreach (var dictionary in _ivOutDataCacheByIntervalType.Values)
            {
                foreach (var list in dictionary.Values)
                {
                    list.Clear();
                }
                dictionary.Clear();
            }
            _ivOutDataCacheByIntervalType.Clear();

            base.Refresh();
        }

        /// <summary>
        /// Detaches the four chart handlers added in the constructor; the cache and any drawn
        /// arrows are left as they are.
        /// </summary>
        public override void Dispose()
        {
            WriteLog("");
            VM.View.TimeLineChart.OnChartAnnotationsCollectionChanged -= TimeLineChart_OnChartAnnotationsCollectionChanged;
            VM.View.TimeLineChart.OnChartMouseEvent -= TimeLineChart_OnChartMouseEvent;
            VM.View.TimeLineChart.OnModeChanged -= TimeLineChart_OnModeChanged;
            VM.View.TimeLineChart.OnIntervalChanging -= TimeLineChart_OnIntervalChanging;
        }
    }
}
