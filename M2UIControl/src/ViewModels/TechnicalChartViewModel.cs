/*
 * Backs one pane of a time-based chart. For each named series it keeps raw points keyed by time
 * for the second, minute and day intervals. It rebuilds the visible SciChart XY series for the
 * current interval from those stores, laid over a grid of NaN placeholder slots whose years fall
 * before 2000. Real-time ticks enter through DrawPoint and are held until a series has received
 * history; DrawPointHelper then fills gaps, records the tick in all three stores and draws it.
 * Each Y axis has its own ChartMode, and in Percentage or Changed mode values are computed against
 * a per-series datum that UpdateLine picks from the visible range. The pane calls back into its
 * owning TimelineChartView for refitting, fixed-days state and axis labels, and raises events for
 * more history and for line actions.
 */
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Providers;
using M2UIControl.Utilities;
using Puzzle.Predefine.Command;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace M2UIControl.ViewModels
{
    /// <summary>
    /// Acts as a SciChart trade-chart child pane. Every bindable property wraps a field of the
    /// single model object and raises a change notification only when the incoming value differs
    /// from the stored one.
    /// </summary>
    public class TechnicalChartViewModel : ViewModelBase, SciChart.Charting.Visuals.TradeChart.IChildPane
    {
        #region single model

        /// <summary>
        /// Single store behind every bindable property. Writing a model field directly, as the
        /// constructor does for MainViewModel, bypasses the setter and so raises no change
        /// notification.
        /// </summary>
        private readonly M2UIControl.Models.TechnicalChart m_objModel = new M2UIControl.Models.TechnicalChart();

        #endregion

        #region Publish Event

        /// <summary>
        /// 需要更多資料時呼叫此方法。
        /// </summary>
        public event Action<string, string, M2UIControl.Enums.IntervalType> NeedMoreData;

        /// <summary>
        /// 線段可視性改變時呼叫此方法。
        /// </summary>
        public event Action<string, string, bool> LineVisibleChanged;

        /// <summary>
        /// 要求刪除線段時呼叫此方法。
        /// </summary>
        public event Action<string, string> RequestDeleteLine;

        /// <summary>
        /// 要求編輯線段時呼叫此方法。
        /// </summary>
        public event Action<string, string> RequestEditLine;

        /// <summary>
        /// 要求線段設定時呼叫此方法。
        /// </summary>
        public event Action<string, string> RequestLineSetting;

        #endregion

        #region Log

        /// <summary>
        /// Shared by the catch blocks below. Many methods log an exception and carry on without
        /// rethrowing, so a failed rebuild shows up only here and as a chart that did not change.
        /// </summary>
        private readonly LogManager m_objLog = new LogManager("TechnicalChartViewModel", "");

        #endregion

        #region Bind Element

        /// <summary>
        /// Assigned from outside. ForceRerenderChart invalidates this surface once loading ends;
        /// while it is null the delayed redraw does nothing.
        /// </summary>
        internal SciChartSurface SciChartSurface { get; set; }

        /// <summary>
        /// 圖表的高度。
        /// </summary>
        public double Height
        {
            get { return m_objModel.Height; }
            set
            {
                // A tolerance comparison rather than ==, so layout passes that produce tiny
                // floating-point differences do not raise a notification each time.
                if (GlobalFunction.AlmostEqual(m_objModel.Height, value))
                {
                    return;
                }

                m_objModel.Height = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 走勢圖的高度。
        /// </summary>
        public double OverviewHeight
        {
            get { return m_objModel.OverviewHeight; }
            set
            {
                if (GlobalFunction.AlmostEqual(m_objModel.OverviewHeight, value))
                {
                    return;
                }

                m_objModel.OverviewHeight = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 圖表標題。
        /// </summary>
        public string Title
        {
            get { return m_objModel.ChartName; }
            set
            {
                if (m_objModel.ChartName == value)
                {
                    return;
                }

                m_objModel.ChartName = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 新增按鈕的 tooltip。
        /// </summary>
        public string AddNewLineButtonTooltip
        {
            get { return m_objModel.AddNewLineButtonTooltip; }
            set
            {
                if (m_objModel.AddNewLineButtonTooltip == value)
                {
                    return;
                }

                m_objModel.AddNewLineButtonTooltip = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 刪除按鈕的 tooltip。
        /// </summary>
        public string DeleteChartButtonTooltip
        {
            get { return m_objModel.DeleteChartButtonTooltip; }
            set
            {
                if (m_objModel.DeleteChartButtonTooltip == value)
                {
                    return;
                }

                m_objModel.DeleteChartButtonTooltip = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 按鈕的 tooltip。
        /// </summary>
        public string SwitchButtonTooltip
        {
            get { return m_objModel.SwitchButtonTooltip; }
            set
            {
                if (m_objModel.SwitchButtonTooltip == value)
                {
                    return;
                }

                m_objModel.SwitchButtonTooltip = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// SciChart 的 Key。
        /// </summary>
        public string SyncedSciChartKey
        {
            get { return m_objModel.SyncedSciChartKey; }
            set
            {
                if (m_objModel.SyncedSciChartKey == value)
                {
                    return;
                }

                m_objModel.SyncedSciChartKey = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 是否為讀取狀態。
        /// </summary>
        public bool IsLoading
        {
            get { return m_objModel.IsLoading; }
            set
            {
                if (m_objModel.IsLoading == value)
                {
                    return;
                }

                m_objModel.IsLoading = value;

                // Only the switch to not-loading schedules a redraw. ForceRerenderChart checks
                // IsLoading again after its delay, so flipping back to loading in the meantime
                // suppresses that redraw.
                if (!value)
                {
                    // lazy refresh the chart, delay 0.1 sec
                    this.ForceRerenderChart();
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 視窗可見性。
        /// </summary>
        public bool IsVisible
        {
            get { return m_objModel.IsVisible; }
            set
            {
                if (m_objModel.IsVisible == value)
                {
                    return;
                }

                m_objModel.IsVisible = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// X軸是否可見。
        /// </summary>
        public bool IsShowXAxis
        {
            get { return m_objModel.IsShowXAxis; }
            set
            {
                if (m_objModel.IsShowXAxis == value)
                {
                    return;
                }

                m_objModel.IsShowXAxis = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 新增按鈕是否可見。
        /// </summary>
        public bool IsShowAddNewLineButton
        {
            get { return m_objModel.IsShowAddNewLineButton; }
            set
            {
                if (m_objModel.IsShowAddNewLineButton == value)
                {
                    return;
                }

                m_objModel.IsShowAddNewLineButton = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 刪除按鈕是否可見。
        /// </summary>
        public bool IsShowDeleteChartButton
        {
            get { return m_objModel.IsShowDeleteChartButton; }
            set
            {
                if (m_objModel.IsShowDeleteChartButton == value)
                {
                    return;
                }

                m_objModel.IsShowDeleteChartButton = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 開關按鈕是否可見。
        /// </summary>
        public bool IsShowSwitchButton
        {
            get { return m_objModel.IsShowSwitchButton; }
            set
            {
                if (m_objModel.IsShowSwitchButton == value)
                {
                    return;
                }

                m_objModel.IsShowSwitchButton = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 主要 Y 軸是否可見。
        /// </summary>
        public bool IsShowPrimaryYAxis
        {
            get { return m_objModel.IsShowPrimaryYAxis; }
            set
            {
                if (m_objModel.IsShowPrimaryYAxis == value)
                {
                    return;
                }

                m_objModel.IsShowPrimaryYAxis = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 次要 Y 軸是否可見。
        /// </summary>
        public bool IsShowSecondaryYAxis
        {
            get { return m_objModel.IsShowSecondaryYAxis; }
            set
            {
                if (m_objModel.IsShowSecondaryYAxis == value)
                {
                    return;
                }

                m_objModel.IsShowSecondaryYAxis = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 主視窗。
        /// </summary>
        public M2UIControl.Views.TimelineChartView MainViewModel
        {
            // The owning view. Many methods below dereference it without a null check, so it must
            // be set before data or mode changes arrive; the constructor sets it through the
            // model.
            get { return m_objModel.MainViewModel; }
            set
            {
                if (m_objModel.MainViewModel == value)
                {
                    return;
                }

                m_objModel.MainViewModel = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the surface's renderable series. CreateLine and CreateColumn add to it and
        /// DeleteLine removes from it, keeping it in step with m_mapRenderableSeriesByName.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> ChartSeries
        {
            get { return m_objModel.ChartSeries; }
            set
            {
                if (m_objModel.ChartSeries == value)
                {
                    return;
                }

                m_objModel.ChartSeries = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds one axis marker per line plus any extra per-series annotations added through
        /// AddSeriesAnnotation; DeleteLine removes both kinds for a deleted line.
        /// </summary>
        public ObservableCollection<IAnnotationViewModel> Annotations
        {
            get { return m_objModel.Annotations; }
            set
            {
                if (m_objModel.Annotations == value)
                {
                    return;
                }

                m_objModel.Annotations = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Order is meaningful: Draw and FitChartTime treat the entry at index 0 as the anchor
        /// line, and ChangeLineIndex and SortLine are the ways to reorder it.
        /// </summary>
        public ObservableCollection<ChartLineControlViewModel> LineStatusItem
        {
            get { return m_objModel.LineStatusItem; }
            set
            {
                if (m_objModel.LineStatusItem == value)
                {
                    return;
                }

                m_objModel.LineStatusItem = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The chart-mode setters cast this to YAxisLabelProvider to set IsPercentMode, so it must
        /// remain that type, as the constructor creates it.
        /// </summary>
        public LabelProviderBase PrimaryYAxisLabelProvider
        {
            get { return m_objModel.PrimaryYAxisLabelProvider; }
            set
            {
                if (m_objModel.PrimaryYAxisLabelProvider == value)
                {
                    return;
                }

                m_objModel.PrimaryYAxisLabelProvider = value;
                this.RaisePropertyChanged();
            }
        }

        public LabelProviderBase SecondaryYAxisLabelProvider
        {
            get { return m_objModel.SecondaryYAxisLabelProvider; }
            set
            {
                if (m_objModel.SecondaryYAxisLabelProvider == value)
                {
                    return;
                }

                m_objModel.SecondaryYAxisLabelProvider = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read by OnChartMouseMove, which matches its SeriesInfo entries by series name to show
        /// the value under the cursor.
        /// </summary>
        public ChartDataObject SeriesData
        {
            get { return m_objModel.SeriesData; }
            set
            {
                if (m_objModel.SeriesData == value)
                {
                    return;
                }

                m_objModel.SeriesData = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Changing the primary axis mode re-expresses every primary-axis series: None restores raw
        /// values, while Percentage and Changed hand recomputation to the owner.
        /// </summary>
        public M2UIControl.Enums.ChartMode PrimaryAxisChartMode
        {
            get
            {
                return m_objModel.PrimaryAxisChartMode;
            }
            set
            {
                if (m_objModel.PrimaryAxisChartMode == value)
                {
                    return;
                }

                // Draw, CalculateMode and the display code all read the mode from this map rather
                // than from the model, so it is updated before any redraw below.
                m_mapChartModeByAxisId["PrimaryAxis"] = value;
                (PrimaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = value == M2UIControl.Enums.ChartMode.Percentage;
                m_objModel.PrimaryAxisChartMode = value;
                this.RaisePropertyChanged();

                // Going back to None: each primary-axis series loses its datum and its record of
                // padded trading times, then is rebuilt from raw source data. Clearing the record
                // first lets FillAllSeriesTodayTradingTimes pad it again before the owner refits
                // the time axis.
                if (value == ChartMode.None)
                {
                    var target = this.m_mapRenderableNameSetByAxisId["PrimaryAxis"].ToList();

                    foreach (var i in target)
                    {
                        m_mapDatumValueByName.Remove(i);
                        m_mapFilledTradingTimesByName.TryRemove(i, out _);
                        this.RestoreSourceData(i);
                    }

                    this.FillAllSeriesTodayTradingTimes();
                    this.MainViewModel.FitChartTime();
                }
                else
                {
                    // For Percentage or Changed the source stores stay as they are; the owner is
                    // asked to update this pane's lines for the new mode.
                    this.MainViewModel.UpdateLineByTargetChart(this);
                }

                // Markers and status text are reformatted in every case, because the formatting
                // depends on the axis mode, for example an added % sign in Percentage.
                this.UpdateAllSeriesDisplayValue();
                this.MainViewModel.ResetChartMode();
            }
        }

        /// <summary>
        /// Mirrors PrimaryAxisChartMode for series on the secondary axis; a change to one setter's
        /// sequence usually needs the same change in the other.
        /// </summary>
        public M2UIControl.Enums.ChartMode SecondaryAxisChartMode
        {
            get
            {
                return m_objModel.SecondaryAxisChartMode;
            }
            set
            {
                if (m_objModel.SecondaryAxisChartMode == value)
                {
                    return;
                }

                m_mapChartModeByAxisId["SecondaryAxis"] = value;
                (SecondaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = value == M2UIControl.Enums.ChartMode.Percentage;
                m_objModel.SecondaryAxisChartMode = value;
                this.RaisePropertyChanged();

                if (value == ChartMode.None)
                {
                    var target = this.m_mapRenderableNameSetByAxisId["SecondaryAxis"].ToList();

                    foreach (var i in target)
                    {
                        m_mapDatumValueByName.Remove(i);
                        m_mapFilledTradingTimesByName.TryRemove(i, out _);
                        this.RestoreSourceData(i);
                    }

                    this.FillAllSeriesTodayTradingTimes();
                    this.MainViewModel.FitChartTime();
                }
                else
                {
                    this.MainViewModel.UpdateLineByTargetChart(this);
                }

                this.UpdateAllSeriesDisplayValue();
                this.MainViewModel.ResetChartMode();
            }
        }

        /// <summary>
        /// ResetYAxisGrowBy forces this to Always for a short moment and then restores whatever
        /// value it held before.
        /// </summary>
        public AutoRange PrimaryAutoRange
        {
            get { return m_objModel.PrimaryAutoRange; }
            set
            {
                if (m_objModel.PrimaryAutoRange == value)
                {
                    return;
                }

                m_objModel.PrimaryAutoRange = value;
                this.RaisePropertyChanged();
            }
        }

        public AutoRange SecondaryAutoRange
        {
            get { return m_objModel.SecondaryAutoRange; }
            set
            {
                if (m_objModel.SecondaryAutoRange == value)
                {
                    return;
                }

                m_objModel.SecondaryAutoRange = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 讀取資料數量上限，間隔秒數。
        /// </summary>
        public int MaxDaysForSecond { get; private set; } = 5;

        /// <summary>
        /// 讀取資料數量上限，間隔分鐘數。
        /// </summary>
        public int MaxDaysForMinute { get; private set; } = 30;

        #endregion

        #region Command

        public ICommand ClosePaneCommand { get; set; }

        /// <summary>
        /// Bound with the axis to reset as its parameter; see ResetYAxisGrowBy.
        /// </summary>
        public ICommand ResetYAxisGrowByCommand { get; set; }

        #endregion

        #region Local Variable

        /// <summary>
        /// Number of units per bar for the current interval type, for example 5 for five-second
        /// bars. Reads that divide or take a modulus go through NoneZeroInterval.
        /// </summary>
        private int m_iInterval = 1;

        /// <summary>
        /// The visible series for each line name. Its key set is the list of series in this pane
        /// and drives most of the loops below.
        /// </summary>
        private readonly ConcurrentDictionary<string, XyDataSeries<DateTime, double>> m_mapDataSeriesByName = new ConcurrentDictionary<string, XyDataSeries<DateTime, double>>();

        /// <summary>
        /// Per-series lock taken around whole rebuilds (Draw, AddRange, RestoreSourceData,
        /// UpdateLine), with series.SyncRoot taken inside it for individual reads and edits. Take
        /// them in that order to keep the nesting consistent.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> m_mapDataSeriesLockByName = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// The previous real-time tick's drawable time and value for each series. DrawPointHelper
        /// uses it to fill the gap up to the next tick.
        /// </summary>
        private readonly ConcurrentDictionary<string, PointData> m_mapReplenishInfoByName = new ConcurrentDictionary<string, PointData>();

        /// <summary>
        /// Times appended as NaN after a series' latest real point in fixed-days mode. A present
        /// key also marks the series as already padded.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<DateTime>> m_mapFilledTradingTimesByName = new ConcurrentDictionary<string, List<DateTime>>();

        /// <summary>
        /// Time of the most recent real point appended or updated by Draw, or the last history
        /// time. It is used instead of XMax when placeholders follow the data.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> m_mapLatestValidTimeByName = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Keyed "name-IntervalType". None means history may be requested, Querying that a request
        /// is pending, and Complete that RestoreComplete has run; IsLoading is derived from these
        /// values.
        /// </summary>
        private readonly ConcurrentDictionary<string, DataStatus> m_mapDataStatus = new ConcurrentDictionary<string, DataStatus>();

        /// <summary>
        /// Keyed "name-IntervalType". While the flag for the current interval is false, DrawPoint
        /// holds ticks in m_mapRealDataQueue instead of drawing them.
        /// </summary>
        private ConcurrentDictionary<string, bool> m_mapIsReceivedData = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// A plain dictionary guarded by m_objLockRealData. Only CreateLine creates a queue, so
        /// ticks for a name without one are dropped while its received flag is false.
        /// </summary>
        private Dictionary<string, Queue<HoldRealData>> m_mapRealDataQueue = new Dictionary<string, Queue<HoldRealData>>();

        private readonly ConcurrentDictionary<string, ChartLineControlViewModel> m_mapLineStatusByName = new ConcurrentDictionary<string, ChartLineControlViewModel>();

        /// <summary>
        /// The YAxisId of each renderable is the authoritative record of which axis a series
        /// belongs to; the mode lookups below go through it.
        /// </summary>
        private readonly ConcurrentDictionary<string, IRenderableSeriesViewModel> m_mapRenderableSeriesByName = new ConcurrentDictionary<string, IRenderableSeriesViewModel>();

        /// <summary>
        /// Keyed "PrimaryAxis" and "SecondaryAxis". The constructor seeds both entries, and the
        /// many lookups that index it directly depend on that.
        /// </summary>
        private readonly ConcurrentDictionary<string, ChartMode> m_mapChartModeByAxisId = new ConcurrentDictionary<string, ChartMode>();

        /// <summary>
        /// Only lines get an axis marker; columns have no entry here, so UpdateAnnotation skips
        /// them.
        /// </summary>
        private readonly Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotationsByName = new Dictionary<string, AxisMarkerAnnotationViewModel>();

        /// <summary>
        /// Reference point for Percentage and Changed values, chosen by UpdateLine from the start
        /// of the visible range. Removing an entry makes CalculateMode return NaN for that series
        /// in those modes.
        /// </summary>
        private readonly Dictionary<string, PointData> m_mapDatumValueByName = new Dictionary<string, PointData>();

        /// <summary>
        /// Names per axis id. Its counts decide whether each Y axis is shown, so every move or
        /// delete must keep it in step with the renderables' YAxisId.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> m_mapRenderableNameSetByAxisId = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Raw points keyed "name-IntervalType" and sorted by time, guarded by m_objLockSourceData.
        /// Every rebuild of a visible series starts from here.
        /// </summary>
        private readonly Dictionary<string, SortedDictionary<DateTime, PointData>> m_mapSourceData = new Dictionary<string, SortedDictionary<DateTime, PointData>>();

        /// <summary>
        /// Placeholder grids keyed "Minute" and "1-Second", "5-Second", "15-Second", "30-Second".
        /// RestoreSourceData looks up the key for the current interval, so seconds views need one
        /// of these four intervals.
        /// </summary>
        public Dictionary<string, SortedDictionary<DateTime, PointData>> MapBlankData = new Dictionary<string, SortedDictionary<DateTime, PointData>>();

        /// <summary>
        /// Used only as an arithmetic evaluator for formula percentages through DataTable.Compute.
        /// </summary>
        private DataTable dataTable = new DataTable();

        private readonly object m_objLockSourceData = new object();

        private object m_objLockRealData = new object();

        /// <summary>
        /// While true, UpdateLineStatusValue leaves status text untouched, so incoming ticks do not
        /// overwrite the value under the cursor.
        /// </summary>
        private bool m_bIsMouseHover;

        private List<TradingTimeInfo> m_arrTradingTimeInfo;

        /// <summary>
        /// Minute times for the trading day of the latest data, built lazily. It is the source of
        /// the NaN padding added in fixed-days mode.
        /// </summary>
        private List<DateTime> m_arrTodayTradingTimes;

        /// <summary>
        /// Set only by UpdateTradingTimeInfo from the last session's close. CheckIsCloseTime
        /// compares hour, minute and second against it.
        /// </summary>
        private DateTime m_daCloseTime;

        /// <summary>
        /// Backups used by CacheYAxisMode and RestoreYAxisMode.
        /// </summary>
        private ChartMode m_primaryChartModeBak;

        private ChartMode m_secondaryChartModeBak;

        /// <summary>
        /// Set by AddHistoryRawData. In the Day interval, each stored or drawn point is moved to
        /// its date at this hour and minute.
        /// </summary>
        private DateTime? m_daRawDataOpenTime;

        /// <summary>
        /// Holds the enum's default until SetDisplayInterval or SetDayInterval runs. Many store
        /// keys are built from it, so it decides which store a rebuild reads.
        /// </summary>
        private M2UIControl.Enums.IntervalType m_enumIntervalType;

        /// <summary>
        /// Decimal places applied to every plain number shown by markers and status text.
        /// </summary>
        private readonly int m_iYAxisDecimalPoint;

        #endregion

        #region 3.0 New Method

        /// <summary>
        /// Example: an interval of 0 is read as 1 and an interval of 5 stays 5, so the modulus and
        /// division steps never divide by zero.
        /// </summary>
        int NoneZeroInterval => m_iInterval == 0 ? 1 : m_iInterval;

        /// <summary>
        /// The order matters: the label providers and the per-axis name sets and mode entries must
        /// exist before any line is created or any mode setter runs, because those paths index them
        /// without checks.
        /// </summary>
        public TechnicalChartViewModel(string strTitle, string strUniKey,
            int iYAxisDecimalPoint, Views.TimelineChartView objMainViewModel,
            int iMaxDaysForMinute, int iMaxDaysForSecond,
            List<TradingTimeInfo> arrTradingTimeInfo, bool bNeedToCreateBlankData)
        : base()
        {
            this.Title = strTitle;
            this.SyncedSciChartKey = strUniKey;
            this.IsLoading = false;
            this.IsVisible = true;
            this.IsShowXAxis = true;
            this.ChartSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            this.Annotations = new ObservableCollection<IAnnotationViewModel>();
            this.LineStatusItem = new ObservableCollection<ChartLineControlViewModel>();
            this.m_objModel.MainViewModel = objMainViewModel;
            this.PrimaryYAxisLabelProvider = new YAxisLabelProvider(iYAxisDecimalPoint);
            this.SecondaryYAxisLabelProvider = new YAxisLabelProvider(iYAxisDecimalPoint);
            this.SeriesData = new ChartDataObject();
            this.m_iYAxisDecimalPoint = iYAxisDecimalPoint;
            this.MaxDaysForMinute = iMaxDaysForMinute;
            this.MaxDaysForSecond = iMaxDaysForSecond;
            this.m_arrTradingTimeInfo = arrTradingTimeInfo;
            this.OverviewHeight = 20;
            // CreateLine, CreateColumn and UpdateYAxisVisible index these two sets directly, so
            // both must be present from the start.
            this.m_mapRenderableNameSetByAxisId.Add("PrimaryAxis", new HashSet<string>());
            this.m_mapRenderableNameSetByAxisId.Add("SecondaryAxis", new HashSet<string>());
            this.PrimaryAutoRange = AutoRange.Always;
            this.SecondaryAutoRange = AutoRange.Always;
            this.m_mapChartModeByAxisId["PrimaryAxis"] = ChartMode.None;
            this.m_mapChartModeByAxisId["SecondaryAxis"] = ChartMode.None;

            // The command passes the axis that was clicked, so one handler serves both Y axes.
            this.ResetYAxisGrowByCommand =
                new DelegateCommand<NumericAxis>(this.ResetYAxisGrowBy);

            // RestoreSourceData indexes MapBlankData directly, so the grid must be built either
            // here or by UpdateTradingTimeInfo before lines are restored.
            if (bNeedToCreateBlankData)
            {
                CreateBlankSpace();
            }
        }

        /// <summary>
        /// Scale Y Axis Range.
        /// </summary>
        private void ResetYAxisGrowBy(NumericAxis axis)
        {
            // A null parameter or an axis id other than the two known ones leaves everything
            // unchanged.
            if (axis == null)
            {
                return;
            }

            switch (axis.Id)
            {
                case "PrimaryAxis":
                    {
                        // Saves the current setting, forces one auto-fit with fixed padding, and
                        // restores the setting 100 ms later on the UI context. The axis therefore
                        // refits once but keeps the user's AutoRange afterwards.
                        var autoRangeBak = PrimaryAutoRange;
                        this.PrimaryAutoRange = AutoRange.Always;
                        // SciChart GrowBy adds a fraction of the data range as padding: here 8%
                        // below the minimum and 30% above the maximum.
                        axis.GrowBy = new SciChart.Data.Model.DoubleRange(0.08, 0.3);
                        // TaskScheduler.FromCurrentSynchronizationContext needs a synchronization
                        // context on the calling thread, so this must run on the UI thread, as
                        // command handlers do.
                        Task.Delay(100).ContinueWith(t => this.PrimaryAutoRange = autoRangeBak,
                        TaskScheduler.FromCurrentSynchronizationContext());
                        break;
                    }

                case "SecondaryAxis":
                    {
                        var autoRangeBak = SecondaryAutoRange;
                        this.SecondaryAutoRange = AutoRange.Always;
                        axis.GrowBy = new SciChart.Data.Model.DoubleRange(0.08, 0.3);
                        Task.Delay(100).ContinueWith(t => this.SecondaryAutoRange = autoRangeBak,
                        TaskScheduler.FromCurrentSynchronizationContext());
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Registers a new line series on the chosen axis. A name that already exists is ignored,
        /// so a second call keeps the first call's colour and axis.
        /// </summary>
        internal void CreateLine(string strName, Color daColor, bool bIsSecondaryYAxis)
        {
            try
            {
                if (m_mapDataSeriesByName.ContainsKey(strName))
                {
                    return;
                }

                var objRenderableSeries = new LineRenderableSeriesViewModel();
                var objViewModel = new ChartLineControlViewModel();
                var objAxisMarkerAnnotationViewModel = new AxisMarkerAnnotationViewModel();

                // The renderable, its axis marker and the axis name set must agree, because later
                // moves and deletes find the set through the renderable's YAxisId.
                if (bIsSecondaryYAxis)
                {
                    objRenderableSeries.YAxisId = "SecondaryAxis";
                    objAxisMarkerAnnotationViewModel.YAxisId = "SecondaryAxis";
                    m_mapRenderableNameSetByAxisId["SecondaryAxis"].Add(strName);
                }
                else
                {
                    objRenderableSeries.YAxisId = "PrimaryAxis";
                    objAxisMarkerAnnotationViewModel.YAxisId = "PrimaryAxis";
                    m_mapRenderableNameSetByAxisId["PrimaryAxis"].Add(strName);
                }

                // Empty stores are made for all three interval types up front, so AddValue always
                // finds one. The received flags start false, so ticks are held until history
                // arrives.
                lock (m_objLockSourceData)
                {
                    var strSecondKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Second);
                    m_mapSourceData[strSecondKey] = new SortedDictionary<DateTime, PointData>();
                    m_mapDataStatus[strSecondKey] = DataStatus.None;
                    m_mapIsReceivedData[strSecondKey] = false;

                    var strMinuteKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Minute);
                    m_mapSourceData[strMinuteKey] = new SortedDictionary<DateTime, PointData>();
                    m_mapDataStatus[strMinuteKey] = DataStatus.None;
                    m_mapIsReceivedData[strMinuteKey] = false;

                    var strDayKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Day);
                    m_mapSourceData[strDayKey] = new SortedDictionary<DateTime, PointData>();
                    m_mapDataStatus[strDayKey] = DataStatus.None;
                    m_mapIsReceivedData[strDayKey] = false;
                }

                // The series, its lock and its hold queue are registered before the renderable is
                // bound, since Draw and AddRange look all three up by name.
                m_mapDataSeriesByName[strName] = new XyDataSeries<DateTime, double>();
                m_mapDataSeriesLockByName[strName] = new object();
                m_mapRealDataQueue[strName] = new Queue<HoldRealData>();
                objRenderableSeries.DataSeries = m_mapDataSeriesByName[strName];
                objRenderableSeries.DataSeries.SeriesName = strName;
                m_mapRenderableSeriesByName[strName] = objRenderableSeries;
                ChartSeries.Add(objRenderableSeries);

                m_mapAnnotationsByName[strName] = objAxisMarkerAnnotationViewModel;
                Annotations.Add(objAxisMarkerAnnotationViewModel);

                // DeleteLine unsubscribes exactly these handlers; any handler added here also
                // needs removing there.
                objViewModel.Initial(strName, daColor, true, objRenderableSeries, objAxisMarkerAnnotationViewModel);
                objViewModel.VisibleChanged += OnLineVisibleChanged;
                objViewModel.RequestDeleteLine += OnRequestDeleteLine;
                objViewModel.RequestEditLine += OnRequestEditLine;
                objViewModel.RequestLineSetting += OnRequestLineSetting;
                objViewModel.MoveYAxis += RenderableSeries_MoveYAxis;

                m_mapLineStatusByName[strName] = objViewModel;
                LineStatusItem.Add(objViewModel);

                // Shows the target Y axis now that it holds at least one series.
                UpdateYAxisVisible();

                // Fills the new series from the placeholder grid, plus any stored points, so the
                // time axis is complete before data arrives.
                RestoreSourceData(strName);
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// Moves a series to another Y axis. The name leaves its old axis set and joins the new one
        /// only if that id is known; the marker follows the line.
        /// </summary>
        private void RenderableSeries_MoveYAxis(string name, string axisId)
        {
            if (m_mapRenderableSeriesByName.ContainsKey(name))
            {
                if (m_mapRenderableNameSetByAxisId.ContainsKey(m_mapRenderableSeriesByName[name].YAxisId))
                {
                    m_mapRenderableNameSetByAxisId[m_mapRenderableSeriesByName[name].YAxisId].Remove(name);
                }

                // The YAxisId is changed between the two set updates, because the removal must use
                // the old id and the addition the new one.
                m_mapRenderableSeriesByName[name].YAxisId = axisId;

                if (m_mapRenderableNameSetByAxisId.ContainsKey(axisId))
                {
                    m_mapRenderableNameSetByAxisId[axisId].Add(name);
                }
            }

            if (m_mapAnnotationsByName.ContainsKey(name))
            {
                m_mapAnnotationsByName[name].YAxisId = axisId;
            }

            UpdateYAxisVisible();

            // The two axes can have different modes, so the owner is asked to update this pane's
            // lines after the move.
            MainViewModel.UpdateLineByTargetChart(this);
        }

        /// <summary>
        /// Like CreateLine but for columns. It makes no axis marker, no received flags and no hold
        /// queue, and subscribes no line events, so DrawPoint draws a column only once a flag is
        /// set for it, for example by SetLineCanDrawData.
        /// </summary>
        internal void CreateColumn(string strName, SciChart.Charting.Visuals.PaletteProviders.IPaletteProvider paletteProvider,
            bool bIsSecondaryYAxis)
        {
            try
            {
                // An existing name is ignored, the same as in CreateLine.
                if (m_mapDataSeriesByName.ContainsKey(strName))
                {
                    return;
                }

                var objRenderableSeries = new ColumnRenderableSeriesViewModel();
                var objViewModel = new ChartLineControlViewModel();

                if (bIsSecondaryYAxis)
                {
                    objRenderableSeries.YAxisId = "SecondaryAxis";
                    m_mapRenderableNameSetByAxisId["SecondaryAxis"].Add(strName);
                }
                else
                {
                    objRenderableSeries.YAxisId = "PrimaryAxis";
                    m_mapRenderableNameSetByAxisId["PrimaryAxis"].Add(strName);
                }

                lock (m_objLockSourceData)
                {
                    var strSecondKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Second);
                    m_mapSourceData[strSecondKey] = new SortedDictionary<DateTime, PointData>();
                    m_mapDataStatus[strSecondKey] = DataStatus.None;

                    var strMinuteKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Minute);
                    m_mapSourceData[strMinuteKey] = new SortedDictionary<DateTime, PointData>();
                    m_mapDataStatus[strMinuteKey] = DataStatus.None;

                    var strDayKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Day);
                    m_mapSourceData[strDayKey] = new SortedDictionary<DateTime, PointData>();
                    m_mapDataStatus[strDayKey] = DataStatus.None;
                }

                m_mapDataSeriesByName[strName] = new XyDataSeries<DateTime, double>();
                m_mapDataSeriesLockByName[strName] = new object();
                objRenderableSeries.DataSeries = m_mapDataSeriesByName[strName];
                objRenderableSeries.DataSeries.SeriesName = strName;
                m_mapRenderableSeriesByName[strName] = objRenderableSeries;
                ChartSeries.Add(objRenderableSeries);

                // The palette provider is passed to the column's view model instead of a colour.
                objViewModel.Initial(strName, objRenderableSeries, paletteProvider);

                m_mapLineStatusByName[strName] = objViewModel;
                LineStatusItem.Add(objViewModel);

                UpdateYAxisVisible();

                RestoreSourceData(strName);
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// Returns each series name with the runtime type of its data series; the series created
        /// here are XyDataSeries of DateTime and double.
        /// </summary>
        internal List<KeyValuePair<string, Type>> GetAllSeriesInfos()
        {
            return m_mapRenderableSeriesByName.Select(i => new KeyValuePair<string, Type>(i.Key, i.Value.DataSeries.GetType())).ToList();
        }

        /// <summary>
        /// These four handlers forward a line's request with this pane's Title prepended, so
        /// subscribers tell panes apart by title.
        /// </summary>
        private void OnRequestDeleteLine(string strName)
        {
            RequestDeleteLine?.Invoke(Title, strName);
        }

        private void OnRequestEditLine(string strName)
        {
            RequestEditLine?.Invoke(Title, strName);
        }

        private void OnRequestLineSetting(string strName)
        {
            RequestLineSetting?.Invoke(Title, strName);
        }

        private void OnLineVisibleChanged(string strName, bool bIsLineVisible)
        {
            LineVisibleChanged?.Invoke(Title, strName, bIsLineVisible);
        }

        /// <summary>
        /// Removes everything CreateLine or CreateColumn registered for the name. Each step checks
        /// for the key or uses TryRemove, so deleting an unknown or already-deleted name changes
        /// nothing.
        /// </summary>
        internal void DeleteLine(string strName)
        {
            try
            {
                // The stores for all three interval types are removed under the source lock, so a
                // concurrent AddValue either writes before the removal or logs a missing store.
                lock (m_objLockSourceData)
                {
                    var strKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Second);
                    if (m_mapSourceData.ContainsKey(strKey))
                    {
                        m_mapSourceData.Remove(strKey);
                    }
                    m_mapIsReceivedData.TryRemove(strKey, out _);

                    strKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Minute);
                    if (m_mapSourceData.ContainsKey(strKey))
                    {
                        m_mapSourceData.Remove(strKey);
                    }
                    m_mapIsReceivedData.TryRemove(strKey, out _);

                    strKey = string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Day);
                    if (m_mapSourceData.ContainsKey(strKey))
                    {
                        m_mapSourceData.Remove(strKey);
                    }
                    m_mapIsReceivedData.TryRemove(strKey, out _);
                }

                // Only lines have a marker, so columns skip this step.
                if (m_mapAnnotationsByName.ContainsKey(strName))
                {
                    Annotations.Remove(m_mapAnnotationsByName[strName]);
                    m_mapAnnotationsByName.Remove(strName);
                }

                m_mapDataSeriesByName.TryRemove(strName, out _);
                m_mapDataSeriesLockByName.TryRemove(strName, out _);
                m_mapFilledTradingTimesByName.TryRemove(strName, out _);
                m_mapLatestValidTimeByName.TryRemove(strName, out _);
                m_mapReplenishInfoByName.TryRemove(strName, out _);

                if (m_mapRenderableSeriesByName.ContainsKey(strName))
                {
                    ChartSeries.Remove(m_mapRenderableSeriesByName[strName]);
                    // The axis set is updated before the renderable is dropped, because its
                    // YAxisId is the only record of which set holds the name.
                    m_mapRenderableNameSetByAxisId[m_mapRenderableSeriesByName[strName].YAxisId].Remove(strName);
                    m_mapRenderableSeriesByName.TryRemove(strName, out _);
                }

                // The handlers are detached so the removed view model no longer forwards requests
                // under this pane's title.
                if (m_mapLineStatusByName.TryGetValue(strName, out var objViewModel))
                {
                    LineStatusItem.Remove(objViewModel);
                    objViewModel.VisibleChanged -= OnLineVisibleChanged;
                    objViewModel.RequestDeleteLine -= OnRequestDeleteLine;
                    objViewModel.RequestEditLine -= OnRequestEditLine;
                    objViewModel.RequestLineSetting -= OnRequestLineSetting;
                    objViewModel.MoveYAxis -= RenderableSeries_MoveYAxis;

                    // Extra annotations attached through AddSeriesAnnotation are also removed from
                    // the pane's collection.
                    var lineAnnos = objViewModel.Annotations.ToList();
                    foreach (var anno in lineAnnos)
                    {
                        Annotations.Remove(anno);
                    }

                    m_mapLineStatusByName.TryRemove(strName, out _);
                }

                m_mapDatumValueByName.Remove(strName);
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// Moves a line's status entry to a new position, clamping the index to the line count;
        /// with 3 lines, -1 becomes 0 and 7 becomes 2.
        /// </summary>
        internal void ChangeLineIndex(string strName, int iIndex)
        {
            try
            {
                if (m_mapLineStatusByName.ContainsKey(strName))
                {
                    if (iIndex < 0)
                    {
                        iIndex = 0;
                    }
                    else if (iIndex > m_mapLineStatusByName.Count - 1)
                    {
                        // An index past the end places the line last: after the removal the last
                        // position is Count - 1.
                        iIndex = m_mapLineStatusByName.Count - 1;
                    }

                    LineStatusItem.Remove(m_mapLineStatusByName[strName]);
                    LineStatusItem.Insert(iIndex, m_mapLineStatusByName[strName]);
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// A new collection replaces the old one instead of sorting in place, so a single property
        /// change rebinds the list. The new index 0 becomes the anchor line for Draw and
        /// FitChartTime.
        /// </summary>
        internal void SortLine(Comparison<ChartLineControlViewModel> comparer)
        {
            try
            {
                var arrSort = LineStatusItem.ToList();
                arrSort.Sort(comparer);
                // Goes through the property setter, so bindings see the new collection.
                LineStatusItem = new ObservableCollection<ChartLineControlViewModel>(arrSort);
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// 取得所有線段裡傳入的名稱。
        /// </summary>
        /// <returns></returns>
        internal List<string> GetAllLineName()
        {
            try
            {
                // The collection belongs to the UI thread, so a caller on another thread reads it
                // through a synchronous dispatcher Invoke. Any failure yields an empty list.
                return Application.Current.Dispatcher.CheckAccess() ? LineStatusItem.Select(i => i.Name).ToList() :
                    Application.Current.Dispatcher.Invoke(() => LineStatusItem.Select(i => i.Name).ToList());
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            return new List<string>();
        }

        /// <summary>
        /// Returns a snapshot of name and value pairs from one store; an unknown name or interval
        /// yields an empty dictionary.
        /// </summary>
        internal SortedDictionary<DateTime, double> GetSourceData(string strName, IntervalType enumType)
        {
            var strKey = string.Format("{0}-{1}", strName, enumType);

            lock (m_objLockSourceData)
            {
                // The copy is made inside the lock, so callers never enumerate the live store
                // while ticks are being added.
                if (m_mapSourceData.TryGetValue(strKey, out var target))
                {
                    return new SortedDictionary<DateTime, double>(target
                        .ToDictionary(item => item.Key, item => item.Value.Value));
                }
            }

            return new SortedDictionary<DateTime, double>();
        }

        /// <summary>
        /// 設定線段可視性。
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="bIsVisible"></param>
        internal void SetLineVisible(string strName, bool bIsVisible)
        {
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                m_mapLineStatusByName[strName].SetLineVisible(bIsVisible);
            }
        }

        /// <summary>
        /// 取得線段可見性。
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        internal bool GetLineVisible(string strName)
        {
            // An unknown name counts as not visible.
            return m_mapLineStatusByName.ContainsKey(strName) && m_mapLineStatusByName[strName].IsLineVisible;
        }

        /// <summary>
        /// An unknown name, or an axis letter other than "x" or "y", falls back to "PrimaryAxis".
        /// </summary>
        internal string GetLineAxisId(string strName, string axis)
        {
            if (m_mapRenderableSeriesByName.ContainsKey(strName))
            {
                if (axis == "x")
                {
                    return m_mapRenderableSeriesByName[strName].XAxisId;
                }
                else if (axis == "y")
                {
                    return m_mapRenderableSeriesByName[strName].YAxisId;
                }
            }

            return "PrimaryAxis";
        }

        /// <summary>
        /// Only the Y axis can be changed; any other axis letter is ignored.
        /// </summary>
        internal void SetLineAxisId(string strName, string axis, string axisId)
        {
            if (axis == "y")
            {
                this.RenderableSeries_MoveYAxis(strName, axisId);
            }
        }

        /// <summary>
        /// 設定線段樣式。
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="objColor"></param>
        /// <param name="iThickness"></param>
        internal void SetLineStyle(string strName, Color objColor, int iThickness)
        {
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                m_mapLineStatusByName[strName].SetLineStyle(objColor, iThickness);
            }
        }

        /// <summary>
        /// 取得線段樣式。
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="objColor"></param>
        /// <param name="iThickness"></param>
        /// <returns></returns>
        internal bool GetLineStyle(string strName, out Color objColor, out int iThickness)
        {
            // On a miss this reports red and thickness 1 and returns false, so callers should
            // check the result before using the values.
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                objColor = m_mapLineStatusByName[strName].LineColor.Color;
                iThickness = m_mapLineStatusByName[strName].LineThickness;

                return true;
            }

            objColor = Colors.Red;
            iThickness = 1;

            return false;
        }

        /// <summary>
        /// 取得線段樣式型別。
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="styleType"></param>
        /// <returns></returns>
        internal bool GetLineStyleType(string strName, out M2UIControl.Enums.SeriesStyleType styleType)
        {
            // On a miss this reports Default and returns false.
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                styleType = m_mapLineStatusByName[strName].StyleType;
                return true;
            }

            styleType = M2UIControl.Enums.SeriesStyleType.Default;
            return false;
        }

        /// <summary>
        /// 設定線段樣式型別。
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="styleType"></param>
        internal void SetLineStyleType(string strName, M2UIControl.Enums.SeriesStyleType styleType)
        {
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                m_mapLineStatusByName[strName].StyleType = styleType;
            }
        }

        /// <summary>
        /// 取得線段最後的數值。
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        internal object GetLastValue(string strName)
        {
            // Returns the boxed latest valid value, which is NaN when the series is empty, or null
            // for an unknown name or on error.
            try
            {
                if (m_mapRenderableSeriesByName.ContainsKey(strName))
                {
                    var last = GetLatestValidYValue(strName);
                    return last;
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            return null;
        }

        /// <summary>
        /// 是/否 接收到第一筆資料。
        /// </summary>
        internal bool IsReceiveFirstData(string strName)
        {
            // Reads the flag for the current display interval only.
            if (m_mapIsReceivedData.TryGetValue(
                string.Format("{0}-{1}", strName, m_enumIntervalType), out var value))
            {
                return value;
            }

            return false;
        }

        /// <summary>
        /// 可以開始處理該線段的資料。
        /// </summary>
        /// <param name="strName"></param>
        internal void SetLineCanDrawData(string strName)
        {
            // Sets the flags for all three interval types, creating them if missing. This lets
            // DrawPoint draw a series directly, even one made by CreateColumn.
            if (m_mapIsReceivedData != null)
            {
                m_mapIsReceivedData[string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Second)] = true;
                m_mapIsReceivedData[string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Minute)] = true;
                m_mapIsReceivedData[string.Format("{0}-{1}", strName, M2UIControl.Enums.IntervalType.Day)] = true;
            }
        }

        /// <summary>
        /// Entry point for a real-time tick. NaN ticks are dropped; ticks for a series that has
        /// received history are drawn at once, and others wait in the hold queue for AddRange to
        /// replay.
        /// </summary>
        internal void DrawPoint(string strName, PointData data)
        {
            if (double.IsNaN(data.Value))
            {
                return;
            }

            if (m_mapIsReceivedData.TryGetValue(string.Format("{0}-{1}", strName, m_enumIntervalType), out var b)
                && b == true)
            {
                DrawPointHelper(strName, data);
            }
            else
            {
                // The queue dictionary is not a concurrent type, so it is only touched under this
                // lock.
                lock (m_objLockRealData)
                {
                    if (m_mapRealDataQueue.TryGetValue(strName, out var queue))
                    {
                        queue.Enqueue(new HoldRealData(strName, data));
                    }
                }
            }
        }

        /// <summary>
        /// 取得第一個可見線段的名稱。
        /// </summary>
        /// <returns></returns>
        internal string GetFirstVisibleLineName()
        {
            try
            {
                // Returns an empty string when no line is visible.
                return this.LineStatusItem.FirstOrDefault(i => i.IsLineVisible)?.Name ?? "";
            }
            catch { }

            return "";
        }

        #endregion

        #region 3.0 Model method

        /// <summary>
        /// 真正處理畫線的部分。
        /// </summary>
        protected void DrawPointHelper(string strName, PointData data)
        {
            // A tick that TryGetDrawableTime cannot map into trading time is dropped completely,
            // so it reaches no store.
            if (!GlobalFunction.TryGetDrawableTime(data.TradeingTime, m_arrTradingTimeInfo, out var datum))
            {
                return;
            }

            // The gap check below needs a previous-tick record, so an empty one is created for the
            // first tick.
            if (!m_mapReplenishInfoByName.ContainsKey(strName))
            {
                m_mapReplenishInfoByName[strName] = new PointData();
            }

            // Fills the gap since the previous tick with the previous value, unless the previous
            // tick sat exactly on the session close time or is 48 hours or more older. For
            // example, a tick at 10:00:05 worth 100 followed by one at 10:00:08 records 100 at
            // 10:00:06 and 10:00:07.
            if (!CheckIsCloseTime(m_mapReplenishInfoByName[strName].TradeingTime) &&
                (datum - m_mapReplenishInfoByName[strName].TradeingTime).TotalHours < 48)
            {
                var p = data.Clone() as PointData;
                p.TradeingTime = datum;
                p.Value = m_mapReplenishInfoByName[strName].Value;
                ReplenishTime(strName, m_mapReplenishInfoByName[strName].TradeingTime, p);
            }

            // Becomes the previous tick for the next call. It stores the drawable time, but the
            // stores below receive the tick's original time.
            m_mapReplenishInfoByName[strName].TradeingTime = datum;
            m_mapReplenishInfoByName[strName].Value = data.Value;
            AddValue(strName, data, M2UIControl.Enums.IntervalType.Second, true);
            AddValue(strName, data, M2UIControl.Enums.IntervalType.Minute, true);
            // The day store gets the non-real-time path in AddValue, which re-times the point to
            // the raw-data open time and skips it if that time is unknown.
            AddValue(strName, data, M2UIControl.Enums.IntervalType.Day, false);

            // A clone carries the drawable time into Draw, so the caller's PointData is not
            // changed.
            var newData = data.Clone() as PointData;
            newData.TradeingTime = datum;
            Draw(strName, newData, true, true);
        }

        private void Draw(string strName, PointData data, bool bNeedToUpdateAnno, bool bIsRealTime)
        {
            try
            {
                // Daily bars follow a separate path that appends or updates only against the last
                // point.
                if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Day)
                {
                    DrawRawData(strName, data);
                    return;
                }

                // Draw is also called during rebuilds and replays, so a series deleted in the
                // meantime simply ends the call here.
                if (string.IsNullOrEmpty(strName) ||
                    !m_mapDataSeriesByName.TryGetValue(strName, out var series) ||
                    !m_mapDataSeriesLockByName.TryGetValue(strName, out var seriesLock))
                {
                    return;
                }

                // Buckets the time to the current bar, so several ticks inside one bar update the
                // same point.
                var time = GlobalFunction.AdjustPeriodTime(data.TradeingTime, m_enumIntervalType, NoneZeroInterval, bIsRealTime, m_arrTradingTimeInfo);
                // Values are converted to the axis' mode before any series edit, so the plotted
                // value and the marker text match.
                var mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];
                var v = CalculateMode(strName, data, mode);

                lock (seriesLock)
                {
                    lock (series.SyncRoot)
                    {
                        // If the series still ends in placeholder slots, it is cut at the last
                        // slot whose time of day matches the new point. That slot and the ones
                        // after it make way for real data.
                        if (series.XValues.Count > 0)
                        {
                            if (series.XValues.Last().Year < 2000)
                            {
                                var t = time.TimeOfDay;
                                for (int i = series.XValues.Count - 1; i >= 0; i--)
                                {
                                    if (series.XValues[i].TimeOfDay == t)
                                    {
                                        series.RemoveRange(i, series.XValues.Count - i);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    bool append = false, update = false;

                    lock (series.SyncRoot)
                    {
                        // Three cases: newer than everything appends, an existing time updates in
                        // place, and anything else replaces placeholders before the first real
                        // point.
                        if (series.XValues.Count == 0 || (DateTime)series.XMax < time)
                        {
                            append = true;
                        }
                        else if (series.XValues.Count != 0 && series.XValues.Contains(time))
                        {
                            update = true;
                        }
                    }

                    if (append)
                    {
                        series.Append(time, v);
                        m_mapLatestValidTimeByName[strName] = time;
                        TryCreateTodayTradingTimes(time);
                        FillSeriesTodayTradingTimes(strName);

                        // Index 0 of LineStatusItem is the anchor line. When it is hidden, it
                        // still gets a NaN at each new time, so its X values keep up with the
                        // newest point.
                        var lineStatusItemLast = LineStatusItem.Count > 0 ? LineStatusItem[0] : null;

                        if (lineStatusItemLast != null &&
                            !lineStatusItemLast.IsLineVisible &&
                            m_mapDataSeriesByName.TryGetValue(lineStatusItemLast.Name, out var data_)
                            )
                        {
                            lock (data_.SyncRoot)
                            {
                                if ((DateTime)data_.XMax < time)
                                {
                                    data_.Append(time, double.NaN);
                                }
                            }
                        }
                    }
                    else if (update)
                    {
                        // Updating an existing bar leaves the padding alone, but
                        // FillSeriesTodayTradingTimes still runs in case the series was not yet
                        // padded.
                        series.Update(time, v);
                        m_mapLatestValidTimeByName[strName] = time;
                        FillSeriesTodayTradingTimes(strName);
                    }
                    else
                    {
                        // A time that is older than the first real point and not present: search
                        // backwards through the placeholders for one with the same time of day.
                        // The slots from there up to the first real point are replaced by this
                        // single point.
                        var iStartIndex = 0;
                        var iStopIndex = -1;

                        lock (series.SyncRoot)
                        {
                            iStartIndex = GetStartIndex(series);

                            // If the first real point is not after the new time, iStopIndex stays
                            // -1 and the series is left unchanged.
                            if (series.XValues[iStartIndex] > time)
                            {
                                for (var i = iStartIndex - 1; i >= 0; --i)
                                {
                                    var tt = time.TimeOfDay;
                                    if (series.XValues[i].TimeOfDay == tt)
                                    {
                                        iStopIndex = i;
                                        break;
                                    }
                                }
                            }
                        }

                        using (series.SuspendUpdates())
                        {
                            if (iStopIndex != -1)
                            {
                                series.RemoveRange(iStopIndex, iStartIndex - iStopIndex);
                                series.Insert(iStopIndex, time, v);
                            }
                        }
                    }

                    // In fixed-days mode, once a real point lands on a padded time, that time and
                    // every earlier padded time leave the list. With padded times 10:01, 10:02 and
                    // 10:03 and a point at 10:02, only 10:03 remains.
                    if (MainViewModel.IsFixedDays && m_mapFilledTradingTimesByName.TryGetValue(strName, out var filledTimes))
                    {
                        var removeEnd = filledTimes.IndexOf(time);

                        if (removeEnd != -1)
                        {
                            filledTimes.RemoveRange(0, removeEnd + 1);
                        }
                    }
                }

                // Replenished gap points pass false here, so markers and status text follow only
                // the newest tick.
                if (bNeedToUpdateAnno)
                {
                    UpdateAnnotation(strName, v, mode);
                    UpdateLineStatusValue(strName, v);
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        private void AddValue(string strName, PointData data, M2UIControl.Enums.IntervalType enumType, bool bIsRealTime = false)
        {
            try
            {
                // Stores a clone of the point, re-timed for the given interval, in that interval's
                // source store.
                var strKey = string.Format("{0}-{1}", strName, enumType);

                var newData = data.Clone() as PointData;

                if (enumType == M2UIControl.Enums.IntervalType.Minute)
                {
                    if (bIsRealTime)
                    {
                        // For a real-time minute point, the time goes through ConvertToMinTime. If
                        // the original second was drawable but the converted minute is not, the
                        // point steps back one minute so it stays inside the session.
                        bool bIsOldSecondCanDraw = GlobalFunction.CanDraw(newData.TradeingTime, m_arrTradingTimeInfo, false);
                        newData.TradeingTime = GlobalFunction.ConvertToMinTime(newData.TradeingTime);

                        if (bIsOldSecondCanDraw && !GlobalFunction.CanDraw(newData.TradeingTime, m_arrTradingTimeInfo, false))
                        {
                            newData.TradeingTime = newData.TradeingTime.AddMinutes(-1);
                        }
                    }
                    else
                    {
                        // History minute points go through ConvertToZeroSecond instead.
                        newData.TradeingTime = GlobalFunction.ConvertToZeroSecond(newData.TradeingTime);
                    }
                }
                else if (enumType == M2UIControl.Enums.IntervalType.Day)
                {
                    // Day points cannot be placed before AddHistoryRawData has provided an open
                    // time, so they are not stored.
                    if (!m_daRawDataOpenTime.HasValue)
                    {
                        return;
                    }

                    // Times before 03:00 are counted toward the previous date. With an open time
                    // of 08:45, a point at 01:30 is stored at 08:45 the day before and one at
                    // 13:00 at 08:45 the same day.
                    if (newData.TradeingTime.Hour < 3)
                    {
                        newData.TradeingTime = newData.TradeingTime.AddDays(-1);
                    }

                    newData.TradeingTime = newData.TradeingTime.Date
                        .AddHours(m_daRawDataOpenTime.Value.Hour)
                        .AddMinutes(m_daRawDataOpenTime.Value.Minute);
                }

                lock (m_objLockSourceData)
                {
                    if (m_mapSourceData.TryGetValue(strKey, out var target))
                    {
                        // A point with an existing time overwrites it, so the store holds one
                        // point per time and the latest write wins.
                        target[newData.TradeingTime] = newData;
                    }
                    else
                    {
                        m_objLog.WriteLog("cannot find " + strName + " in SourceData");
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        internal void AddHistoryRawData<T>(string seriesName, List<T> arrData, DateTime? openTime) where T : PointData
        {
            // Loads daily raw history into the current interval's store and replaces the visible
            // series with it.
            if (arrData == null || arrData.Count == 0)
            {
                m_objLog.WriteLog("arrData is null or empty. name: " + seriesName);
                return;
            }

            if (!m_mapDataSeriesByName.TryGetValue(seriesName, out var series) ||
                !m_mapDataSeriesLockByName.TryGetValue(seriesName, out var seriesLock))
            {
                m_objLog.WriteLog("cannot find " + seriesName + " in DataSeries");
                return;
            }

            // Unsorted input is logged and sorted in place, so the caller's list is reordered.
            if (!GlobalFunction.IsSorted(arrData))
            {
                m_objLog.WriteLog("sort data. name: " + seriesName + ", times: " +
                    string.Join(", ", arrData.Select(i => i.TradeingTime)));
                arrData.Sort((a, b) => a.TradeingTime.CompareTo(b.TradeingTime));
            }

            // Replaced on every call, including with null, which later makes AddValue skip daily
            // points.
            m_daRawDataOpenTime = openTime;

            // The store, the received flag and the series are all updated under the series lock,
            // so a concurrent tick waits until the rebuild is finished.
            lock (seriesLock)
            {
                foreach (var d in arrData)
                {
                    AddValue(seriesName, d, m_enumIntervalType, false);
                }

                // Once the flag is set, later ticks for this series draw at once instead of being
                // held.
                var strKey = string.Format("{0}-{1}", seriesName, m_enumIntervalType);
                if (m_mapIsReceivedData.ContainsKey(strKey))
                {
                    m_mapIsReceivedData[strKey] = true;
                }

                // The series takes the points' own times, while AddValue may have re-timed the
                // stored copies for the day interval.
                using (series.SuspendUpdates())
                {
                    series.Clear();
                    series.Append(arrData.Select(i => i.TradeingTime), arrData.Select(i => i.Value));
                }

                // Marks this interval's status Complete and recomputes IsLoading.
                this.RestoreComplete(seriesName, m_enumIntervalType);
            }
        }

        internal void DrawRawData<T>(string seriesName, T data) where T : PointData
        {
            // Only valid in the Day interval; in any other interval the point is logged and
            // ignored.
            if (m_enumIntervalType != M2UIControl.Enums.IntervalType.Day)
            {
                m_objLog.WriteLog("not raw data. name: " + seriesName);
                return;
            }

            // Points later than the open-time bound are rejected; the check uses the time as it
            // was passed in, before the re-timing below.
            if (m_daRawDataOpenTime.HasValue && data.TradeingTime > m_daRawDataOpenTime.Value)
            {
                m_objLog.WriteLog(string.Format("raw data time is over bound. name: {0}, time: {1}, ", seriesName, data.TradeingTime) +
                    string.Format("bound time:{0}", m_daRawDataOpenTime.Value));
                return;
            }

            if (!m_mapDataSeriesByName.TryGetValue(seriesName, out var series) ||
                !m_mapDataSeriesLockByName.TryGetValue(seriesName, out var seriesLock))
            {
                m_objLog.WriteLog("cannot find " + seriesName + " in DataSeries");
                return;
            }

            // Re-times the caller's PointData in place using the same before-03:00 rule as
            // AddValue.
            if (m_daRawDataOpenTime.HasValue)
            {
                if (data.TradeingTime.Hour < 3)
                {
                    data.TradeingTime = data.TradeingTime.AddDays(-1);
                }

                data.TradeingTime = data.TradeingTime.Date
                    .AddHours(m_daRawDataOpenTime.Value.Hour)
                    .AddMinutes(m_daRawDataOpenTime.Value.Minute);
            }

            // Extends the X label limit so the new day's label can be shown.
            if (data.TradeingTime > MainViewModel.XAxisLabelProvider.DisplayLimitTime)
            {
                MainViewModel.XAxisLabelProvider.DisplayLimitTime = data.TradeingTime;
            }

            AddValue(seriesName, data, this.m_enumIntervalType, false);

            // Only a point at or after the last bar changes the series; an older point changes
            // only the store.
            var mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[seriesName].YAxisId];

            lock (seriesLock)
            {
                if (data.TradeingTime > (DateTime)series.XMax)
                {
                    var v = CalculateMode(seriesName, data, mode);
                    series.Append(data.TradeingTime, v);
                    UpdateAnnotation(seriesName, v, mode);
                    UpdateLineStatusValue(seriesName, v);
                }
                else if (data.TradeingTime == (DateTime)series.XMax)
                {
                    // A second point on the same day replaces that day's bar in place.
                    var v = CalculateMode(seriesName, data, mode);
                    series.Update(data.TradeingTime, v);
                    UpdateAnnotation(seriesName, v, mode);
                    UpdateLineStatusValue(seriesName, v);
                }
            }
        }

        internal void AddHistoryData<T>(string strName, List<T> arrData,
            M2UIControl.Enums.IntervalType enumType) where T : PointData
        {
            // Entry point for intraday history. Points are kept only if TryGetDrawableTime maps
            // them into trading time, and each kept point is re-timed in place.
            if (arrData == null || arrData.Count == 0)
            {
                return;
            }

            m_objLog.WriteLog(string.Format("Name:{0}, IntervalType:{1}, First:[{2}, {3}], ",
                strName, enumType, arrData.First().TradeingTime, arrData.First().Value) +
                string.Format("Last:[{0}, {1}]",
                arrData.Last().TradeingTime, arrData.Last().Value));

            // The key uses the current display interval, not enumType, so the Querying status is
            // cleared only for the interval on screen.
            var strKey = string.Format("{0}-{1}", strName, m_enumIntervalType);
            var data = new List<PointData>();

            foreach (var i in arrData)
            {
                if (GlobalFunction.TryGetDrawableTime(i.TradeingTime, m_arrTradingTimeInfo, out var time))
                {
                    i.TradeingTime = time;
                    data.Add(i);
                }
            }

            // AddRange stores the points for enumType, but redraws only if that is also the
            // displayed interval.
            AddRange(strName, data, enumType);

            // Returning the status to None lets CheckNeedMoreData ask for more history later.
            if (m_mapDataStatus.ContainsKey(strKey) && m_mapDataStatus[strKey] == M2UIControl.Enums.DataStatus.Querying)
            {
                m_mapDataStatus[strKey] = M2UIControl.Enums.DataStatus.None;
            }
        }

        private void AddRange(string strName, List<PointData> arrData,
            M2UIControl.Enums.IntervalType enumType)
        {
            try
            {
                // Merges a batch of history into the store and, for the displayed interval, into
                // the visible series without changing its length.
                if (arrData == null || arrData.Count == 0)
                {
                    return;
                }

                // Unsorted input is logged and sorted in place, since the merge below relies on
                // ascending times.
                if (!GlobalFunction.IsSorted(arrData))
                {
                    m_objLog.WriteLog("sort data. name: " + strName + ", times: " +
                        string.Join(", ", arrData.Select(i => i.TradeingTime)));
                    arrData.Sort((a, b) => a.TradeingTime.CompareTo(b.TradeingTime));
                }

                m_objLog.WriteLog(string.Format("Name:{0}, IntervalType:{1}, First:[{2}, {3}], ",
                    strName, enumType, arrData.First().TradeingTime, arrData.First().Value) +
                    string.Format("Last:[{0}, {1}]",
                    arrData.Last().TradeingTime, arrData.Last().Value));

                // Every point is stored even when its interval is not on screen, so switching
                // interval later can rebuild from it.
                foreach (var i in arrData)
                {
                    AddValue(strName, i, enumType);
                }

                // A batch for an interval other than the one on screen stops here, after being
                // stored.
                if (m_enumIntervalType != enumType ||
                    !m_mapDataSeriesByName.TryGetValue(strName, out var series) ||
                    !m_mapDataSeriesLockByName.TryGetValue(strName, out var seriesLock))
                {
                    return;
                }

                lock (seriesLock)
                {
                    var mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];

                    // Buckets each point to the current bar, so several points in one bar collapse
                    // to the last of them.
                    var mapData = new SortedDictionary<DateTime, double>();

                    for (int i = 0; i < arrData.Count; i++)
                    {
                        var localTime = GlobalFunction.AdjustPeriodTime(arrData[i].TradeingTime, m_enumIntervalType, this.NoneZeroInterval);
                        mapData[localTime] = arrData[i].Value;
                    }

                    var times = mapData.Keys.ToList();

                    bool bNeedToFillBlankSpace = false;
                    int iRemoveIndex = -1;

                    {
                        lock (series.SyncRoot)
                        {
                            // The series has real data if the element at GetStartIndex is not a
                            // placeholder.
                            int iStartIndex = GetStartIndex(series);

                            // Placeholders only: the cut starts at the last placeholder with the
                            // same time of day as the oldest new point, and the batch is appended
                            // from there.
                            if (series.XValues[iStartIndex].Year < 2000)
                            {
                                var t = times[0].TimeOfDay;
                                for (int i = series.XValues.Count - 1; i >= 0; i--)
                                {
                                    if (series.XValues[i].TimeOfDay == t)
                                    {
                                        iRemoveIndex = i;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Real data already present: the existing real points are merged
                                // with the batch, with batch values winning, and one placeholder
                                // is dropped for each new time.
                                bNeedToFillBlankSpace = true;

                                int iCutOfCount = 0;
                                var mapTemp = new SortedDictionary<DateTime, double>(mapData);
                                mapData.Clear();

                                for (int i = iStartIndex; i < series.XValues.Count; i++)
                                {
                                    mapData[series.XValues[i]] = series.YValues[i];
                                }

                                for (int i = 0; i < times.Count; i++)
                                {
                                    if (!mapData.ContainsKey(times[i]))
                                    {
                                        iCutOfCount++;
                                    }

                                    mapData[times[i]] = mapTemp[times[i]];
                                }

                                // Example: 100 placeholders and 10 real points, plus 30 new
                                // earlier times, give a cut at 70. Removing from 70 and appending
                                // the 40 merged points keeps the length at 110.
                                iRemoveIndex = iStartIndex - iCutOfCount;
                            }
                        }

                        if (bNeedToFillBlankSpace)
                        {
                            using (series.SuspendUpdates())
                            {
                                // If the batch has more new times than there are placeholders, the
                                // oldest merged points are skipped instead. With 20 placeholders
                                // and 30 new times, the first 10 merged points are dropped.
                                if (iRemoveIndex < 0)
                                {
                                    series.Clear();
                                    series.Append(mapData.Keys.Skip(-iRemoveIndex), mapData.Values.Skip(-iRemoveIndex));
                                }
                                else
                                {
                                    series.RemoveRange(iRemoveIndex, series.Count - iRemoveIndex);
                                    series.Append(mapData.Keys, mapData.Values);
                                }
                            }
                        }
                        else
                        {
                            // When no matching placeholder was found, the batch is simply appended
                            // after the existing slots.
                            if (iRemoveIndex != -1)
                            {
                                series.RemoveRange(iRemoveIndex, series.XValues.Count - iRemoveIndex);
                            }

                            series.Append(mapData.Keys, mapData.Values);
                        }

                        // The first history for this interval opens drawing: the flag is set, the
                        // latest valid time recorded, today's trading grid built and the NaN
                        // padding added.
                        string strKey = string.Format("{0}-{1}", strName, m_enumIntervalType);
                        if (m_mapIsReceivedData.TryGetValue(strKey, out var received) && !received)
                        {
                            m_objLog.WriteLog(strKey + ", received first history data");
                            m_mapIsReceivedData[strKey] = true;
                            m_mapLatestValidTimeByName[strName] = times.Last();
                            var end = (DateTime)series.XMax;
                            // The grid is built from the series' last X value, which can be a
                            // padded or later time rather than the last history time.
                            TryCreateTodayTradingTimes(end);
                            FillSeriesTodayTradingTimes(strName);

                            // 因有數據而產生的繪製
                            lock (m_objLockRealData)
                            {
                                // Held ticks are replayed in arrival order. Monitor locks are
                                // re-entrant in .NET, so Draw taking this series' lock again on
                                // the same thread does not block.
                                if (m_mapRealDataQueue.TryGetValue(strName, out var queue))
                                {
                                    while (queue.Count > 0)
                                    {
                                        var item = queue.Dequeue();
                                        DrawPointHelper(item.Name, item.PointData);
                                    }
                                }
                            }

                            // Markers and status text are refreshed with the latest real value,
                            // skipping any padding.
                            if (series.Count != 0)
                            {
                                var v = GetLatestValidYValue(strName);
                                UpdateAnnotation(strName, v, mode);
                                UpdateLineStatusValue(strName, v);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        internal void TryCreateTodayTradingTimes(DateTime time)
        {
            // The day grid is rebuilt only when none exists or the time has moved past its last
            // entry; an existing empty list is kept.
            if (m_arrTodayTradingTimes == null || (
                    m_arrTodayTradingTimes.Count > 0 &&
                    time > m_arrTodayTradingTimes.Max())
                )
            {
                m_arrTodayTradingTimes = this.CreateTodayTradingTimes(time);
            }
        }

        internal void FillAllSeriesTodayTradingTimes()
        {
            // Padding only applies in fixed-days mode and only once a day grid with entries
            // exists.
            if (this.MainViewModel.IsFixedDays == false ||
                this.m_arrTodayTradingTimes == null ||
                this.m_arrTodayTradingTimes.Count == 0)
            {
                return;
            }

            foreach (var i in this.m_mapDataSeriesByName.Keys)
            {
                this.FillSeriesTodayTradingTimes(i);
            }
        }

        private void FillSeriesTodayTradingTimes(string strName)
        {
            // Each series is padded once: a recorded list of padded times stops any repeat until
            // ClearSeriesFilledTradingTimes removes it.
            if (this.MainViewModel.IsFixedDays == false ||
                this.m_arrTodayTradingTimes == null ||
                this.m_arrTodayTradingTimes.Count == 0 ||
                this.m_mapFilledTradingTimesByName.ContainsKey(strName))
            {
                return;
            }

            if (!m_mapDataSeriesByName.TryGetValue(strName, out XyDataSeries<DateTime, double> series))
            {
                return;
            }

            lock (series.SyncRoot)
            {
                if (!m_mapFilledTradingTimesByName.TryGetValue(strName, out var times) ||
                    times.Last() < m_arrTodayTradingTimes.Last())
                {
                    // Lets the X labels reach the end of the trading day.
                    this.MainViewModel.XAxisLabelProvider.DisplayLimitTime = this.m_arrTodayTradingTimes.Last();

                    // Falls back to the last X value when no real point has been recorded yet.
                    if (!m_mapLatestValidTimeByName.TryGetValue(strName, out var latest))
                    {
                        latest = (DateTime)series.XMax;
                    }

                    // The day-grid times after the latest real time are the ones to pad. With a
                    // grid of 09:01 to 09:05 and the latest at 09:03, 09:04 and 09:05 are appended
                    // as NaN.
                    var removeEnd = m_arrTodayTradingTimes.IndexOf(latest);

                    // Nothing is left to pad when the latest time is the last one in the grid.
                    if (removeEnd == m_arrTodayTradingTimes.Count - 1)
                    {
                        return;
                    }

                    // If the latest time is not in the grid, nothing is recorded, so a later call
                    // tries again.
                    if (removeEnd != -1)
                    {
                        var timeRange = m_arrTodayTradingTimes.GetRange(
                            removeEnd + 1, m_arrTodayTradingTimes.Count - removeEnd - 1);

                        var emptyDoubleValues = new double[timeRange.Count];

                        for (int i = 0; i < emptyDoubleValues.Length; i++)
                        {
                            emptyDoubleValues[i] = double.NaN;
                        }

                        // The NaN values are appended only if they come after the series' end, but
                        // the times are recorded as padded either way.
                        if (timeRange[0] > (DateTime)series.XMax)
                        {
                            series.Append(timeRange, emptyDoubleValues);
                        }

                        m_mapFilledTradingTimesByName[strName] = timeRange;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one minute time per traded minute for the trading day containing the given time.
        /// A session from 08:45 to 13:45 yields 300 times, from 08:46 to 13:45.
        /// </summary>
        internal List<DateTime> CreateTodayTradingTimes(DateTime time)
        {
            int nowYear = time.Year;
            int nowMonth = time.Month;
            int nowDay = time.Day;
            DateTime preDay = default(DateTime);
            var storageSeriesTimes = new List<DateTime>();

            foreach (var item in m_arrTradingTimeInfo)
            {
                // Each session starts one minute after its open, so the open minute itself is not
                // in the list.
                DateTime start = new DateTime(nowYear, nowMonth, nowDay, item.OpenTime.Hour, item.OpenTime.Minute, 0).AddMinutes(1);
                DateTime end = new DateTime(nowYear, nowMonth, nowDay, item.CloseTime.Hour, item.CloseTime.Minute, 0);

                // A session that would start before the previous session's last time moves to the
                // next day.
                if (preDay != default(DateTime) && start < preDay)
                {
                    start = start.AddDays(1);
                }

                // A close time at or before the start marks a session that crosses midnight, so
                // its end moves to the next day.
                if (end <= start)
                {
                    end = end.AddDays(1);
                }

                while (start <= end)
                {
                    storageSeriesTimes.Add(start);
                    start = start.AddMinutes(1);
                }

                preDay = storageSeriesTimes.Max();
            }

            // If the first time is after the given time, the list shifts back a whole day, so it
            // covers the session the time belongs to.
            if (storageSeriesTimes.Count > 0 && storageSeriesTimes[0] > time)
            {
                for (int i = 0; i < storageSeriesTimes.Count; i++)
                {
                    storageSeriesTimes[i] = storageSeriesTimes[i].AddDays(-1);
                }
            }

            // When the owner has a symbol set, each time after 03:00 is passed through
            // GetNextTradeTime for that symbol.
            if (!string.IsNullOrEmpty(MainViewModel.m_strSymbol))
            {
                for (int i = 0; i < storageSeriesTimes.Count; i++)
                {
                    if (storageSeriesTimes[i].TimeOfDay > TimeSpan.FromHours(3))
                    {
                        storageSeriesTimes[i] = GlobalFunction.GetNextTradeTime(storageSeriesTimes[i], MainViewModel.m_strSymbol, true);
                    }
                }
            }

            return storageSeriesTimes;
        }

        internal void ClearAllSeriesFilledTradingTimes()
        {
            foreach (var name in this.m_mapDataSeriesByName.Keys)
            {
                ClearSeriesFilledTradingTimes(name);
            }
        }

        /// <summary>
        /// Removes the NaN padding from a series, cutting from the first padded time to the end.
        /// Removing the key lets FillSeriesTodayTradingTimes pad it again.
        /// </summary>
        internal void ClearSeriesFilledTradingTimes(string strName)
        {
            if (!m_mapFilledTradingTimesByName.TryRemove(strName, out var filledTimes))
            {
                return;
            }

            if (!m_mapDataSeriesByName.TryGetValue(strName, out XyDataSeries<DateTime, double> series))
            {
                return;
            }

            lock (series.SyncRoot)
            {
                // If the first padded time is no longer in the series, the key is still removed
                // but the series is left unchanged.
                var firstFilledTime = filledTimes.FirstOrDefault();
                var firstFilledTimeIndex = series.FindIndex(firstFilledTime, SearchMode.Exact);

                if (firstFilledTimeIndex != -1)
                {
                    series.RemoveRange(
                              firstFilledTimeIndex, series.Count - firstFilledTimeIndex);
                }
            }
        }

        /// <summary>
        /// Clears only the visible series; the source stores keep their data, so RestoreSourceData
        /// can rebuild them.
        /// </summary>
        internal void ClearAllLineData()
        {
            foreach (var i in m_mapDataSeriesByName.Keys)
            {
                this.ClearLineData(i);
            }
        }

        internal void ClearLineData(string strName)
        {
            // An unknown name is ignored.
            if (m_mapDataSeriesByName.TryGetValue(strName, out var series))
            {
                series.Clear();
            }
        }

        internal void ClearAllLineAndSourceData(IntervalType[] intervalTypes)
        {
            foreach (var name in m_mapDataSeriesByName.Keys)
            {
                ClearLineAndSourceData(name, intervalTypes);
            }
        }

        internal void ClearLineAndSourceData(string strName, IntervalType[] intervalTypes)
        {
            ClearLineData(strName);
            ClearSourceData(strName, intervalTypes);
        }

        /// <summary>
        /// Empties source stores and resets their status and received flag, so more history can be
        /// requested and new ticks are held again.
        /// </summary>
        internal void ClearSourceData(string strName, IntervalType[] intervalTypes)
        {
            // A null array clears only the current display interval.
            var array = intervalTypes ?? new IntervalType[] { m_enumIntervalType };

            lock (m_objLockSourceData)
            {
                foreach (var i in array)
                {
                    var key = string.Format("{0}-{1}", strName, i);
                    if (m_mapSourceData.ContainsKey(key))
                    {
                        m_mapSourceData[key].Clear();
                        m_mapSourceData[key] = new SortedDictionary<DateTime, PointData>();
                        // Only stores that exist are reset; this never creates keys for an unknown
                        // name.
                        m_mapDataStatus[key] = DataStatus.None;
                        m_mapIsReceivedData[key] = false;
                    }
                }
            }
        }

        /// <summary>
        /// ch2 中的時間補齊。
        /// </summary>
        private void ReplenishTime(string strName, DateTime daLastTime, PointData data)
        {
            try
            {
                // Walks every second strictly between the previous tick and the new one. Each
                // drawable second is stored with the previous value and drawn when seconds are on
                // screen. A gap close to 48 hours means up to 172,800 iterations.
                for (var i = daLastTime.AddSeconds(1); i < data.TradeingTime; i = i.AddSeconds(1))
                {
                    if (GlobalFunction.CanDraw(i, m_arrTradingTimeInfo, false))
                    {
                        var p = data.Clone() as PointData;
                        p.TradeingTime = i;
                        AddValue(strName, p, M2UIControl.Enums.IntervalType.Second, true);

                        // Filler points pass false for the marker update, so the marker keeps the
                        // last real tick's value.
                        if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Second)
                        {
                            Draw(strName, p, false, true);
                        }
                    }
                }

                // The same walk in one-minute steps from the previous tick's time fills the minute
                // store.
                for (var i = daLastTime.AddMinutes(1); i < data.TradeingTime; i = i.AddMinutes(1))
                {
                    if (GlobalFunction.CanDraw(i, m_arrTradingTimeInfo, false))
                    {
                        var p = data.Clone() as PointData;
                        p.TradeingTime = i;
                        AddValue(strName, p, M2UIControl.Enums.IntervalType.Minute, true);

                        if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Minute)
                        {
                            Draw(strName, p, false, true);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        private void UpdateAnnotation(string strName, double dValue, ChartMode mode)
        {
            try
            {
                if (m_mapAnnotationsByName.ContainsKey(strName))
                {
                    // The marker is hidden while the owner's Y axis display type is Change or the
                    // line itself is hidden.
                    m_mapAnnotationsByName[strName].IsHidden = (MainViewModel.YAxisDisplayType == M2UIControl.Enums.YAxisDisplayType.Change) ||
                        !m_mapLineStatusByName[strName].IsLineVisible;
                    // Y1 places the marker at the value on the axis, and the formatted text
                    // depends on the axis mode.
                    m_mapAnnotationsByName[strName].Y1 = dValue;
                    m_mapAnnotationsByName[strName].FormattedValue = GetYAxisAnnotationFormattedValue(strName, dValue, mode);
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// Recomputes the marker and status text of every series from its latest valid value, for
        /// example after a mode or display change.
        /// </summary>
        public void UpdateAllSeriesDisplayValue()
        {
            try
            {
                var keys = m_mapAnnotationsByName.Keys.ToList();

                // The mode is looked up per series, so lines on the two axes can be formatted
                // differently.
                foreach (var i in m_mapDataSeriesByName)
                {
                    var strKey = i.Key;
                    var v = GetLatestValidYValue(strKey);
                    var mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strKey].YAxisId];
                    UpdateAnnotation(strKey, v, mode);
                    UpdateLineStatusValue(strKey, v);
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        private void UpdateLineStatusValue(string strName, double dValue)
        {
            try
            {
                // While the cursor is over the chart, the status shows the value under the cursor
                // instead of the latest tick.
                if (m_bIsMouseHover)
                {
                    return;
                }

                // A linear search by name; the first entry with the name is updated.
                for (int i = 0; i < LineStatusItem.Count; i++)
                {
                    if (LineStatusItem[i].Name == strName)
                    {
                        var mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];
                        LineStatusItem[i].Value = ConvertValueToString(dValue, mode);
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        private string GetYAxisAnnotationFormattedValue(string strName, double dValue, ChartMode mode)
        {
            try
            {
                // Changed mode shows the plain difference and Percentage mode the percentage with
                // two decimals; None with a Price or AbsoluteValue display shows the plain value.
                switch (mode)
                {
                    case ChartMode.Changed:
                        return dValue.ToString(string.Format("F{0}", m_iYAxisDecimalPoint));
                    case ChartMode.Percentage:
                        return string.Format("{0:F2}%", dValue);
                    case ChartMode.None:
                        // In None mode with a non-price display, the marker shows both price and
                        // percentage against the first visible non-NaN value. A value of 210
                        // against 200, at two decimals, reads "210.00\n5.00%"; AbsoluteValue
                        // shows the value alone and PercentageValue the percentage alone.
                        if (MainViewModel.YAxisDisplayType == M2UIControl.Enums.YAxisDisplayType.Price ||
                            MainViewModel.YAxisDisplayType == M2UIControl.Enums.YAxisDisplayType.AbsoluteValue)
                        {
                            return dValue.ToString(string.Format("F{0}", m_iYAxisDecimalPoint));
                        }
                        break;
                }

                // The reference for the percentage is the visible range's left edge, or one slot
                // before the fixed-days limit. A limit starting at 50 gives index 49, and negative
                // indexes clamp to 0.
                var iVisibleMaxIndex = MainViewModel.VisibleRange.Min;

                if (MainViewModel.IsFixedDays && MainViewModel.VisibleRangeLimit != null)
                {
                    iVisibleMaxIndex = MainViewModel.VisibleRangeLimit.Min - 1;
                }

                if (iVisibleMaxIndex < 0)
                {
                    iVisibleMaxIndex = 0;
                }

                // A series that has been removed falls back to the plain value.
                if (!m_mapDataSeriesByName.ContainsKey(strName))
                {
                    return dValue.ToString(string.Format("F{0}", m_iYAxisDecimalPoint));
                }

                var mapDataSeries = m_mapDataSeriesByName[strName];

                lock (mapDataSeries.SyncRoot)
                {
                    if (mapDataSeries.YValues.Count > iVisibleMaxIndex)
                    {
                        var iFirstVisibleMax = mapDataSeries.YValues[iVisibleMaxIndex];
                        // If the reference slot is NaN, the search moves right to the first real
                        // value. If none is found, the percentage is NaN and the text falls back
                        // to the plain value.
                        if (double.IsNaN(iFirstVisibleMax))
                        {
                            for (int i = iVisibleMaxIndex; i < mapDataSeries.Count; i++)
                            {
                                if (!double.IsNaN(mapDataSeries.YValues[i]))
                                {
                                    iFirstVisibleMax = mapDataSeries.YValues[i];
                                    break;
                                }
                            }
                        }

                        var dPercentModeValue = CalculatePercentageModeValue(dValue, iFirstVisibleMax);

                        if (!double.IsNaN(dPercentModeValue))
                        {
                            // The PercentageValue display shows only the percentage.
                            if (MainViewModel.YAxisDisplayType == M2UIControl.Enums.YAxisDisplayType.PercentageValue)
                            {
                                return string.Format("{0:F2}%", dPercentModeValue);
                            }

                            return string.Format(
                                "{0}\n{1:F2}%",
                                dValue.ToString(string.Format("F{0}", m_iYAxisDecimalPoint)), dPercentModeValue);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            // Reached on any error or missing percentage, so the text always has at least the
            // plain value.
            return dValue.ToString(string.Format("F{0}", m_iYAxisDecimalPoint));
        }

        private string ConvertValueToString(double dValue, ChartMode mode)
        {
            // NaN is formatted explicitly, so the status text shows the culture's NaN text.
            if (double.IsNaN(dValue))
            {
                return string.Format("{0}", double.NaN);
            }

            // The percentage text is shown as it comes, without fixed decimals; 2.5 becomes
            // "2.5%".
            if (mode == M2UIControl.Enums.ChartMode.Percentage)
            {
                return string.Format("{0}%", dValue);
            }

            // Other values use fixed decimals; with 3 decimals, 12.3456 becomes "12.346".
            return dValue.ToString(string.Format("f{0}", m_iYAxisDecimalPoint));
        }

        private int GetStartIndex(XyDataSeries<DateTime, double> mapDataSeries)
        {
            // Finds the first real point by binary search, relying on every placeholder coming
            // before the real points. With 3 placeholders and then 2 real points, it returns 3.
            var l = 0;
            var r = mapDataSeries.Count - 1;

            while (l <= r)
            {
                var m = (l + r) / 2;

                if (mapDataSeries.XValues[m].Year < 2000)
                {
                    l = m + 1;
                }
                else
                {
                    r = m - 1;
                }
            }

            // A linear check confirms the found index, because the binary search can stop on a
            // boundary.
            for (int i = l; i < mapDataSeries.Count; i++)
            {
                if (mapDataSeries.XValues[i].Year >= 2000)
                {
                    return i;
                }
            }

            // With no real points this returns the last index, or -1 for an empty series, so
            // callers check the year at that index.
            return mapDataSeries.Count - 1;
        }

        /// <summary>
        /// 取目前的起始時間。
        /// </summary>
        public DateTime GetStartTime()
        {
            // Returns the earliest first real time across all series, or default(DateTime) when
            // none has data.
            DateTime daResult = new DateTime();

            try
            {
                // Uses the same binary search as GetStartIndex for each series.
                foreach (var mapDataSeries in m_mapDataSeriesByName.Values)
                {
                    var l = 0;
                    var r = mapDataSeries.Count - 1;
                    int m; DateTime t;

                    while (l <= r)
                    {
                        m = (l + r) / 2;

                        t = mapDataSeries.XValues[m];
                        if (t.Year < 2000)
                        {
                            l = m + 1;
                        }
                        else
                        {
                            r = m - 1;
                        }
                    }

                    for (int i = l; i < mapDataSeries.Count; i++)
                    {
                        t = mapDataSeries.XValues[i];
                        if (t.Year >= 2000)
                        {
                            if (daResult == default(DateTime) || mapDataSeries.XValues[i] < daResult)
                            {
                                daResult = mapDataSeries.XValues[i];
                            }

                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            return daResult;
        }

        private double CalculatePercentageModeValue(double v, double datum)
        {
            // NaN inputs, or a datum close to zero, give NaN rather than a division result.
            double dPercentModeValue = double.NaN;
            if (!double.IsNaN(v) && !double.IsNaN(datum) &&
                !GlobalFunction.AlmostEqual(datum, 0))
            {
                // Percentage change from the datum, rounded to two places away from zero; 101.5
                // against a datum of 100 gives 1.5.
                dPercentModeValue = (((v - datum) / datum) * 100);
                dPercentModeValue = Math.Round(dPercentModeValue, 2, MidpointRounding.AwayFromZero);
            }

            return dPercentModeValue;
        }

        private double CalculateFormulaPercentageValue(FormulaLineData v, FormulaLineData datum)
        {
            // Only formulas starting with "%" are evaluated; any other formula uses the plain
            // percentage of the overall values.
            var strFormula = v.Formula;

            if (!strFormula.StartsWith("%"))
            {
                return CalculatePercentageModeValue(v.Value, datum.Value);
            }

            strFormula = strFormula.Substring(1);

            // Each token from "A.Price" to "E.Price" stands for the percentage change of that
            // component against the same component of the datum.
            var map = new Dictionary<string, Func<double>>
            {
                    { "A.Price", () => CalculatePercentageModeValue(v.A, datum.A) },
                    { "B.Price", () => CalculatePercentageModeValue(v.B, datum.B) },
                    { "C.Price", () => CalculatePercentageModeValue(v.C, datum.C) },
                    { "D.Price", () => CalculatePercentageModeValue(v.D, datum.D) },
                    { "E.Price", () => CalculatePercentageModeValue(v.E, datum.E) }
                };

            // Tokens are replaced with the computed numbers as text. "A.Price-B.Price", with A at
            // 2 and B at 0.5, becomes "2-0.5".
            foreach (var i in map)
            {
                if (strFormula.Contains(i.Key))
                {
                    var value = i.Value.Invoke();
                    strFormula = strFormula.Replace(i.Key, value.ToString());
                }
            }

            // If any component percentage was NaN, the whole formula is NaN.
            if (strFormula.Contains("NaN"))
            {
                return double.NaN;
            }

            // DataTable.Compute evaluates the arithmetic text; with the example above the result
            // is 1.5.
            if (double.TryParse(dataTable.Compute(strFormula, "").ToString(), out double result))
            {
                return result;
            }

            // A result that cannot be parsed falls back to the plain percentage of the overall
            // values.
            return CalculatePercentageModeValue(v.Value, datum.Value);
        }

        private double CalculateMode(string strName, PointData data, ChartMode mode)
        {
            // None mode plots raw values; the other modes need a datum and return NaN without one.
            if (mode == ChartMode.None)
            {
                return data.Value;
            }

            if (this.m_mapDatumValueByName.TryGetValue(strName, out var datum))
            {
                // A formula percentage applies only when both the point and its datum are
                // FormulaLineData and the point has a formula.
                if (mode == ChartMode.Percentage)
                {
                    var formulaData = data as FormulaLineData;
                    if (formulaData != null)
                    {
                        var formulaDatum = datum as FormulaLineData;
                        if (formulaDatum != null && !string.IsNullOrEmpty(formulaData.Formula))
                        {
                            return CalculateFormulaPercentageValue(formulaData, formulaDatum);
                        }
                    }
                }

                // A NaN datum makes every converted value NaN, so the line stays blank until a
                // real datum is set.
                if (double.IsNaN(datum.Value))
                {
                    return double.NaN;
                }

                switch (mode)
                {
                    case ChartMode.Percentage:
                        return CalculatePercentageModeValue(data.Value, datum.Value);

                    // Changed mode is the plain difference: 98 against a datum of 100 gives -2.
                    case ChartMode.Changed:
                        return data.Value - datum.Value;
                }
            }

            return double.NaN;
        }

        internal void OnChartMouseMove()
        {
            try
            {
                // Turns on hover mode, so ticks stop overwriting status text until the cursor
                // leaves or passes the data's end.
                m_bIsMouseHover = true;

                for (int i = 0; i < LineStatusItem.Count; i++)
                {
                    // Hidden lines keep their current text.
                    if (LineStatusItem[i].IsLineVisible)
                    {
                        var bIsSeriesHasData = false;

                        var strName = LineStatusItem[i].Name;
                        var mapDataSeries = m_mapDataSeriesByName[strName];
                        var enumMode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];

                        // In fixed-days mode the end is the last real time, so the trailing
                        // padding does not count as data.
                        if (!MainViewModel.IsFixedDays ||
                            !m_mapLatestValidTimeByName.TryGetValue(strName, out var daEndTime))
                        {
                            daEndTime = (DateTime)mapDataSeries.XMax;
                        }

                        //第一條線存在 & 且滑鼠指標的時間小於等於最後有效時間
                        for (int j = 0; j < SeriesData.SeriesInfo.Count; j++)
                        {
                            // A SeriesData entry for this line with the cursor at or before the
                            // end shows the value under the cursor.
                            if (SeriesData.SeriesInfo[j].SeriesName == strName &&
                                MainViewModel.XAxisLabelProvider.CursorTime <= daEndTime)
                            {
                                // 是用滑鼠位置的時間
                                LineStatusItem[i].Value = ConvertValueToString(SeriesData.SeriesInfo[j].Value, enumMode);
                                bIsSeriesHasData = true;
                                break;
                            }
                        }

                        if (!bIsSeriesHasData)
                        {
                            // A cursor past the data's end shows the last real value and turns
                            // hover mode off again, so new ticks keep updating the text.
                            if (MainViewModel.XAxisLabelProvider.CursorTime >= daEndTime)
                            {
                                // 可能是滑鼠在線段最後有效點的 右邊(有效區外) ，所以取最後有效點的值
                                var dLast = GetLatestValidYValue(strName);

                                // A NaN value is formatted as None, so no % sign is added.
                                if (double.IsNaN(dLast))
                                {
                                    enumMode = ChartMode.None;
                                }

                                LineStatusItem[i].Value = ConvertValueToString(dLast, enumMode);
                                m_bIsMouseHover = false;
                            }
                            else
                            {
                                // With the cursor before the data and no cursor value, NaN is
                                // shown.
                                LineStatusItem[i].Value = ConvertValueToString(double.NaN, ChartMode.None);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                this.m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        internal void OnChartMouseLeave()
        {
            try
            {
                for (int i = 0; i < this.LineStatusItem.Count; i++)
                {
                    var strName = this.LineStatusItem[i].Name;

                    // Series without a renderable or mode are skipped.
                    if (m_mapDataSeriesByName.ContainsKey(strName) &&
                        m_mapRenderableSeriesByName.TryGetValue(strName, out var rd) &&
                        m_mapChartModeByAxisId.TryGetValue(rd.YAxisId, out var enumMode))
                    {
                        lock (m_mapDataSeriesByName[strName].SyncRoot)
                        {
                            var last = GetLatestValidYValue(strName);

                            if (double.IsNaN(last))
                            {
                                enumMode = ChartMode.None;
                            }

                            this.LineStatusItem[i].Value = ConvertValueToString(last, enumMode);
                        }
                    }
                }

                // Hover mode ends after every line's text has been reset, so later ticks update
                // the status text again.
                this.m_bIsMouseHover = false;
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        internal double GetLatestValidYValue(string strName)
        {
            // An unknown name gives NaN.
            if (m_mapDataSeriesByName.TryGetValue(strName, out var df))
            {
                lock (df.SyncRoot)
                {
                    if (df.Count == 0)
                    {
                        return double.NaN;
                    }

                    double lastYValue = double.NaN;

                    // In fixed-days mode the latest real value is the last X value outside the
                    // padding. With X ending 10:03, 10:04, 10:05 and 10:04 and 10:05 padded, it
                    // reads the value at 10:03.
                    if (MainViewModel.IsFixedDays &&
                        this.m_mapFilledTradingTimesByName.TryGetValue(strName, out var times))
                    {
                        var lastTime = df.XValues.Last(i => !times.Contains(i));
                        var iIndex = df.FindIndex(lastTime, SearchMode.Exact);
                        lastYValue = df.YValues[iIndex];
                    }
                    else
                    {
                        // Otherwise SciChart's latest Y value is used, which can be NaN if the
                        // series ends in placeholders.
                        lastYValue = (double)df.LatestYValue;
                    }

                    return lastYValue;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// 取得具有最多線段點的線的時間列表。
        /// </summary>
        /// <returns></returns>
        internal List<DateTime> GetMaxLineTimes(out int iValidCount)
        {
            // Returns all X values, placeholders included, of the series with the most real
            // points, and reports that count of real points.
            iValidCount = 0;

            if (m_mapDataSeriesByName == null ||
                m_mapDataSeriesByName.Count == 0 ||
                m_mapDataSeriesByName.Values.Count == 0)
            {
                return new List<DateTime>();
            }

            try
            {
                // The first series is the default, so an all-placeholder pane still returns a time
                // list, with a count of 0.
                var result = m_mapDataSeriesByName.Values.First();

                foreach (var i in m_mapDataSeriesByName.Values)
                {
                    lock (i.SyncRoot)
                    {
                        var start = GetStartIndex(i);
                        var cnt = i.Count - start;
                        // A strict comparison, so on ties the earlier series in enumeration order
                        // wins.
                        if (iValidCount < cnt)
                        {
                            iValidCount = cnt;
                            result = i;
                        }
                    }
                }

                var trTimes = new List<DateTime>();

                lock (result.SyncRoot)
                {
                    // The copy is taken under the lock, so callers can use it freely.
                    trTimes = result.XValues.ToList();
                }

                return trTimes;
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            return new List<DateTime>();
        }

        /// <summary>
        /// 將線段時間完整化。
        /// </summary>
        /// <param name="arrTime"></param>
        internal void FitChartTime(List<DateTime> arrTime)
        {
            try
            {
                // Aligns every series to the given time axis, carrying values forward over gaps,
                // so all series share the same X values.
                if (m_mapDataSeriesByName.Count == 0)
                {
                    return;
                }

                // Real times only; the forward fill runs along these.
                var trTimes = arrTime.Where(i => i.Year >= 2000).ToList();

                if (trTimes.Count == 0)
                {
                    return;
                }

                foreach (var i in m_mapDataSeriesByName)
                {
                    var strName = i.Key;

                    // Hidden lines are skipped, except the anchor line at index 0 of
                    // LineStatusItem, which is always aligned.
                    if (m_mapLineStatusByName.ContainsKey(strName) &&
                        LineStatusItem.First().Name != m_mapLineStatusByName[strName].Name &&
                        !m_mapLineStatusByName[strName].IsLineVisible)
                    {
                        continue;
                    }

                    if (!m_mapDataSeriesLockByName.TryGetValue(strName, out var dataSeriesLock))
                    {
                        continue;
                    }

                    var series = i.Value;
                    IList<DateTime> realValues = new List<DateTime>();
                    IList<double> yValues = new List<double>();

                    lock (dataSeriesLock)
                    {
                        lock (series.SyncRoot)
                        {
                            var startIndex = GetStartIndex(series);

                            // A series that already has at least as many real points as there are
                            // real times, and the same total length, is left as it is.
                            if (trTimes.Count <= series.Count - startIndex &&
                                series.Count == arrTime.Count)
                            {
                                continue;
                            }

                            realValues = series.XValues.ToList();
                            yValues = series.YValues.ToList();
                        }

                        var datas = new SortedDictionary<DateTime, double>();

                        // Every given time starts as NaN, and the series' real points are then
                        // laid over them.
                        foreach (var j in arrTime)
                        {
                            datas[j] = double.NaN;
                        }

                        for (int j = 0; j < realValues.Count; j++)
                        {
                            if (realValues[j].Year >= 2000)
                            {
                                datas[realValues[j]] = yValues[j];
                            }
                        }

                        // Each NaN real time takes the previous time's value, so runs of gaps fill
                        // in a chain. With 10:01 at 5 and 10:02 and 10:03 both NaN, both become 5.
                        for (int j = 1; j < trTimes.Count; j++)
                        {
                            var target = trTimes[j];

                            // In fixed-days mode a gap is filled only when the series has padded
                            // times and this time is not one of them, so padding never gets
                            // carried values.
                            if (double.IsNaN(datas[target]))
                            {
                                // 隔盤交易價格差異過大
                                // 因此修改成只有在 連續交易 的情況下才補上次收到的值
                                if (!MainViewModel.IsFixedDays || (MainViewModel.IsFixedDays &&
                                     this.m_mapFilledTradingTimesByName.TryGetValue(strName, out var alreadyFilled) &&
                                    alreadyFilled.Count > 0 && !alreadyFilled.Contains(target)))
                                {
                                    datas[target] = datas[trTimes[j - 1]];
                                }
                            }
                        }

                        // The series is replaced while updates are suspended, so the chart redraws
                        // once.
                        using (series.SuspendUpdates())
                        {
                            series.Clear();
                            series.Append(datas.Keys, datas.Values);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// 設定畫線間隔。
        /// </summary>
        /// <param name="iInterval"></param>
        /// <param name="enumType"></param>
        internal void SetDisplayInterval(int iInterval, M2UIControl.Enums.IntervalType enumType)
        {
            // Repeating the current settings does nothing.
            if (iInterval == m_iInterval && enumType == m_enumIntervalType)
            {
                return;
            }

            // Switching to Day only changes the fields; the daily series are loaded by
            // AddHistoryRawData.
            if (enumType == M2UIControl.Enums.IntervalType.Day)
            {
                SetDayInterval();
                return;
            }

            try
            {
                this.m_iInterval = iInterval;
                this.m_enumIntervalType = enumType;

                // Keys are copied before the loops, so changes to the dictionaries during the
                // rebuild cannot break the enumeration.
                var nameKeys = new List<string>(m_mapDataSeriesByName.Keys);
                var arrDataStatus = new List<KeyValuePair<string, DataStatus>>(m_mapDataStatus);

                // Every series is rebuilt from its store for the new interval and laid over the
                // placeholder grid.
                for (var i = 0; i < nameKeys.Count; i++)
                {
                    RestoreSourceData(nameKeys[i]);
                }

                // Every status except Complete goes back to None, so a query still pending from
                // the old interval can be issued again.
                for (var i = 0; i < arrDataStatus.Count; i++)
                {
                    if (arrDataStatus[i].Value != M2UIControl.Enums.DataStatus.Complete)
                    {
                        m_mapDataStatus[arrDataStatus[i].Key] = M2UIControl.Enums.DataStatus.None;
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        internal int GetMaxSeriesCount()
        {
            // Returns the total point count, placeholders included, of the visible series with the
            // most real points.
            int iValidCount = 0;
            int iMaxTotalCount = 0;

            try
            {
                foreach (var i in m_mapDataSeriesByName)
                {
                    var series = (DataSeries<DateTime, double>)i.Value;

                    // The first series is always considered while no count is set, so an
                    // all-hidden pane still returns a count.
                    if (iValidCount == 0 ||
                        (m_mapLineStatusByName.ContainsKey(i.Key) && m_mapLineStatusByName[i.Key].IsLineVisible))
                    {
                        lock (series.SyncRoot)
                        {
                            var totalValidCount = series.XValues.Count(j => j.Year >= 2000);

                            // A non-strict comparison, so on ties the later series in enumeration
                            // order wins.
                            if (iMaxTotalCount <= totalValidCount)
                            {
                                iValidCount = i.Value.Count;
                                iMaxTotalCount = totalValidCount;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            return iValidCount;
        }

        internal int GetIndexByTime(DateTime daTime)
        {
            // In the Day interval the time is moved to the raw-data open time of day, matching how
            // daily points are stored.
            if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Day && m_daRawDataOpenTime.HasValue)
            {
                daTime = new DateTime(
                    daTime.Year, daTime.Month, daTime.Day,
                    m_daRawDataOpenTime.Value.Hour,
                    m_daRawDataOpenTime.Value.Minute,
                    m_daRawDataOpenTime.Value.Second);
            }

            int iIndex = int.MaxValue;

            try
            {
                foreach (var i in m_mapDataSeriesByName.Values)
                {
                    // Takes the smallest RoundUp index over all series; -1 means no series
                    // returned an index.
                    var index = i.FindIndex(daTime, SearchMode.RoundUp);
                    if (index >= 0 && index < iIndex)
                    {
                        iIndex = index;
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            if (iIndex != int.MaxValue)
            {
                return iIndex;
            }

            return -1;
        }

        private void RestoreDailySourceData(string strName)
        {
            try
            {
                // Rebuilds a series from its store for the current interval with mode-converted
                // values, without a placeholder grid, then redraws the last point to refresh its
                // marker.
                if (!m_mapRenderableSeriesByName.TryGetValue(strName, out var renderableSeries) ||
                    !m_mapChartModeByAxisId.TryGetValue(renderableSeries.YAxisId, out var mode))
                {
                    return;
                }

                if (!m_mapDataSeriesByName.TryGetValue(strName, out var series))
                {
                    return;
                }

                List<KeyValuePair<DateTime, PointData>> arrData = new List<KeyValuePair<DateTime, PointData>>();
                var key = string.Format("{0}-{1}", strName, m_enumIntervalType);

                lock (m_objLockSourceData)
                {
                    if (!m_mapSourceData.TryGetValue(key, out var target))
                    {
                        return;
                    }

                    // Copies the store under the lock, so conversion runs without holding it.
                    arrData = target.ToList();
                }

                if (arrData.Count == 0)
                {
                    return;
                }

                var lastRawData = arrData.Last();
                var newData = new SortedDictionary<DateTime, double>();

                GlobalFunction.AdjustPeriodTime(lastRawData.Key, m_enumIntervalType, this.NoneZeroInterval);

                foreach (var i in arrData)
                {
                    newData[i.Key] = CalculateMode(strName, i.Value, mode);
                }

                // The series is replaced while updates are suspended, so it redraws once.
                using (series.SuspendUpdates())
                {
                    series.Clear();
                    series.Append(newData.Keys, newData.Values);
                }

                Draw(strName, lastRawData.Value, true, false);
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        private void RestoreSourceData(string strName)
        {
            try
            {
                // Rebuilds a series for the current interval: first the placeholder grid, then the
                // stored points converted to the axis mode over its tail, then a redraw of the
                // last point.
                if (!m_mapRenderableSeriesByName.TryGetValue(strName, out var renderableSeries) ||
                    !m_mapChartModeByAxisId.TryGetValue(renderableSeries.YAxisId, out var mode))
                {
                    return;
                }

                if (!m_mapDataSeriesByName.TryGetValue(strName, out var series) ||
                    !m_mapDataSeriesLockByName.TryGetValue(strName, out var seriesLock))
                {
                    return;
                }

                // The series lock is held for the whole rebuild, so ticks for this series wait
                // rather than interleave with it.
                lock (seriesLock)
                {
                    var key = string.Format("{0}-{1}", strName, m_enumIntervalType);
                    List<KeyValuePair<DateTime, PointData>> arrData = new List<KeyValuePair<DateTime, PointData>>();

                    lock (m_objLockSourceData)
                    {
                        if (!m_mapSourceData.TryGetValue(key, out var target))
                        {
                            return;
                        }

                        arrData = target.ToList();
                    }

                    IEnumerable<DateTime> times;
                    IEnumerable<double> newValues;

                    // Seconds views use the grid for the exact interval, for example "5-Second".
                    // Other views take the minute grid filtered to minutes divisible by the
                    // interval; an interval of 5 keeps :00, :05, :10 and so on.
                    if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Second)
                    {
                        var blankSpace = this.MapBlankData[string.Format("{0}-{1}", NoneZeroInterval, m_enumIntervalType)];
                        times = blankSpace.Keys;
                        newValues = blankSpace.Select(i => i.Value.Value);
                    }
                    else
                    {
                        var blankSpace = this.MapBlankData[string.Format("{0}", m_enumIntervalType)].Where(i => i.Key.Minute % this.NoneZeroInterval == 0);
                        times = blankSpace.Select(i => i.Key);
                        newValues = blankSpace.Select(i => i.Value.Value);
                    }

                    // The series is reset to placeholders only, so a series with no stored points
                    // still shows the full time axis.
                    using (series.SuspendUpdates())
                    {
                        series.Clear();
                        series.Append(times, newValues);
                    }

                    // No stored points leaves just the grid.
                    if (arrData.Count == 0)
                    {
                        return;
                    }

                    var lastRawData = arrData.Last();
                    var newData = new SortedDictionary<DateTime, double>();
                    // The last stored point's bucketed time of day marks where real data should
                    // end in the grid.
                    var localTime = GlobalFunction.AdjustPeriodTime(lastRawData.Key, m_enumIntervalType, this.NoneZeroInterval).TimeOfDay;

                    lock (series.SyncRoot)
                    {
                        for (int i = series.Count - 1; i >= 0; i--)
                        {
                            if (series.XValues[i].TimeOfDay == localTime)
                            {
                                series.RemoveRange(i, series.Count - i - 1);
                                break;
                            }
                        }
                    }

                    // Each point is bucketed and converted with the axis mode; points in the same
                    // bucket collapse to the last of them.
                    foreach (var i in arrData)
                    {
                        var localTime2 = GlobalFunction.AdjustPeriodTime(i.Key, m_enumIntervalType, this.NoneZeroInterval);
                        newData[localTime2] = CalculateMode(strName, i.Value, mode);
                    }

                    // The difference says how many slots remain once the real points replace the
                    // tail.
                    var iCutOffCount = 0;

                    lock (series.SyncRoot)
                    {
                        iCutOffCount = series.Count - newData.Count;
                    }

                    // With a non-negative difference the last slots are swapped for real points.
                    // 1,000 slots and 300 points keep 700 slots plus 300 points. A negative
                    // difference drops the oldest points instead, so the length stays the same.
                    using (series.SuspendUpdates())
                    {
                        if (iCutOffCount < 0)
                        {
                            series.Clear();
                            series.Append(newData.Keys.Skip(-iCutOffCount), newData.Values.Skip(-iCutOffCount));
                        }
                        else
                        {
                            series.RemoveRange(iCutOffCount, newData.Count);
                            series.Append(newData.Keys, newData.Values);
                        }
                    }

                    // Draw re-applies the last point with markers, which also pads or updates the
                    // tail as for a live tick.
                    Draw(strName, lastRawData.Value, true, false);
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// 在沒有資料的線段也將時間軸補完整
        /// </summary>
        private void CreateBlankSpace()
        {
            try
            {
                // Rebuilds every placeholder grid from the current trading sessions; the
                // second-based grids are written after the minute grid.
                MapBlankData.Clear();
                var mapBlankDataForMinute = CreateBlankSpaceForMinute();
                var mapBlankDataForSecond = CreateBlankSpaceForSecond();

                foreach (var i in mapBlankDataForMinute)
                {
                    MapBlankData[i.Key] = i.Value;
                }

                foreach (var i in mapBlankDataForSecond)
                {
                    MapBlankData[i.Key] = i.Value;
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        private Dictionary<string, SortedDictionary<DateTime, PointData>> CreateBlankSpaceForMinute()
        {
            // Parallel.For writes from several threads, so a concurrent dictionary collects the
            // slots before they are sorted.
            var conMapData = new ConcurrentDictionary<DateTime, PointData>();

            try
            {
                // 產生回補空值
                DateTime objOpenTime = default(DateTime);
                // Starts from default(DateTime), year 1. Every placeholder therefore has a year
                // before 2000, which is how the rest of the code tells placeholders from real
                // data.
                DateTime objStoreTime = default(DateTime);

                // One grid day per allowed minute day; the default of 30 gives 30 days of
                // sessions.
                for (int i = 0; i < MaxDaysForMinute; i++)
                {

                    var year = objOpenTime.Year;
                    var month = objOpenTime.Month;
                    var day = objOpenTime.Day;

                    foreach (var j in m_arrTradingTimeInfo)
                    {
                        DateTime daOpenTime = new DateTime(year, month, day, j.OpenTime.Hour, j.OpenTime.Minute, j.OpenTime.Second);
                        DateTime daCloseTime = new DateTime(year, month, day, j.CloseTime.Hour, j.CloseTime.Minute, j.CloseTime.Second);

                        // Each session starts no earlier than the last slot made so far, so
                        // sessions follow each other in time even across midnight.
                        if (objStoreTime != default(DateTime))
                        {
                            while (daOpenTime < objStoreTime)
                            {
                                daOpenTime = daOpenTime.AddDays(1);
                            }
                        }
                        // A close time at or before the open rolls forward a day for sessions that
                        // cross midnight.
                        while (daOpenTime >= daCloseTime)
                        {
                            daCloseTime = daCloseTime.AddDays(1);
                        }

                        // The extra second makes the first slot fall after the open, as in
                        // CreateTodayTradingTimes.
                        daOpenTime = daOpenTime.AddSeconds(1);

                        // A session from 08:45:00 to 13:45:00 spans 4 h 59 min 59 s after the
                        // shift, so it gives 299 whole minutes plus one, which is 300 slots.
                        int iTradingTimeCount = (int)(daCloseTime - daOpenTime).TotalMinutes + 1;

                        // Each minute is bucketed to a one-minute bar time before it is stored, so
                        // repeated buckets collapse to one slot.
                        Parallel.For(0, iTradingTimeCount, (index) =>
                        {
                            var tempTime = GlobalFunction.AdjustPeriodTime(daOpenTime.AddMinutes(index), M2UIControl.Enums.IntervalType.Minute, 1);
                            conMapData[tempTime] = new PointData(tempTime, double.NaN);
                        });

                        // The latest slot so far is the floor for the next session's start.
                        objStoreTime = conMapData.Keys.Max();
                    }

                    objOpenTime = objOpenTime.AddDays(1);
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            // Sorting once at the end gives the ordered grid that RestoreSourceData appends.
            return new Dictionary<string, SortedDictionary<DateTime, PointData>>
            {
                [string.Format("{0}", M2UIControl.Enums.IntervalType.Minute)] = new SortedDictionary<DateTime, PointData>(conMapData)
            };
        }

        private Dictionary<string, SortedDictionary<DateTime, PointData>> CreateBlankSpaceForSecond()
        {
            // Four grids are built in one pass, one each for 1, 5, 15 and 30-second bars.
            var conMapData_1Sec = new ConcurrentDictionary<DateTime, PointData>();
            var conMapData_5Sec = new ConcurrentDictionary<DateTime, PointData>();
            var conMapData_15Sec = new ConcurrentDictionary<DateTime, PointData>();
            var conMapData_30Sec = new ConcurrentDictionary<DateTime, PointData>();

            try
            {
                //產生回補空值
                DateTime objOpenTime = default(DateTime);
                DateTime objStoreTime = default(DateTime);

                for (int i = 0; i < MaxDaysForSecond; i++)
                {

                    var year = objOpenTime.Year;
                    var month = objOpenTime.Month;
                    var day = objOpenTime.Day;

                    foreach (var j in m_arrTradingTimeInfo)
                    {
                        DateTime daOpenTime = new DateTime(year, month, day, j.OpenTime.Hour, j.OpenTime.Minute, j.OpenTime.Second);
                        DateTime daCloseTime = new DateTime(year, month, day, j.CloseTime.Hour, j.CloseTime.Minute, j.CloseTime.Second);

                        if (objStoreTime != default(DateTime))
                        {
                            while (daOpenTime < objStoreTime)
                            {
                                daOpenTime = daOpenTime.AddDays(1);
                            }
                        }
                        while (daOpenTime >= daCloseTime)
                        {
                            daCloseTime = daCloseTime.AddDays(1);
                        }

                        daOpenTime = daOpenTime.AddSeconds(1);

                        // The same session from 08:45:00 to 13:45:00 gives 17,999 whole seconds
                        // plus one, which is 18,000 one-second slots, and fewer for the wider
                        // buckets.
                        int iTradingTimeCount = (int)(daCloseTime - daOpenTime).TotalSeconds + 1;

                        Parallel.For(0, iTradingTimeCount, (index) =>
                        {
                            var time = daOpenTime.AddSeconds(index);

                            // Each second is bucketed to each of the four widths, so the wider
                            // grids receive repeated keys that collapse to one slot each.
                            var tempTime = GlobalFunction.AdjustPeriodTime(time, M2UIControl.Enums.IntervalType.Second, 1);
                            conMapData_1Sec[tempTime] = new PointData(tempTime, double.NaN);

                            tempTime = GlobalFunction.AdjustPeriodTime(time, M2UIControl.Enums.IntervalType.Second, 5);
                            conMapData_5Sec[tempTime] = new PointData(tempTime, double.NaN);

                            tempTime = GlobalFunction.AdjustPeriodTime(time, M2UIControl.Enums.IntervalType.Second, 15);
                            conMapData_15Sec[tempTime] = new PointData(tempTime, double.NaN);

                            tempTime = GlobalFunction.AdjustPeriodTime(time, M2UIControl.Enums.IntervalType.Second, 30);
                            conMapData_30Sec[tempTime] = new PointData(tempTime, double.NaN);
                        });
                        // The chaining floor comes from the one-second grid, which holds the
                        // finest times.
                        objStoreTime = conMapData_1Sec.Keys.Max();
                    }

                    objOpenTime = objOpenTime.AddDays(1);
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            return new Dictionary<string, SortedDictionary<DateTime, PointData>>
            {
                [string.Format("1-{0}", M2UIControl.Enums.IntervalType.Second)] = new SortedDictionary<DateTime, PointData>(conMapData_1Sec),
                [string.Format("5-{0}", M2UIControl.Enums.IntervalType.Second)] = new SortedDictionary<DateTime, PointData>(conMapData_5Sec),
                [string.Format("15-{0}", M2UIControl.Enums.IntervalType.Second)] = new SortedDictionary<DateTime, PointData>(conMapData_15Sec),
                [string.Format("30-{0}", M2UIControl.Enums.IntervalType.Second)] = new SortedDictionary<DateTime, PointData>(conMapData_30Sec)
            };
        }

        /// <summary>
        /// Applies one mode to both axes on the owner's request; each axis update returns early if
        /// its mode already matches.
        /// </summary>
        internal void SetMode(ChartMode enumMode)
        {
            try
            {
                this.UpdatePrimaryAxisChartModeFromMainModel(enumMode);
                this.UpdateSecondaryAxisChartModeFromMainModel(enumMode);

                (this.PrimaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = enumMode == M2UIControl.Enums.ChartMode.Percentage;
                (this.SecondaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = enumMode == M2UIControl.Enums.ChartMode.Percentage;

                // Going back to None drops every datum and every padding record, rebuilds all
                // series from raw data, pads them again and asks the owner to refit the time axis.
                if (enumMode == ChartMode.None)
                {
                    m_mapDatumValueByName.Clear();
                    m_mapFilledTradingTimesByName.Clear();
                    this.RefreshLine();
                    this.FillAllSeriesTodayTradingTimes();
                    this.MainViewModel.FitChartTime();
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        /// <summary>
        /// Unlike the property setter, this does not rebuild for None and does not call
        /// ResetChartMode on the owner; SetMode does the None rebuild itself.
        /// </summary>
        private void UpdatePrimaryAxisChartModeFromMainModel(M2UIControl.Enums.ChartMode mode)
        {
            if (m_objModel.PrimaryAxisChartMode == mode)
            {
                return;
            }

            m_mapChartModeByAxisId["PrimaryAxis"] = mode;
            (PrimaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = mode == M2UIControl.Enums.ChartMode.Percentage;
            m_objModel.PrimaryAxisChartMode = mode;
            this.RaisePropertyChanged(nameof(PrimaryAxisChartMode));

            // The owner is asked to update this pane's lines for the new mode before markers are
            // reformatted.
            MainViewModel.UpdateLineByTargetChart(this);
            this.UpdateAllSeriesDisplayValue();
        }

        private void UpdateSecondaryAxisChartModeFromMainModel(M2UIControl.Enums.ChartMode mode)
        {
            if (m_objModel.SecondaryAxisChartMode == mode)
            {
                return;
            }

            m_mapChartModeByAxisId["SecondaryAxis"] = mode;
            (SecondaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = mode == M2UIControl.Enums.ChartMode.Percentage;
            m_objModel.SecondaryAxisChartMode = mode;
            this.RaisePropertyChanged(nameof(SecondaryAxisChartMode));

            MainViewModel.UpdateLineByTargetChart(this);
            this.UpdateAllSeriesDisplayValue();
        }

        private int GetDailyStartIndexByDays(int iDay)
        {
            // Daily start index: walking back through the longest series, it returns the index of
            // the open-time point iDay days before the last one. With open-time points at 10, 20,
            // 30 and 40, an iDay of 2 gives 20.
            if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Day && m_daRawDataOpenTime.HasValue)
            {
                var trTimes = GetMaxLineTimes(out int iValidCount);

                // With no times, or an iDay at least as large as the number of times, the start is
                // 0.
                if (trTimes.Count == 0 || iDay >= trTimes.Count)
                {
                    return 0;
                }

                var dayCnt = 0;

                for (int i = trTimes.Count - 1; i >= 0; i--)
                {
                    var time = trTimes[i];

                    if (time.TimeOfDay == m_daRawDataOpenTime.Value.TimeOfDay)
                    {
                        // The count is compared before it is incremented, so an iDay of 0 returns
                        // the last open-time point.
                        if (dayCnt++ == iDay)
                        {
                            return i;
                        }
                    }
                }
            }

            return 0;
        }

        public int GetStartIndexByDays(int iDay)
        {
            DateTime daOpenTime;

            try
            {
                // Daily views use a separate calculation, because their bars are one per day
                // rather than per session slot.
                if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Day)
                {
                    return GetDailyStartIndexByDays(iDay);
                }

                // An interval whose open time GetOpenTime cannot find starts at 0.
                if (!GlobalFunction.GetOpenTime(
                    m_arrTradingTimeInfo, m_enumIntervalType, NoneZeroInterval, out daOpenTime))
                {
                    return 0;
                }

                var trTimes = GetMaxLineTimes(out int iValidCount);

                if (trTimes.Count == 0)
                {
                    return 0;
                }

                var landingCount = 0;
                var iLastIndex = 0;

                // Counts the bars in one trading day as each session's length divided by the
                // interval. A single five-hour session at one minute gives 300.
                for (int i = 0; i < m_arrTradingTimeInfo.Count; i++)
                {
                    if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Second)
                    {
                        var total = (int)((m_arrTradingTimeInfo[i].CloseTime - m_arrTradingTimeInfo[i].OpenTime).TotalSeconds);
                        total /= NoneZeroInterval;
                        landingCount += total;
                    }
                    else if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Minute)
                    {
                        var openTime = m_arrTradingTimeInfo[i].OpenTime;
                        var closeTime = m_arrTradingTimeInfo[i].CloseTime;
                        // Seconds are dropped from both ends, so minute sessions count whole
                        // minutes only.
                        openTime = openTime.AddSeconds(openTime.Second * -1);
                        closeTime = closeTime.AddSeconds(closeTime.Second * -1);
                        var total = (int)((closeTime - openTime).TotalMinutes);
                        total /= NoneZeroInterval;
                        landingCount += total;
                    }
                }

                // Finds the last bar at the session open; the range is measured back from there.
                for (int i = trTimes.Count - 1; i >= 0; i--)
                {
                    var time = trTimes[i];
                    if (time.Hour == daOpenTime.Hour && time.Minute == daOpenTime.Minute && time.Second == daOpenTime.Second)
                    {
                        iLastIndex = i;
                        break;
                    }
                }

                // Steps back iDay - 1 whole days from the last open. With 300 bars per day, the
                // last open at 1,000 and an iDay of 3, this gives 400, clamped at 0.
                var left = iLastIndex - (iDay - 1) * landingCount;

                return left > 0 ? left : 0;
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            return 0;
        }

        /// <summary>
        /// Recomputes Percentage or Changed values for the visible index range. The datum is the
        /// stored point at the range start; points in range are replaced with converted values, and
        /// NaN breaks are placed just outside the range.
        /// </summary>
        internal void UpdateLine(int iRangeStart, int iRangeEnd, bool bIsFixedDaysMode)
        {
            try
            {
                // In fixed-days mode the range starts one slot earlier.
                if (bIsFixedDaysMode)
                {
                    iRangeStart -= 1;
                }

                if (iRangeStart < 0)
                {
                    iRangeStart = 0;
                }

                var targetKeys = m_mapDataSeriesByName.Keys.ToList();

                foreach (var i in targetKeys)
                {
                    // Series on an axis in None mode are skipped; their values are already raw.
                    if (m_mapRenderableSeriesByName.TryGetValue(i, out var renderableSeries) &&
                        m_mapChartModeByAxisId.TryGetValue(renderableSeries.YAxisId, out var chartMode) &&
                        chartMode != ChartMode.None &&
                        m_mapDataSeriesByName.TryGetValue(i, out var series)
                        )
                    {
                        if (m_mapDataSeriesLockByName.TryGetValue(i, out var seriesLock))
                        {
                            lock (seriesLock)
                            {
                                var strKey = string.Format("{0}-{1}", i, m_enumIntervalType);
                                List<KeyValuePair<DateTime, PointData>> arrData = new List<KeyValuePair<DateTime, PointData>>();

                                // A missing store is logged and that series is skipped.
                                lock (m_objLockSourceData)
                                {
                                    if (m_mapSourceData.TryGetValue(strKey, out var target))
                                    {
                                        arrData = m_mapSourceData[strKey].ToList();
                                    }
                                    else
                                    {
                                        m_objLog.WriteLog(string.Format("cannot find Datum. key:{0}, Datum:{1}",
                                            strKey, iRangeStart), false);
                                        continue;
                                    }
                                }

                                if (arrData.Count == 0)
                                {
                                    continue;
                                }

                                var newValues = new SortedDictionary<DateTime, double>();
                                int iStopIndex = -1;

                                lock (series.SyncRoot)
                                {
                                    // A series shorter than the range start is skipped, and an end
                                    // past the series is clamped to its last index.
                                    if (series.Count <= iRangeStart)
                                    {
                                        continue;
                                    }

                                    if (series.Count <= iRangeEnd)
                                    {
                                        iRangeEnd = series.Count - 1;
                                    }

                                    int indexOfData = -1;
                                    int indexOfDataEnd = -1;

                                    DateTime daStartTime = series.XValues[iRangeStart];
                                    DateTime daEndTime = series.XValues[iRangeEnd];

                                    // A range made only of placeholders has no datum, so it is
                                    // skipped.
                                    if (daStartTime.Year < 2000 && daEndTime.Year < 2000)
                                    {
                                        continue;
                                    }

                                    // Searches the store backwards for points whose bucketed times
                                    // match the range's first and last X values.
                                    for (int j = arrData.Count - 1; j >= 0; j--)
                                    {
                                        var end = GlobalFunction.AdjustPeriodTime(arrData[j].Key, m_enumIntervalType, NoneZeroInterval);

                                        if (end == daStartTime)
                                        {
                                            indexOfData = j;
                                        }

                                        if (end == daEndTime)
                                        {
                                            indexOfDataEnd = j;
                                        }

                                        if (indexOfData != -1 && indexOfDataEnd != -1)
                                        {
                                            break;
                                        }
                                    }

                                    // If neither end matches a stored point, the series is left as
                                    // it is.
                                    if (indexOfData == -1 && indexOfDataEnd == -1)
                                    {
                                        continue;
                                    }

                                    // Without a start match, conversion starts from the first
                                    // stored point, and the rebuild cut moves to the last slot
                                    // with that point's time, or to the series' last slot.
                                    if (indexOfData == -1)
                                    {
                                        indexOfData = 0;

                                        if (arrData.Count != 0)
                                        {
                                            for (int j = 0; j < series.Count; j++)
                                            {
                                                if (series.XValues[j] ==
                                                    GlobalFunction.AdjustPeriodTime(arrData[0].Key, m_enumIntervalType, NoneZeroInterval))
                                                {
                                                    iStopIndex = j;
                                                }
                                            }
                                        }

                                        if (iStopIndex == -1)
                                        {
                                            iStopIndex = series.Count - 1;
                                        }
                                    }
                                    else
                                    {
                                        iStopIndex = iRangeStart;
                                    }

                                    // Without an end match, conversion runs to the last stored
                                    // point.
                                    if (indexOfDataEnd == -1)
                                    {
                                        indexOfDataEnd = arrData.Count - 1;
                                    }

                                    // A NaN point at the start is skipped for the datum: the next
                                    // stored point on an interval boundary with a real value is
                                    // used. In minute views, with an interval of 5, that is the
                                    // first real value at a minute divisible by 5.
                                    if (double.IsNaN(arrData[indexOfData].Value.Value))
                                    {
                                        if (m_enumIntervalType == M2UIControl.Enums.IntervalType.Minute)
                                        {
                                            m_mapDatumValueByName[i] =
                                                arrData.Skip(indexOfData)
                                                .FirstOrDefault(ii => ii.Key.Minute % NoneZeroInterval == 0 && !double.IsNaN(ii.Value.Value))
                                                .Value;
                                        }
                                        else
                                        {
                                            m_mapDatumValueByName[i] =
                                                arrData.Skip(indexOfData)
                                                .FirstOrDefault(ii => ii.Key.Second % NoneZeroInterval == 0 && !double.IsNaN(ii.Value.Value))
                                                .Value;
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the point at the range start is the datum, so
                                        // percentages start at 0 there.
                                        m_mapDatumValueByName[i] = arrData[indexOfData].Value;
                                    }

                                    // The rebuild starts from the series' current values from the
                                    // cut onward, and the range values below overwrite them.
                                    newValues = new SortedDictionary<DateTime, double>(
                                                        series.XValues.Skip(iStopIndex)
                                                           .Zip(series.YValues.Skip(iStopIndex),
                                                                (k, v) => new { k, v })
                                                           .ToDictionary(item => item.k, item => item.v)
                                                       );

                                    // Stored points in range are bucketed and converted with the
                                    // axis mode against the new datum.
                                    for (int j = indexOfData; j < arrData.Count && j <= indexOfDataEnd; ++j)
                                    {
                                        var iKey = GlobalFunction.AdjustPeriodTime(arrData[j].Key, m_enumIntervalType, NoneZeroInterval);
                                        var v = CalculateMode(i, arrData[j].Value, chartMode);
                                        newValues[iKey] = v;
                                    }

                                    // Outside fixed-days mode, a NaN goes at the nearest earlier
                                    // stored time not already present, and the cut moves back one
                                    // slot, so the line breaks before the range.
                                    if (!bIsFixedDaysMode && indexOfData > 0)
                                    {
                                        var data = arrData[--indexOfData].Key;

                                        var dataKey = GlobalFunction.AdjustPeriodTime(data, m_enumIntervalType, NoneZeroInterval);

                                        while (indexOfData > 0 && newValues.ContainsKey(dataKey))
                                        {
                                            data = arrData[--indexOfData].Key;
                                            dataKey = GlobalFunction.AdjustPeriodTime(data, m_enumIntervalType, NoneZeroInterval);
                                        }

                                        newValues[dataKey] = double.NaN;
                                        iStopIndex--;
                                    }

                                    // The slot just after the range also becomes NaN, breaking the
                                    // line after it.
                                    if (iRangeEnd + 1 < series.Count)
                                    {
                                        var dataKey = series.XValues[iRangeEnd + 1];
                                        newValues[dataKey] = double.NaN;
                                    }
                                }

                                using (series.SuspendUpdates())
                                {
                                    // A cut that has moved below zero clears the series and skips
                                    // the first value, keeping the length.
                                    if (iStopIndex >= 0)
                                    {
                                        series.RemoveRange(iStopIndex, series.XValues.Count - iStopIndex);
                                        series.Append(newValues.Keys, newValues.Values);
                                    }
                                    else
                                    {
                                        series.Clear();
                                        series.Append(newValues.Keys.Skip(-iStopIndex), newValues.Values.Skip(-iStopIndex));
                                    }
                                }

                                // The last stored point is redrawn, so its marker and status text
                                // use the new datum.
                                if (arrData.Count > 0)
                                {
                                    Draw(i, arrData.Last().Value, true, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        internal void RefreshLine()
        {
            try
            {
                // Rebuilds every series from its store for the current interval and mode.
                var targetKeys = m_mapDataSeriesByName.Keys.ToList();

                foreach (var i in targetKeys)
                {
                    RestoreSourceData(i);
                }
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        internal void ProcessInsufficientData(int iMinIndex)
        {
            try
            {
                // A series without a status entry is checked as well as each visible line.
                // IsLoading becomes true if any check reports a pending or new request.
                var isLoading = false;
                var targetKeys = m_mapDataSeriesByName.Keys.ToList();

                foreach (var i in targetKeys)
                {
                    if (!m_mapLineStatusByName.ContainsKey(i) ||
                        (m_mapLineStatusByName.ContainsKey(i) &&
                        m_mapLineStatusByName[i].IsLineVisible))
                    {
                        isLoading |= CheckNeedMoreData(i, iMinIndex);
                    }
                }

                IsLoading = isLoading;
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        private void ForceRerenderChart()
        {
            // The delay runs on the thread pool; the redraw itself goes to the UI dispatcher with
            // BeginInvoke, so the caller never waits for it.
            Task.Delay(100).ContinueWith(_ =>
            {
                try
                {
                    // IsLoading is checked again after the delay, so loading that restarted in the
                    // meantime suppresses this redraw.
                    if (!IsLoading)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.SciChartSurface?.InvalidateElement();
                        }));
                    }
                }
                catch (Exception exc)
                {
                    m_objLog.WriteLog(string.Format("{0}", exc), true);
                }
            });
        }

        private bool CheckNeedMoreData(string strSeriesName, int iMinIndex)
        {
            // A slot whose value at the given index is NaN may need history. An index past the
            // series end also counts, because GetVauleByIndex then reports the default time with
            // NaN.
            if (this.GetVauleByIndex(iMinIndex, strSeriesName, out var daDataKeyValue) &&
                double.IsNaN(daDataKeyValue.Value))
            {
                var strKey = string.Format("{0}-{1}", strSeriesName, m_enumIntervalType);

                if (m_mapDataStatus.TryGetValue(strKey, out var v))
                {
                    lock (m_objLockSourceData)
                    {
                        if (m_mapSourceData.TryGetValue(strKey, out var data))
                        {
                            // A NaN that has a stored point at that exact time is real data, so
                            // nothing is requested.
                            if (data.ContainsKey(daDataKeyValue.Key))
                            {
                                return false;
                            }
                        }
                    }

                    // None issues one request and moves to Querying, Querying reports loading
                    // without asking again, and Complete needs nothing.
                    switch (v)
                    {
                        case DataStatus.None:
                            {
                                m_objLog.WriteLog("need more data. Title:" + Title + ", Name:" + strSeriesName);
                                m_mapDataStatus[strKey] = DataStatus.Querying;
                                // The event is raised on a thread pool task, so subscribers may
                                // run off the UI thread.
                                Task.Run(() => NeedMoreData?.Invoke(Title, strSeriesName, m_enumIntervalType));
                                return true;
                            }

                        case DataStatus.Querying:
                            {
                                return true;
                            }
                    }
                }
            }

            return false;
        }

        internal void ProcessDailyInsufficientData()
        {
            // Only meaningful in the Day interval; elsewhere nothing is checked and IsLoading is
            // not changed.
            if (m_enumIntervalType != M2UIControl.Enums.IntervalType.Day)
            {
                return;
            }

            try
            {
                var isLoading = false;
                var targetKeys = m_mapDataSeriesByName.Keys.ToList();

                foreach (var i in targetKeys)
                {
                    if (!m_mapLineStatusByName.ContainsKey(i) ||
                        (m_mapLineStatusByName.ContainsKey(i) &&
                        m_mapLineStatusByName[i].IsLineVisible))
                    {
                        isLoading |= CheckDailyNeedMoreData(i);
                    }
                }

                IsLoading = isLoading;
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }
        }

        private bool CheckDailyNeedMoreData(string strSeriesName)
        {
            string strKey = string.Format("{0}-{1}", strSeriesName, m_enumIntervalType);
            // Daily checks do not look at any index: every series in the None state asks once for
            // more history.
            if (m_mapDataStatus.TryGetValue(strKey, out var v))
            {
                switch (v)
                {
                    case DataStatus.None:
                        {
                            m_objLog.WriteLog("need more data. Title:" + Title + ", Name:" + strSeriesName);
                            m_mapDataStatus[strKey] = DataStatus.Querying;
                            // Unlike the intraday check, the event is raised on the calling
                            // thread.
                            NeedMoreData?.Invoke(Title, strSeriesName, m_enumIntervalType);

                            return true;
                        }

                    case DataStatus.Querying:
                        {
                            return true;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// 注意：未對索引值做卡控是否正常。
        /// </summary>
        internal bool GetVauleByIndex(int iIndex, string strName, out KeyValuePair<DateTime, double> dValue)
        {
            // The default is the default time with NaN, so callers treat a miss like a missing
            // slot.
            dValue = new KeyValuePair<DateTime, double>(default(DateTime), double.NaN);

            try
            {
                if (!m_mapDataSeriesByName.ContainsKey(strName))
                {
                    return false;
                }

                var df = m_mapDataSeriesByName[strName];
                lock (df.SyncRoot)
                {
                    // An index beyond the end keeps the default and still returns true. A negative
                    // index throws inside and returns false through the catch.
                    if (df.Count > iIndex)
                    {
                        var xValue = df.XValues[iIndex];
                        var yValue = df.YValues[iIndex];
                        dValue = new KeyValuePair<DateTime, double>(xValue, yValue);
                    }
                }

                return true;
            }
            catch (Exception exc)
            {
                m_objLog.WriteLog(string.Format("{0}", exc), true);
            }

            return false;
        }

        internal void RestoreComplete(string strName, M2UIControl.Enums.IntervalType enumIntervalType)
        {
            // Marks one series' store Complete for this interval. IsLoading stays true while any
            // key for the same interval is not yet Complete.
            var strKey = string.Format("{0}-{1}", strName, enumIntervalType);
            var isLoading = false;
            m_mapDataStatus[strKey] = DataStatus.Complete;
            m_objLog.WriteLog(strKey, false);

            // Keys are matched by their "-IntervalType" suffix, so only statuses for this interval
            // count.
            foreach (var i in m_mapDataStatus)
            {
                if (i.Key.Contains(string.Format("-{0}", enumIntervalType)) && i.Value != DataStatus.Complete)
                {
                    isLoading = true;
                    break;
                }
            }

            IsLoading = isLoading;
        }

        internal void UpdateTradingTimeInfo(List<TradingTimeInfo> arrTradingTimeInfo)
        {
            // Replaces the trading sessions, drops today's minute grid so it is rebuilt on the
            // next draw, and rebuilds the placeholder grids. Existing series keep their old slots
            // until they are next restored.
            m_arrTradingTimeInfo = arrTradingTimeInfo;
            m_arrTodayTradingTimes = null;
            // The close time comes from the last session in the list, so that list needs at least
            // one session.
            m_daCloseTime = m_arrTradingTimeInfo.Last().CloseTime;
            CreateBlankSpace();
        }

        internal void CacheYAxisMode()
        {
            // Saves both axis modes and switches them to None through the setters, with the full
            // raw-value rebuild. Calling this twice in a row overwrites the backup with None.
            m_primaryChartModeBak = PrimaryAxisChartMode;
            m_secondaryChartModeBak = SecondaryAxisChartMode;
            PrimaryAxisChartMode = M2UIControl.Enums.ChartMode.None;
            SecondaryAxisChartMode = M2UIControl.Enums.ChartMode.None;
        }

        internal void RestoreYAxisMode()
        {
            // Re-applies the saved modes through the setters; a setter whose mode already matches
            // does nothing.
            PrimaryAxisChartMode = m_primaryChartModeBak;
            SecondaryAxisChartMode = m_secondaryChartModeBak;
        }

        private bool CheckIsCloseTime(DateTime daTime)
        {
            // Only hour, minute and second are compared, so any day's close time matches.
            return daTime.Hour == m_daCloseTime.Hour && daTime.Minute == m_daCloseTime.Minute && daTime.Second == m_daCloseTime.Second;
        }

        /// <summary>
        /// 自動縮放大小。
        /// </summary>
        public void ZoomExtents()
        {
        }
        #endregion

        #region scichart 縮放

        private void UpdateYAxisVisible()
        {
            // An axis is shown only while at least one series is assigned to it.
            IsShowPrimaryYAxis = m_mapRenderableNameSetByAxisId["PrimaryAxis"].Count > 0;
            IsShowSecondaryYAxis = m_mapRenderableNameSetByAxisId["SecondaryAxis"].Count > 0;
        }

        internal void SetDayInterval()
        {
            // Sets the Day interval with an interval of 1; no series is rebuilt here.
            this.m_iInterval = 1;
            this.m_enumIntervalType = M2UIControl.Enums.IntervalType.Day;
        }

        internal void AddSeriesAnnotation(string strName, IAnnotationViewModel anno)
        {
            // The annotation is tied to the line's view model, so DeleteLine removes it with the
            // line; an unknown name is ignored.
            if (this.m_mapLineStatusByName.TryGetValue(strName, out var viewModel))
            {
                viewModel.Annotations.Add(anno);
                this.Annotations.Add(anno);
            }
        }

        internal void RemoveSeriesAnnotation(string strName, IAnnotationViewModel anno)
        {
            // Removes the annotation from both the line and the pane; an unknown name is ignored.
            if (this.m_mapLineStatusByName.TryGetValue(strName, out var viewModel))
            {
                viewModel.Annotations.Remove(anno);
                this.Annotations.Remove(anno);
            }
        }

        internal List<IAnnotationViewModel> GetSeriesAnnotations(string strName)
        {
            // Returns a copy, so callers can change it without touching the line's own collection.
            if (this.m_mapLineStatusByName.TryGetValue(strName, out var viewModel))
            {
                return viewModel.Annotations.ToList();
            }

            return new List<IAnnotationViewModel>();
        }
        #endregion
    }
}
