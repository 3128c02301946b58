/*
 * Computes Bollinger bands (upper, middle and lower line) for each bar and names and colours their
 * three line series. For a bar, GetValue calls BOLLINGER, which walks back along the Previous
 * chain over Interval bars. It averages their closing prices and takes the population standard
 * deviation, then returns the mean plus and minus two deviations. Nothing is cached between bars,
 * so each value is computed from scratch. ResetStyle sets the three colours and a default Interval
 * of 5.
 */
using System;
using System.Windows.Media;
using TechnologyChart.DataStruct;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.ChartSeries;
using Puzzle.Predefine.Utilities;
using Predefine.Utilities;
using SciChart.Data.Model;
using System.Collections.ObjectModel;
using TechnologyChart.Interface;

namespace TechnologyChart.Model
{
    /// <summary>
    /// 布林通道
    /// </summary>
    public class BollingerIndicatorRenderSeriesViewModelWapper : MultipleDataSeriesIndicatorRenderSeriesViewModelWapperBase
    {
        /// <summary>
        /// 标记边界
        /// </summary>
        private const int BOLLINGER_UP = 0;
        /// <summary>
        /// 标记中线
        /// </summary>
        private const int BOLLINGER_MID = 1;
        /// <summary>
        /// 标记边界
        /// </summary>
        private const int BOLLINGER_DOWN = 2;

        public BollingerIndicatorRenderSeriesViewModelWapper(
            ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels,
            ObservableCollection<IAxisViewModel> yaxisViewModels)
            : base(renderableSeriesViewModels, yaxisViewModels,
                new IRenderableSeriesViewModel[] { new LineRenderableSeriesViewModel(), 
                new LineRenderableSeriesViewModel(),
                new LineRenderableSeriesViewModel()})
        {
            IndicatorType = IndicatorTypeEnum.Bollinger;
            // The three series are the upper, middle and lower band in that order, matching the
            // BOLLINGER_UP/MID/DOWN indices and the order of values returned by BOLLINGER.
            kDataSeriesList[0].SeriesName = TechnologyChartModule.LanguageSupport.GetString("TechnologyChartView.k013");
            kDataSeriesList[1].SeriesName = TechnologyChartModule.LanguageSupport.GetString("TechnologyChartView.k014");
            kDataSeriesList[2].SeriesName = TechnologyChartModule.LanguageSupport.GetString("TechnologyChartView.k015");
            // The info items reuse the localized series names so the legend and the series show
            // the same labels.
            DataSeriesInfoItemsSource[0].Name = kDataSeriesList[0].SeriesName;
            DataSeriesInfoItemsSource[1].Name = kDataSeriesList[1].SeriesName;
            DataSeriesInfoItemsSource[2].Name = kDataSeriesList[2].SeriesName;
        }

        private double[] BOLLINGER(KData kData)
        {
            // Interval comes from the base class's per-instance parameter store and is set to 5 by
            // ResetStyle.
            int interval = (int)GetParameter(ParameterTypeEnum.Interval);


            // i starts at 1 because the current bar's close is already in MA; the loop stops once
            // interval closes are summed or the chain of previous bars ends.
            int i = 1;
            decimal MA = kData.Close;
            KData current = kData;
            for ( ; current.Previous != null && i < interval; current = current.Previous, i++)
            {
                MA += current.Previous.Close;
            }

            // Too few bars for a full window gives NaN on all three lines, e.g. Interval 5 on the
            // third bar leaves i at 3, so the line is not drawn there.
            if (i < interval)
            {
                return new double[]{double.NaN, double.NaN, double.NaN};
            }

            MA /= interval;
            
            current = kData;
            decimal MD = 0;
            // A second pass over the same window sums squared deviations from the mean; the null
            // check stops at the start of the chain.
            for ( i = 0; current != null && i < interval; current = current.Previous, i++)
            {
                MD += (current.Close - MA) * (current.Close - MA);
            }

            // Dividing by interval rather than interval - 1 gives the population variance.
            MD = StaticFunction.Sqrt(MD / interval, 0.0m);

            // MD is added twice for two standard deviations, e.g. closes 1..5 give MA 3, variance
            // 2, deviation about 1.414, bands about 5.83, 3 and 0.17.
            return new double[]{ (MA + MD + MD).ToDouble(), MA.ToDouble(), (MA - MD - MD).ToDouble()};
        }

        protected override void ResetStyle()
        {
            indicatorRenderableSeriesViewModels[0].Stroke = (Color)ColorConverter.ConvertFromString("#FF00FFFF");
            indicatorRenderableSeriesViewModels[1].Stroke = (Color)ColorConverter.ConvertFromString("#FF0000FF");
            indicatorRenderableSeriesViewModels[2].Stroke = (Color)ColorConverter.ConvertFromString("#FFFFBB44");

            // SetParameter reports a change only when the value differs, so a repeated reset to 5
            // raises no parameter change.
            SetParameter(ParameterTypeEnum.Interval, 5);
        }

        protected override Double[] GetValue(KData kData)
        {
            return BOLLINGER(kData);
        }
    }
}
