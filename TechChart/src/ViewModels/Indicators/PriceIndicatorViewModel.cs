/*
 * Drives the main price pane of a chart. It keeps one OHLC data series for the default series name
 * and fills it with placeholder bars until history arrives. AddRagneData merges each history batch
 * into bars for the current period, and the first batch releases the ticks that AddData queued
 * until then. Later AddData calls extend or update the newest bar and move a horizontal last-price
 * marker. Raw bars live in SourceDataDict under LockSourceDataObject, while the displayed series
 * is guarded by seriesObject. UpdatePeriodType, Reload and ChangeSeriesType rebuild the data,
 * subscription or renderable model, and the style manager's row and column keys tie the settings
 * dialog, SetTheme and the saved setting string together.
 */
using Puzzle.Predefine.Command;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Utilities;
using TechChart.ViewModels.Indicators.Interfaces;
using TechChart.Views;

namespace TechChart.ViewModels.Indicators
{
    /// <summary>
    /// 行情指標viewmodel
    /// </summary>
    internal class PriceIndicatorViewModel : IndicatorViewModelBase, IAddData
    {
        /// <summary>
        /// 紀錄分線空白假資料
        /// </summary>
        private readonly List<KDataModel> _minFakeDataCache;

        /// <summary>
        /// 紀錄日線空白假資料
        /// </summary>
        private readonly List<KDataModel> _dayFakeDataCache;

        /// <summary>
        /// 紀錄第一次收到歷史資料前資料佇列
        /// </summary>
        private readonly Dictionary<string, Queue<DataModel>> _dataQueue;

        /// <summary>
        /// 折線顯示模型
        /// </summary>
        public IRenderableSeriesViewModel RenderableSeriesViewModel
        {
            // ChangeSeriesType replaces this model, and every method here reads the current one
            // through this property. Each replacement is handed the same DataSeries instance, so
            // the bars survive a change of chart type.
            get;
            private set;
        }

        /// <summary>
        /// 指標類型
        /// </summary>
        public override IndicatorType IndicatorType
        {
            // The value is the same whatever chart type is currently shown, so the candle, OHLC,
            // mountain and line forms all count as one price indicator.
            get
            {
                return IndicatorType.Price;
            }
        }

        /// <summary>
        /// 更新圖表資料
        /// </summary>
        public event Action UpdateDataAction;

        /// <summary>
        /// 重置圖表資料
        /// </summary>
        public event Action ResetDataAction;

        /// <summary>
        /// 目前span期別對應空白假資料
        /// </summary>
        public List<KDataModel> CurrentFakeDataCache
        {
            // This property always points at one of the two cached lists and is never a copy. The
            // constructor, UpdatePeriodType and Reload choose the daily list for OneDay and the
            // minute list for any other period. UpdateSeriesInfo treats its Count as the first
            // index of real data.
            get;
            private set;
        }

        /// <summary>
        /// 已無更多資料註記
        /// </summary>
        public NoMoreDataAnnotation NoMoreDataAnnotation
        {
            // It is created once in the constructor. The restore-state handler adds it to or
            // removes it from the parent pane's annotations, and OnParentChartPaneChanged carries
            // it across when the pane changes.
            get;
        }

        /// <summary>
        /// This is the single stroke colour for mountain and line series. The marker also uses it
        /// when the chart type is not bar-style or the series is not OHLC.
        /// </summary>
        public Color DefaultColor
        {
            get;
        } = GlobalFunction.GetStringColor("#1AA9FF");

        /// <summary>
        /// It is used only as the area fill of the mountain series, both in SetTheme calls and in
        /// the mountain style rows.
        /// </summary>
        public Color DefaultFillColor
        {
            get;
        } = GlobalFunction.GetStringColor("#55009FFF");

        /// <summary>
        /// Rising candles and bars use it for wick and fill. The OHLC readout uses it when close is
        /// at least open, and the marker starts in it.
        /// </summary>
        public Color DefaultUpColor
        {
            get;
        } = GlobalFunction.GetStringColor("#F26562");

        /// <summary>
        /// Falling candles and bars use it for wick and fill. The readout and the marker use it
        /// when close is below open.
        /// </summary>
        public Color DefaultDownColor
        {
            get;
        } = GlobalFunction.GetStringColor("#25AFA2");

        /// <summary>
        /// Stroke width for OHLC, mountain and line series. SetSettingString also falls back to it
        /// when the saved thickness parses to zero.
        /// </summary>
        public int DefaultThickness
        {
            get;
        } = 2;
        
        /// <summary>
        /// Guards the displayed OHLC series while AddData updates the last bar, AddRagneData copies
        /// and rebuilds it, and UpdatePeriodType regroups it. It is separate from
        /// LockSourceDataObject, which protects the raw SourceDataDict.
        /// </summary>
        private readonly object seriesObject=new object();

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="title"></param>
        /// <param name="periodType"></param>
        /// <param name="digits"></param>
        public PriceIndicatorViewModel(string title, PeriodType periodType, int digits) : base(title, periodType)
        {
            // 設定數值格式
            if (digits <= 0)
            {
                // Keeping non-positive digit counts on this branch matters, because new string
                // with a negative count throws ArgumentOutOfRangeException and construction would
                // fail.
                ValueFormat = "0";
            }
            else
            {
                // The digit count sets the decimal places. A value of 2 gives "0.00", and 0 or
                // less gives "0".
                ValueFormat = $"0.{new string('0', digits)}";
            }

            // 不能刪除本指標
            IsDeleteable = false;

            // 實例化已無更多資料註記
            NoMoreDataAnnotation = new NoMoreDataAnnotation();

            // The handler is attached before the series and annotations are built. It only touches
            // the parent pane, which is normally still null at this point.
            RestoreCompletedChanged += PriceIndicatorViewModel_RestoreCompletedChanged;

            // 初始化Renderable
            InitializeRenderable();

            // 初始化Annotation
            InitializeAnnotation();

            // 初始化SettingManager
            InitializeSettingManager();

            // 初始化預設主題
            SetTheme(DefaultUpColor, DefaultUpColor,DefaultDownColor,DefaultDownColor,DefaultThickness);

            // Both placeholder sets are built once and reused whenever the period or symbol
            // changes.
            _minFakeDataCache = CreateFakeDatas<KDataModel>(MinFakeDataCount);

            // MinFakeDataCount is also used as the index of the first real bar in
            // GetDateTimeByIndex, GetClosetDateTimeIndex and UpdatePeriodType, whichever
            // placeholder list is current.
            _dayFakeDataCache = CreateFakeDatas<KDataModel>(DayFakeDataCount);

            // Ticks that arrive before the first history batch are held here per series name.
            // AddRagneData drains them after it sets the history flag, and ResetData empties the
            // whole dictionary.
            _dataQueue = new Dictionary<string, Queue<DataModel>>();

            // 依照目前的週期，決定要使用日線還是分線的空白假資料
            if (periodType == PeriodType.OneDay)
            {
                CurrentFakeDataCache = _dayFakeDataCache;
            }
            else
            {
                CurrentFakeDataCache = _minFakeDataCache;
            }

            // 加入歷史資料前的空白假資料
            AddFakeData();
        }

        /// <summary>
        /// 更新已無更多資料註記
        /// </summary>
        /// <param name="obj"></param>
        private void PriceIndicatorViewModel_RestoreCompletedChanged(bool obj)
        {
            // Annotation collection changes are made on the UI thread through the dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Invoke blocks the calling thread until the UI thread has run this lambda. So
                // when the event handler returns, the marker is already added or removed.
                try
                {
                    // 依照是否已還原完成，移除或新增註記
                    if (!obj && ParentChartPane?.Annotations?.Contains(NoMoreDataAnnotation) == true)
                    {
                        ParentChartPane.Annotations.Remove(NoMoreDataAnnotation);
                    }
                    else if (obj && ParentChartPane?.Annotations?.Contains(NoMoreDataAnnotation) == false)
                    {
                        // If the pane or its annotation collection is null, the comparison yields
                        // null, which equals neither true nor false. Neither branch then runs and
                        // nothing is thrown.
                        ParentChartPane.Annotations.Add(NoMoreDataAnnotation);
                    }
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true, "PriceIndicatorViewModel_RestoreCompletedChanged");
                }
            });
        }

        /// <summary>
        /// 設置指標視圖
        /// </summary>
        protected override void OnEditSetting()
        {
            // The style dialog opens modally. Its manager is cloned first, because the dialog
            // edits the setting models in place. On OK the edited colours and thickness are read
            // back and applied with SetTheme. On cancel the clone replaces the edited manager, so
            // the next dialog and GetSettingString see the earlier values again.
            try
            {
                WriteLog("", false, "OnEditSetting");

                // 備份設定Model
                IndicatorSettingManager managerClone = StyleSettingManager.Clone();

                // 顯示設定視圖
                IndicatorSettingView setWindow = OpenSettingWindow(ParamSettingManager, StyleSettingManager);

                // 檢視ViewModel
                if (setWindow.ShowDialog() == true)
                {
                    // 檢視DataContext相關設定
                    if ((setWindow.DataContext as IndicatorSettingViewModel)?.StyleSettingManager != null)
                    {
                        /* 改變主題 */
                        Color? wickDown = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill")?.SettingColor;
                        // Each lookup returns null when the current chart type's manager lacks
                        // that row or column, for example the fill row of a line series. That null
                        // then reaches SetTheme as the matching argument.
                        Color? wickUp = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill")?.SettingColor;
                        Color? fillDown = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick")?.SettingColor;
                        Color? fillUp = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick")?.SettingColor;
                        // Candle managers have no thickness row, so this is null for candlesticks.
                        // SetTheme does not use thickness for that type.
                        int? thicknessValue = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness")?.Value;

                        // Go by the keys, not the local names. The "wick"/"upwick" value arrives
                        // as SetTheme's up wick and "fill"/"upfill" as its up fill, and the down
                        // pair likewise. SetTheme uses only the arguments the current chart type
                        // has.
                        SetTheme(fillUp, wickUp, fillDown, wickDown, thicknessValue);

                        WriteLog($"downfill:{wickDown}, upfill:{wickUp}, downwick:{fillDown}, upwick:{fillUp}", false, "OnEditSetting");
                    }
                }
                else
                {
                    // 還原參數
                    StyleSettingManager = managerClone;

                    WriteLog("cancel", false, "OnEditSetting");
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "OnEditSetting");
            }
        }

        /// <summary>
        /// 初始化設定管理器
        /// </summary>
        protected override void InitializeSettingManager()
        {
            // The pane starts as a candlestick series, so the candle rows are built here.
            // ChangeSeriesType rebuilds the manager whenever the chart type changes.
            SetCandleSetting();
        }

        /// <summary>
        /// 初始化圖表模型
        /// </summary>
        protected override void InitializeRenderable()
        {
            // This builds the only data series this class creates, registered under the default
            // series name. AddData, AddRagneData, AddFakeData, GetDateTimeByIndex and
            // GetClosetDateTimeIndex all look it up by that key.
            try
            {
                // 建立空白資料序列
                var dataSeries = new OhlcDataSeries<DateTime, double> { SeriesName = GlobalDefine.STRING_DEFAULT };

                // 將圖表模型的resource指定給RenderableSeries
                RenderableSeriesViewModel = new CandlestickRenderableSeriesViewModel() { AntiAliasing = false, DataSeries = dataSeries, IsSelected = true, StrokeThickness = 1 };

                // 加入圖表模型集合
                SeriesNameToDataSeriesDict.Add(dataSeries.SeriesName, dataSeries);

                // Adding the model here lets the pane draw it. ChangeSeriesType removes it from
                // this collection and adds its replacement back, keeping exactly one price model
                // in the list.
                RenderableSeriesViewModels.Add(RenderableSeriesViewModel);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "InitializeRenderable");
            }
        }

        /// <summary>
        /// 初始化圖表註記
        /// </summary>
        protected override void InitializeAnnotation()
        {
            // The marker starts with no Y1. AddRagneData sets it from the first real history
            // batch, AddData moves it with later ticks, and Reload clears it again.
            try
            {
                // 註記(預設色)
                SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] = new MyHorizontalLineAnnotation(DefaultUpColor, ValueFormat);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "InitializeAnnotation");
            }
        }

        /// <summary>
        /// 數值更新
        /// </summary>
        /// <param name="index"></param>
        public override void UpdateSeriesInfo(int index)
        {
            // The index is clamped into the real-data range. With 100 placeholder bars, index 3
            // becomes 100. An index past the end becomes the last bar.
            if (index < CurrentFakeDataCache.Count)
            {
                index = CurrentFakeDataCache.Count;
            }

            if (index >= RenderableSeriesViewModel.DataSeries.Count)
            {
                index = RenderableSeriesViewModel.DataSeries.Count - 1;
            }

            // 若數值欄為空，則建立
            if (SeriesInfos.Count == 0)
            {
                // The entries are created only when SeriesInfos is empty. The aliases "open",
                // "high", "low" and "close" are the keys every later lookup in this method uses,
                // so they must stay the same here and below.
                var openInfo = new SeriesInfoModel("open", GlobalDefine.STRING_OPEN + ":");
                var highInfo = new SeriesInfoModel("high", GlobalDefine.STRING_HIGH + ":");
                var lowInfo = new SeriesInfoModel("low", GlobalDefine.STRING_LOW + ":");
                var closeInfo = new SeriesInfoModel("close", GlobalDefine.STRING_CLOSE + ":");

                AliasToSeriesInfoDict[openInfo.Alias] = openInfo;
                AliasToSeriesInfoDict[highInfo.Alias] = highInfo;
                AliasToSeriesInfoDict[lowInfo.Alias] = lowInfo;
                AliasToSeriesInfoDict[closeInfo.Alias] = closeInfo;

                // The order in which these are added is the order the readout shows: open, high,
                // low, close.
                SeriesInfos.Add(openInfo);
                SeriesInfos.Add(highInfo);
                SeriesInfos.Add(lowInfo);
                SeriesInfos.Add(closeInfo);
            }

            OhlcDataSeries<DateTime, double> dataSeries;
            // An empty series leaves the index at -1, and this guard then skips the update.
            if (index >= 0 && index < RenderableSeriesViewModel.DataSeries.Count)
            {
                // The cast yields null for any series that is not OHLC, and then the readout keeps
                // its previous values.
                dataSeries = RenderableSeriesViewModel.DataSeries as OhlcDataSeries<DateTime, double>;

                if (dataSeries != null)
                {
                    if (RenderableSeriesViewModel is OhlcRenderableSeriesViewModel || RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel)
                    {
                        // Switching back from a line or mountain series removes open, high and
                        // low. They are put back here in display order.
                        if (!SeriesInfos.Contains(AliasToSeriesInfoDict["open"]))
                        {
                            // Clearing first keeps the close entry, which stayed while the other
                            // three were removed, from showing up ahead of them.
                            SeriesInfos.Clear();

                            SeriesInfos.Add(AliasToSeriesInfoDict["open"]);
                            SeriesInfos.Add(AliasToSeriesInfoDict["high"]);
                            SeriesInfos.Add(AliasToSeriesInfoDict["low"]);
                            SeriesInfos.Add(AliasToSeriesInfoDict["close"]);
                        }

                        // 設定數值
                        AliasToSeriesInfoDict["open"].Value = dataSeries.OpenValues[index].ToString(ValueFormat);
                        AliasToSeriesInfoDict["high"].Value = dataSeries.HighValues[index].ToString(ValueFormat);
                        AliasToSeriesInfoDict["low"].Value = dataSeries.LowValues[index].ToString(ValueFormat);
                        AliasToSeriesInfoDict["close"].Value = dataSeries.CloseValues[index].ToString(ValueFormat);

                        // 更新數值顏色
                        Color foregroundColor = dataSeries.CloseValues[index] >= dataSeries.OpenValues[index] ? DefaultUpColor : DefaultDownColor;
                        // Every entry gets its own new brush in one shared colour. For example,
                        // open 100 and close 100 counts as up, while open 100 and close 99.5
                        // counts as down.
                        foreach (SeriesInfoModel si in SeriesInfos)
                        {
                            si.ValueColor = new SolidColorBrush(foregroundColor);
                        }
                    }
                    else
                    {
                        // Line and mountain series show only the close, coloured by the series
                        // stroke.
                        SeriesInfos.Remove(AliasToSeriesInfoDict["open"]);
                        SeriesInfos.Remove(AliasToSeriesInfoDict["high"]);
                        SeriesInfos.Remove(AliasToSeriesInfoDict["low"]);

                        // 設定數值
                        AliasToSeriesInfoDict["close"].Value = dataSeries.CloseValues[index].ToString(ValueFormat);

                        // 更新數值顏色
                        foreach (SeriesInfoModel si in SeriesInfos)
                        {
                            // The stroke is read through Value, so the model must already have a
                            // stroke colour. ChangeSeriesType gives both mountain and line models
                            // one through SetTheme before they are shown.
                            si.ValueColor = new SolidColorBrush(RenderableSeriesViewModel.Stroke.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 恢復預設樣式
        /// </summary>
        public override void SetDefaultStyle()
        {
            // This method is the ResetCommand of every style manager built here, so it runs from
            // the settings dialog. It writes defaults only into the setting models. The chart
            // itself changes when OnEditSetting reads them back after OK.
            WriteLog($"", false, "SetDefaultStyle");

            try
            {
                // Each branch touches only the rows and columns that the matching Set...Setting
                // method creates for that chart type. The lookups therefore find their models as
                // long as the manager was built for the current type.
                if (RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel)
                {
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultUpColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor = DefaultDownColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor = DefaultUpColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill").SettingColor = DefaultDownColor;
                }
                else if (RenderableSeriesViewModel is OhlcRenderableSeriesViewModel)
                {
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultUpColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick").SettingColor = DefaultDownColor;
                    StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
                }
                else if (RenderableSeriesViewModel is MountainRenderableSeriesViewModel)
                {
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultColor;
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill").SettingColor = DefaultFillColor;
                    StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
                }
                else if (RenderableSeriesViewModel is LineRenderableSeriesViewModel)
                {
                    StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick").SettingColor = DefaultColor;
                    StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness").Value = DefaultThickness;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SetDefaultStyle");
            }
        }

        /// <summary>
        /// 回復預設參數
        /// </summary>
        public override void SetDefaultParam()
        {
        }

        /// <summary>
        /// 更新週期
        /// </summary>
        /// <param name="oldPeriodType"></param>
        /// <param name="newPeriodType"></param>
        public override void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            try
            {
                // The property is set first. SetSubInfo below reads the new value through it, and
                // so does SubInfo.PeriodType in the minute-to-minute branch.
                PeriodType = newPeriodType;

                // Switching to or from the daily period changes the placeholder set and the
                // subscription, so data is reset and refetched. Switching between minute periods
                // regroups locally from SourceDataDict, with no new request.
                if (newPeriodType == PeriodType.OneDay || oldPeriodType == PeriodType.OneDay)
                {
                    // 如果週期有跨越日線，則使用不同的空白假資料
                    if (newPeriodType == PeriodType.OneDay)
                    {
                        CurrentFakeDataCache = _dayFakeDataCache;
                    }
                    else
                    {
                        CurrentFakeDataCache = _minFakeDataCache;
                    }

                    // The subscription is rebuilt for the same symbol and data type with the new
                    // period, so history and ticks for that period can arrive afresh.
                    SetSubInfo(SubInfo.Symbol, SubInfo.SubDataType, PeriodType);

                    // ResetData clears the queued ticks before the base reset. AddFakeData then
                    // clears the series and appends the placeholder set chosen just above.
                    ResetData();

                    AddFakeData();

                    // Reset listeners run while the source data is locked, so they cannot read
                    // SourceDataDict while it changes.
                    lock (LockSourceDataObject)
                    {
                        ResetDataAction?.Invoke();
                    }
                }
                else
                {
                    // In this branch only the period on the existing subscription is changed. No
                    // new subscription is made and nothing is refetched.
                    SubInfo.PeriodType = PeriodType;

                    // 原始資料依照週期切分
                    foreach (string key in SeriesNameToDataSeriesDict.Keys)
                    {
                        // Each registered series holding OHLC data is rebuilt from the same
                        // SourceDataDict. Series of other types are skipped.
                        if (SeriesNameToDataSeriesDict[key] is OhlcDataSeries<DateTime, double> )
                        {
                            OhlcDataSeries<DateTime, double> dataSeries = SeriesNameToDataSeriesDict[key] as OhlcDataSeries<DateTime, double>;
                            // A SortedDictionary keeps the merged bars in ascending time, which
                            // the Append below needs.
                            SortedDictionary<DateTime, KDataModel> sourceKDataModelDict = new SortedDictionary<DateTime, KDataModel> ();
                            
                            // 轉換歷史資料
                            // 鎖住原始資料
                            lock (LockSourceDataObject)
                            {
                                // SourceDataDict holds the raw bars from history and ticks, keyed
                                // by their own times, so any period can be rebuilt from it.
                                foreach (KDataModel value in SourceDataDict.Values)
                                {
                                    // Each raw bar is folded into the bar for its period start.
                                    // The first raw bar supplies the open. Later ones overwrite
                                    // close, widen high and low, and add their Value.
                                    DateTime formatTime = GetFormatTimeByPeriod(value.TradingTime);

                                    // 如果資料字典中時間健存在，則更新高低收，若否則新增
                                    if (sourceKDataModelDict.ContainsKey(formatTime))
                                    {
                                        // For example, take a first raw bar with open 10, high 12,
                                        // low 9, close 11, then a second one with the same period
                                        // start and high 13, low 10, close 12. They merge into
                                        // open 10, high 13, low 9, close 12, with a Value equal to
                                        // the sum of both.
                                        sourceKDataModelDict[formatTime].Close = value.Close;
                                        sourceKDataModelDict[formatTime].Value += value.Value;

                                        if (value.High > sourceKDataModelDict[formatTime].High)
                                        {
                                            sourceKDataModelDict[formatTime].High = value.High;
                                        }
                                        if (value.Low < sourceKDataModelDict[formatTime].Low)
                                        {
                                            sourceKDataModelDict[formatTime].Low = value.Low;
                                        }
                                    }
                                    else
                                    {
                                        // Cloning keeps the raw entry in SourceDataDict unchanged
                                        // when the merged bar's time and values are edited.
                                        KDataModel model = value.Clone();

                                        model.TradingTime = formatTime;

                                        sourceKDataModelDict[formatTime] = model;
                                    }
                                }
                            }

                            // If there is no source data yet, the series is left as it is,
                            // placeholders included.
                            if (sourceKDataModelDict.Count > 0)
                            {
                                // 資料序列開始批次更新
                                lock (seriesObject)
                                using (dataSeries.SuspendUpdates())
                                {
                                    // 序列移除空白假資料
                                    dataSeries.RemoveRange(MinFakeDataCount, dataSeries.Count - MinFakeDataCount);

                                    // 顯示原始資料
                                    dataSeries.Append(sourceKDataModelDict.Keys,sourceKDataModelDict.Values.Select(i=>i.Open),
                                                                                sourceKDataModelDict.Values.Select(i => i.High),
                                                                                sourceKDataModelDict.Values.Select(i => i.Low),
                                                                                sourceKDataModelDict.Values.Select(i => i.Close));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "UpdatePeriodType");
            }
        }

        /// <summary>
        /// 更新數值
        /// </summary>
        /// <param name="value"></param>
        public void AddData(DataModel value, string seriesName=GlobalDefine.STRING_DEFAULT)
        {
            /* 如果還未收到第一筆歷史資料，則先記錄下來 */
            if (IsReceivedHistoryData == false)
            {
                // Before history arrives, every call is queued, whatever its model type and
                // whether the series exists. The series and type checks below only run when the
                // tick is replayed.
                if (_dataQueue.ContainsKey(seriesName) == false)
                {
                    _dataQueue.Add(seriesName, new Queue<DataModel>());
                }

                // 加入資料集合
                _dataQueue[seriesName].Enqueue(value);
            }
            else
            {
                // 如果沒有該數列則離開
                if (SeriesNameToDataSeriesDict.ContainsKey(seriesName) == false)
                {
                    return;
                }
                // 如果是指數資料才轉換，目前折線不用轉換
                if (value is KDataModel == false)
                {
                    // Only bar data is merged. Other DataModel types are ignored once history has
                    // arrived.
                    return;
                }
                // 如果數列類型不能做K棒序列，則離開
                if (SeriesNameToDataSeriesDict[seriesName] is OhlcDataSeries<DateTime, double> == false)
                {
                    return;
                }

                // Both casts succeed here because of the two type checks just above.
                KDataModel model = value as KDataModel;
                OhlcDataSeries<DateTime, double> dataSeries = SeriesNameToDataSeriesDict[seriesName] as OhlcDataSeries<DateTime, double>;

                try
                {
                    /* 更新所有資料Dictionary */
                    lock (LockSourceDataObject)
                    {
                        // A repeat tick for an existing time widens that entry's high and low
                        // using only the close price.
                        if (SourceDataDict.ContainsKey(model.TradingTime))
                        {
                            // The stored entry is edited in place, so SourceDataDict reflects the
                            // tick without being reassigned.
                            KDataModel oldModel = SourceDataDict[model.TradingTime] as KDataModel;

                            // 找到是第幾個Index
                            int index = SourceDataDict.Keys.IndexOf(model.TradingTime);

                            // 若新一筆高低超出原有高低則更新
                            if (model.Close > oldModel.High)
                            {
                                oldModel.High = model.Close;
                            }
                            if (model.Close < oldModel.Low)
                            {
                                oldModel.Low = model.Close;
                            }

                            // 計算成交量 = 當下累積成交量 - 前一根累積成交量
                            if (index >= 1)
                            {
                                KDataModel preModel = SourceDataDict.Values.ElementAt(index - 1) as KDataModel;
                                // Bar volume is the difference between two running totals. If the
                                // previous bar's total is 1200 and this tick's total is 1350, the
                                // bar volume is 150. The first key has no predecessor, so its
                                // Value is left as it was.
                                oldModel.Value = model.TotalVolume - preModel.TotalVolume;
                            }

                            // The running total is stored only after the difference has been
                            // taken. The next time's bar volume is then measured from this figure.
                            oldModel.TotalVolume = model.TotalVolume;

                            // 更新收盤
                            oldModel.Close = model.Close;
                        }
                        else
                        {
                            /* 更新資料集合 */
                            KDataModel source = model.Clone();

                            // A new time stores a clone, so later in-place edits to the stored
                            // entry do not reach the caller's object.
                            SourceDataDict[model.TradingTime] = source;
                        }
                    }

                    /* 更新折現資料 */
                    DateTime formatTime = GetFormatTimeByPeriod(model.TradingTime);

                    // preOpen is declared outside the lock because the marker colour below
                    // compares the tick's close with it after the series lock is released.
                    double preOpen;

                    // The series lock is taken only after the source lock is released, so this
                    // method never holds both at once. A tick whose period start is before the
                    // last bar changes only SourceDataDict and leaves the series as it is.
                    lock (seriesObject)
                    {
                        // 取得上一分鐘的Open
                        preOpen = dataSeries.OpenValues.Last();

                        // 如果是更新最後一筆，則需更新最高與最低
                        if ((DateTime)dataSeries.XMax == formatTime)
                        {
                            // 重新計算OHLC
                            double highValue = dataSeries.HighValues.Last();
                            double lowValue = dataSeries.LowValues.Last();

                            // For example, with a last bar of high 101 and low 99, a close of 102
                            // raises high to 102. The bar is then rewritten as its own open, 102,
                            // 99, 102.
                            if (model.Close > highValue)
                            {
                                highValue = model.Close;
                            }
                            if (model.Close < lowValue)
                            {
                                lowValue = model.Close;
                            }

                            // 更新最後一筆Y值
                            dataSeries.Update(formatTime, preOpen, highValue, lowValue, model.Close);
                        }
                        // 否則新增
                        else if (formatTime > (DateTime)dataSeries.XMax)
                        {
                            // A tick that opens a new period adds a bar from the tick's own OHLC
                            // values.
                            dataSeries.Append(formatTime, model.Open, model.High, model.Low, model.Close);
                        }

                    }

                    // 註記線更新
                    if (SeriesNameToAnnotationDict[seriesName].Y1 != null)
                    {
                        // Y1 stays null until history sets it. Ticks that arrive before that, or
                        // after Reload clears it, leave the marker where it is.
                        SeriesNameToAnnotationDict[seriesName].Y1 = model.Close;
                        // The colour compares the tick's close with the last bar's open as read
                        // before the update. When the tick opened a new bar, that open belongs to
                        // the previous bar.
                        UpdateAnnotationColor(preOpen,model.Close,seriesName);
                    }

                    // UpdateData notifies listeners once per tick, including each tick replayed
                    // from the queue.
                    UpdateData();
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true, "AddData");
                }
            }
        }

        /// <summary>
        /// 更新數值
        /// </summary>
        /// <param name="values"></param>
        public void AddRagneData(IEnumerable<DataModel> values, string seriesName = GlobalDefine.STRING_DEFAULT)
        {
            /// 如果沒有該數列則離開
            if (SeriesNameToDataSeriesDict.ContainsKey(seriesName) == false)
            {
                return;
            }
            // 如果數列類型不能做K棒序列，則離開
            if (SeriesNameToDataSeriesDict[seriesName] is OhlcDataSeries<DateTime, double> == false)
            {
                return;
            }
            // 如果不是KDataModel則離開
            if (values is List<KDataModel> == false)
            {
                return;
            }

            // The series is reused as it is. Only bars in a List of KDataModel are accepted by the
            // checks above.
            OhlcDataSeries<DateTime, double> dataSeries = SeriesNameToDataSeriesDict[seriesName] as OhlcDataSeries<DateTime, double>; ;
            List<KDataModel> models = values as List<KDataModel>;

            // 若沒資料則離開
            if (models.IsEmpty())
            {
                // An empty batch returns before the history flag is set, so the queued ticks stay
                // queued until a non-empty batch arrives.
                return;
            }

            try
            {
                // The batch objects themselves are stored, not clones, so SourceDataDict shares
                // those instances with the caller's list.
                lock (LockSourceDataObject)
                {
                    foreach (var value in models)
                    {
                        // History overwrites any raw entry with the same time.
                        SourceDataDict[value.TradingTime] = value;
                    }
                }

                ConcurrentDictionary<DateTime, KDataModel> concurDict = new ConcurrentDictionary<DateTime, KDataModel>();

                lock (seriesObject)
                {
                    // Current bars are copied out under seriesObject, placeholder bars included,
                    // so history merges with what is already shown. A ConcurrentDictionary lets
                    // the parallel loop write without more locking.
                    Parallel.For(0, dataSeries.Count, i => concurDict[dataSeries.XValues[i]] = new KDataModel()
                    {
                        TradingTime = dataSeries.XValues[i],
                        Open = dataSeries.OpenValues[i],
                        High = dataSeries.HighValues[i],
                        Low = dataSeries.LowValues[i],
                        Close = dataSeries.CloseValues[i]
                    });
                }

                // 將資料轉為週期資料(如果週期不同，則會轉換，反之顯示原始資料)
                foreach (KDataModel value in models)
                {
                    // 將時間Format至該週期
                    DateTime formatTime = GetFormatTimeByPeriod(value.TradingTime);

                    // 如果資料字典中時間健存在，則更新高低收，若否則新增
                    if (concurDict.ContainsKey(formatTime))
                    {
                        // Unlike the regrouping in UpdatePeriodType, Value is not summed here. An
                        // existing bar keeps its open, including a bar copied from the current
                        // series.
                        concurDict[formatTime].Close = value.Close;

                        if (value.High > concurDict[formatTime].High)
                        {
                            concurDict[formatTime].High = value.High;
                        }
                        if (value.Low < concurDict[formatTime].Low)
                        {
                            concurDict[formatTime].Low = value.Low;
                        }
                    }
                    else
                    {
                        // The bar is cloned before its time is moved to the period start, so the
                        // entry stored in SourceDataDict keeps its raw time.
                        KDataModel model = value.Clone();

                        model.TradingTime = formatTime;

                        concurDict[formatTime] = model;
                    }
                }

                // Append needs ascending X values. The concurrent dictionary has no order, so it
                // is sorted here.
                SortedDictionary<DateTime, KDataModel> sortedDict = new SortedDictionary<DateTime, KDataModel>(concurDict);

                // 原始資料
                lock (seriesObject)
                using (dataSeries.SuspendUpdates())
                {
                    // 清除原始K棒資料
                    dataSeries.Clear();

                    // 顯示原始資料
                    dataSeries.Append(sortedDict.Keys, sortedDict.Values.Select(i => i.Open),
                                                            sortedDict.Values.Select(i => i.High),
                                                            sortedDict.Values.Select(i => i.Low),
                                                            sortedDict.Values.Select(i => i.Close));
                }

                // 第一筆歷史資料更新註記
                if (SeriesNameToAnnotationDict.ContainsKey(seriesName) &&SeriesNameToAnnotationDict[seriesName].Y1 == null && sortedDict.Count > 0)
                {
                    // 因為空白假資料給0是1970年，因此若不為1970年則代表為真實資料
                    if (sortedDict.Keys.Last().Year > 100)
                    {
                        // The marker is placed at the newest bar's close only once. Later batches
                        // skip this block because Y1 is no longer null.
                        SeriesNameToAnnotationDict[seriesName].Y1 = sortedDict.Values.Last().Close;

                        // 註解改顏色
                        UpdateAnnotationColor(sortedDict.Values.Last().Open,sortedDict.Values.Last().Close,seriesName);
                    }
                }

                // Listeners are notified after the series is rebuilt and before the queue is
                // replayed. Each replayed tick notifies them again through AddData.
                UpdateData();

                /* 第一次接收到歷史資料 */
                if (IsReceivedHistoryData == false)
                {
                    // The flag is set before the queue is drained. Otherwise each replayed AddData
                    // call would see no history yet and put the tick back into the queue.
                    IsReceivedHistoryData = true;

                    // 加入記錄的數據
                    if (_dataQueue.ContainsKey(seriesName))
                    {
                        // Only the queue stored under this call's series name is drained. Queues
                        // under other names remain until ResetData clears them.
                        while (_dataQueue[seriesName].Count > 0)
                        {
                            // Queued ticks are always replayed into the default series, whatever
                            // key they were queued under.
                            AddData(_dataQueue[seriesName].Dequeue(), GlobalDefine.STRING_DEFAULT);
                        }
                    }
                }

                // 數值更新
                UpdateSeriesInfo(dataSeries.Count - 1);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "AddRagneData");
            }
        }

        /// <summary>
        /// 重新設定商品
        /// </summary>
        /// <param name="symbol"></param>
        public void Reload(string symbol)
        {
            // Clearing Y1 lets the next history batch set the marker again for the new symbol.
            foreach (var value in SeriesNameToAnnotationDict.Values)
            {
                value.Y1 = null;
            }

            // 設定資訊
            SetSubInfo(symbol, SubInfo.SubDataType, PeriodType);

            // The steps follow the same order as the reset branch of UpdatePeriodType: subscribe,
            // reset, choose the placeholder set, add the placeholders, then notify the reset
            // listeners under the source lock.
            ResetData();

            // 依照目前的週期，決定要使用日線還是分線的空白假資料
            if (PeriodType == PeriodType.OneDay)
            {
                CurrentFakeDataCache = _dayFakeDataCache;
            }
            else
            {
                CurrentFakeDataCache = _minFakeDataCache;
            }

            // 加入歷史資料前的空白假資料
            AddFakeData();

            lock (LockSourceDataObject)
            {
                ResetDataAction?.Invoke();
            }
        }

        /// <summary>
        /// 加入空白假資料
        /// </summary>
        private void AddFakeData(string seriesName = GlobalDefine.STRING_DEFAULT)
        {
            // All callers in this class use the default name, so only the default series is filled
            // here. A missing or non-OHLC series returns without changing anything.
            if (SeriesNameToDataSeriesDict.ContainsKey(seriesName) == false)
            {
                return;
            }

            if (SeriesNameToDataSeriesDict[seriesName] is OhlcDataSeries<DateTime, double> == false)
            {
                return;
            }

            OhlcDataSeries<DateTime, double> dataSeries= SeriesNameToDataSeriesDict[seriesName] as OhlcDataSeries<DateTime, double>;

            try
            {
                ConcurrentDictionary<DateTime, KDataModel> concurrentDict = new ConcurrentDictionary<DateTime, KDataModel>();

                // Placeholder bars are keyed by time, so duplicate times collapse to one bar.
                Parallel.ForEach(CurrentFakeDataCache, (data) =>
                {
                    // Only the numbers from the cached models go into the series, and the cache
                    // itself is never modified. So the same list can be reused on every reset.
                    concurrentDict[data.TradingTime] = data;
                });


                // Sorting gives Append ascending X values.
                SortedDictionary<DateTime, KDataModel> sortedDict = new SortedDictionary<DateTime, KDataModel>(concurrentDict);

                // Clearing removes every bar, real data included, before the placeholders are
                // appended.
                dataSeries.Clear();

                dataSeries.Append(sortedDict.Keys, sortedDict.Values.Select(i => i.Open),
                                                    sortedDict.Values.Select(i => i.High),
                                                    sortedDict.Values.Select(i => i.Low),
                                                    sortedDict.Values.Select(i => i.Close));

                // Listeners are told about the placeholder-only series right away, before any
                // history arrives.
                UpdateData();
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "AddFakeData");
            }
        }

        /// <summary>
        /// 設置主題色
        /// </summary>
        /// <param name="upWick"></param>
        /// <param name="upFill"></param>
        /// <param name="downWick"></param>
        /// <param name="downFill"></param>
        /// <param name="thickness"></param>
        private void SetTheme(Color? upWick, Color? upFill, Color? downWick, Color? downFill, int? thickness)
        {
            // Arguments are nullable so callers can pass null for parts a chart type lacks. If an
            // argument the current type does use is null, reading Value throws, and the catch logs
            // it. Properties assigned before that point keep their new values.
            try
            {
                // Only the branch for the current model's type runs. Arguments for parts that type
                // lacks are ignored.
                if (RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel candleModel)
                {
                    candleModel.StrokeUp = upWick;
                    candleModel.FillUp = new SolidColorBrush(upFill.Value);
                    candleModel.StrokeDown = downWick;
                    candleModel.FillDown = new SolidColorBrush(downFill.Value);
                }
                else if (RenderableSeriesViewModel is OhlcRenderableSeriesViewModel ohlcModel)
                {
                    ohlcModel.StrokeUp = upWick;
                    ohlcModel.StrokeDown = downWick;
                    ohlcModel.StrokeThickness = thickness.Value;
                }
                else if (RenderableSeriesViewModel is MountainRenderableSeriesViewModel mountainModel)
                {
                    // Mountain and line series take the up wick argument as their single stroke
                    // colour. Mountain also takes the up fill argument as its area brush.
                    mountainModel.Stroke = upWick;
                    mountainModel.Fill = new SolidColorBrush(upFill.Value);
                    mountainModel.StrokeThickness = thickness.Value;
                }
                else if (RenderableSeriesViewModel is LineRenderableSeriesViewModel lineModel)
                {
                    lineModel.Stroke = upWick;
                    lineModel.StrokeThickness = thickness.Value;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SetTheme");
            }
        }

        /// <summary>
        /// 以指定序號取得時間
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public DateTime GetDateTimeByIndex(int index)
        {
            // Maps a bar index on the default series to its time. An index inside the placeholder
            // range, a negative one or one past the end all return the last bar's time. For
            // example, with MinFakeDataCount 100 and 250 bars, 120 gives bar 120's time, while 50
            // or 300 give bar 249's time.
            if (SeriesNameToDataSeriesDict.ContainsKey(GlobalDefine.STRING_DEFAULT))
            {
                var dataSeries = SeriesNameToDataSeriesDict[GlobalDefine.STRING_DEFAULT] as OhlcDataSeries<DateTime, double>;
                
                if (dataSeries != null)
                {
                    // 如果是範圍內的值，回傳該時間
                    if (index >= MinFakeDataCount && index < dataSeries.XValues.Count)
                    {
                        return dataSeries.XValues[index];
                    }
                    // 超出範圍，回傳最後一個
                    else
                    {
                        return dataSeries.XValues.Last();
                    }
                }
                else
                {
                    // Problems here are thrown to the caller instead of logged, unlike most
                    // methods in this class.
                    throw new Exception("dataSeries is null.");
                }
            }
            else
            {
                throw new Exception($"No series named {GlobalDefine.STRING_DEFAULT}");
            }
        }

        /// <summary>
        /// 比較最靠近的時間
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public int GetClosetDateTimeIndex(DateTime dateTime)
        {
            // Looks for exact bar times near the given time on the default series, stepping one
            // minute at a time. The numeric value of PeriodType sets how many offsets are tried.
            // For example, with a value of 5 and a time of 09:07, it tries 09:07, 09:06, 09:08,
            // 09:05, 09:09 and so on out to 09:03 and 09:11, and returns the first index found.
            if (SeriesNameToDataSeriesDict.ContainsKey(GlobalDefine.STRING_DEFAULT))
            {
                var dataSeries = SeriesNameToDataSeriesDict[GlobalDefine.STRING_DEFAULT] as OhlcDataSeries<DateTime, double>;

                if (dataSeries != null)
                {
                    // 容許一個週期的誤差
                    for (int i = 0; i < (int)PeriodType; ++i)
                    {
                        int index = dataSeries.XValues.IndexOf(dateTime.AddMinutes(-i));

                        if(index !=-1)
                        {
                            return index;
                        }

                        index = dataSeries.XValues.IndexOf(dateTime.AddMinutes(i));

                        if (index != -1)
                        {
                            return index;
                        }
                    }

                    // 大於最大值則以最後一個時間尋找
                    if (dateTime>dataSeries.XValues.Last())
                    {
                        // For a time past the end, the search restarts from the last bar's time
                        // and looks only backwards.
                        dateTime = dataSeries.XValues.Last();

                        // 容許一個週期的誤差
                        for (int i = 0; i < (int)PeriodType; ++i)
                        {
                            int index = dataSeries.XValues.IndexOf(dateTime.AddMinutes(-i));

                            if (index != -1)
                            {
                                return index;
                            }
                        }
                    }

                    // 小於最小的回傳前面
                    if (dateTime < dataSeries.XValues.Last())
                    {
                        // Any time not matched within tolerance and not after the last bar maps to
                        // the first index past the placeholder bars. This keeps callers from
                        // landing inside the placeholder range.
                        return MinFakeDataCount;
                    }
                    else
                    {
                        // This is reached only when the time is after the last bar and no match
                        // was found near it. It returns Count, which is one past the last valid
                        // index.
                        return dataSeries.Count;
                    }
                }
                else
                {
                    throw new Exception("dataSeries is null.");
                }
            }
            else
            {
                throw new Exception($"No series named {GlobalDefine.STRING_DEFAULT}");
            }
        }

        /// <summary>
        /// 取得所有資料時間
        /// </summary>
        /// <returns></returns>
        public List<DateTime> GetDataTimes()
        {
            // 鎖住原始資料
            lock (LockSourceDataObject)
            {
                // 如果是分線這裡收到的資料會為原始資料，需轉換為週期資料
                if (PeriodType != PeriodType.OneDay)
                {
                    // Minute data is filtered to times on a period boundary. For a 5-minute
                    // period, 09:05 and 09:10 are kept and 09:07 is dropped.
                    return SourceDataDict.Keys.Where(i => i.Minute % (int)PeriodType == 0)
                                            .ToList();
                }
                // 日線會開始轉換為健合成資料，因此merge出來的資料會是週期資料
                else
                {
                    // ToList copies the keys while the lock is held, so the returned list does not
                    // change as later ticks arrive. Daily keys are returned unfiltered.
                    return SourceDataDict.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// 改變走勢圖類型
        /// </summary>
        /// <param name="seriesType"></param>
        public void ChangeSeriesType(PriceSeriesType seriesType)
        {
            // The old model is removed from both collections before it is replaced. The new model
            // reuses the same DataSeries, so the data survives the switch.
            RenderableSeriesViewModels.Remove(RenderableSeriesViewModel);
            // Removing the model from the parent pane as well stops the old model from being
            // drawn. ParentChartPane is used here without a null check, so it must be set before
            // this method is called.
            ParentChartPane.RenderableSeriesViewModels.Remove(RenderableSeriesViewModel);

            // A PriceSeriesType with no matching case keeps the old model. The marker is still
            // recoloured, and the old model is added back at the end.
            switch (seriesType)
            {
                case PriceSeriesType.Candle:
                    // 實例化K線Model
                    RenderableSeriesViewModel = new CandlestickRenderableSeriesViewModel() { AntiAliasing = false,
                                                                                             DataSeries = RenderableSeriesViewModel.DataSeries,
                                                                                             IsSelected = true,
                                                                                             StrokeThickness=1};

                    // 設置預設主題
                    SetTheme(DefaultUpColor,DefaultUpColor,DefaultDownColor,DefaultDownColor,null);

                    // The style manager is rebuilt for the new series type. Colours the user chose
                    // for the previous type are not carried over.
                    SetCandleSetting();
                    break;
                case PriceSeriesType.Ohlc:
                    // The OHLC model takes its thickness from DefaultThickness, while the candle
                    // model above keeps a stroke thickness of 1.
                    RenderableSeriesViewModel = new OhlcRenderableSeriesViewModel() { DataSeries = RenderableSeriesViewModel.DataSeries,
                                                                                       IsSelected = true,
                                                                                       StrokeThickness = DefaultThickness};

                    // 設置預設主題
                    SetTheme(DefaultUpColor,null, DefaultDownColor,null,DefaultThickness);

                    SetOhlcSetting();
                    break;
                case PriceSeriesType.Mountain:
                    RenderableSeriesViewModel = new MountainRenderableSeriesViewModel() { DataSeries = RenderableSeriesViewModel.DataSeries,
                                                                                          IsSelected = true,
                                                                                          StrokeThickness = DefaultThickness};

                    // 設置預設主題
                    SetTheme(DefaultColor, DefaultFillColor,null,null, DefaultThickness);

                    SetMountainSetting();
                    break;
                case PriceSeriesType.Line:
                    RenderableSeriesViewModel = new LineRenderableSeriesViewModel()
                    {
                        DataSeries = RenderableSeriesViewModel.DataSeries,
                        IsSelected = true,
                        StrokeThickness = DefaultThickness,
                        ZeroLineY=0
                    };

                    // 設置預設主題
                    SetTheme(DefaultColor, null, null, null, DefaultThickness);

                    SetLineSetting();
                    break;
            }

            // 依照顏色改變註解顏色
            if (RenderableSeriesViewModel is OhlcRenderableSeriesViewModel || RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel)
            {
                // For bar-style types, the marker takes the default up or down colour from the
                // last bar. Close 101 over open 100 is up, and close 99 is down. User-chosen
                // colours are not consulted here. Any other case, including a series that is not
                // OHLC, uses DefaultColor.
                OhlcDataSeries<DateTime, double> dataSeries = RenderableSeriesViewModel.DataSeries as OhlcDataSeries<DateTime, double>;

                if (dataSeries != null)
                {
                    // 如果收盤大於開盤
                    if (dataSeries.CloseValues.Last()>=dataSeries.OpenValues.Last())
                    {
                        (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Stroke = DefaultUpColor;
                        (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(DefaultUpColor));
                    }
                    else
                    {
                        (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Stroke = DefaultDownColor;
                        (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(DefaultDownColor));
                    }
                }
                else
                {
                    (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Stroke = DefaultColor;
                    (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(DefaultColor));
                }
            }
            else
            {
                (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Stroke = DefaultColor;
                (SeriesNameToAnnotationDict[GlobalDefine.STRING_DEFAULT] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(DefaultColor));
            }

            // Adding to both collections after the switch puts the new model back where the old
            // one was removed from.
            RenderableSeriesViewModels.Add(RenderableSeriesViewModel);
            ParentChartPane.RenderableSeriesViewModels.Add(RenderableSeriesViewModel);
        }

        /// <summary>
        /// 設置蠟燭圖設置Model
        /// </summary>
        private void SetCandleSetting()
        {
            // This replaces the style manager. Its row and column names are the keys that
            // OnEditSetting, SetDefaultStyle, GetSettingString and SetSettingString look up, so
            // renaming a key here means changing those lookups as well.
            try
            {
                // 設置設定管理器
                StyleSettingManager = new IndicatorSettingManager();

                // 加入設定列
                StyleSettingManager.AddRow("fill", GlobalDefine.STYLE_FILL_COLOR);       // 中間資料
                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_WICK_COLOR);       // 外面顏色

                // Each column starts at the default colour that the constructor and the candle
                // case of ChangeSeriesType apply, so the dialog opens showing what is drawn.
                StyleSettingManager.AddColumn("fill", new ColorSettingModel("downfill", "", DefaultDownColor));
                StyleSettingManager.AddColumn("fill", new ColorSettingModel("upfill", "",DefaultUpColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("downwick", "", DefaultDownColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "",DefaultUpColor));

                // Each manager built in this class binds its reset command to SetDefaultStyle,
                // which writes defaults for whichever chart type is current.
                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SetCandleSetting");
            }
        }

        /// <summary>
        /// 設置OHLC圖設置Model
        /// </summary>
        private void SetOhlcSetting()
        {
            // Bars have no body fill, so only wick colour and thickness rows exist. Fill lookups
            // return null while this manager is in place.
            try
            {
                // 設置設定管理器
                StyleSettingManager = new IndicatorSettingManager();

                // 加入設定列
                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_WICK_COLOR);       // 外面顏色
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS); // 線條粗細

                StyleSettingManager.AddColumn("wick", new ColorSettingModel("downwick", "", DefaultDownColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultUpColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SetOhlcSetting");
            }
        }

        /// <summary>
        /// 設置山形圖設置Model
        /// </summary>
        private void SetMountainSetting()
        {
            // The stroke is stored under "wick"/"upwick" and the area fill under "fill"/"upfill".
            // SetTheme receives them as its up wick and up fill arguments.
            try
            {
                // 設置設定管理器
                StyleSettingManager = new IndicatorSettingManager();

                // 加入設定列
                StyleSettingManager.AddRow("fill", GlobalDefine.STYLE_FILL_COLOR);       // 中間資料
                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_LINE_COLOR);       // 外面顏色
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS); // 線條粗細

                StyleSettingManager.AddColumn("fill", new ColorSettingModel("upfill", "", DefaultFillColor));
                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SetMountainSetting");
            }
        }

        /// <summary>
        /// 設置折線圖設置Model
        /// </summary>
        private void SetLineSetting()
        {
            // A line has one colour, so there are no down or fill columns. Lookups for those
            // return null while this manager is in place.
            try
            {
                // 設置設定管理器
                StyleSettingManager = new IndicatorSettingManager();

                // 加入設定列
                StyleSettingManager.AddRow("wick", GlobalDefine.STYLE_LINE_COLOR);       // 外面顏色
                StyleSettingManager.AddRow("thickness", GlobalDefine.STYLE_LINE_THICKNESS); // 線條粗細

                StyleSettingManager.AddColumn("wick", new ColorSettingModel("upwick", "", DefaultColor));
                StyleSettingManager.AddColumn("thickness", new ThicknessSettingModel("thickness", "", DefaultThickness));

                StyleSettingManager.ResetCommand = new RelayCommand(SetDefaultStyle);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SetLineSetting");
            }
        }

        /// <summary>
        /// 最終K棒之序號(归0)
        /// </summary>
        /// <returns></returns>
        public int GetLastDataIndex()
        {
            // The index counts placeholder bars too, so it can be passed straight to
            // UpdateSeriesInfo, which clamps it, or to GetDateTimeByIndex.
            if (RenderableSeriesViewModel != null && RenderableSeriesViewModel.DataSeries != null)
            {
                // An empty series returns -1. A missing model or series returns 0.
                return RenderableSeriesViewModel.DataSeries.Count - 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 更新註解顏色
        /// </summary>
        /// <param name="open"></param>
        /// <param name="close"></param>
        private void UpdateAnnotationColor(double open,double close,string seriesName= GlobalDefine.STRING_DEFAULT)
        {
            // Annotation properties are set on the UI thread through the dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The colours come from the renderable model, so colours the user picked show on
                // the marker. ChangeSeriesType instead uses the default colours.
                try
                {
                    // These starting values are replaced in every branch below.
                    Color upColor= DefaultUpColor;
                    Color downColor =DefaultDownColor;

                    // 分別屬於不同類型的model
                    if(RenderableSeriesViewModel is CandlestickRenderableSeriesViewModel candleModel)
                    {
                        // StrokeUp and StrokeDown are nullable and are read through Value. If one
                        // of them were null, the exception would be caught and logged below, and
                        // the marker would keep its colour.
                        upColor = candleModel.StrokeUp.Value;
                        downColor = candleModel.StrokeDown.Value;
                    }
                    else if(RenderableSeriesViewModel is OhlcRenderableSeriesViewModel ohlcModel)
                    {
                        upColor = ohlcModel.StrokeUp.Value;
                        downColor = ohlcModel.StrokeDown.Value;
                    }
                    else
                    {
                        // Mountain and line series have one stroke, so up and down use the same
                        // colour.
                        upColor = RenderableSeriesViewModel.Stroke.Value;
                        downColor = RenderableSeriesViewModel.Stroke.Value;
                    }

                    // Equal close and open count as up.
                    if(close >= open)
                    {
                        (SeriesNameToAnnotationDict[seriesName] as HorizontalLineAnnotationViewModel).Stroke = upColor;
                        (SeriesNameToAnnotationDict[seriesName] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(upColor));
                    }
                    else
                    {
                        (SeriesNameToAnnotationDict[seriesName] as HorizontalLineAnnotationViewModel).Stroke = downColor;
                        (SeriesNameToAnnotationDict[seriesName] as HorizontalLineAnnotationViewModel).Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(downColor));
                    }
                }
                catch (Exception e)
                {
                    WriteLog($"{e}", true, "UpdateAnnotationColor");
                }
            });
        }

        /// <summary>
        /// 更新資料委派
        /// </summary>
        private void UpdateData()
        {
            // UpdateDataAction is raised only here, so its listeners always run while holding the
            // source lock and see SourceDataDict in a consistent state.
            lock (LockSourceDataObject)
            {
                UpdateDataAction?.Invoke();
            }
        }

        /// <summary>
        /// 取得設置字串
        /// </summary>
        /// <returns></returns>
        public override string GetSettingString()
        {
            // Saves visibility and the five style values. Rows the current chart type lacks are
            // stored as null values. If anything throws, the exception is logged and an empty
            // string is returned.
            try
            {
                var pSetting = new Dictionary<string, string>();

                // 可見性
                pSetting["IsVisible"] = IsVisible.ToString();

                pSetting["downfill"] = (StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill"))?.SettingColor.ToString();
                pSetting["upfill"] = (StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill"))?.SettingColor.ToString();
                pSetting["downwick"] = (StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick"))?.SettingColor.ToString();
                pSetting["upwick"] = (StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick"))?.SettingColor.ToString();
                pSetting["thickness"] = (StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness"))?.Value.ToString();
                
                // SettingDictToString turns the dictionary into text, and SetSettingString reads
                // it back with SettingStringToDict.
                return SettingDictToString(pSetting);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "GetSettingString");
            }

            return "";
        }

        /// <summary>
        /// 設置參數
        /// </summary>
        public override void SetSettingString(string setting)
        {
            // Reads the keys that GetSettingString writes. An IsVisible text that bool.Parse
            // rejects throws, gets logged, and leaves the colours and thickness as they were.
            try
            {
                // 轉換Dict
                var pSetting = SettingStringToDict(setting);

                // 可見性
                IsVisible = bool.Parse(pSetting["IsVisible"]);

                // Go by the keys, not the local names. The colours saved under downfill, upfill,
                // downwick and upwick become SetTheme's down fill, up fill, down wick and up wick
                // below.
                Color stroke = GlobalFunction.GetStringColor(pSetting["downfill"]);
                Color backColor = GlobalFunction.GetStringColor(pSetting["upfill"]);
                Color mouseOverColor = GlobalFunction.GetStringColor(pSetting["downwick"]);
                Color fontColor = GlobalFunction.GetStringColor(pSetting["upwick"]);
                int.TryParse(pSetting["thickness"], out int thickness);

                // A missing, unparsable or zero thickness falls back to the default of 2.
                if(thickness==0)
                {
                    thickness = DefaultThickness;
                }

                // 更新設定模型
                var downFill= StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "downfill");
                var upFill = StyleSettingManager.GetSettingModel<ColorSettingModel>("fill", "upfill");
                var downWick = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "downwick");
                var upWick = StyleSettingManager.GetSettingModel<ColorSettingModel>("wick", "upwick");
                var borderThickness = StyleSettingManager.GetSettingModel<ThicknessSettingModel>("thickness", "thickness");

                // Each series type's manager has different rows, so any of these lookups may be
                // null. For example, a line series has no fill row.
                if (downFill != null)
                {
                    downFill.SettingColor = stroke;
                }
                if (upFill != null)
                {
                    upFill.SettingColor = backColor;
                }
                if (downWick != null)
                {
                    downWick.SettingColor = mouseOverColor;
                }
                if (upWick != null)
                {
                    upWick.SettingColor = fontColor;
                }
                if (borderThickness != null)
                {
                    borderThickness.Value = thickness;
                }

                // 啟用(為了刷新图表)
                OnVisibleChanged();

                // 更新主題
                SetTheme(fontColor, backColor, mouseOverColor, stroke, thickness);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true, "SetSettingString");
            }
        }

        /// <summary>
        /// 重設父圖表後
        /// </summary>
        /// <param name="fromParent"></param>
        /// <param name="toParent"></param>
        protected override void OnParentChartPaneChanged(ChartPanes.ChartPaneViewModelBase fromParent, ChartPanes.ChartPaneViewModelBase toParent)
        {
            /// 因為重設父圖表會清空註記，因此先移除，待重設完畢後再重新加入
            if (fromParent?.Annotations?.Contains(NoMoreDataAnnotation) == true)
            {
                // The marker is carried across only when the old pane had it. If restore completes
                // later, the restore-state handler adds it to the new pane instead.
                fromParent.Annotations.Remove(NoMoreDataAnnotation);

                base.OnParentChartPaneChanged(fromParent, toParent);
                
                // toParent can be null when the indicator leaves a pane. The marker is then not
                // added anywhere.
                toParent?.Annotations?.Add(NoMoreDataAnnotation);
            }
            else
            {
                base.OnParentChartPaneChanged(fromParent, toParent);
            }
            
        }

        /// <summary>
        /// 更新已無更多資料註記X值
        /// </summary>
        /// <param name="x"></param>
        public void UpdateNoMoreDataAnnotationX(double x)
        {
            // The X position is applied only while restore is complete, which is when the
            // annotation can be shown.
            if(IsRestoreCompleted==true && NoMoreDataAnnotation!=null)
            {
                // While restore is incomplete the value is dropped, not stored, so the caller must
                // send it again once restore completes.
                NoMoreDataAnnotation.X1 = x;
            }
        }

        /// <summary>
        /// 重新設定資料
        /// </summary>
        protected override void ResetData()
        {
            // Ticks queued for the previous symbol or period are dropped, so they are never
            // replayed into the new data.
            _dataQueue.Clear();
            base.ResetData();
        }
    }
}
