/*
 * Acts as a chart pane that groups option volume series and shows their call and put stacked
 * columns together with one dashed vertical line annotation. AddSeries and RemoveSeries keep
 * HoldingSeriesViewModel and ChartSeries in step, and both end by asking the parent
 * OptionSkewViewModel to resize the chart panes. Removing the last series also makes the parent
 * remove this pane. HoldedSeriesViewModel is written by each series' PreviousPane setter rather
 * than by this class, and RemoveSeries reads it to detach those series. Setting SeriesData clears
 * every series legend, and UpdateCallPutVolumeLegend later refills the legends for the strike
 * taken from that data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OptionSkew.Utilities;
using Prism.Mvvm;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.TradeChart;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace OptionSkew.ViewModels
{
    public class OptionVolumeChartViewModel : BindableBase, IChildPane
    {
        public const double DefaultHeight = 80;
        public const double DefaultAxisHeight = 40;

        /// <summary>
        /// Series currently shown on this pane, kept sorted by Title by AddSeries; ChartSeries is
        /// rebuilt from it.
        /// </summary>
        ObservableCollection<OptionVolumeSeriesViewModel> _holdingSeriesViewModel;
        ObservableCollection<StackedColumnRenderableSeriesViewModel> _chartSeries;
        ObservableCollection<LineAnnotationWithLabelsBaseViewModel> _annotations;
        Visibility _xAxisVisibility;
        double _height;
        ChartDataObject _seriesData;

        /// <summary>
        /// Series whose PreviousPane points at this pane. The PreviousPane setter adds a series
        /// here when it is given this pane and removes it when it is set to null, so this set can
        /// hold series that are not currently on the pane.
        /// </summary>
        public HashSet<OptionVolumeSeriesViewModel> HoldedSeriesViewModel { get; set; }
        public ObservableCollection<OptionVolumeSeriesViewModel> HoldingSeriesViewModel
        {
            get => _holdingSeriesViewModel;
            set => SetProperty(ref _holdingSeriesViewModel, value);
        }

        public ObservableCollection<StackedColumnRenderableSeriesViewModel> ChartSeries
        {
            get => _chartSeries;
            set => SetProperty(ref _chartSeries, value);
        }

        public ObservableCollection<LineAnnotationWithLabelsBaseViewModel> Annotations
        {
            get => _annotations;
            set => SetProperty(ref _annotations, value);
        }

        public Visibility XAxisVisibility
        {
            get => _xAxisVisibility;
            set => SetProperty(ref _xAxisVisibility, value);
        }

        public double Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }
        public ChartDataObject SeriesData
        {
            get => _seriesData;
            set
            {
                // The legend text of every held series is cleared before the new data is stored,
                // even when SeriesData is set to the same object and SetProperty raises no change.
                foreach (OptionVolumeSeriesViewModel seriesViewModel in HoldingSeriesViewModel)
                {
                    seriesViewModel.ClearLegnedInfo();
                }
                SetProperty(ref _seriesData, value);
            }
        }

        public string Title { get; set; }
        public ICommand ClosePaneCommand { get; set; }
        public OptionSkewViewModel Parent { get; }

        public OptionVolumeChartViewModel(OptionSkewViewModel parent)
        {
            Parent = parent;
            _chartSeries = new ObservableCollection<StackedColumnRenderableSeriesViewModel>();
            _annotations = new ObservableCollection<LineAnnotationWithLabelsBaseViewModel>();
            _holdingSeriesViewModel = new ObservableCollection<OptionVolumeSeriesViewModel>();
            _seriesData = new ChartDataObject();
            HoldedSeriesViewModel = new HashSet<OptionVolumeSeriesViewModel>();

            _height = 100;

            // The dashed gray line starts with X1 as NaN, so it has no position until something
            // sets X1; ResetVerticalLine builds the same line.
            VerticalLineAnnotationViewModel vline = new VerticalLineAnnotationViewModel
            {
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                LabelPlacement = LabelPlacement.Axis,
                ShowLabel = true,
                Stroke = Colors.Gray,
                Foreground = Brushes.White,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection(new List<double> { 5, 3 }),
                X1 = double.NaN,
                Y1 = 0,
            };

            Annotations.Add(vline);
        }

        public void ResetVerticalLine()
        {
            VerticalLineAnnotationViewModel vline = new VerticalLineAnnotationViewModel
            {
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                LabelPlacement = LabelPlacement.Axis,
                ShowLabel = true,
                Stroke = Colors.Gray,
                Foreground = Brushes.White,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection(new List<double> { 5, 3 }),
                X1 = double.NaN,
                Y1 = 0,
            };

            // A new collection replaces the old one, so the Annotations property raises a change.
            // Any other annotations are dropped and the line's X1 is back to NaN.
            Annotations = new ObservableCollection<LineAnnotationWithLabelsBaseViewModel>
            {
                vline,
            };
        }

        public void ZoomExtents()
        {
        }

        public void UpdateCallPutVolumeLegend()
        {
            // Nothing is updated when SeriesData or its SeriesInfo is null or empty.
            if (SeriesData?.SeriesInfo is null || SeriesData.SeriesInfo.Count == 0)
            {
                return;
            }

            // Only the first SeriesInfo entry is read, and only when its XValue is a boxed double.
            // For example, an XValue of 105.0 passes 105 to every held series, while any other
            // type updates nothing.
            if (SeriesData.SeriesInfo[0].XValue is double strike)
            {
                foreach (OptionVolumeSeriesViewModel seriesViewModel in HoldingSeriesViewModel)
                {
                    seriesViewModel.UpdateCallPutVolumeLegend(strike);
                }
            }
        }

        public void AddSeries(OptionVolumeSeriesViewModel seriesViewModel)
        {
            // The held series are copied, the new one is appended and the list is sorted by Title
            // with string CompareTo. There is no duplicate check, so adding a series that is
            // already held lists it twice.
            List<OptionVolumeSeriesViewModel> seriesList = HoldingSeriesViewModel.ToList();
            seriesList.Add(seriesViewModel);

            seriesList.Sort(delegate (OptionVolumeSeriesViewModel a, OptionVolumeSeriesViewModel b)
            {
                return a.Title.CompareTo(b.Title);
            });

            HoldingSeriesViewModel.Clear();
            HoldingSeriesViewModel.AddRange(seriesList);

            // ChartSeries is rebuilt with all call columns first, then all put columns, in sorted
            // order: holding B and C and adding A gives A call, B call, C call, A put, B put, C
            // put.
            ChartSeries.Clear();
            ChartSeries.AddRange(HoldingSeriesViewModel.Select(x => x.CallVolumeStackedColumn));
            ChartSeries.AddRange(HoldingSeriesViewModel.Select(x => x.PutVolumeStackedColumn));

            Parent.ResizeChartPaneHeight();
        }

        public void RemoveSeries(OptionVolumeSeriesViewModel seriesViewModel)
        {
            HoldingSeriesViewModel.Remove(seriesViewModel);

            ChartSeries.Remove(seriesViewModel.CallVolumeStackedColumn);
            ChartSeries.Remove(seriesViewModel.PutVolumeStackedColumn);

            // When the last series leaves, the pane detaches every series that remembers it, then
            // asks the parent to remove it.
            if (HoldingSeriesViewModel.Count == 0)
            {
                //the list need to copy since the element will be set to null
                //if we iterate a copy of list, the chcnage of original list will not break things
                foreach (OptionVolumeSeriesViewModel volumeSeriesViewModel in HoldedSeriesViewModel.ToList())
                {
                    volumeSeriesViewModel.PreviousPane = null;
                }

                Parent.RemoveChartPane(this);
                // The removed series forgets this pane too, so turning it back on creates a new
                // pane instead of re-adding it to the removed one.
                seriesViewModel.PreviousPane = null;
            }

            // Heights are recomputed after every removal, including when this pane itself was just
            // removed.
            Parent.ResizeChartPaneHeight();
        }

        public string GetSettingString()
        {
            JObject jObj = new JObject();

            JArray jArray = new JArray();
            foreach (OptionVolumeSeriesViewModel seriesViewModel in HoldingSeriesViewModel)
            {
                // Each entry is the series' own indented JSON text, so Series is an array of
                // strings rather than nested objects.
                jArray.Add(seriesViewModel.GetSettingString());
            }
            jObj["Series"] = jArray;

            return jObj.ToString(Formatting.Indented);
        }
    }
}
