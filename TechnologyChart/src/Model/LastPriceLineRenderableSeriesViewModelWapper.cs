/*
 * Keeps a horizontal annotation on the last Y value of the wrapped series. Subclasses call
 * SetLastPriceLine after every change to their data, and the LastPriceLineColor setter calls it as
 * well, so the stroke follows the chosen colour unless up/down colouring overrides it.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;

namespace TechnologyChart.Model
{
    /// <summary>
    /// A symbol series with a horizontal line at its last value (labelled on the axis). With up/down
    /// colouring the line is red when the last bar closed above the one before, green below.
    /// </summary>
    public abstract class LastPriceLineRenderableSeriesViewModelWapper : SymbolRenderableSeriesViewModelWapperBase
    {
        private Color lastPriceLineColor = Colors.LightBlue;

        protected LastPriceLineRenderableSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels, IRenderableSeriesViewModel renderableSeriesViewModel, bool isMain)
            : base(renderableSeriesViewModels, yaxisViewModels, renderableSeriesViewModel, isMain)
        {
            // YAxisId is read only once, here, so the line stays on the axis the series had when
            // it was constructed.
            HorizontalLineAnnotation = new HorizontalLineAnnotationViewModel
            {
                ShowLabel = true,
                LabelPlacement = LabelPlacement.Axis,
                IsEditable = false,
                YAxisId = YAxisId,
                Stroke = lastPriceLineColor
            };
        }

        public HorizontalLineAnnotationViewModel HorizontalLineAnnotation { get; }

        protected virtual bool EnableUpDownColor => true;

        public Color LastPriceLineColor
        {
            get => lastPriceLineColor;
            set
            {
                // Setting the same colour again does nothing: no notification is raised and
                // nothing is redrawn.
                if (lastPriceLineColor == value)
                {
                    return;
                }

                lastPriceLineColor = value;
                RaisePropertyChanged();
                SetLastPriceLine();
            }
        }

        protected void SetLastPriceLine()
        {
            var dataSeries = renderableSeriesViewModel.DataSeries;
            // With no series or no points, the annotation keeps its previous value and stroke.
            if (dataSeries == null || dataSeries.Count == 0)
            {
                return;
            }

            var count = dataSeries.Count;
            // Y1 is the last point's Y value; the double casts below assume the series stores
            // double Y values, as the symbol series here do.
            HorizontalLineAnnotation.Y1 = (System.IComparable)dataSeries.YValues[count - 1];
            var color = lastPriceLineColor;
            if (EnableUpDownColor && count > 1)
            {
                var last = (double)dataSeries.YValues[count - 1];
                var previous = (double)dataSeries.YValues[count - 2];
                // For example, previous 100 and last 101 gives red, while a last of 99 gives
                // green; an equal value, or a series with a single point, keeps
                // LastPriceLineColor.
                if (last > previous)
                {
                    color = SciChartPaletteProvider.UpDownSciChartPaletteProviderBase.Red;
                }
                else if (last < previous)
                {
                    color = SciChartPaletteProvider.UpDownSciChartPaletteProviderBase.Green;
                }
            }

            HorizontalLineAnnotation.Stroke = color;
        }
    }
}
