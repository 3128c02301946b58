/*
 * Base view model for one chart indicator. It holds the indicator's chart series, its data-series
 * and annotation dictionaries, the real source points keyed by time, and the subscription window
 * in SubInfo. Leading placeholder points are dated in year 1, so every check of a year below 100
 * tells them apart from real data: CheckNeedMoreData uses it to set IsLoading, and GetExportData
 * uses it to leave them out. Derived indicators supply settings, rendering and annotations through
 * the abstract members. Removal runs through OnRemoveIndicator, which detaches from the pane,
 * raises OnDelete and then Dispose, in that order.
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
using SpreadTechChart.Enums;
using SpreadTechChart.Managers;
using SpreadTechChart.Models;
using SpreadTechChart.Providers;
using SpreadTechChart.Utilities;
using SpreadTechChart.ViewModels.ChartPanes;
using SpreadTechChart.Views;
using AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// Base for chart indicators. It owns the indicator's series, data dictionaries and
    /// annotations; the pane (ChartPaneViewModelBase.AddIndicator) takes its series onto its axes.
    /// </summary>
    internal abstract class IndicatorViewModelBase : BindableBase
    {
        /// <summary>
        /// Raised by RaiseDeleteAction in OnRemoveIndicator before Dispose, so handlers still see
        /// the indicator's collections before they are cleared.
        /// </summary>
        public event Action<IndicatorViewModelBase> OnDelete;
        /// <summary>
        /// Fires only when IsRestoreCompleted really changes, because it hangs on SetProperty
        /// returning true.
        /// </summary>
        public event Action<bool> RestoreCompletedChanged;

        #region Public Member
        public abstract IndicatorType IndicatorType { get; }
        /// <summary>
        /// Feeds FakeDataCount for every period except OneDay.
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


        /// <summary>
        /// Set once by the constructor; FakeDataCount and GetFormatTimeByPeriod read it. It is
        /// separate from SubInfo.PeriodType.
        /// </summary>
        protected PeriodType PeriodType { get; set; }

        #endregion

        #region Private Member

        private bool _isRestoreCompleted;
        public bool IsRestoreCompleted
        {
            get { return _isRestoreCompleted; }
            set
            {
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
            set { SetProperty(ref _parentChartPane, value); }
        }

        /// <summary>
        /// Filled by derived classes; OnVisibleChanged and Dispose walk it.
        /// </summary>
        public List<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; }
        public ObservableCollection<SeriesInfoModel> SeriesInfos { get; }
        /// <summary>
        /// Keyed by series name. CheckNeedMoreData, GetMaxDataCount, ResetData, Dispose and
        /// GetExportData all iterate its values.
        /// </summary>
        public Dictionary<string, IDataSeries> SeriesNameToDataSeriesDict { get; }
        public Dictionary<string, IAnnotationViewModel> SeriesNameToAnnotationDict { get; }
        public Dictionary<string, SeriesInfoModel> AliasToSeriesInfoDict { get; }
        /// <summary>
        /// Real points only, kept in time order; guard every access with LockSourceDataObject.
        /// </summary>
        public SortedDictionary<DateTime, DataModel> SourceDataDict { get; }
        public SubInfoModel SubInfo { get; private set; }
        protected IndicatorSettingManager StyleSettingManager { get; set; }
        protected IndicatorSettingManager ParamSettingManager { get; set; }
        protected bool IsReceivedHistoryData { get; set; }
        public bool IsLoading { get; set; }
        /// <summary>
        /// Guards SourceDataDict; GetMaxRealDataCount, ResetData and Dispose take it before
        /// touching the dictionary.
        /// </summary>
        public readonly object LockSourceDataObject = new object();
        /// <summary>The lock of SourceDataDict under the name the indicators of this part use.</summary>
        protected object SourceDictLockObject => LockSourceDataObject;
        /// <summary>Placeholder points before the data: MinFakeDataCount, none on the one-day period.</summary>
        public int FakeDataCount => PeriodType == PeriodType.OneDay ? 0 : MinFakeDataCount;
        public string ValueFormat { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand VisibleCommand { get; set; }
        #endregion

        #region Public Function
        /// <summary>
        /// Only StyleSettingManager is created here; ParamSettingManager stays null until a derived
        /// class sets it. IsLoading starts true, so the chart counts as loading until
        /// CheckNeedMoreData says otherwise.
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
        }
        public void CheckNeedMoreData(int leftIndex)
        {
            try
            {
                // A negative left edge is clamped to the first point.
                if (leftIndex < 0) leftIndex = 0;
                foreach (var series in SeriesNameToDataSeriesDict.Values)
                {
                    // Once restore is complete, loading is switched off whatever the visible
                    // range.
                    if (IsRestoreCompleted)
                    {
                        IsLoading = false;
                    }
                    else
                    {
                        // If leftIndex is past the end of a series, IsLoading keeps its previous
                        // value. Each series overwrites IsLoading, so the last series in
                        // dictionary order decides the result.
                        if (leftIndex < series.XValues.Count)
                        {
                            var time = (DateTime)series.XValues[leftIndex];
                            // Loading stays true while the left edge sits on a placeholder point
                            // (year 1, from CreateFakeDatas) or on a time not yet in
                            // SourceDataDict. Example: with 5000 placeholders and leftIndex 10,
                            // the time has year 1, so IsLoading is true.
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
        /// Returns the largest point count over all series, placeholders included. With no series
        /// it returns 0.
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

        public int GetMaxRealDataCount()
        {
            // Counts real points only, unlike GetMaxDataCount, and reads the count under the
            // source lock.
            lock (LockSourceDataObject)
            {
                return SourceDataDict.Count;
            }
        }

        /// <summary>
        /// Daily charts request from 2000 days before now to 3 days after; other periods request
        /// the latest trading day of the symbol (holidays skipped), midnight to 23:00, and page back
        /// from there. An existing SubInfo is updated in place, so indicators sharing it through
        /// ShareSubInfo see the new window.
        /// </summary>
        public void SetSubInfo(string symbol, SubDataType subDataType, PeriodType periodType)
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
                startTime = now.Date;
                // Steps back one calendar day at a time while the quote service reports the day,
                // as yyyyMMdd, as a holiday for the symbol. A weekend before a holiday Monday
                // therefore walks back to the previous trading day.
                while (SpreadTechChartModule.QuoteService.IsHoliday(startTime.ToString("yyyyMMdd"), symbol))
                {
                    startTime = startTime.AddDays(-1);
                }
                // The window covers midnight to 23:00 of the chosen trading day.
                endTime = startTime.AddHours(23);
            }

            // Updating in place rather than replacing keeps indicators that got this instance
            // through ShareSubInfo in step.
            if (SubInfo == null)
            {
                SubInfo = new SubInfoModel(symbol, subDataType, periodType);
            }
            else
            {
                SubInfo.Symbol = symbol;
                SubInfo.SubDataType = subDataType;
                SubInfo.PeriodType = periodType;
            }
            SubInfo.StartTime = startTime;
            SubInfo.EndTime = endTime;
            WriteLog($"Symbol:{symbol}, SubDataType:{subDataType}, PeriodType:{periodType}");
        }

        public void ShareSubInfo(SubInfoModel subInfo)
        {
            // Stores the same instance, not a copy, so a later SetSubInfo on either indicator
            // changes both.
            SubInfo = subInfo;
        }

        /// <summary>
        /// Placeholder times start at the default DateTime (midnight of 1 January, year 1) and step
        /// one minute apart. Example: a count of 3 gives 00:00, 00:01 and 00:02 of year 1; 5000
        /// points span about 3.5 days, still in year 1. Returns null if building the list throws.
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
        /// Pushes the current IsVisible onto every series and annotation. It does not flip
        /// IsVisible itself, so the property must already hold the wanted value when VisibleCommand
        /// runs.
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

        public virtual void Dispose()
        {
            try
            {
                // Dropping the commands and the pane reference lets bound UI and the pane release
                // this indicator.
                DeleteCommand = null;
                EditCommand = null;
                VisibleCommand = null;
                ParentChartPane = null;
                SubInfo = null;

                RenderableSeriesViewModels.Clear();
                // SeriesInfos is cleared on the UI dispatcher, and Invoke blocks until that is
                // done, because the collection may be bound to the view.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    SeriesInfos.Clear();
                });

                AliasToSeriesInfoDict.Clear();
                lock (LockSourceDataObject)
                {
                    SourceDataDict.Clear();
                }
                // Each data series is emptied before the dictionary is cleared, so a chart still
                // holding a series sees it empty.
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
        
        public void RemoveSelf()
        {
            OnRemoveIndicator();
        }

        /// <summary>
        /// Builds a fixed-decimal format: digits 3 gives "0.000", and zero or less gives "0". The
        /// same format is pushed to every annotation's label as a MyHorizontalLineAnnotation.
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
        /// A null or empty format leaves both ValueFormat and the labels as they were.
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
        /// Each XY series gives one export entry. Each OHLC series gives four entries, titled open,
        /// high, low and close. Series of any other type are skipped. Placeholder points, those
        /// with a year below 100, are left out.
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
                    // Everything from the first '(' on is cut from the title, so parameter text is
                    // dropped: "MA (5)" becomes "MA".
                    if (exportTitle.Contains("("))
                    {
                        exportTitle = exportTitle.Substring(0, exportTitle.IndexOf('(')).Trim();
                    }
                    // The series key is appended only when it is not the default name and differs
                    // from the trimmed title. Example: title "MA (5)" with key "MA10" gives "MA
                    // (MA10)".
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
        /// The pane takes the indicator's series off before the pane is cleared. OnDelete and
        /// Dispose always run, even with no pane or when the pane refuses removal.
        /// </summary>
        protected virtual void OnRemoveIndicator()
        {
            // The pane reference is cleared only when the pane confirms the removal.
            if (ParentChartPane != null && ParentChartPane.RemoveIndicator(this))
            {
                ParentChartPane = null;
                WriteLog();
            }
            RaiseDeleteAction();
            Dispose();
        }

        protected void RaiseDeleteAction()
        {
            OnDelete?.Invoke(this);
        }

        /// <summary>
        /// Builds the settings view for the caller. A tab button shows only when its flag is set
        /// and its manager exists. Setting ShowParamSettingButton false also switches the dialog to
        /// the style tab and its reset command.
        /// </summary>
        protected IndicatorSettingView OpenSettingWindow(bool isDisplayParamString, bool isDisplayStyle, IndicatorSettingManager paramSettingManager, IndicatorSettingManager styleSettingManager)
        {
            var settingWin = new IndicatorSettingView(Title, paramSettingManager, styleSettingManager);
            var vm = settingWin.DataContext as IndicatorSettingViewModel;
            if (vm != null)
            {
                vm.ShowParamSettingButton = isDisplayParamString && paramSettingManager != null;
                vm.ShowStyleSettingButton = isDisplayStyle && styleSettingManager != null;
            }
            return settingWin;
        }

        /// <summary>
        /// Empties every series and the source points, then returns to the not-yet-loaded state.
        /// Setting IsRestoreCompleted to false raises RestoreCompletedChanged if it was true
        /// before.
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
        /// Stores settings as JSON; SettingStringToDict reads the same form back.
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
        /// Aligns a time to the bar that contains it. One-minute times pass through unchanged, and
        /// one-day times drop to midnight. For other periods, (int)PeriodType is used as a minute
        /// count and the minute is rounded up to the next multiple. Example: for a value of 5,
        /// 10:07 gives 7 % 5 = 2, plus 3 minutes, so 10:10. Seconds are kept, and a value of 0
        /// leaves the time unchanged.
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

        protected void WriteLog(string msg = "", bool isError = false, [CallerMemberName] string callerName = "", bool _isSpeedUp = false)
        {
            // A speed-up call is skipped, so a hot path can leave its message out of the log.
            if (_isSpeedUp)
                return;
            // Each line is tagged with the base class name, the indicator type and the calling
            // member, so the source of an entry can be found.
            SpreadTechChartModule.WriteLog($"[IndicatorViewModelBase][{IndicatorType}Indicator]{callerName}() {msg}", isError);
        }
        #endregion
    }
}
