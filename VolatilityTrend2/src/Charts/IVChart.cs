/*
 * Keeps and draws implied-volatility lines on a chart, one line per display name, fed by
 * symbol-keyed history batches and by realtime ticks. CreateLine must run first, because data for
 * a symbol it has not mapped is dropped. Each line's raw values are stored twice, once by second
 * and once by minute, in sorted maps under one lock. Realtime gaps are filled second by second.
 * With noise clearing on, a line is drawn from interquartile means over a sliding window, averaged
 * again through ParseToEMA, and both results are cached per timestamp. History points flagged as
 * outliers can be replaced by filtered values and marked with arrow annotations, which are rebuilt
 * from a cache whenever the display interval changes.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Numerics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Interfaces;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Charts
{
    /// <summary>
    /// Volatility 波動率
    /// </summary>
    public class IVChart : TechnicalChartViewModel
    {
        #region Properties

        /// <summary>
        /// Display names of the lines created through CreateLine. Annotation handling, redraws and
        /// parameter updates walk this set, so a name missing here is never redrawn or cleared.
        /// </summary>
        private HashSet<string> m_existLineName = new HashSet<string>();
        /// <summary>
        /// Maps a quote symbol to its line's display name. History and realtime data for a symbol
        /// not entered here by CreateLine are ignored.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapConvertToDisplayName = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Last realtime tick (time and value) seen per display name. AddRealtimeData uses it to
        /// reject older ticks and to fill the seconds between two ticks.
        /// </summary>
        private readonly ConcurrentDictionary<string, LineData> m_mapReplenishInfo = new ConcurrentDictionary<string, LineData>();

        private readonly object m_objLockSourceData = new object();
        /// <summary>
        /// Raw values per "name-Second" and "name-Minute" key, kept sorted by time, where a
        /// repeated timestamp overwrites the earlier value. Every read and write goes through
        /// m_objLockSourceData because SortedDictionary is not thread-safe.
        /// </summary>
        private readonly Dictionary<string, SortedDictionary<DateTime, double>> m_mapSourceData = new Dictionary<string, SortedDictionary<DateTime, double>>();

        /// <summary>
        /// Interquartile means cached per source key and timestamp, each being the mean of the
        /// window of raw points ending at that timestamp. An entry only holds for the window size
        /// it was computed with, which is why ClearData empties these.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<DateTime, double>> m_mapIQM = new ConcurrentDictionary<string, ConcurrentDictionary<DateTime, double>>();
        /// <summary>
        /// Smoothed results cached per source key and timestamp, so CalAllSmoothData only computes
        /// points it has not produced before.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<DateTime, double>> m_mapEMA = new ConcurrentDictionary<string, ConcurrentDictionary<DateTime, double>>();

        /// <summary>
        /// Smoothing settings per display name. CreateLine adds a default model, and the smoothing
        /// methods index this map directly, so a line must be created before they run for it.
        /// </summary>
        public Dictionary<string, NoiseClearingModel> NameToNoiseClearingMap = new Dictionary<string, NoiseClearingModel>();

        /// <summary>
        /// Clones of history points flagged as outliers, grouped by interval type and display name.
        /// They are kept so that arrow annotations can be rebuilt after being cleared or after the
        /// display interval changes.
        /// </summary>
        private readonly ConcurrentDictionary<IntervalType, ConcurrentDictionary<string, List<IvLineData>>> _ivOutDataCacheByIntervalType = new ConcurrentDictionary<IntervalType, ConcurrentDictionary<string, List<IvLineData>>>();

        /// <summary>
        /// Raised with false at the end of UpdateLine, after every line has been redrawn with the
        /// new smoothing settings.
        /// </summary>
        public event Action<bool> OnParamChanged;

        private bool m_bFilterIVOut;

        /// <summary>
        /// 是否過濾異常值
        /// </summary>
        public bool FilterIVOut
        {
            get { return m_bFilterIVOut; }
            // FilterIvOut, ClearIvOutAnnotations and RestoreIvOutAnnotations read this as the
            // switch for outlier handling. AddHistoryData checks the backing field together with
            // the global BDMode setting.
            set { SetProperty(ref m_bFilterIVOut, value); }
        }

        public IVChart(string strVarietyNameCode, int iUniKey, int iYAxisDecimalPoint, IMainViewModelProperty objMainViewModel, List<TradingTimeInfo> arrTradingTimeInfo, ChartDataType enumChartDataType, IntervalType enumIntervalType, Dictionary<string, SortedDictionary<DateTime, double>> blankData) : base(strVarietyNameCode, iUniKey, iYAxisDecimalPoint, objMainViewModel, arrTradingTimeInfo, enumChartDataType, enumIntervalType, blankData)
        {
            // Sets the chart kind and a localized title before any line exists.
            ChartType = Chart.IV;
            Title = VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.IV");

            // Every arrow annotation added to the collection gets its detail toggle watched
            // through Annotations_CollectionChanged.
            Annotations.CollectionChanged += Annotations_CollectionChanged;
        }
        #endregion

        #region Event
        /// <summary>
        /// Keeps Anno_PropertyChanged attached to exactly the arrow annotations currently in the
        /// collection: removed items are unhooked, then added items are hooked.
        /// Anno_PropertyChanged itself removes and re-adds an arrow, and these two steps leave that
        /// arrow with one subscription rather than two.
        /// </summary>
        private void Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var arrowAnn = item as ArrowAnnotationViewModel;
                    if (arrowAnn != null)
                        arrowAnn.PropertyChanged -= Anno_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var arrowAnn = item as ArrowAnnotationViewModel;
                    if (arrowAnn != null)
                        arrowAnn.PropertyChanged += Anno_PropertyChanged;
                }
            }
        }        
        #endregion

        #region Override
        /// <summary>
        /// Registers a line. It makes sure a default smoothing model exists, and creates empty
        /// second and minute storage plus their caches only when they are absent, so calling it
        /// again for an existing name keeps its data. It then maps the symbol to the name before
        /// the base class builds the line.
        /// </summary>
        public override void CreateLine(string strSymbol, string strName, bool bNeedToSubQuote = true, string a = "")
        {
            if (!NameToNoiseClearingMap.ContainsKey(strName))
            {
                NameToNoiseClearingMap.Add(strName, new NoiseClearingModel());
            }

            lock (m_objLockSourceData)
            {
                // Keys have the form "<name>-<interval>", the same format AddValue, the smoothing
                // methods, DeleteLine and ClearData rebuild, so all of them must stay in step.
                string strKeyAddMap = string.Format("{0}-{1}", strName, IntervalType.Second);
                if (!m_mapSourceData.ContainsKey(strKeyAddMap))
                {
                    m_mapSourceData[strKeyAddMap] = new SortedDictionary<DateTime, double>();
                    m_mapIQM[strKeyAddMap] = new ConcurrentDictionary<DateTime, double>();
                    m_mapEMA[strKeyAddMap] = new ConcurrentDictionary<DateTime, double>();
                }
                strKeyAddMap = string.Format("{0}-{1}", strName, IntervalType.Minute);
                if (!m_mapSourceData.ContainsKey(strKeyAddMap))
                {
                    m_mapSourceData[strKeyAddMap] = new SortedDictionary<DateTime, double>();
                    m_mapIQM[strKeyAddMap] = new ConcurrentDictionary<DateTime, double>();
                    m_mapEMA[strKeyAddMap] = new ConcurrentDictionary<DateTime, double>();
                }
            }

            m_mapConvertToDisplayName[strSymbol] = strName;
            m_existLineName.Add(strName);
            base.CreateLine(strSymbol, strName);
        }
        /// <summary>
        /// Removes the name from the set and the smoothing settings, then drops both interval
        /// stores and their caches under the lock, before the base class removes the drawn line.
        /// </summary>
        public override void DeleteLine(string strName)
        {
            m_existLineName.Remove(strName);
            NameToNoiseClearingMap.Remove(strName);
            lock (m_objLockSourceData)
            {
                string strKeyAddMap = string.Format("{0}-{1}", strName, IntervalType.Second);
                m_mapSourceData.Remove(strKeyAddMap);
                m_mapIQM.TryRemove(strKeyAddMap, out var _);
                m_mapEMA.TryRemove(strKeyAddMap, out var _);
                strKeyAddMap = string.Format("{0}-{1}", strName, IntervalType.Minute);
                m_mapSourceData.Remove(strKeyAddMap);
                m_mapIQM.TryRemove(strKeyAddMap, out var _);
                m_mapEMA.TryRemove(strKeyAddMap, out var _);
            }
            base.DeleteLine(strName);
        }
        /// <summary>
        /// Feeds one history batch for a symbol, ignoring unknown symbols. A complete flag first
        /// marks the line drawable and calls RestoreComplete. Non-empty data is optionally
        /// outlier-filtered, written into the store for its interval, and drawn either smoothed or
        /// as received. For any mapped symbol the history subscription is released at the end, even
        /// when the batch is empty.
        /// </summary>
        public void AddHistoryData(string strSymbol, IntervalType enumType, List<IvLineData> arrData, bool bIsComplete)
        {
            if (!m_mapConvertToDisplayName.TryGetValue(strSymbol, out var strName))
            {
                return;
            }

            if (bIsComplete)
            {
                SetLineCanDrawData(strName);
                RestoreComplete(strSymbol, enumType);
            }

            if (arrData != null && arrData.Count != 0)
            {
                // Filtering runs only when the chart switch is on and the global BDMode equals 1.
                // FilterIvOut then changes values in arrData in place before they are stored.
                if (m_bFilterIVOut && VolatilityTrend2Module.m_objIGobalSetting.BDMode == 1)
                {
                    FilterIvOut(strName, ref arrData, enumType);
                }

                // Points are stored before drawing because the smoothed path recomputes from the
                // whole stored series of this interval, not just this batch.
                foreach (IvLineData objData in arrData)
                {
                    AddValue(strName,objData.TradeingTime, objData.Value, enumType);
                }


                if (NameToNoiseClearingMap.TryGetValue(strName, out var NoiseClearing) && NoiseClearing.IsEnable)
                {
                    // The smoothed output covers every stored point of this interval that has full
                    // windows, so a later batch also redraws earlier points.
                    List<LineData> CalSmoothline = CalAllSmoothData(strName, enumType);
                    DrawLineRange(strName, enumType, CalSmoothline);
                }
                else
                {
                    // Without smoothing, only this batch goes to DrawLineRange, already carrying
                    // filtered values when filtering ran.
                    DrawLineRange(strName, enumType, arrData);
                }
            }
            UnsubHistoryQuote(strSymbol, enumType);            
        }

        #region IvOut過濾

        /// <summary>
        /// 快取IvOut歷史資料
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="arrData"></param>
        /// <param name="intervalType"></param>
        /// <returns></returns>
        private bool CacheIvOutData(string strName, List<IvLineData> arrData, IntervalType intervalType)
        {
            // Returns true when at least one point in the batch is flagged. Flagged points are
            // appended to the list for their interval and name, and the inner dictionary or list
            // is created on first use. An exception is logged and the result found so far is
            // returned.
            if (arrData == null || arrData.Count == 0)
            {
                return false;
            }
            bool isIvOutData = false;

            try
            {
                foreach (var item in arrData)
                {
                    if (item.IsIvOut) //異常值(原始值 != 過濾值)
                    {
                        isIvOutData = true;
                        // The clone is taken before FilterIvOut overwrites the item's Value, so
                        // the cached copy still holds the raw value next to IvOutValue.
                        var ivLine = item.Clone() as IvLineData;                        
                        if (_ivOutDataCacheByIntervalType.TryGetValue(intervalType, out var IvOutDataByName))
                        {
                            if (IvOutDataByName.TryGetValue(strName, out var IvLineDatas))
                            {
                                IvLineDatas.Add(ivLine);
                            }
                            else
                            {
                                IvOutDataByName[strName] = new List<IvLineData> { ivLine };
                            }
                        }
                        else
                        {
                            // The first outlier for an interval type creates its per-name
                            // dictionary and that name's list together.
                            _ivOutDataCacheByIntervalType[intervalType] = new ConcurrentDictionary<string, List<IvLineData>>();
                            _ivOutDataCacheByIntervalType[intervalType][strName] = new List<IvLineData> { ivLine };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }
            return isIvOutData;
        }

        /// <summary>
        /// 清除IvOut Annotation
        /// </summary>
        private void ClearIvOutAnnotations()
        {
            // Does nothing while filtering is off.
            if (!FilterIVOut)
            {
                return;
            }

            // Runs synchronously on the application dispatcher, so the caller waits until removal
            // is finished before RestoreIvOutAnnotations draws again. Each line's own list is
            // emptied after its items leave the chart collection, so later clears, hides and mode
            // changes see no removed arrows.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    foreach (var strName in m_existLineName)
                    {
                        var lineData = GetLineStatus(strName);
                        if (lineData != null)
                        {
                            foreach (var annotation in lineData.Annotations)
                            {
                                Annotations.Remove(annotation);
                            }
                            lineData.Annotations.Clear();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}");
                }
                
            }));
        }

        /// <summary>
        /// 還原IvOut Annotations
        /// </summary>
        private void RestoreIvOutAnnotations()
        {
            // Rebuilds arrows for every line from the cache of the current IntervalType rather
            // than the interval a batch arrived with. Switching the display interval therefore
            // shows the outliers recorded for that interval.
            if (!FilterIVOut)
            {
                return;
            }

            foreach (var strName in m_existLineName)
            {
                if (_ivOutDataCacheByIntervalType.TryGetValue(IntervalType, out var IvOutDataByName)
                    && IvOutDataByName.TryGetValue(strName, out var IvLineDatas))
                {
                    List<IvLineData> newIvLineDatas = new List<IvLineData>();
                    foreach (var item in IvLineDatas)
                    {
                        // Keeps only outliers on the last unit of each bucket of Interval units.
                        // With Interval 5, seconds (or minutes) 4, 9 and 14 pass because 4 % 5 + 1
                        // == 5, while 3 gives 4 and is skipped. With Interval 1 every point
                        // passes, since x % 1 + 1 is always 1.
                        if (IntervalType == IntervalType.Second)
                        {
                            if (item.TradeingTime.Second % Interval + 1 != Interval)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (item.TradeingTime.Minute % Interval + 1 != Interval)
                            {
                                continue;
                            }
                        }

                        // The clone, not the cached entry, is retimed with AdjustPeriodTime, so
                        // the cache keeps original times for later rebuilds at other intervals.
                        var clone = item.Clone() as IvLineData;
                        clone.TradeingTime = GlobalFunction.AdjustPeriodTime(clone.TradeingTime, IntervalType, Interval);
                        newIvLineDatas.Add(clone);
                    }

                    DrawIvOutAnnotations(strName, newIvLineDatas);
                }
            }
        }

        /// <summary>
        /// 重新過濾IvOut資料
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="arrData"></param>
        /// <param name="intervalType"></param>
        private void FilterIvOut(string strName, ref List<IvLineData> arrData, IntervalType intervalType)
        {
            // Empty input or a disabled switch leaves arrData unchanged.
            if (arrData == null || arrData.Count == 0 || !FilterIVOut)
            {
                return;
            }

            // Annotations are rebuilt only when this batch contained outliers. All lines' arrows
            // are cleared and then redrawn from the cache, which now includes this batch, so
            // arrows from earlier rebuilds are not left beside the new ones.
            if (CacheIvOutData(strName, arrData, intervalType))
            {
                ClearIvOutAnnotations();

                RestoreIvOutAnnotations();

                try
                {
                    // Each flagged point gets its filtered value in place. Because the list is the
                    // caller's, AddHistoryData stores and draws the filtered values.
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
                    WriteLog($"{ex}");
                }
            }
        }

        /// <summary>
        /// 畫IvOut Annotation
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="arrData"></param>
        private void DrawIvOutAnnotations(string strName, List<IvLineData> arrData)
        {
            // Creates and adds the arrows on the UI thread, filled with the line's color when its
            // status is found and red otherwise. Each arrow goes into the line's own list, which
            // ClearIvOutAnnotations, HideAllIvOutAnnotationInfos and SetMode walk, and into the
            // chart collection, which hooks its PropertyChanged through
            // Annotations_CollectionChanged.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    var brush = new SolidColorBrush(Colors.Red);
                    var _chartLineControlVM = GetLineStatus(strName);
                    if (_chartLineControlVM != null)
                    {
                        brush = _chartLineControlVM.LineColor;
                    }

                    foreach (var item in arrData)
                    {
                        if (item.IsIvOut)
                        {
                            var ivOutAnno = CreateIvOutAnnotation(item.Value, item.IvOutValue, item.TradeingTime, brush);
                            _chartLineControlVM.Annotations.Add(ivOutAnno);
                            this.Annotations.Add(ivOutAnno);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}");
                }

            }));
        }

        /// <summary>
        /// Anchors the arrow at the point's time and filtered value, and carries both the raw and
        /// the filtered value for its detail display.
        /// </summary>
        private ArrowAnnotationViewModel CreateIvOutAnnotation(double sourceValue, double filteredValue, DateTime time, SolidColorBrush fill)
        {
            return new ArrowAnnotationViewModel
            {
                X1 = time,
                Y1 = filteredValue,
                Fill = fill,
                SourceValue = sourceValue,
                FilteredValue = filteredValue
            };
        }

        #region 異常值提示事件

        /// <summary>
        /// When an arrow's ShowDetailInfo turns true, the arrow is removed and re-added, which
        /// moves it to the end of the chart's annotation collection. Turning it false does nothing
        /// here. The collection change rehooks this same handler once.
        /// </summary>
        private void Anno_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var anno = sender as ArrowAnnotationViewModel;
            if (e.PropertyName == nameof(ArrowAnnotationViewModel.ShowDetailInfo) && anno != null)
            {
                if (anno.ShowDetailInfo)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Annotations.Remove(anno);
                        Annotations.Add(anno);
                    });
                }
            }
        }

        /// <summary>
        /// Sets ShowDetailInfo to false on every arrow of every line. Anno_PropertyChanged only
        /// reacts to true, so no arrow is moved by this.
        /// </summary>
        public void HideAllIvOutAnnotationInfos()
        {
            foreach (var strName in m_existLineName)
            {
                var lineData = GetLineStatus(strName);
                if (lineData != null)
                {
                    foreach (var annotation in lineData.Annotations)
                    {
                        var arrow = annotation as ArrowAnnotationViewModel;
                        if (arrow != null)
                        {
                            arrow.ShowDetailInfo = false;
                        }
                    }
                }
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Handles one realtime tick. Unknown symbols and NaN values are ignored. A tick older than
        /// the last one for its line is dropped, while an equal time is kept and overwrites. The
        /// seconds between the previous tick and this one are filled with the previous value when
        /// the previous tick was not at a close time and the gap is under 48 hours. The tick is
        /// then stored at both intervals and drawn.
        /// </summary>
        public void AddRealtimeData(string strSymbol, DateTime daTime, double dValue)
        {
            if (!m_mapConvertToDisplayName.ContainsKey(strSymbol))
            {
                return;
            }

            if (double.IsNaN(dValue)) return;

            string strName = m_mapConvertToDisplayName[strSymbol];            

            //補時間
            if (m_mapReplenishInfo.ContainsKey(strName))
            {
                // Example: the previous tick is at 10:00:03 with 21.5 and the new one at 10:00:07,
                // so ReplenishTime writes 21.5 at 10:00:04, :05 and :06, for those seconds that
                // are drawable, before this tick is stored.
                if (daTime < m_mapReplenishInfo[strName].TradeingTime)
                {
                    return;
                }
                else
                {
                    if (!CheckIsCloseTime(m_mapReplenishInfo[strName].TradeingTime))
                    {
                        if ((daTime - m_mapReplenishInfo[strName].TradeingTime).TotalHours < 48)
                        {
                            ReplenishTime(strName, m_mapReplenishInfo[strName].TradeingTime, daTime, m_mapReplenishInfo[strName].Value);
                        }
                    }
                }
            }
            else
            {
                // The first tick for a line only creates the record, so no gap fill happens.
                m_mapReplenishInfo[strName] = new LineData(); ;
            }

            // Recorded before storing, so the next tick is compared against this one.
            m_mapReplenishInfo[strName].TradeingTime = daTime;
            m_mapReplenishInfo[strName].Value = dValue;

            // Both stores are updated on every tick, so switching the display interval later finds
            // data in either.
            AddValue(strName, daTime, dValue, IntervalType.Second, bIsRealTime: true);
            AddValue(strName, daTime, dValue, IntervalType.Minute, bIsRealTime: true);

            // Smoothed drawing needs noise clearing on and enough stored points. CalLastSmoothData
            // returns false otherwise, and the raw value is drawn instead.
            if (NameToNoiseClearingMap.TryGetValue(strName, out var NoiseClearing))
            {
                if (NoiseClearing.IsEnable && CalLastSmoothData(strName, daTime, out var dEMA))
                {
                    DrawLine(strName,daTime, dEMA);
                }
                else
                {
                    DrawLine(strName, daTime, dValue);
                }
            }
            else
            {
                DrawLine(strName, daTime, dValue);
            }
        }

        #region Method
        /// <summary>
        /// Writes one value into the store for its interval and skips names that have no store.
        /// Second values keep their full time. Minute values are keyed to a minute: realtime ones
        /// through ConvertToMinTime and history ones through ConvertToZeroSecond. Several values in
        /// one minute therefore overwrite the same entry, and the last one wins. Exceptions are
        /// logged.
        /// </summary>
        private void AddValue(string strName, DateTime daTime, double dValue, IntervalType enumType, bool bIsRealTime = false)
        {
            try
            {
                string strKey = string.Format("{0}-{1}", strName, enumType);

                if (enumType == IntervalType.Minute)
                {
                    //分時儀表板
                    if (bIsRealTime)
                    {
                        bool bIsCanDraw = GlobalFunction.CanDraw(m_arrTradingTimeInfo, daTime, false);                        
                        daTime = GlobalFunction.ConvertToMinTime(daTime);

                        //取消休盤時間轉換分時，避免殘留畫圖
                        if (bIsCanDraw && !GlobalFunction.CanDraw(m_arrTradingTimeInfo, daTime, false))
                        {
                            daTime = daTime.AddMinutes(-1);
                        }
                    }
                    else
                    {
                        daTime = GlobalFunction.ConvertToZeroSecond(daTime);
                    }
                }

                lock (m_objLockSourceData)
                {
                    if (m_mapSourceData.ContainsKey(strKey))
                    {
                        m_mapSourceData[strKey][daTime] = dValue;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}");
            }
        }

        /// <summary>
        /// Steps one second at a time from just after daLastTime up to, but not including, daTime.
        /// Each second that CanDraw accepts gets dValue in both stores and is drawn, smoothed when
        /// noise clearing is on and CalLastSmoothData succeeds. Seconds outside trading time get no
        /// value and no drawing.
        /// </summary>
        private void ReplenishTime(string strName, DateTime daLastTime, DateTime daTime, double dValue)
        {
            try
            {
                daLastTime = daLastTime.AddSeconds(1);
                for (; daLastTime < daTime; daLastTime = daLastTime.AddSeconds(1))
                {
                    if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, daLastTime, false))
                    {                        
                        AddValue(strName,daLastTime, dValue, IntervalType.Second, bIsRealTime: true);
                        AddValue(strName, daLastTime, dValue, IntervalType.Minute, bIsRealTime: true);
                        if (NameToNoiseClearingMap.TryGetValue(strName, out var NoiseClearing))
                        {
                            if (NoiseClearing.IsEnable && CalLastSmoothData(strName, daTime, out var dEMA))
                            {
                                DrawLine(strName, daLastTime, dEMA);
                            }
                            else
                            {
                                DrawLine(strName, daLastTime, dValue);
                            }
                        }
                        else
                        {
                            DrawLine(strName, daLastTime, dValue);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}");
            }
        }

        /// <summary>
        /// Rebuilds the smoothed series for one interval from a snapshot of its stored points,
        /// holding the lock throughout. Step one fills missing interquartile means, each over the P
        /// values ending at a timestamp. Step two takes each of the newest Count − P − E + 1
        /// timestamps, feeds the E latest means, oldest first, to ParseToEMA, and caches the
        /// result. Cached values are reused. ConcurrentBag keeps no time order in the returned
        /// list.
        /// </summary>
        private List<LineData> CalAllSmoothData(string strName, IntervalType enumType)
        {
            List<KeyValuePair<DateTime, double>> objSourceData;
            ConcurrentBag<LineData> arrData = new ConcurrentBag<LineData>();
            string strSourceKey = string.Format("{0}-{1}", strName, enumType);
            // The parameters and the source key both come from enumType.
            int CalSmoothingPoints = NameToNoiseClearingMap[strName].GetCalSmoothingPoints(enumType);
            int CalEMAPeriod = NameToNoiseClearingMap[strName].GetCalEMAPeriod(enumType);
            try
            {
                lock (m_objLockSourceData)
                {
                    if (m_mapSourceData.ContainsKey(strSourceKey))
                    {                        
                        objSourceData = m_mapSourceData[strSourceKey].ToList();
                        int TotalCalSmoothTimes = objSourceData.Count - CalSmoothingPoints - CalEMAPeriod + 1;

                        // Iteration i covers the point at index Count−1−i, with window indices
                        // Count−P−i to Count−1−i. Example: Count 10 and P 3 give i from 0 to 7,
                        // and i 7 uses indices 0..2. When Count is below P the range is empty and
                        // nothing runs.
                        Parallel.For(0, objSourceData.Count - CalSmoothingPoints + 1, i =>
                        {
                            DateTime daTime = objSourceData[objSourceData.Count - 1 - i].Key;
                            if (!m_mapIQM[strSourceKey].ContainsKey(daTime))
                            {
                                List<double> datas = objSourceData.GetRange(objSourceData.Count - CalSmoothingPoints - i, CalSmoothingPoints).Select(a => a.Value).ToList();
                                double dIQM = GetIQM(datas);
                                m_mapIQM[strSourceKey][daTime] = dIQM;
                            }
                        });

                        // Example: Count 10, P 3 and E 4 give 4 outputs, at indices 9 down to 6.
                        // The oldest, index 6, uses the means at indices 3..6, whose windows cover
                        // raw indices 1..6. A count of zero or less produces an empty result.
                        Parallel.For(0, TotalCalSmoothTimes, i =>
                        {
                            List<double> avgs = new List<double>();
                            DateTime daTime = objSourceData[objSourceData.Count - 1 - i].Key;
                            double dlastEMA = 0;
                            if (m_mapEMA[strSourceKey].ContainsKey(daTime))
                            {
                                dlastEMA = m_mapEMA[strSourceKey][daTime];
                            }
                            else
                            {
                                // Gathers the E means ending at this timestamp, oldest first. A
                                // mean that is not cached is computed from its window and cached
                                // the same way as in step one.
                                for (int ii = CalEMAPeriod - 1; ii >= 0; ii--)
                                {
                                    DateTime K = objSourceData[objSourceData.Count - 1 - i - ii].Key;
                                    double V = 0;
                                    if (m_mapIQM[strSourceKey].ContainsKey(K))
                                    {
                                        V = m_mapIQM[strSourceKey][K];
                                    }
                                    else
                                    {
                                        List<double> E = objSourceData.GetRange(objSourceData.Count - CalSmoothingPoints - i - ii, CalSmoothingPoints).Select(a => a.Value).ToList();
                                        V = GetIQM(E);
                                        m_mapIQM[strSourceKey][K] = V;
                                    }
                                    avgs.Add(V);
                                }
                                dlastEMA = ParseToEMA(avgs, CalEMAPeriod);


                                m_mapEMA[strSourceKey][daTime] = dlastEMA;
                            }
                            arrData.Add(new LineData() { TradeingTime = daTime, Value = dlastEMA });
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }

            return arrData.ToList();
        }



        /// <summary>
        /// Computes only the newest smoothed value for the current display interval, gathering the
        /// E latest means oldest first. Cached means are reused except the newest, which is always
        /// recomputed, because realtime ticks keep overwriting the latest timestamp and change its
        /// window. Returns false with NaN when there are too few points, the store is missing, or
        /// an exception is logged. The result is cached under the tick's time.
        /// </summary>
        private bool CalLastSmoothData(string strName, DateTime daTime, out double dValue)
        {
            string strSourceKey = string.Format("{0}-{1}", strName, m_enumIntervalType);
            dValue = double.NaN;
            int CalSmoothingPoints = NameToNoiseClearingMap[strName].GetCalSmoothingPoints(m_enumIntervalType);
            int CalEMAPeriod = NameToNoiseClearingMap[strName].GetCalEMAPeriod(m_enumIntervalType);
            try
            {
                lock (m_objLockSourceData)
                {
                    if (m_mapSourceData.ContainsKey(strSourceKey))
                    {
                        List<KeyValuePair<DateTime, double>> objSourceData = m_mapSourceData[strSourceKey].ToList();

                        // Needs P + E − 1 points. Example: P 3 and E 4 require 6, and with exactly
                        // 6 the oldest mean, at index 2, uses raw indices 0..2.
                        if (objSourceData.Count >= CalSmoothingPoints + CalEMAPeriod - 1)
                        {
                            List<double> avgs = new List<double>();
                            for (int i = CalEMAPeriod - 1; i >= 0; i--)
                            {
                                DateTime K= objSourceData[objSourceData.Count - 1 - i].Key;
                                double V = 0;
                                if (m_mapIQM[strSourceKey].ContainsKey(K)&&i!=0)
                                {
                                    V = m_mapIQM[strSourceKey][K];
                                }
                                else
                                {
                                    List<double> datas = objSourceData.GetRange(objSourceData.Count - CalSmoothingPoints - i, CalSmoothingPoints).Select(a => a.Value).ToList();
                                    V = GetIQM(datas);
                                    m_mapIQM[strSourceKey][K] = V;
                                }
                                avgs.Add(V);
                            }
                            dValue = ParseToEMA(avgs, CalEMAPeriod);

                            m_mapEMA[strSourceKey][daTime] = dValue;
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}");
            }

            return false;
        }



        /// <summary>
        /// Sorts the list in place, removes Math.Round(n/4) values from each end (none when n is 2
        /// or less), and averages the rest. Math.Round rounds halves to even, so n 6 removes 2 per
        /// side (1.5 → 2) and leaves 2 values, n 10 removes 2 (2.5 → 2) and leaves 6, and n 5
        /// removes 1 and leaves 3. Callers pass freshly built lists, so stored data is not
        /// reordered.
        /// </summary>
        private double GetIQM(List<double> datas)
        {
            datas.Sort();
            double result = 0;
            int iStart = (int)Math.Round(datas.Count / 4.0);
            if (datas.Count <= 2)
                iStart = 0;
            for (int i = iStart; i < datas.Count - iStart; i++)
            {
                result += datas[i];
            }

            return result / (datas.Count - 2 * iStart);
        }

        /// <summary>
        /// 將此陣列指數化, 傳回指數化後的陣列, 且陣列元素個數與原陣列相同; 使用的公式: S(t) = Y(t)*a + S(t-1)*(1-a)
        /// </summary>
        /// <param name="sourceData">來源陣列</param>
        /// <param name="period">幾日均線</param>
        /// <param name="smooth">平滑參數(此參數一般為2)</param>
        /// <returns></returns>
        public double ParseToEMA(List<double> sourceData, int period, int smooth = 2)
        {
            // The weight is a = smooth / (period + 1). The first period entries produce a running
            // simple average, and only later entries use the recursive weighting; only the last
            // value is returned. Both callers pass exactly period values, so the result is their
            // plain mean. Example: period 3 and values 1, 2, 6 give 1, 1.5, 3 and return 3. A
            // fourth value of 10 would give 10·0.5 + 3·0.5 = 6.5.
            List<double> result = new List<double>();
            double a = (double)smooth / (1 + period);
            double preData = 0; //每次記錄剛剛算出來的指數平滑值, 以供下次計算
            for (int i = 0; i < sourceData.Count; i++)
            {
                double ema = (i > period - 1) ? sourceData[i] * a + result.Last() * (1 - a) : (preData += sourceData[i]) / (i + 1);
                result.Add(ema);
            }

            return result.Last();
        }

        #endregion

        #region 演算法
        /// <summary>
        /// Applies new smoothing settings. Each line's model is updated and its caches and drawn
        /// data are cleared before any line is redrawn, because cached means and results depend on
        /// the window sizes. Raw stores are kept, so redrawing recomputes from them at the current
        /// display interval. The loops walk a copied list. An exception is logged and skips the
        /// remaining steps, including OnParamChanged.
        /// </summary>
        public void UpdateLine()
        {
            try
            {                
                var iEnumMap = new List<string>(m_existLineName);
                foreach (var iMap in iEnumMap)
                {
                    NameToNoiseClearingMap[iMap].Update();
                    ClearData(iMap);
                    WriteLog($"DataPointsForSmoothing:{ NameToNoiseClearingMap[iMap].DataPointsForSmoothing}, EMAPeriod:{NameToNoiseClearingMap[iMap].EMAPeriod}, EnableNoiseClearing:{NameToNoiseClearingMap[iMap].IsEnable}", false);
                }
                foreach (var iMap in iEnumMap)
                {
                    ReDrawLine(iMap);
                }

                OnParamChanged?.Invoke(false);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}");
            }            
        }
        /// <summary>
        /// Acts only when the interval type or count changes, and stores 0 as 1. Unlike UpdateLine,
        /// it calls base.ClearData, so the cached means and results are kept. Lines are then
        /// redrawn from the stored data, and the arrows are rebuilt for the new interval.
        /// </summary>
        public override void SetDisplayInterval(int iInterval, IntervalType enumType)
        {
            if (enumType != m_enumIntervalType || iInterval != m_iInterval)
            {
                m_iInterval = (iInterval == 0) ? 1 : iInterval;
                m_enumIntervalType = enumType;

                var iEnumMap = new List<string>(m_existLineName);
                foreach (var iMap in iEnumMap)
                {
                    base.ClearData(iMap);
                }

                foreach (var iMap in iEnumMap)
                {
                    ReDrawLine(iMap);
                }


                ClearIvOutAnnotations();
                RestoreIvOutAnnotations();

            }
        }

        /// <summary>
        /// Empties the mean and result caches of both interval keys, each only when both caches
        /// exist for it. Raw stores are left untouched before the base class clears the line.
        /// </summary>
        protected override void ClearData(string strName)
        {
            string strKeyAddMap = string.Format("{0}-{1}", strName, IntervalType.Second);

            if (m_mapIQM.ContainsKey(strKeyAddMap) && m_mapEMA.ContainsKey(strKeyAddMap))
            {
                m_mapIQM[strKeyAddMap].Clear();
                m_mapEMA[strKeyAddMap].Clear();
            }
            strKeyAddMap = string.Format("{0}-{1}", strName, IntervalType.Minute);
            if (m_mapIQM.ContainsKey(strKeyAddMap) && m_mapEMA.ContainsKey(strKeyAddMap))
            {
                m_mapIQM[strKeyAddMap].Clear();
                m_mapEMA[strKeyAddMap].Clear();
            }
            base.ClearData(strName);
        }


        /// <summary>
        /// Draws the output of CalAllSmoothData for the current display interval, which is how
        /// UpdateLine and SetDisplayInterval repaint a line.
        /// </summary>
        private void ReDrawLine(string strName)
        {
            List<LineData> CalSmoothline = CalAllSmoothData(strName, m_enumIntervalType);
            DrawLineRange(strName, m_enumIntervalType, CalSmoothline);
        }
        #endregion
        public override void SetMode(ChartMode enumMode)
        {

            // Applies the visibility rule to each arrow in every line's own list before the mode
            // is passed to the base class.
            foreach (var strName in m_existLineName)
            {
                var lineData = GetLineStatus(strName);
                if (lineData != null)
                {
                    foreach (var annotation in lineData.Annotations)
                    {
                        // Arrows are shown only in the plain (None) mode, where the values are not rescaled.
                        annotation.IsHidden = enumMode != ChartMode.None;
                    }
                }
            }

            base.SetMode(enumMode);
        }
        #endregion
    }
}
