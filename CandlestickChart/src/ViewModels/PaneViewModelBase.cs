/*
 * Holds the state of one chart pane: its series and annotations, axis setup, size and position
 * flags, and the annotation drawing modes. Series selection changes are reported upward through
 * the UpdateSeriesState callback, and annotation selection updates IsEditPanelVisible.
 * SetAnnotationTypeExecute switches from zoom/pan to drawing, and AnnotationCreatedCommand
 * switches back after one annotation is drawn. The surface is attached once, after which render
 * errors are logged with the parent's HASH and this pane's index.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Collections.Concurrent;
using CandlestickChart.Models;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.ChartModifiers;

namespace CandlestickChart.ViewModels
{
  public class PaneViewModelBase : SettingInfo, SciChart.Charting.Visuals.TradeChart.IChildPane
  {
    /// <summary>
    /// Zoom and pan start enabled and are off only while an annotation type is armed.
    /// </summary>
    bool _IsZoomPanModifierEnable = true;
    private string _title;
    private ObservableCollection<PointDataInfo> _PointDataInfo;
    private Type _AnnotationType;
    private Type _BaseAnnotationType;
    private SciChartSurface _SciChartSurface;
    private ObservableCollection<IAxisViewModel> _YAxes;
    private bool _IsAnnotationCreationEnable;
    private bool _IsBaseAnnotationCreationEnable;
    private MultiPaneViewModel _ParentMultiPane;
    private ObservableCollection<IRenderableSeriesViewModel> _SeriesForShowing;
    private LabelProviderBase _XAxisLabelProvider;
    private bool _IsFirstChartPane;
    private bool _IsLastChartPane;
    private int _PaneIndex;
    private int _PaneHeight;
    private IRange _XAxisVisibleRange;

    public PaneViewModelBase(MultiPaneViewModel parentMultiPane)
    {
      _ParentMultiPane = parentMultiPane;
      _SeriesForShowing = new ObservableCollection<IRenderableSeriesViewModel>();
      // Subscribing in the constructor connects series added later to selection tracking.
      _SeriesForShowing.CollectionChanged += _SeriesForShowing_CollectionChanged;

      _annotations = new ObservableCollection<IAnnotationViewModel>();
      // On removal, this unhooks the Selected and Unselected handlers that
      // AnnotationCreatedCommand attached.
      _annotations.CollectionChanged += OnAnnotationsCollectionChanged;
    }

    public string Title
    {
      get { return _title; }
      // Title raises no change notification.
      set { if (_title != value) { _title = value; } }
    }

    public ObservableCollection<PointDataInfo> PointDataInfos
    {
      get
      {
        return _PointDataInfo;
      }
      set
      {
        if (value != _PointDataInfo)
        {
          _PointDataInfo = value;
          RaisePropertyChanged("PointDataInfos");
        }
      }
    }

    /// <summary>
    /// Set by the owner and called with each series whose selection changes. If left null,
    /// selection changes are ignored.
    /// </summary>
    public System.Action<IRenderableSeriesViewModel> UpdateSeriesState;

    public Type AnnotationType
    {
      get => _AnnotationType;
      set
      {
        if (_AnnotationType != value)
        {
          _AnnotationType = value;
          RaisePropertyChanged("AnnotationType");
        }
      }
    }

    public Type BaseAnnotationType
    {
      get => _BaseAnnotationType;
      set
      {
        if (_BaseAnnotationType != value)
        {
          _BaseAnnotationType = value;
          RaisePropertyChanged("BaseAnnotationType");
        }
      }
    }

    public SciChartSurface SciChartSurface
    {
      get { return _SciChartSurface; }
      set
      {
        // Only the first non-null surface is kept, and later or null assignments are ignored, so
        // the render exception handler is attached once.
        if (value != null)
          if (_SciChartSurface == null)
          {
            _SciChartSurface = value;
            _SciChartSurface.OnRenderException += SciChartSurface_OnRenderException;
            WriteLog($"Surface Type: [{ _SciChartSurface.RenderSurface.GetType().Name }]");
          }
      }
    }

    private void SciChartSurface_OnRenderException(object sender, SciChartExceptionEventArgs e)
    {
      // Render failures are logged with the exception flag set, which adds the Exception tag.
      WriteLog($"{e.Exception}", true);
    }

    public ObservableCollection<IAxisViewModel> YAxes
    {
      get { return _YAxes; }
      set { _YAxes = value; }
    }

    public bool IsAnnotationCreationEnable
    {
      get { return _IsAnnotationCreationEnable; }
      set
      {
        if (_IsAnnotationCreationEnable != value)
        {
          _IsAnnotationCreationEnable = value;
          RaisePropertyChanged("IsAnnotationCreationEnable");
        }
      }
    }

    public bool IsBaseAnnotationCreationEnable
    {
      get { return _IsBaseAnnotationCreationEnable; }
      set
      {
        if (_IsBaseAnnotationCreationEnable != value)
        {
          _IsBaseAnnotationCreationEnable = value;
          RaisePropertyChanged("IsBaseAnnotationCreationEnable");
        }
      }
    }

    /// <summary>
    /// Notifies on every set, unlike the other mode flags.
    /// </summary>
    public bool IsZoomPanModifierEnable
    {
      get => _IsZoomPanModifierEnable;
      set
      {
        _IsZoomPanModifierEnable = value;
        RaisePropertyChanged("IsZoomPanModifierEnable");
      }
    }

    public virtual void SetAnnotationTypeExecute(Type type)
    {
      // All modes are reset first, so null leaves no drawing mode armed and zoom/pan enabled. A
      // non-null type turns off zoom/pan and arms one of the two modes: subclasses of
      // TradingAnnotationViewModel go to AnnotationType, and any other type goes to
      // BaseAnnotationType.
      IsAnnotationCreationEnable = false;
      IsBaseAnnotationCreationEnable = false;
      IsZoomPanModifierEnable = true;
      if (type != null)
      {
        IsZoomPanModifierEnable = false;
        if (type.IsSubclassOf(typeof(SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels.TradingAnnotationViewModel)))
        {
          IsAnnotationCreationEnable = true;
          AnnotationType = type;
        }
        else
        {

          IsBaseAnnotationCreationEnable = true;
          BaseAnnotationType = type;
        }
      }
    }

    public bool IsAnnotationDrawn { get; set; }
    public ICommand SetAnnotationCreationTypeCommand
    {
      get
      {
        // Each read returns a new command bound to this pane.
        return new ActionCommand<Type>(SetAnnotationTypeExecute);
      }
    }
    
    public ICommand AnnotationCreatedCommand
    {
      get
      {
        // Runs after a drawn annotation is created. Trading annotations get selection handlers,
        // and the new annotation is made editable and selected. Then all drawing modes are turned
        // off and zoom/pan is restored, so each arming draws one annotation.
        return new ActionCommand<AnnotationCreationMVVMArgs>((e) =>
        {
          var anno = e.NewAnnotationViewModel;
          if (anno != null)
          {
            var tradingAnnotation = anno as SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels.ITradingAnnotationViewModel;
            if (tradingAnnotation != null)
            {
              tradingAnnotation.Annotation.Selected += OnAnnotationSelected;
              tradingAnnotation.Annotation.Unselected += OnAnnotationUnselected;
            }
            anno.IsEditable = true;
            anno.CanEditText = true;
            anno.IsSelected = true;
          }
          IsAnnotationCreationEnable = false;
          IsBaseAnnotationCreationEnable = false;
          IsZoomPanModifierEnable = true;
          IsAnnotationDrawn = false;
          // IsAnnotationDrawn is an auto-property, so its notification is raised by hand.
          RaisePropertyChanged("IsAnnotationDrawn");
        });
      }
    }

    private void OnAnnotationSelected(object sender, EventArgs e)
    {
      RaisePropertyChanged("SelectedAnnotation");
      // The panel shows while anything in this pane, an annotation or a series, is selected.
      IsEditPanelVisible = SelectedAnnotation != null || SelectedSeries != null;
    }

    private void OnAnnotationUnselected(object sender, EventArgs e)
    {
      RaisePropertyChanged("SelectedAnnotation");
      IsEditPanelVisible = SelectedAnnotation != null || SelectedSeries != null;
    }

    public ICommand ClosePaneCommand { get; set; }

    public void ZoomExtents()
    {

    }

    public MultiPaneViewModel ParentMultiPane
    {
      get { return _ParentMultiPane; }
      set { _ParentMultiPane = value; }
    }

    public ObservableCollection<IRenderableSeriesViewModel> SeriesForShowing
    {
      get { return _SeriesForShowing; }
      set
      {
        _SeriesForShowing = value;
        RaisePropertyChanged("SeriesForShowing");
      }
    }

    public ConcurrentDictionary<string, SeriesModel> SeriesInfos { get; set; }

    private void _SeriesForShowing_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      // Removed series are unsubscribed and added ones subscribed, so each series in the
      // collection reports its selection to this pane. Items that are not
      // BaseRenderableSeriesViewModel are skipped.
      if (args.OldItems != null)
      {
        foreach (var item in args.OldItems)
        {
          var viewModel = item as BaseRenderableSeriesViewModel;
          if (viewModel != null)
          {
            viewModel.SelectionChanged -= SeriesViewModel_SelectionChanged;
          }
        }
      }

      if (args.NewItems != null)
      {
        foreach (var item in args.NewItems)
        {
          var viewModel = item as BaseRenderableSeriesViewModel;
          if (viewModel != null)
          {
            viewModel.SelectionChanged += SeriesViewModel_SelectionChanged;
          }
        }
      }
    }

    private void SeriesViewModel_SelectionChanged(object sender, EventArgs e)
    {
      var model = sender as IRenderableSeriesViewModel;
      // Senders that are not series view models, or an unset callback, are ignored.
      if (model != null && UpdateSeriesState != null)
      {
        UpdateSeriesState(model);
      }
    }


    public LabelProviderBase XAxisLabelProvider
    {
      get
      {
        return _XAxisLabelProvider;
      }
      set
      {
        _XAxisLabelProvider = value;
        RaisePropertyChanged("XAxisLabelProvider");
      }
    }

    public void SetXAxisLabelProvider(LabelProviderBase xAxisLabelProvider)
    {
      XAxisLabelProvider = xAxisLabelProvider;
    }

    public void SetYAxisLabelProvider(LabelProviderBase yAxisLabelProvider)
    {
      // Only the first Y axis gets the provider, so YAxes must be assigned and non-empty first.
      _YAxes[0].LabelProvider = yAxisLabelProvider;
    }

    public bool IsFirstChartPane
    {
      get { return _IsFirstChartPane; }
      set
      {
        // IsFirstChartPane and IsLastChartPane notify only on change.
        if (_IsFirstChartPane == value)
          return;
        _IsFirstChartPane = value;
        RaisePropertyChanged("IsFirstChartPane");
      }
    }

    public bool IsLastChartPane
    {
      get { return _IsLastChartPane; }
      set
      {
        if (_IsLastChartPane == value)
          return;
        _IsLastChartPane = value;
        RaisePropertyChanged("IsLastChartPane");
      }
    }

    public int PaneIndex
    {
      get { return _PaneIndex; }
      set
      {
        if (_PaneIndex == value)
          return;
        _PaneIndex = value;
        RaisePropertyChanged("PaneIndex");
      }
    }

    public int PaneHeight
    {
      get { return _PaneHeight; }
      set
      {
        // The equality guard stops MultiPaneViewModel's height split from raising changes when a
        // pane's height stays the same.
        if (_PaneHeight == value)
          return;
        _PaneHeight = value;
        RaisePropertyChanged("PaneHeight");
      }
    }
    /// <summary>
    /// This pane's own range, separate from the parent's range that is delegated to the main view
    /// model. SetXAxisVisibleRange writes it.
    /// </summary>
    public IRange XAxisVisibleRange
    {
      get { return _XAxisVisibleRange; }
      set
      {
        _XAxisVisibleRange = value;
        RaisePropertyChanged("XAxisVisibleRange");
      }
    }

    public IndexRange VisibleRangeLimit
    {
      get
      {
        // Stored on the parent, so all panes of one multi-pane share one limit. The change
        // notification is raised only on this pane.
        return _ParentMultiPane.VisibleRangeLimit;
      }
      set
      {
        _ParentMultiPane.VisibleRangeLimit = value;

        RaisePropertyChanged("VisibleRangeLimit");
      }
    }

    private ObservableCollection<IAnnotationViewModel> _annotations;
    public ObservableCollection<IAnnotationViewModel> Annotations
    {
      get { return _annotations; }
      set
      {
        _annotations = value;
        RaisePropertyChanged("Annotations");
      }
    }

    public IAnnotationViewModel SelectedAnnotation
    {
      // Computed on each read as the first selected item, so the annotation handlers must raise
      // its change notification by hand.
      get { return Annotations.FirstOrDefault(x => x.IsSelected); }
    }

    public IRenderableSeriesViewModel SelectedSeries
    {
      // Likewise, the first selected item in SeriesForShowing, or null.
      get { return SeriesForShowing.FirstOrDefault(x => x.IsSelected); }
    }

    private bool _IsEditPanelVisible;
    public bool IsEditPanelVisible
    {
      get
      {
        return _IsEditPanelVisible;
      }
      set
      {
        _IsEditPanelVisible = value;
        RaisePropertyChanged("IsEditPanelVisible");
      }
    }

    private void OnAnnotationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      if (args.OldItems != null)
      {
        foreach (var item in args.OldItems)
        {
          // Only trading annotations carry handlers, so only those are unhooked. New items are
          // hooked in AnnotationCreatedCommand, not here.
          var typedItem = item as IAnnotationViewModel as SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels.ITradingAnnotationViewModel;
          if (typedItem != null)
          {
            typedItem.Annotation.Selected -= OnAnnotationSelected;
            typedItem.Annotation.Unselected -= OnAnnotationUnselected;
          }
        }
      }
    }

    bool _DoesYRangeDragged;
    public bool DoesYRangeDragged
    {
      get => _DoesYRangeDragged;
      set
      {
        // Every set notifies, even when the value is unchanged.
        _DoesYRangeDragged = value;
        RaisePropertyChanged("DoesYRangeDragged");
      }
    }

    bool _IsAllSeriesNotSelected;

    public void SetXAxisVisibleRange(IRange xAxisVisibleRange)
    {
      XAxisVisibleRange = xAxisVisibleRange;
    }

    private void WriteLog(string strMsg, bool bIsException = false)
    {
      // Both paths prefix the parent's HASH and this pane's index and pass the flag to the module
      // logger. Exceptions also get an "Exception" tag.
      if (bIsException)
        CandlestickChartModule.WriteLog($"[{_ParentMultiPane.MainViewModel.HASH}][PaneViewModel][PaneIndex: {PaneIndex}] Exception {strMsg}", bIsException);
      else
        CandlestickChartModule.WriteLog($"[{_ParentMultiPane.MainViewModel.HASH}][PaneViewModel][PaneIndex: {PaneIndex}] {strMsg}", bIsException);
    }
  }
}
