using Predefine.Utilities;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System.Collections.ObjectModel;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Model
{
    public class WmaPriceIndicatorRenderSeriesViewModelWapper : SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase
    {
        public WmaPriceIndicatorRenderSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels) : base(renderableSeriesViewModels, yaxisViewModels, new LineRenderableSeriesViewModel())
        {
            IndicatorType = IndicatorTypeEnum.WMA_Price;
            this.kDataSeries.SeriesName = GetName(IndicatorType);
        }

        /// <summary>
        /// Weighted sum over the bar chain, divided by s. The current close takes weight interval, and
        /// earlier closes take weights interval-1, interval-2 and so on. The result is NaN unless the
        /// bar has at least interval earlier bars.
        /// </summary>
        private double WMA(KData kData)
        {
            decimal total = default;
            int interval = (int)GetParameter(ParameterTypeEnum.Interval);
            // This is the triangular number of the interval. Interval 10 gives s = 11*10/2 = 55.
            int s = (1 + interval) * interval / 2;
            int count = 0;
            int multiplier = interval - 1;
            total = kData.Close * interval;
            while(kData.Previous != null && ++count < interval)
            {
                total += kData.Previous.Close * multiplier;
                kData = kData.Previous;
                multiplier--;
            }
            if (count < interval)
            {
                return double.NaN;
            }
            return (total / s).ToDouble();
        }

        protected override double GetValue(KData kData)
        {
            return WMA(kData);
        }

        protected override void ResetStyle()
        {
            // The default period is 10 bars.
            SetParameter(ParameterTypeEnum.Interval, 10);
        }
    }
}
