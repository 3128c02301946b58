/*
 * Plots a moving average of traded volume as one line series. GetValue hands each bar to AVG,
 * which walks back through the bar's Previous chain. ResetStyle sets the default interval of 26;
 * the base constructor calls it before this constructor sets the indicator type and series name.
 */
using Predefine.Utilities;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System.Collections.ObjectModel;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Model
{
    public class AvgVolumeIndicatorRenderSeriesViewModelWapper : SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase
    {
        public AvgVolumeIndicatorRenderSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels) : base(renderableSeriesViewModels, yaxisViewModels, new LineRenderableSeriesViewModel())
        {
            IndicatorType = IndicatorTypeEnum.Avg_Volume;
            this.kDataSeries.SeriesName = GetName(IndicatorType);
        }

        /// <summary>
        /// Sums the volumes of this bar and the interval-1 bars before it, then divides by
        /// interval. With interval 26, a bar with 25 predecessors gives NaN and a bar with 26 gives
        /// the average of 26 volumes.
        /// </summary>
        private double AVG(KData kData)
        {
            decimal total = default;
            int interval = (int)GetParameter(ParameterTypeEnum.Interval);
            int count = 0;
            total = kData.Volume;
            // The && short-circuits, so count is not incremented once the chain ends. A chain that
            // is too short therefore leaves count below interval.
            while (kData.Previous != null && ++count < interval)
            {
                total += kData.Previous.Volume;
                kData = kData.Previous;
            }
            if (count < interval)
            {
                return double.NaN;
            }
            return (total / interval).ToDouble();
        }

        protected override double GetValue(KData kData)
        {
            return AVG(kData);
        }

        protected override void ResetStyle()
        {
            SetParameter(ParameterTypeEnum.Interval, 26);
        }
    }
}
