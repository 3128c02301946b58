/*
 * Plots a simple moving average of closing prices as one line series. GetValue hands each bar to
 * SMA, which walks back through the bar's Previous chain. ResetStyle sets the default interval of
 * 5; the base constructor calls it before this constructor sets the indicator type and series
 * name.
 */
using Predefine.Utilities;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System.Collections.ObjectModel;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Model
{
    public class SmaPriceIndicatorRenderSeriesViewModelWapper : SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase
    {
        public SmaPriceIndicatorRenderSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels) : base(renderableSeriesViewModels, yaxisViewModels, new LineRenderableSeriesViewModel())
        {
            IndicatorType = IndicatorTypeEnum.SMA_Price;
            this.kDataSeries.SeriesName = GetName(IndicatorType);
        }

        /// <summary>
        /// Sums the closes of this bar and the interval-1 bars before it, then divides by interval.
        /// With interval 5, the fifth bar gives NaN and the sixth gives the mean of bars two to
        /// six.
        /// </summary>
        private double SMA(KData kData)
        {
            decimal total = default;
            int interval = (int)GetParameter(ParameterTypeEnum.Interval);
            int count = 0;
            total = kData.Close;
            // The && short-circuits, so count is not incremented once the chain ends. A chain that
            // is too short therefore leaves count below interval.
            while (kData.Previous != null && ++count < interval)
            {
                total += kData.Previous.Close;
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
            return SMA(kData);
        }

        protected override void ResetStyle()
        {
            SetParameter(ParameterTypeEnum.Interval, 5);
        }
    }
}
