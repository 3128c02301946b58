/*
 * Keeps the pane's bound collections in step with its indicators and with the parent
 * TechChartGraphViewModel. AddIndicator copies an indicator's series and annotations into the
 * pane's own collections, and RemoveIndicator takes them out again on the UI thread, dropping the
 * whole pane from the parent once no indicator is left. Annotation selection events are forwarded
 * to the parent's SelectedAnnotation and edit panel. The handlers are attached when an annotation
 * is created and detached when it leaves Annotations. Any later change to YAxes makes the parent
 * recompute its series info margin, and GetSettingString turns the axes and indicators into nested
 * JSON strings.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.TradeChart;
using TechChart.Enums;
using TechChart.Providers;
using TechChart.ViewModels.Indicators;
using SciChart.Data.Model;


using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TechChart.Utilities;
using SciChart.Core.Framework;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Utilities;
using System.Windows.Threading;
using SciChart.Charting.ChartModifiers;


namespace TechChart.ViewModels.ChartPanes
{
    /// <summary>
    /// Holds one pane's series, y-axes, indicators and annotations. Its layout can be saved as a
    /// JSON string through GetSettingString.
    /// </summary>
    internal class ChartPaneViewModelBase : BindableBase, IChildPane
    {
        /// <summary>
        /// Backing field for Suspendable. It is read and written directly, with no change
        /// notification.
        /// </summary>
        private ISuspendable _scs;
        private string _title;
        private double _height;
        private double _minHeight;
        private bool _isFirstPane;
        private bool _isLastChartPane;
        private ObservableCollection<IRenderableSeriesViewModel> _renderableSeries;
        private ObservableCollection<IAxisViewModel> _yAxes;
        private ObservableCollection<IndicatorViewModelBase> _indicators;
        private ObservableCollection<IAnnotationViewModel> _annotations;
        /// <summary>
        /// Chosen once in the constructor from the parent's PeriodType.
        /// </summary>
        private CategoryDateTimeAxisLabelProvider xAxisLabelProvider;


        /// <summary>
        /// The shape of one y-axis in the saved settings. GetYAxesSettingString fills one of these
        /// for each axis in YAxes.
        /// </summary>
        public class YAxisSetting
        {
            public string Id { get; set; }

            public string Title { get; set; }

            /// <summary>
            /// Taken from a YAxisLabelProviderRaw. It is null when the axis uses any other label
            /// provider.
            /// </summary>
            public string Format { get; set; }

            /// <summary>
            /// False whenever the axis's label provider is not a YAxisLabelProviderRaw.
            /// </summary>
            public bool IsKMB { get; set; }

            /// <summary>
            /// True only for Visibility.Visible, so both Collapsed and Hidden are saved as false.
            /// </summary>
            public bool Visible { get; set; }

            public AxisAlignment AxisAlignment { get; set; }
        }

        /// <summary>
        /// The shape of one indicator in the saved settings. GetIndicatorsSettingString builds one
        /// for each entry in Indicators.
        /// </summary>
        public class IndicatorSetting
        {
            public IndicatorType IndicatorType { get; set; }

            /// <summary>
            /// Read from the indicator's first renderable series only.
            /// </summary>
            public string YAxisId { get; set; }

            /// <summary>
            /// Holds the indicator's own GetSettingString output, so it ends up as a JSON string
            /// nested inside the outer JSON.
            /// </summary>
            public string Style { get; set; }
        }

        #region  Properties
        public ICommand AnnotationCreatedCommand
        {
            get
            {
                // Every read of this property builds a new command instance.
                return new ActionCommand<AnnotationCreationMVVMArgs>(e =>
                {
                    var annotationViewModel = e.NewAnnotationViewModel;
                    if (annotationViewModel == null)
                        return;

                    // These handlers are detached in OnAnnotationsCollectionChanged when the
                    // annotation leaves Annotations.
                    annotationViewModel.Selected += OnAnnotationSelected;
                    annotationViewModel.Unselected += OnAnnotationUnselected;

                    annotationViewModel.IsEditable = true;
                    annotationViewModel.CanEditText = true;
                    annotationViewModel.IsSelected = true;

                    // Create-annotation mode is switched off only when the new annotation already
                    // belongs to this pane.
                    if (Annotations.Contains(annotationViewModel))
                    {
                        ParentViewModel.IsCreateAnnotationEnable = false;
                        // The null-conditional call means that when the parent has no such
                        // command, only the IsCreateAnnotationEnable flag changes.
                        ParentViewModel.ModifierModeChangedCommand?.Execute(ModifierType.CreateAnnotation);
                    }
                });
            }
        }
        /// <summary>
        /// AddIndicator adds a type here, and RemoveIndicator removes it. Because this is a set,
        /// each type appears at most once, however many indicators of that type the pane holds.
        /// </summary>
        public HashSet<IndicatorType> IndicatorTypeSet { get; set; }
        /// <summary>
        /// The constructor reads PeriodType from it, so the parent passed in must not be null.
        /// Later, axis changes, selection events and the last indicator's removal all reach back
        /// through it.
        /// </summary>
        public TechChartGraphViewModel ParentViewModel { get; set; }
        public ICommand ClosePaneCommand { get; set; }

        /// <summary>
        /// Unlike the other properties, setting this does not raise PropertyChanged.
        /// </summary>
        public ISuspendable Suspendable
        {
            get { return _scs; }
            set { _scs = value; }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); }
        }

        public double MinHeight
        {
            get { return _minHeight; }
            set { SetProperty(ref _minHeight, value); }
        }

        public bool IsFirstPane
        {
            get { return _isFirstPane; }
            set { SetProperty(ref _isFirstPane, value); }
        }

        public bool IsLastChartPane
        {
            get { return _isLastChartPane; }
            set { SetProperty(ref _isLastChartPane, value); }
        }

        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels
        {
            get { return _renderableSeries; }
            set { SetProperty(ref _renderableSeries, value); }
        }

        public ObservableCollection<IAxisViewModel> YAxes
        {
            get { return _yAxes; }
            set { SetProperty(ref _yAxes, value); }
        }

        public ObservableCollection<IndicatorViewModelBase> Indicators
        {
            get { return _indicators; }
            set { SetProperty(ref _indicators, value); }
        }
        public ObservableCollection<IAnnotationViewModel> Annotations
        {
            get { return _annotations; }
            set { SetProperty(ref _annotations, value); }
        }

        public CategoryDateTimeAxisLabelProvider XAxisLabelProvider
        {
            get { return xAxisLabelProvider; }
            set { SetProperty(ref xAxisLabelProvider, value); }
        }

        #endregion
        #region Constructor
        public ChartPaneViewModelBase(TechChartGraphViewModel parentViewModel, int digits, bool createDefaultYAxis)
        {
            // Only Height gets a starting value. MinHeight stays at 0 until a caller sets it.
            Height = 120;
            ParentViewModel = parentViewModel;

            // All four collections are created here, before anything else can call into the pane.
            // The methods below assume they are never null.
            RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();

            // Daily bars show the full date on the x axis. Other periods use the provider's
            // default format.
            if (parentViewModel.PeriodType == PeriodType.OneDay)
            {
                XAxisLabelProvider = new CategoryDateTimeAxisLabelProvider("yyyy/MM/dd");
            }
            else
            {
                XAxisLabelProvider = new CategoryDateTimeAxisLabelProvider();
            }

            IndicatorTypeSet = new HashSet<IndicatorType>();

            // YAxes gets its CollectionChanged handler only at the end of the constructor.
            YAxes = new ObservableCollection<IAxisViewModel>();
            Indicators = new ObservableCollection<IndicatorViewModelBase>();
            Annotations = new ObservableCollection<IAnnotationViewModel>();
            // Subscribed before any annotation is added, so every removal can unhook the selection
            // handlers.
            Annotations.CollectionChanged += OnAnnotationsCollectionChanged;

            if (createDefaultYAxis == true)
            {
                // GrowBy pads the range by 8% below and 20% above. For data from 100 to 200, the
                // axis shows 92 to 220.
                YAxes.Add(new NumericAxisViewModel
                {
                    FontSize = 12,
                    AxisAlignment = AxisAlignment.Right,
                    AutoTicks = true,
                    AutoRange = AutoRange.Always,
                    DrawMajorBands = false,
                    DrawMinorGridLines = false,
                    DrawMajorTicks = false,
                    DrawMinorTicks = false,
                    GrowBy = new DoubleRange(0.08, 0.2),
                    LabelProvider = new YAxisLabelProviderRaw(digits),
                });
            }
            // Subscribed after the default axis is added, so construction does not call
            // UpdateSeriesInfoMargin.
            YAxes.CollectionChanged += YAxes_CollectionChanged;
        }

        /// <summary>
        /// Called for every add, remove or replace in YAxes after construction, including each
        /// AddYAxis call.
        /// </summary>
        private void YAxes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ParentViewModel.UpdateSeriesInfoMargin();
        }
        #endregion

        /// <summary>
        /// Replaces the label provider on every axis, including custom providers passed to
        /// AddYAxis.
        /// </summary>
        public void SetDigits(int digits)
        {
            // Only each axis's LabelProvider changes here, not the YAxes collection, so
            // YAxes_CollectionChanged does not fire.
            foreach (var axis in YAxes)
            {
                axis.LabelProvider = new YAxisLabelProviderRaw(digits);
            }
        }

        /// <summary>
        /// By default the new axis is collapsed on the right, yet series can still bind to it by
        /// id. Ids are not checked for duplicates before the axis is added.
        /// </summary>
        public IAxisViewModel AddYAxis(string id, string title = "", bool visible = false, AxisAlignment axisAlignment = AxisAlignment.Right, ILabelProvider labelProvider = null)
        {
            var yAxis = new NumericAxisViewModel
            {
                AxisAlignment = axisAlignment,
                Id = id,
                FontSize = 12,
                AutoTicks = true,
                AutoRange = AutoRange.Always,
                AxisTitle = title,
                DrawMajorBands = false,
                DrawMinorGridLines = false,
                DrawMajorTicks = false,
                DrawMinorTicks = false,
                GrowBy = new DoubleRange(0.08, 0.2)
            };

            // The volume axis adds nothing below and three times the data range above. This keeps
            // volume bars in the lower quarter of the pane.
            if (id == GlobalDefine.VOL_AXISID)
            {
                yAxis.GrowBy = new DoubleRange(0, 3);
            }

            yAxis.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            // With no provider passed in, the axis keeps NumericAxisViewModel's default provider.
            // GetYAxesSettingString then saves a null Format and an IsKMB of false for it.
            if (labelProvider != null)
            {
                yAxis.LabelProvider = labelProvider;
            }
            // Adding the axis raises YAxes_CollectionChanged, which makes the parent update its
            // series info margin.
            YAxes.Add(yAxis);
            return yAxis;
        }

        /// <summary>
        /// Returns null when no axis has this id.
        /// </summary>
        public IAxisViewModel GetYAxis(string id)
        {
            try
            {
                // FirstOrDefault returns the first match, so if two axes share an id, the later
                // one is never returned.
                return YAxes.FirstOrDefault(i => i.Id == id);
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
            return null;
        }

        /// <summary>
        /// Returns false when an indicator with the same Title is already present.
        /// </summary>
        public bool AddIndicator(IndicatorViewModelBase indicatorViewModel)
        {
            if (indicatorViewModel == null)
            {
                throw new ArgumentNullException();
            }

            if (indicatorViewModel.RenderableSeriesViewModels == null)
            {
                throw new Exception("RenderableSeriesViewModel of IndicatorViewModelBase must not be null");
            }

            try
            {
                // Indicators are told apart only by Title. Two indicators of the same
                // IndicatorType can both be added if their titles differ.
                if (Indicators.Count(i => i.Title == indicatorViewModel.Title) > 0)
                {
                    return false;
                }

                // The pane is assigned before the series and annotations join the pane's
                // collections.
                indicatorViewModel.ParentChartPane = this;

                IndicatorTypeSet.Add(indicatorViewModel.IndicatorType);

                foreach (var item in indicatorViewModel.RenderableSeriesViewModels)
                {
                    // Series are added to the pane in the indicator's own order. RemoveIndicator
                    // later removes those same instances.
                    RenderableSeriesViewModels.Add(item);
                }

                foreach (var item in indicatorViewModel.SeriesNameToAnnotationDict.Values)
                {
                    // These annotations come from the indicator itself and did not pass through
                    // AnnotationCreatedCommand. Removing them still unhooks the selection
                    // handlers, which does nothing for handlers that were never attached.
                    Annotations.Add(item);
                }

                // The indicator is added last, so anything watching Indicators finds its series
                // and annotations already present.
                Indicators.Add(indicatorViewModel);
                return true;
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
            // Reached only when adding fails partway through. Anything added to the collections
            // before the failure stays there.
            return false;
        }

        public bool RemoveIndicator(IndicatorViewModelBase indicatorViewModel)
        {
            if (indicatorViewModel == null)
            {
                throw new ArgumentNullException();
            }

            if (indicatorViewModel.RenderableSeriesViewModels == null)
            {
                throw new Exception("RenderableSeriesViewModel of IndicatorViewModelBase must not be null");
            }
            // Dispatcher.Invoke runs synchronously on the UI thread. The method returns true even
            // when a step inside fails and is only logged.
            if (Indicators.Contains(indicatorViewModel))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Indicators is updated first, so the count check below sees this
                        // indicator already gone.
                        IndicatorTypeSet.Remove(indicatorViewModel.IndicatorType);
                        Indicators.Remove(indicatorViewModel);
                        foreach (var item in indicatorViewModel.RenderableSeriesViewModels)
                        {
                            RenderableSeriesViewModels.Remove(item);
                        }

                        foreach (var item in indicatorViewModel.SeriesNameToAnnotationDict.Values)
                        {
                            Annotations.Remove(item);
                        }

                        // Removing the last indicator also removes this pane from the parent.
                        if (Indicators.Count == 0)
                        {
                            // The pane's collections keep their remaining contents, but the pane
                            // no longer appears among the parent's panes.
                            ParentViewModel.ChartPaneViewModels.Remove(this);
                        }
                    }
                    catch (Exception ex) { WriteLog($"{ex}", true); }
                }));
                return true;
            }
            return false;
        }

        private void OnAnnotationUnselected(object sender, EventArgs e)
        {
            // Any unselect clears the parent's selection, even if another annotation was selected
            // after this one.
            ParentViewModel.SelectedAnnotation = null;
            // IsEditPanelVisible follows SelectedAnnotation, so the edit panel hides here.
            ParentViewModel.IsEditPanelVisible = ParentViewModel.SelectedAnnotation != null;
        }

        private void OnAnnotationSelected(object sender, EventArgs e)
        {
            // If the sender is not an IAnnotationViewModel, the selection becomes null and the
            // edit panel hides.
            ParentViewModel.SelectedAnnotation = sender as IAnnotationViewModel;
            ParentViewModel.IsEditPanelVisible = ParentViewModel.SelectedAnnotation != null;
        }

        /// <summary>
        /// Only removals are handled here. Handlers are attached in AnnotationCreatedCommand.
        /// </summary>
        private void OnAnnotationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // OldItems is null for plain adds. Clear() raises a Reset event with no OldItems, so
            // annotations removed that way keep their handlers.
            if (args.OldItems != null)
            {
                foreach (IAnnotationViewModel item in args.OldItems)
                {
                    if (item != null)
                    {
                        item.Selected -= OnAnnotationSelected;
                        item.Unselected -= OnAnnotationUnselected;
                    }
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills callerName with the name of the calling method, so each log line
        /// names where it came from.
        /// </summary>
        void WriteLog(string msg = "", bool isException = false, [CallerMemberName] string callerName = "")
        {
            // ParentViewModel may be null, in which case the prefix carries an empty id.
            TechChartModule.WriteLog($"[{ParentViewModel?.LogId}][ChartPaneViewModelBase]{callerName}() {msg}", isException);
        }

        public void ZoomExtents()
        {
        }

        public string GetSettingString()
        {
            // Both parts are already JSON strings. Either part is "" if its serialisation failed.
            return new Dictionary<string, string> { ["YAxes"] = GetYAxesSettingString(), ["Indicators"] = GetIndicatorsSettingString() }.SerializableToJson();
        }

        string GetYAxesSettingString()
        {
            try
            {
                // Typed as object entries so that SerializableToJson writes the YAxisSetting
                // fields.
                List<object> YAxesInfo = new List<object>();
                foreach (var item in YAxes)
                {
                    // Reads each axis as it is at the moment of the call. Axes added by AddYAxis
                    // and the default axis are saved the same way.
                    YAxesInfo.Add(new YAxisSetting
                    {
                        Id = item.Id,
                        Title = item.AxisTitle,
                        Format = (item.LabelProvider as YAxisLabelProviderRaw)?.Format,
                        IsKMB = (item.LabelProvider as YAxisLabelProviderRaw)?.IsKMB ?? false,
                        Visible = (item.Visibility == Visibility.Visible),
                        AxisAlignment = item.AxisAlignment,
                    });
                }

                // If the serialisation throws, the exception is logged and the method returns ""
                // in place of the axis list.
                return YAxesInfo.SerializableToJson();
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
            return "";
        }

        string GetIndicatorsSettingString()
        {
            try
            {
                List<object> indicatorsInfo = new List<object>();
                // Indicators are saved in the order they were added to the pane.
                foreach (var item in Indicators)
                {
                    // An indicator with an empty RenderableSeriesViewModels list makes the [0]
                    // lookup throw. The catch then logs it and returns "" for the whole list.
                    indicatorsInfo.Add(new IndicatorSetting
                    {
                        IndicatorType = item.IndicatorType,
                        YAxisId = item.RenderableSeriesViewModels[0].YAxisId,
                        Style = item.GetSettingString()
                    });
                }

                return indicatorsInfo.SerializableToJson();
            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
            return "";
        }
    }
}
