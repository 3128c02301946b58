/*
 * Holds the state and behavior shared by chart indicator view models: renderable series, data
 * series, annotations, series infos, time-keyed source data guarded by LockSourceDataObject,
 * display flags, commands and the data subscription info. Subclasses supply settings, renderables,
 * annotations and setting serialization through the abstract members. When an indicator moves
 * between panes, the ParentChartPane setter calls OnParentChartPaneChanged. That method puts the
 * series on the target pane's default axis or on an axis of their own, keyed by the hash code, and
 * UpdateDefaultAxis then rebuilds the old pane's axes. Points stamped in year 1 are placeholders
 * that loading checks and export skip. Removal detaches from the pane, raises DeleteAction and
 * disposes the instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Managers;
using TechChart.Models;
using TechChart.Providers;
using TechChart.Utilities;
using TechChart.ViewModels.ChartPanes;
using TechChart.Views;
using AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment;

namespace TechChart.ViewModels.Indicators
{
    internal abstract class IndicatorViewModelBase : BindableBase
    {
        /// <summary>
        /// Raised by OnRemoveIndicator just before Dispose, with this instance as argument, whether
        /// or not the parent pane accepted the removal.
        /// </summary>
        public event Action<IndicatorViewModelBase> DeleteAction;
        /// <summary>
        /// Raised only when IsRestoreCompleted actually changes, and carries the new value.
        /// </summary>
        public event Action<bool> RestoreCompletedChanged;
        /// <summary>
        /// Subscribed in the constructor to OnParentChartPaneChanged and invoked by the
        /// ParentChartPane setter with the old and the new pane.
        /// </summary>
        protected event Action<ChartPaneViewModelBase, ChartPaneViewModelBase> ParentChartPaneChangedAction;

        #region Public Member
        public abstract IndicatorType IndicatorType { get; }
        /// <summary>
        /// Public fields rather than properties, so changing them raises no PropertyChanged.
        /// </summary>
        public int MinFakeDataCount = 5000;
        public int DayFakeDataCount = 2000;
        #endregion

        #region Protected Member
        protected abstract void OnEditSetting();
        protected abstract void InitializeSettingManager();
        protected abstract void InitializeRenderable();
        protected abstract void InitializeAnnotation();

        public abstract void UpdateSeriesInfo(int index);
        public abstract void SetDefaultStyle();
        public abstract void SetDefaultParam();

        public abstract string GetSettingString();
        public abstract void SetSettingString(string setting);

        public abstract void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType);

        protected PeriodType PeriodType { get; set; }

        #endregion

        #region Private Member

        private bool _isRestoreCompleted;
        public bool IsRestoreCompleted
        {
            get { return _isRestoreCompleted; }
            set
            {
                // SetProperty returns false for an unchanged value, so repeating the same value
                // raises neither PropertyChanged nor RestoreCompletedChanged.
                if (SetProperty(ref _isRestoreCompleted, value))
                {
                    RestoreCompletedChanged?.Invoke(value);
                }
            }
        }

        private bool _isEditable;
        public bool IsEditable
        {
            get { return _isEditable; }
            set { SetProperty(ref _isEditable, value); }
        }

        private bool _isDeletebale;
        public bool IsDeleteable
        {
            get { return _isDeletebale; }
            set { SetProperty(ref _isDeletebale, value); }
        }

        private bool _isHideable;
        public bool IsHideable
        {
            get { return _isHideable; }
            set { SetProperty(ref _isHideable, value); }
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        private bool _allowMoveUp;
        public bool AllowMoveUp
        {
            get { return _allowMoveUp; }
            set { SetProperty(ref _allowMoveUp, value); }
        }

        private bool _allowMoveDown;
        public bool AllowMoveDown
        {
            get { return _allowMoveDown; }
            set { SetProperty(ref _allowMoveDown, value); }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _subTitle;
        public string SubTitle
        {
            get { return _subTitle; }
            set { SetProperty(ref _subTitle, value); }
        }

        private string _moveUpString;
        public string MoveUpString
        {
            get { return _moveUpString; }
            set { SetProperty(ref _moveUpString, value); }
        }

        private string _moveDownString;
        public string MoveDownString
        {
            get { return _moveDownString; }
            set { SetProperty(ref _moveDownString, value); }
        }

        private ChartPaneViewModelBase _parentChartPane;
        public ChartPaneViewModelBase ParentChartPane
        {
            get { return _parentChartPane; }
            set
            {
                // The old pane is captured before SetProperty overwrites the field, so the handler
                // can still take this indicator's axis off it.
                var tempParentChartPane = _parentChartPane;
                if (SetProperty(ref _parentChartPane, value))
                {
                    // Giving a pane to an indicator that had none does not fire the handler, so
                    // first placement does no axis work here. Clearing to null does fire it, and
                    // the handler then returns at once.
                    if (tempParentChartPane != null)
                    {
                        ParentChartPaneChangedAction?.Invoke(tempParentChartPane, value);
                    }
                }
            }
        }

        public List<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; }
        public ObservableCollection<SeriesInfoModel> SeriesInfos { get; }
        public Dictionary<string, IDataSeries> SeriesNameToDataSeriesDict { get; }
        public Dictionary<string, IAnnotationViewModel> SeriesNameToAnnotationDict { get; }
        public Dictionary<string, SeriesInfoModel> AliasToSeriesInfoDict { get; }
        /// <summary>
        /// Received source points in ascending time order. Counting and clearing in this class go
        /// through LockSourceDataObject.
        /// </summary>
        public SortedDictionary<DateTime, DataModel> SourceDataDict { get; }
        public SubInfoModel SubInfo { get; private set; }
        /// <summary>
        /// The constructor creates an empty manager here, and subclasses replace it in
        /// InitializeSettingManager.
        /// </summary>
        protected IndicatorSettingManager StyleSettingManager { get; set; }
        protected IndicatorSettingManager ParamSettingManager { get; set; }
        protected bool IsReceivedHistoryData { get; set; }
        public bool IsLoading { get; set; }
        public readonly object LockSourceDataObject = new object();
        public string ValueFormat { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand VisibleCommand { get; set; }
        #endregion

        #region Public Function
        /// <summary>
        /// Flags all start as allowed, IsLoading starts true until CheckNeedMoreData clears it, and
        /// ValueFormat defaults to three decimals until SetDigits changes it.
        /// </summary>
        public IndicatorViewModelBase(string title, PeriodType periodType)
        {
            AllowMoveDown = AllowMoveUp = true;
            RenderableSeriesViewModels = new List<IRenderableSeriesViewModel>();
            SeriesInfos = new ObservableCollection<SeriesInfoModel>();
            SeriesNameToDataSeriesDict = new Dictionary<string, IDataSeries>();
            SeriesNameToAnnotationDict = new Dictionary<string, IAnnotationViewModel>();
            AliasToSeriesInfoDict = new Dictionary<string, SeriesInfoModel>();
            SourceDataDict = new SortedDictionary<DateTime, DataModel>();
            StyleSettingManager = new IndicatorSettingManager();
            IsLoading = true;
            IsVisible = true;
            IsDeleteable = true;
            IsEditable = true;
            IsHideable = true;
            ValueFormat = "0.000";
            DeleteCommand = new Puzzle.Predefine.Command.RelayCommand(OnRemoveIndicator);
            VisibleCommand = new Puzzle.Predefine.Command.RelayCommand(OnVisibleChanged);
            EditCommand = new Puzzle.Predefine.Command.RelayCommand(OnEditSetting);
            PeriodType = periodType;
            Title = title;
            ParentChartPaneChangedAction += OnParentChartPaneChanged;
        }
        /// <summary>
        /// Places this indicator's series on the pane it has just moved to, then removes its own
        /// axis from the old pane and rebalances the axes of the indicators left there.
        /// </summary>
        protected virtual void OnParentChartPaneChanged(ChartPaneViewModelBase fromParent, ChartPaneViewModelBase toParent)
        {
            if (toParent == null) return;
            int addIndicatorType;
            IAxisViewModel tempOldIndicatorAxis;

            // An indicator's own Y axis is identified by the string form of its hash code;
            // OnRemoveIndicator and UpdateDefaultAxis find it by the same id.
            var hashString = GetHashCode().ToString();
            // Counts the target's visible Y axes. With exactly one, this indicator gets a visible,
            // titled, left-aligned axis of its own; with more, it gets an axis added by id alone.
            addIndicatorType = toParent.YAxes.Count(i => i.Visibility == Visibility.Visible);

            // A target with no indicator types yet: the series go on the default axis, and every
            // existing axis takes a label provider with this indicator's format and its volume
            // flag.
            if (toParent.IndicatorTypeSet.Count == 0)
            {
                // 加到空worker
                foreach (var series in RenderableSeriesViewModels)
                {
                    series.YAxisId = GlobalDefine.DEFAULT_AXISID;
                }

                foreach (var axis in toParent.YAxes)
                {
                    axis.LabelProvider = new YAxisLabelProviderRaw(ValueFormat, this is VolumnIndicatorViewModel); // YAxis修正
                }
            }
            else if (addIndicatorType == 1)
            {
                //YAxis有吃 且axis不存在
                if (!toParent.YAxes.Any(i => i.Id == hashString))
                {
                    toParent.AddYAxis(hashString, Title, true, AxisAlignment.Left, new YAxisLabelProviderRaw(ValueFormat, this is VolumnIndicatorViewModel));
                    foreach (var series in RenderableSeriesViewModels)
                    {
                        series.YAxisId = hashString;
                    }
                }

            }
            else
            {
                toParent.AddYAxis(hashString);
                foreach (var series in RenderableSeriesViewModels)
                {
                    series.YAxisId = hashString;
                }
            }

            // The old pane may be null; then there is no axis to remove, and UpdateDefaultAxis
            // does nothing either.
            tempOldIndicatorAxis = fromParent != null ? fromParent.YAxes.FirstOrDefault(i => i.Id == hashString) : null;
            //母pane的axis少一個
            if (tempOldIndicatorAxis != null)
            {
                fromParent.YAxes.Remove(tempOldIndicatorAxis);
            }

            UpdateDefaultAxis(fromParent);
        }

        /// <summary>
        /// Rebuilds a pane's Y axes only when it still has indicators and none of its series sit on
        /// the default axis. It keeps the first axis, drops the rest and assigns axes in list
        /// order: indicator 0 gets the default axis and its label format, indicator 1 a visible
        /// titled left axis, and later ones plain axes by id. Example: three remaining indicators
        /// leave the pane with three axes. YAxes must hold at least one entry.
        /// </summary>
        protected void UpdateDefaultAxis(ChartPaneViewModelBase fromParent)
        {
            string axisId;

            if (fromParent != null && fromParent.Indicators.Count > 0)
            {
                if (fromParent.RenderableSeriesViewModels.Count(i => i.YAxisId == GlobalDefine.DEFAULT_AXISID) == 0)
                {
                    var axis = fromParent.YAxes[0];
                    fromParent.YAxes.Clear();
                    fromParent.YAxes.Add(axis);
                    for (var i = 0; i < fromParent.Indicators.Count; i++)
                    {
                        axisId = fromParent.Indicators[i].GetHashCode().ToString();
                        if (i == 0)
                        {
                            foreach (var series in fromParent.Indicators[i].RenderableSeriesViewModels)
                            {
                                series.YAxisId = GlobalDefine.DEFAULT_AXISID;
                                axis.LabelProvider = new YAxisLabelProviderRaw(fromParent.Indicators[i].ValueFormat, fromParent.Indicators[i] is VolumnIndicatorViewModel); // YAxis修正
                            }
                        }
                        else if (i == 1)
                        {
                            fromParent.AddYAxis(axisId, fromParent.Indicators[i].Title, true, AxisAlignment.Left, new YAxisLabelProviderRaw(fromParent.Indicators[i].ValueFormat, fromParent.Indicators[i] is VolumnIndicatorViewModel));
                            foreach (var series in fromParent.Indicators[i].RenderableSeriesViewModels)
                            {
                                series.YAxisId = axisId;
                            }
                        }
                        else
                        {
                            fromParent.AddYAxis(axisId);
                            foreach (var series in fromParent.Indicators[i].RenderableSeriesViewModels)
                            {
                                series.YAxisId = axisId;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsLoading from the point at leftIndex, with negative indices clamped to 0, and the
        /// flag is always false once restore is complete. Otherwise IsLoading is true when that
        /// point is a placeholder (year below 100) or its time is not in SourceDataDict, and false
        /// for a received time. Each series overwrites the flag, so the last series in dictionary
        /// order that reaches the index decides. Shorter series leave the flag as it was, and so
        /// does having no series.
        /// </summary>
        public void CheckNeedMoreData(int leftIndex)
        {
            try
            {
                if (leftIndex < 0) leftIndex = 0;
                foreach (var series in SeriesNameToDataSeriesDict.Values)
                {
                    if (IsRestoreCompleted)
                    {
                        IsLoading = false;
                    }
                    else
                    {
                        if (leftIndex < series.XValues.Count)
                        {
                            var time = (DateTime)series.XValues[leftIndex];
                            IsLoading = !(time.Year >= 100 && SourceDataDict.Keys.Contains(time));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Length of the longest data series, counting every point in it; returns 0 with no series
        /// or on error.
        /// </summary>
        public int GetMaxDataCount()
        {
            try
            {
                var maxCount = 0;
                foreach (var series in SeriesNameToDataSeriesDict.Values)
                {
                    maxCount = Math.Max(maxCount, series.Count);
                }
                return maxCount;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            return 0;//不該跑來
        }

        /// <summary>
        /// Counts SourceDataDict entries under the lock, rather than data series points as
        /// GetMaxDataCount does.
        /// </summary>
        public int GetMaxRealDataCount()
        {
            lock (LockSourceDataObject)
            {
                return SourceDataDict.Count;
            }
        }

        /// <summary>
        /// Daily periods request from 2000 days before now to 3 days ahead. Other periods use the
        /// window GlobalFunction.GetSymbolSubTimes returns for firstSubDays. An existing SubInfo is
        /// passed through Update and not replaced, so an instance shared via ShareSubInfo stays the
        /// same object.
        /// </summary>
        public void SetSubInfo(string symbol, SubDataType subDataType, PeriodType periodType, string param = "", int firstSubDays = 7, int nextSubDays = 1)
        {
            DateTime startTime;
            DateTime endTime;
            DateTime now = GlobalFunction.GetTimeNow();
            if (periodType == PeriodType.OneDay)
            {
                startTime = now.AddDays(-2000);
                endTime = now.AddDays(3);
            }
            else
            {
                var tempTime = GlobalFunction.GetSymbolSubTimes(symbol, now, firstSubDays);
                startTime = tempTime.Item1;
                endTime = tempTime.Item2;
            }

            if (SubInfo == null)
            {
                SubInfo = new SubInfoModel(symbol, subDataType, periodType)
                {
                    StartTime = startTime,
                    EndTime = endTime,
                    Param = param,
                    FirstSubDays = firstSubDays,
                    NextSubDays = nextSubDays
                };
            }
            else
            {
                SubInfo.Update(symbol, subDataType, periodType, startTime, endTime, param, firstSubDays, nextSubDays);
            }
            WriteLog($"Symbol:{symbol}, SubDataType:{subDataType}, PeriodType:{periodType}");
        }

        /// <summary>
        /// Stores the given instance by reference, so several indicators can hold one subscription
        /// object, and later SetSubInfo calls on any of them call Update on it.
        /// </summary>
        public void ShareSubInfo(SubInfoModel subInfo)
        {
            SubInfo = subInfo;
        }

        /// <summary>
        /// Builds fakeDataCount default items stamped one minute apart from midnight on 1 January
        /// of year 1. For example, 3 items get 00:00, 00:01 and 00:02, and even 5000 items stay
        /// within year 1, which is why checks treat years below 100 as placeholders. Returns an
        /// empty list for zero or negative counts and null on error.
        /// </summary>
        protected List<T> CreateFakeDatas<T>(int fakeDataCount) where T : DataModel, new()
        {
            try
            {
                var fakeDatas = new List<T>();
                var fakeTime = new DateTime();
                for (var i = 0; i < fakeDataCount; i++)
                {
                    var fakeData = new T();
                    fakeData.TradingTime = fakeTime.AddMinutes(i);
                    fakeDatas.Add(fakeData);
                }

                return fakeDatas;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
            return null;
        }

        /// <summary>
        /// Bound to VisibleCommand. It copies the current IsVisible to every renderable series and
        /// hides or shows every annotation to match, so IsVisible must already hold the new value
        /// when the command runs.
        /// </summary>
        protected void OnVisibleChanged()
        {
            foreach (var renderable in RenderableSeriesViewModels)
            {
                renderable.IsVisible = IsVisible;
            }
            foreach (var annotation in SeriesNameToAnnotationDict.Values)
            {
                annotation.IsHidden = !IsVisible;
            }
            WriteLog($"IsVisible:{IsVisible}");
        }

        /// <summary>
        /// Drops commands, the parent pane and SubInfo, then empties every collection. Setting
        /// ParentChartPane to null fires the pane change handler, which returns early for a null
        /// target.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                DeleteCommand = null;
                EditCommand = null;
                VisibleCommand = null;
                ParentChartPane = null;
                SubInfo = null;

                RenderableSeriesViewModels.Clear();
                // Dispatcher.Invoke runs the clear on the application's UI thread and blocks until
                // it has finished.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    SeriesInfos.Clear();
                });

                AliasToSeriesInfoDict.Clear();
                lock (LockSourceDataObject)
                {
                    SourceDataDict.Clear();
                }
                // Data series are emptied before the dictionary is cleared, so anything still
                // holding one sees no points.
                foreach (var dataSeries in SeriesNameToDataSeriesDict.Values)
                {
                    dataSeries.Clear();
                }
                SeriesNameToDataSeriesDict.Clear();
                WriteLog();
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        
        /// <summary>
        /// Public entry point to removal; the CSkew and CTail indicators use it to remove their
        /// linked partner.
        /// </summary>
        public void RemoveSelf()
        {
            OnRemoveIndicator();
        }

        /// <summary>
        /// For example, 3 digits give "0.000", and 0 or fewer give "0"; the format is then pushed
        /// to every annotation's label.
        /// </summary>
        public virtual void SetDigits(int digits)
        {
            if (digits <= 0)
            {
                ValueFormat = "0";
            }
            else
            {
                ValueFormat = "0." + new string('0', digits);
            }
            foreach (var annot in SeriesNameToAnnotationDict.Values)
            {
                (annot as MyHorizontalLineAnnotation).LabelTextFormatting = ValueFormat;
            }
        }

        /// <summary>
        /// A null or empty format is ignored and leaves ValueFormat and the annotations unchanged.
        /// </summary>
        public virtual void SetDigits(string stringFormat)
        {
            if (!string.IsNullOrEmpty(stringFormat))
            {
                ValueFormat = stringFormat;
                foreach (var annot in SeriesNameToAnnotationDict.Values)
                {
                    (annot as MyHorizontalLineAnnotation).LabelTextFormatting = stringFormat;
                }
            }
        }

        /// <summary>
        /// Produces one entry per XY series and four entries (open, high, low, close) per OHLC
        /// series, and skips other series types. Points with a year below 100 are placeholders and
        /// are left out of every entry.
        /// </summary>
        public virtual List<ExportInfo> GetExportData()
        {
            var exportInfos = new List<ExportInfo>();
            foreach (var item in SeriesNameToDataSeriesDict)
            {
                var dataSeries = item.Value as XyDataSeries<DateTime, double>;
                if (dataSeries != null)
                {
                    var exportInfo = new ExportInfo { ValueFormat = ValueFormat };
                    var exportTitle = Title;
                    // Drops any parenthesized suffix, e.g. "MA (5)" becomes "MA", then appends the
                    // series key unless it is the default key or equals the trimmed title, e.g.
                    // "MA (fast)".
                    if (exportTitle.Contains("("))
                    {
                        exportTitle = exportTitle.Substring(0, exportTitle.IndexOf('(')).Trim();
                    }
                    if (item.Key != GlobalDefine.STRING_DEFAULT && exportTitle != item.Key)
                    {
                        exportInfo.Title = exportTitle + " (" + item.Key + ")";
                    }
                    else
                    {
                        exportInfo.Title = exportTitle;
                    }


                    for (var i = 0; i < dataSeries.Count; i++)
                    {
                        if (dataSeries.XValues[i].Year >= 100)
                        {
                            exportInfo.Data.Add(new DataModel
                            {
                                TradingTime = dataSeries.XValues[i],
                                Value = dataSeries.YValues[i]
                            });
                        }
                    }
                    exportInfos.Add(exportInfo);
                }
                else
                {
                    var ohlcDataSeries = item.Value as OhlcDataSeries<DateTime, double>;
                    if (ohlcDataSeries != null)
                    {
                        var exportInfoOpen = new ExportInfo { Title = GlobalDefine.STRING_OPEN, ValueFormat = ValueFormat };
                        var exportInfoHigh = new ExportInfo { Title = GlobalDefine.STRING_HIGH, ValueFormat = ValueFormat };
                        var exportInfoLow = new ExportInfo { Title = GlobalDefine.STRING_LOW, ValueFormat = ValueFormat };
                        var exportInfoClose = new ExportInfo { Title = GlobalDefine.STRING_CLOSE, ValueFormat = ValueFormat };

                        for (var i = 0; i < ohlcDataSeries.Count; i++)
                        {
                            if (ohlcDataSeries.XValues[i].Year >= 100)
                            {
                                exportInfoOpen.Data.Add(new DataModel
                                {
                                    TradingTime = ohlcDataSeries.XValues[i],
                                    Value = ohlcDataSeries.OpenValues[i]
                                });

                                exportInfoHigh.Data.Add(new DataModel
                                {
                                    TradingTime = ohlcDataSeries.XValues[i],
                                    Value = ohlcDataSeries.HighValues[i]
                                });

                                exportInfoLow.Data.Add(new DataModel
                                {
                                    TradingTime = ohlcDataSeries.XValues[i],
                                    Value = ohlcDataSeries.LowValues[i]
                                });

                                exportInfoClose.Data.Add(new DataModel
                                {
                                    TradingTime = ohlcDataSeries.XValues[i],
                                    Value = ohlcDataSeries.CloseValues[i]
                                });
                            }
                        }

                        exportInfos.Add(exportInfoOpen);
                        exportInfos.Add(exportInfoHigh);
                        exportInfos.Add(exportInfoLow);
                        exportInfos.Add(exportInfoClose);
                    }
                }
            }
            return exportInfos;
        }

        #endregion

        #region Protected Function 

        /// <summary>
        /// Axis cleanup runs only when the pane accepts the removal; DeleteAction and Dispose
        /// follow in every case.
        /// </summary>
        protected virtual void OnRemoveIndicator()
        {
            if (ParentChartPane != null && ParentChartPane.RemoveIndicator(this))
            {
                var currentIndicatorAxis = ParentChartPane.YAxes.FirstOrDefault(i => i.Id == GetHashCode().ToString());
                if (currentIndicatorAxis != null)
                {
                    ParentChartPane.YAxes.Remove(currentIndicatorAxis);
                }

                // Rebalances the axes of the indicators still on the pane before the reference is
                // cleared. Clearing it then fires the change handler with a null target, which
                // returns early.
                UpdateDefaultAxis(ParentChartPane);
                ParentChartPane = null;
                WriteLog();
            }
            RaiseDeleteAction();
            Dispose();
        }

        protected void RaiseDeleteAction()
        {
            DeleteAction?.Invoke(this);
        }

        /// <summary>
        /// Returns the window without showing it; the param and style buttons appear only for
        /// managers that are not null.
        /// </summary>
        protected IndicatorSettingView OpenSettingWindow(IndicatorSettingManager paramSettingManager, IndicatorSettingManager styleSettingManager)
        {
            var settingWin = new IndicatorSettingView(Title, paramSettingManager, styleSettingManager);
            var vm = settingWin.DataContext as IndicatorSettingViewModel;
            if (vm != null)
            {
                vm.ShowParamSettingButton = paramSettingManager != null;
                vm.ShowStyleSettingButton = styleSettingManager != null;
            }
            return settingWin;
        }

        /// <summary>
        /// Empties all series and source data and puts the flags back into the loading state.
        /// Moving IsRestoreCompleted to false raises RestoreCompletedChanged if it was true.
        /// </summary>
        protected virtual void ResetData()
        {
            foreach (var dataSeries in SeriesNameToDataSeriesDict.Values)
            {
                dataSeries.Clear();
            }
            lock (LockSourceDataObject)
            {
                SourceDataDict.Clear();
            }
            IsReceivedHistoryData = false;
            IsLoading = true;
            IsRestoreCompleted = false;
        }

        /// <summary>
        /// Pairs with SettingStringToDict for a JSON round trip of a flat string-to-string settings
        /// map.
        /// </summary>
        protected string SettingDictToString(Dictionary<string, string> setting)
        {
            return Puzzle.Predefine.Utilities.Utility.SerializableToJson(setting);
        }

        protected Dictionary<string, string> SettingStringToDict(string setting)
        {
            return Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
        }

        /// <summary>
        /// Maps a time onto its period bucket. OneMinute returns the time unchanged and OneDay cuts
        /// it to midnight. Any other nonzero period uses its integer value as a bucket size in
        /// minutes: with 5, 10:07 has remainder 2 and moves ahead 3 minutes to 10:10, while 10:10
        /// stays as it is. Seconds are kept, and a value of 0 returns the input.
        /// </summary>
        protected DateTime GetFormatTimeByPeriod(DateTime dateTime)
        {
            if (PeriodType == PeriodType.OneMinute)
            {
                return dateTime;
            }

            var tempTime = dateTime;
            if (PeriodType == PeriodType.OneDay)
            {
                tempTime = dateTime.Date;
            }
            else if ((int)PeriodType != 0)
            {
                var tempMin = dateTime.Minute % (int)PeriodType;
                if (tempMin != 0)
                {
                    tempTime = dateTime.AddMinutes((int)PeriodType - tempMin);
                }
            }
            return tempTime;
        }

        /// <summary>
        /// Prefixes each message with the log id of the pane's parent view model (blank when there
        /// is no pane), the class, the indicator type and the calling member's name.
        /// </summary>
        protected void WriteLog(string msg = "", bool isError = false, [CallerMemberName] string callerName = "")
        {
            TechChartModule.WriteLog($"[{ParentChartPane?.ParentViewModel?.LogId}][IndicatorViewModelBase][{IndicatorType}Indicator]{callerName}() {msg}", isError);
        }
        #endregion
    }
}
