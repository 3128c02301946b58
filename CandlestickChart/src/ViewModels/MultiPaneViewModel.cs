/*
 * Coordinates a group of chart panes. It owns their collection, a shared vertical group id, the
 * axis label providers and the selection across panes. The X visible range is delegated to the
 * main view model. Setting a positive total height splits it between the first two panes.
 * Selection comes in through UpdateTheSelectedSeries and goes out through SelectedSeries,
 * SelectedAnnotation and the shared SelectedContent.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Mvvm;
using SciChart.Data.Model;
using CandlestickChart.LabelProviders;

namespace CandlestickChart.ViewModels
{
  public class MultiPaneViewModel : BindableBase
  {
    private CandlestickChartViewModel _MainViewModel;
    private int _MultiPaneHeight;
    private ObservableCollection<PaneViewModelBase> _PaneViewModels;
    private string _VerticalChartGroupId;
    private IRange _XAxisVisibleRange;
    private LabelProviderBase _YAxisLabelProvider;
    private LabelProviderBase _XAxisLabelProvider;
    private IRenderableSeriesViewModel _SelectedSeries;
    private IAnnotationViewModel _SelectedAnnotation;
    private ISciChartElementViewModel _SelectedContent;
    public CandlestickChartViewModel MainViewModel { get { return _MainViewModel; } }

    public int MultiPaneHeight
    {
      get
      {
        return _MultiPaneHeight;
      }
      set
      {
        _MultiPaneHeight = value;
        RaisePropertyChanged("MultiPaneHeight");

        AdjustSubPaneHeight();
      }
    }

    private void AdjustSubPaneHeight()
    {
      // Needs at least two panes. Pane 0 gets half by integer division and pane 1 the remainder,
      // so 601 gives 300 and 301. Any further panes keep their height.
      if (_MultiPaneHeight > 0)
      {
        _PaneViewModels[0].PaneHeight = Convert.ToInt32(_MultiPaneHeight / 2);
        _PaneViewModels[1].PaneHeight = Convert.ToInt32(MultiPaneHeight - _PaneViewModels[0].PaneHeight);
      }
    }

    public ObservableCollection<PaneViewModelBase> PaneViewModels
    {
      get { return _PaneViewModels; }
      set { _PaneViewModels = value; }
    }

    public IRange XAxisVisibleRange
    {
      // Backed by the main view model, not by a field here.
      get { return _MainViewModel.XAxisVisibleRange; }
      set
      {
        _MainViewModel.XAxisVisibleRange = value;
        RaisePropertyChanged("XAxisVisibleRange");
      }
    }

    public IndexRange VisibleRangeLimit { get; set; }

    public LabelProviderBase YAxisLabelProvider
    {
      get
      {
        return _YAxisLabelProvider;
      }
      set
      {
        _YAxisLabelProvider = value;
        RaisePropertyChanged("YAxisLabelProvider");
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
    public int MinimalZoomConstrain { get; } = 300;

    public MultiPaneViewModel(CandlestickChartViewModel vm)
    {
      _MainViewModel = vm;
      _PaneViewModels = new ObservableCollection<PaneViewModelBase>();
      // A new GUID for each instance gives this group its own vertical chart group id.
      _VerticalChartGroupId = Guid.NewGuid().ToString();
      _XAxisLabelProvider = new CategoryDateTimeAxisLabelProvider();
      _YAxisLabelProvider = new YAxisLabelProviderRaw();
      (_YAxisLabelProvider as YAxisLabelProviderRaw).SetFloatDigits(4);

      _XAxisVisibleRange = new IndexRange(0, 10);
    }

    public void UpdateTheSelectedSeries(IRenderableSeriesViewModel inputSeries)
    {
      // When a series becomes selected, any selected series in other panes with a different series
      // name is deselected. Deselecting clears SelectedSeries only once no pane has a selected
      // series left.
      if (inputSeries.IsSelected)
      {
        foreach (var oneChartPane in PaneViewModels)
        {
          var tempSeries = oneChartPane.SelectedSeries;
          if ( tempSeries!= null && tempSeries.DataSeries.SeriesName != inputSeries.DataSeries.SeriesName)
            tempSeries.IsSelected = false;
        }
        SelectedSeries = inputSeries;
      }
      else
      {
        if (PaneViewModels.All(x => x.SelectedSeries == null))
          SelectedSeries = null;      
      }
    }

    public IRenderableSeriesViewModel SelectedSeries
    {
      get { return _SelectedSeries; }
      set
      {
        if (_SelectedSeries == value) { return; }
        _SelectedSeries = value;
        // Both selection setters also write SelectedContent, so it holds whichever series or
        // annotation was set last.
        SelectedContent = value;
        RaisePropertyChanged("SelectedSeries");
      }
    }

    public IAnnotationViewModel SelectedAnnotation
    {
      get { return _SelectedAnnotation; }
      set
      {
        if (_SelectedAnnotation == value) { return; }
        _SelectedAnnotation = value;
        SelectedContent = value;
        RaisePropertyChanged("SelectedAnnotation");
      }
    }

    public string VerticalChartGroupId
    {
      get { return _VerticalChartGroupId; }
      set
      {
        if (_VerticalChartGroupId == value) { return; }
        _VerticalChartGroupId = value;
        RaisePropertyChanged("VerticalChartGroupId");
      }
    }
    public ICommand SetAnnotationCreationTypeCommand
    {
      get
      {
        // Uses the first pane's command, which calls that pane's SetAnnotationTypeExecute. A new
        // command object is created on each read.
        return PaneViewModels[0].SetAnnotationCreationTypeCommand;
      }
    }
    public ISciChartElementViewModel SelectedContent
    {
      get => _SelectedContent;
      set
      {
        if (_SelectedContent == value) { return; }
        _SelectedContent = value;
        RaisePropertyChanged("SelectedContent");
      }
    }
  }
}
