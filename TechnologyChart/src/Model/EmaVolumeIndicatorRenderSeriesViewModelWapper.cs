/*
 * Computes an exponential moving average of volume, one value per bar, drawn as a single line.
 * Each bar's result is stored in the base class's per-bar calculation cache under its Guid. The
 * next bar reads that stored value back as its starting point. Bars must therefore be computed
 * oldest first, and the first bar in the chain seeds the average with its own volume.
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
    public class EmaVolumeIndicatorRenderSeriesViewModelWapper : SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase
    {
        public EmaVolumeIndicatorRenderSeriesViewModelWapper(
           ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels,
           ObservableCollection<IAxisViewModel> yaxisViewModels)
           : base(renderableSeriesViewModels, yaxisViewModels, new LineRenderableSeriesViewModel())
        {
            IndicatorType = IndicatorTypeEnum.EMA_Volume;
            // IndicatorType is assigned first because GetName reads the indicatorType field it
            // sets.
            kDataSeries.SeriesName = GetName(indicatorType);
        }

        private double EMA(KData kData)
        {
            // The first bar has no predecessor, so its volume is stored as the seed and nothing is
            // drawn for it.
            if (kData.Previous == null)
            {
                this.SetCalculationParameter(kData, CalculationParameterTypeEnum.EXPMA, (decimal)kData.Volume);
                return double.NaN;
            }

            int interval = (int)GetParameter(ParameterTypeEnum.Interval);

            // If the previous bar was never computed, the cache lookup returns decimal.MinValue
            // rather than an average, so the call order across bars matters.
            decimal previousEXPMA = GetCalculationParameter(kData.Previous, CalculationParameterTypeEnum.EXPMA);
            // The average moves 1/interval of the way toward the new volume, e.g. previous 100,
            // volume 200, interval 5 gives 120.
            decimal EXPMA = ((decimal)kData.Volume - previousEXPMA) / interval + previousEXPMA;
            this.SetCalculationParameter(kData, CalculationParameterTypeEnum.EXPMA, EXPMA);
            
            return EXPMA.ToDouble();
        }

        protected override double GetValue(KData kData)
        {
            return EMA(kData);
        }

        protected override void ResetStyle()
        {
            SetParameter(ParameterTypeEnum.Interval, 5);
        }
    }
}
