/*
 * Holds the state of one chart pane: its renderable series, y axes, indicators and annotations,
 * each kept in an observable collection whose replacement raises change notification through
 * BindableBase. AddIndicator and RemoveIndicator move an indicator's series and annotations into
 * and out of these collections together. A pane that loses its last indicator removes itself from
 * the parent graph view model's pane list. Annotations drawn by the user arrive through
 * AnnotationCreatedCommand, which hooks their selection events so the parent view model can track
 * the selected annotation and the edit panel. Those hooks are released when an annotation leaves
 * the Annotations collection.
 */
using Prism.Mvvm;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.TradeChart;
using SciChart.Core;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using SpreadTechChart.Enums;
using SpreadTechChart.Models;
using SpreadTechChart.Providers;
using SpreadTechChart.Utilities;
using SpreadTechChart.ViewModels.Indicators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace SpreadTechChart.ViewModels.ChartPanes
{
    class ChartPaneViewModelBase : BindableBase, IChildPane
    {
        public ICommand AnnotationCreatedCommand
        {
            get
            {
                // A new command object is built on every read of this property; each one runs the
                // same handler.
                return new ActionCommand<SciChart.Charting.ChartModifiers.AnnotationCreationMVVMArgs>((e) =>
                {
                    var newAnnotation = e.NewAnnotationViewModel;
                    if (newAnnotation is null) return;
                    // Handlers are attached to every created annotation, but
                    // OnAnnotationsCollectionChanged detaches them only when the annotation is
                    // removed from Annotations.
                    newAnnotation.Selected += OnAnnotationSelected;
                    newAnnotation.Unselected += OnAnnotationUnselected;
                    newAnnotation.IsEditable = true;
                    newAnnotation.CanEditText = true;
                    newAnnotation.IsSelected = true;

                    // The parent leaves creation mode only once the annotation is already in this
                    // pane's Annotations: IsCreateAnnotationEnable is turned off and the modifier
                    // command is run again with CreateAnnotation.
                    if (this.Annotations.Contains(newAnnotation))
                    {
                        this.ParentViewModel.IsCreateAnnotationEnable = false;
                        this.ParentViewModel.ModifierModeChangedCommand?.Execute(ModifierType.CreateAnnotation);
                    }
                  
                });
            }
        }

        /// <summary>
        /// Indicator types present on the pane; AddIndicator adds an entry and RemoveIndicator
        /// removes the entry for the removed indicator's type.
        /// </summary>
        public HashSet<IndicatorType> IndicatorTypeSet { get; set; }

        public SpreadTechChartGraphViewModel ParentViewModel { get; set; }

        ISuspendable _scs = null;
        /// <summary>
        /// Plain property without change notification, unlike the other properties here.
        /// </summary>
        public ISuspendable Suspendable
        {
            get => _scs;
            set => _scs = value;
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                this.SetProperty(ref this._title, value);
            }
        }


        double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                this.SetProperty(ref this._height, value);
            }
        }

        double _minHeight;
        public double MinHeight
        {
            get { return _minHeight; }
            set
            {
                this.SetProperty(ref this._minHeight, value);
            }
        }


        bool _isFirstPane;
        public bool IsFirstPane
        {
            get { return _isFirstPane; }
            set
            {
                this.SetProperty(ref this._isFirstPane, value);
            }
        }

        bool _isLastChartPane;
        public bool IsLastChartPane
        {
            get { return _isLastChartPane; }
            set
            {
                this.SetProperty(ref this._isLastChartPane, value);
            }
        }

        ObservableCollection<IRenderableSeriesViewModel> _renderableSeries;
        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels
        {
            get => _renderableSeries;
            set => this.SetProperty(ref this._renderableSeries, value);
        }


        ObservableCollection<IAxisViewModel> _yAxes;
        public ObservableCollection<IAxisViewModel> YAxes
        {
            get => _yAxes;
            set => this.SetProperty(ref this._yAxes, value);
        }

        ObservableCollection<IndicatorViewModelBase> _indicators;
        public ObservableCollection<IndicatorViewModelBase> Indicators
        {
            get => _indicators;
            set => this.SetProperty(ref this._indicators, value);
        }

        ObservableCollection<IAnnotationViewModel> _annotations;
        public ObservableCollection<IAnnotationViewModel> Annotations
        {
            get => _annotations;
            set => this.SetProperty(ref this._annotations, value);
        }


        CategoryDateTimeAxisLabelProvider xAxisLabelProvider;
        public CategoryDateTimeAxisLabelProvider XAxisLabelProvider
        {
            get { return xAxisLabelProvider; }
            set { SetProperty(ref xAxisLabelProvider, value); }
        }


        public ChartPaneViewModelBase(SpreadTechChartGraphViewModel parentViewModel)
        {

            // Panes start 80 units high; MinHeight stays 0 unless it is set.
            this.Height = 80;
            this.ParentViewModel = parentViewModel;
            this.RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
            this.XAxisLabelProvider = new CategoryDateTimeAxisLabelProvider();

            this.IndicatorTypeSet = new HashSet<IndicatorType>();
            this.YAxes = new ObservableCollection<IAxisViewModel>();

            this.Indicators = new ObservableCollection<IndicatorViewModelBase>();
            this.Annotations = new ObservableCollection<IAnnotationViewModel>();
            // Subscribed before any annotation is added, so every later removal reaches the
            // handler that detaches selection events.
            this.Annotations.CollectionChanged += OnAnnotationsCollectionChanged;

           

            var majorGridLineBrush = Application.Current.FindResource("MajorGridLineBrush");

            // Each pane starts with one right-aligned numeric y axis. GrowBy pads the data range
            // by 8% below and 20% above, so data from 100 to 200 (span 100) shows roughly 92 to
            // 220.
            this.YAxes.Add(new NumericAxisViewModel()
            {
                AxisAlignment = AxisAlignment.Right,
                GrowBy = new DoubleRange(0.08,0.2),
                LabelProvider = new YAxisLabelProviderRaw(),
                StyleKey = "YAxisStyle",
            });
        }
        
        public bool AddIndicator(IndicatorViewModelBase indicatorViewModel)
        {
            // These argument checks throw outside the try block, so they reach the caller instead
            // of being logged.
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
                // Titles act as identity: an indicator whose title is already on the pane is
                // refused with false, and nothing is changed.
                if (this.Indicators.Where(i => i.Title == indicatorViewModel.Title).Count() > 0)
                {
                    return false;
                }
                indicatorViewModel.ParentChartPane = this;
                this.IndicatorTypeSet.Add(indicatorViewModel.IndicatorType);

                // Add required studies associated with this indicator
                foreach (var renderableSeriesViewModel in indicatorViewModel.RenderableSeriesViewModels)
                {
                    this.RenderableSeriesViewModels.Add(renderableSeriesViewModel);
                }

                // Add Needed Annotation
                foreach (var annotation in indicatorViewModel.SeriesNameToAnnotationDict.Values)
                {
                    // Adding annotations fires CollectionChanged, but that handler acts only on
                    // OldItems, so nothing is hooked here.
                    this.Annotations.Add(annotation);
                }

                // Add indicator graphic for the panel
                this.Indicators.Add(indicatorViewModel);
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged and reported as false; items added before the failure stay
                // in the collections.
                WriteLog($"{e}", true);
            }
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


            // Membership is checked on the calling thread, while the removal runs on the UI thread
            // through Dispatcher.Invoke, which blocks until the work finishes.
            if (this.Indicators.Contains(indicatorViewModel))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    try
                    {
                        this.IndicatorTypeSet.Remove(indicatorViewModel.IndicatorType);

                        // remove indicator graphic from the panel
                        this.Indicators.Remove(indicatorViewModel);


                        foreach (var renderableSeriesViewModel in indicatorViewModel.RenderableSeriesViewModels)
                        {
                            this.RenderableSeriesViewModels.Remove(renderableSeriesViewModel);
                        }


                        foreach (var annotation in indicatorViewModel.SeriesNameToAnnotationDict.Values)
                        {
                            // Each removal raises CollectionChanged with OldItems, which detaches
                            // the Selected and Unselected handlers.
                            this.Annotations.Remove(annotation);
                        }


                        // A pane left with no indicators removes itself from the parent's pane
                        // list.
                        if (this.Indicators.Count == 0 )
                        {
                            this.ParentViewModel.ChartPaneViewModels.Remove(this);
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLog($"{e}", true);
                    }
                }));

                // True means the indicator was found; an exception during removal is only logged
                // and still yields true.
                return true;
            }

            return false;
        }
        private void OnAnnotationUnselected(object sender, EventArgs e)
        {
            // Unselecting always hides the edit panel, because the comparison is made against the
            // null just assigned.
            ParentViewModel.SelectedAnnotation = null;
            ParentViewModel.IsEditPanelVisible = ParentViewModel.SelectedAnnotation != null;
        }

        private void OnAnnotationSelected(object sender, EventArgs e)
        {
            // A sender that isn't an IAnnotationViewModel yields null, which clears the selection
            // and hides the panel.
            ParentViewModel.SelectedAnnotation = sender as IAnnotationViewModel;
            ParentViewModel.IsEditPanelVisible = ParentViewModel.SelectedAnnotation != null;
        }

        private void OnAnnotationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only removed items are handled. ObservableCollection.Clear raises Reset with no
            // OldItems, so a clear detaches nothing.
            if (args.OldItems != null)
            {
                foreach (IAnnotationViewModel newOldAnnotation in args.OldItems)
                {
                    if (newOldAnnotation != null)
                    {
                        newOldAnnotation.Selected -= OnAnnotationSelected;
                        newOldAnnotation.Unselected -= OnAnnotationUnselected;
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes the class and caller names: a call from AddIndicator with message m logs
        /// "[ChartPaneViewModelBase]AddIndicator() m".
        /// </summary>
        private void WriteLog(string msg = "", bool isException = false, [CallerMemberName] string callerName = "")
        {
            SpreadTechChartModule.WriteLog("[ChartPaneViewModelBase]" + callerName + "() " + msg, isException);
        }
        /// <summary>
        /// Not assigned in this class, so it stays null until it is set from outside.
        /// </summary>
        public ICommand ClosePaneCommand { get; set; }

        public void ZoomExtents()
        {
            
        }
    }
}
