/*
 * Computes the Parabolic SAR for each bar and shows it as a line series. State passes from bar to
 * bar through the calculation parameters AF, BullOrBear, SAR and EP, so values must be computed in
 * bar order from the first bar. The first bar seeds that state and yields NaN. Each later bar
 * moves the SAR toward the extreme point by the acceleration factor, raises the factor on a new
 * high (or low), and flips the trend when the SAR crosses the current or previous bar.
 */
using System.Collections.ObjectModel;
using SciChart.Charting.Model.ChartSeries;
using TechnologyChart.DataStruct;
using Predefine.Utilities;

namespace TechnologyChart.Model
{
    /// <summary>
    /// SAR价格指标包装器
    /// </summary>
    public class SarPriceIndicatorRenderSeriesViewModelWapper : SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase
    {
        /// <summary>
        /// 默认参数
        /// </summary>
        /// <param name="renderableSeriesViewModels">RenderableSeries集合</param>
        /// <param name="yaxisViewModels">YAxis集合</param>
        public SarPriceIndicatorRenderSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels) : base(renderableSeriesViewModels, yaxisViewModels, new LineRenderableSeriesViewModel())
        {
            // The type is set first because the series name is looked up from it.
            IndicatorType = IndicatorTypeEnum.SAR;
            this.kDataSeries.SeriesName = this.GetName(IndicatorType);
        }
        /// <summary>
        /// AF
        /// </summary>
        private static readonly decimal AF = 0.02m;
        /// <summary>
        /// 最大值AF
        /// </summary>
        private static readonly decimal MAX_AF = 0.2m;

        /// <summary>
        /// SAR价格指标
        /// </summary>
        /// <param name="kData">K线数据</param>
        /// <returns>计算结果</returns>
        private double SAR(KData kData)
        {
            if (kData.Previous == null)
            {
                // The first bar has no predecessor. The calculation starts bullish with SAR at the
                // low, EP at the high and AF at 0.02, and returns NaN so no point is drawn.
                SetCalculationParameter(CalculationParameterTypeEnum.AF, AF);
                SetCalculationParameter(CalculationParameterTypeEnum.BullOrBear, (int)BullBearTypeEnum.Bull);
                SetCalculationParameter(CalculationParameterTypeEnum.SAR, kData.Low);
                SetCalculationParameter(CalculationParameterTypeEnum.EP, kData.High);
                return double.NaN;
            }
            var bullBearType = (BullBearTypeEnum)GetCalculationParameter(CalculationParameterTypeEnum.BullOrBear);
            var sar = GetCalculationParameter(CalculationParameterTypeEnum.SAR);
            var ep = GetCalculationParameter(CalculationParameterTypeEnum.EP);
            var af = GetCalculationParameter(CalculationParameterTypeEnum.AF);
            if (bullBearType == BullBearTypeEnum.Bull)
            {
                // For example, with SAR 10, EP 12 and AF 0.02 the new SAR is 10 + 0.02 × 2 =
                // 10.04.
                sar = sar + (af * (ep - sar));
                if (kData.High > kData.Previous.High)
                {
                    // AF grows by 0.02 per higher high and is capped at 0.2. From 0.18, the sum
                    // 0.20 is not below the cap, so it is set to MAX_AF, and it stays 0.2 from
                    // then on.
                    if (af + AF < MAX_AF)
                    {
                        af += AF;
                    }
                    else
                    {
                        af = MAX_AF;
                    }
                }
                if (kData.High > ep)
                {
                    ep = kData.High;
                }
                // A SAR above the current or previous low means price has crossed it. The trend
                // turns bearish and the SAR jumps to the EP, the highest high seen.
                if (sar > kData.Low)
                {
                    bullBearType = BullBearTypeEnum.Bear;
                    sar = ep;
                }
                else if (sar > kData.Previous.Low)
                {
                    bullBearType = BullBearTypeEnum.Bear;
                    sar = ep;
                }
                if (bullBearType == BullBearTypeEnum.Bear)
                {
                    // After a flip the factor restarts at 0.02 and the extreme point restarts from
                    // this bar's low.
                    af = AF;
                    ep = kData.Low;
                }
            }
            else
            {
                // Mirror of the bullish step. With SAR 12, EP 10 and AF 0.04 the new SAR is 12 −
                // 0.04 × 2 = 11.92.
                sar = sar - (af * (sar - ep));
                if (kData.Low < kData.Previous.Low)
                {
                    if (af + AF < MAX_AF)
                    {
                        af += AF;
                    }
                    else
                    {
                        af = MAX_AF;
                    }
                }
                if (kData.Low < ep)
                {
                    ep = kData.Low;
                }
                // A SAR below the current or previous high turns the trend bullish, with the SAR
                // set to the lowest low seen.
                if (sar < kData.High)
                {
                    bullBearType = BullBearTypeEnum.Bull;
                    sar = ep;
                }
                else if (sar < kData.Previous.High)
                {
                    bullBearType = BullBearTypeEnum.Bull;
                    sar = ep;
                }
                if (bullBearType == BullBearTypeEnum.Bull)
                {
                    af = AF;
                    ep = kData.High;
                }
            }
            // Stored so the next bar continues from this state. Skipping a bar or going out of
            // order would carry the wrong values forward.
            SetCalculationParameter(CalculationParameterTypeEnum.SAR, sar);
            SetCalculationParameter(CalculationParameterTypeEnum.AF, af);
            SetCalculationParameter(CalculationParameterTypeEnum.BullOrBear, (int)bullBearType);
            SetCalculationParameter(CalculationParameterTypeEnum.EP, ep);
            return sar.ToDouble();
        }

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="kData">K线元组</param>
        /// <returns>值</returns>
        protected override double GetValue(KData kData)
        {
            return this.SAR(kData);
        }

        /// <summary>
        /// 重置系列视图模型样式
        /// </summary>
        protected override void ResetStyle()
        {
            SetParameter(ParameterTypeEnum.Interval, 8);
        }
    }
}
