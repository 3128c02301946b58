/*
 * Computes an exponential moving average of closing prices, one value per bar, drawn as a single
 * line. GetValue hands each bar to EMA, which reads the previous bar's stored average from the
 * base class's per-bar store and writes the new one back, so bars must be computed in order from
 * the first. ResetStyle restores Interval to 5, which sets the smoothing step of 1/interval.
 */
using SciChart.Charting.Model;
using SciChart.Charting.Model.ChartSeries;
using TechnologyChart.DataStruct;
using SciChart.Charting.Model.DataSeries;
using Puzzle.Predefine.Utilities;
using Predefine.Utilities;
using System.Collections.ObjectModel;
using TechnologyChart.Interface;

namespace TechnologyChart.Model
{
    public class EmaPriceIndicatorRenderSeriesViewModelWapper : SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase
    {
        public EmaPriceIndicatorRenderSeriesViewModelWapper(
           ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels,
           ObservableCollection<IAxisViewModel> yaxisViewModels)
           : base(renderableSeriesViewModels, yaxisViewModels, new LineRenderableSeriesViewModel())
        {
            IndicatorType = IndicatorTypeEnum.EMA_Price;
            // This replaces the name set by IndicatorType with the bare localized name; the "(n)"
            // suffix returns only when OnParameterChanged later runs for Interval.
            kDataSeries.SeriesName = GetName(indicatorType);
        }

        private double EMA(KData kData)
        {
            // The first bar seeds the average with its close and returns NaN, so the line begins
            // at the second bar.
            if (kData.Previous == null)
            {
                this.SetCalculationParameter(kData, CalculationParameterTypeEnum.EXPMA, kData.Close);
                return double.NaN;
            }

            int interval = (int)GetParameter(ParameterTypeEnum.Interval);

            decimal previousEXPMA = GetCalculationParameter(kData.Previous, CalculationParameterTypeEnum.EXPMA);
            // Example: interval 5, previous 10, close 12 gives (12-10)/5+10 = 10.4. It relies on
            // the previous bar's value already being stored.
            decimal EXPMA = (kData.Close - previousEXPMA) / interval + previousEXPMA;
            this.SetCalculationParameter(kData, CalculationParameterTypeEnum.EXPMA, EXPMA);

            return EXPMA.ToDouble();
        }

        protected override double GetValue(KData kData)
        {
            return EMA(kData);
        }

        protected override void ResetStyle()
        {
            // If Interval is already 5, SetParameter returns false and no rename is triggered.
            SetParameter(ParameterTypeEnum.Interval, 5);
        }
    }
}
