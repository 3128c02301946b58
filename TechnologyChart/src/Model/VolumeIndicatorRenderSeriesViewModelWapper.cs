/*
 * Plots each bar's TodayVolume as columns, coloured by an UpDownSciChartPaletteProvider. The
 * IsBarColorBaseOnClosePrice parameter, set to 1 by ResetStyle, is passed to that provider
 * whenever it changes. It decides whether a column is coloured by comparing its close with the
 * previous close or with its own open.
 */
using System.Collections.ObjectModel;
using SciChart.Charting.Model.ChartSeries;
using TechnologyChart.DataStruct;
using TechnologyChart.SciChartPaletteProvider;

namespace TechnologyChart.Model
{
    /// <summary>
    /// 成交量指标包装器
    /// </summary>
    public class VolumeIndicatorRenderSeriesViewModelWapper : SingleDataSeriesIndicatorRenderSeriesViewModelWapperBase
    {
        /// <summary>
        /// 上涨下跌Provider
        /// </summary>
        private readonly UpDownSciChartPaletteProvider UpDownSciChartPaletteProvider = new UpDownSciChartPaletteProvider();

        /// <summary>
        /// 默认参数
        /// </summary>
        /// <param name="renderableSeriesViewModels">RenderableSeries集合</param>
        /// <param name="yaxisViewModels">YAxis集合</param>
        public VolumeIndicatorRenderSeriesViewModelWapper(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels) : base(renderableSeriesViewModels, yaxisViewModels, new ColumnRenderableSeriesViewModel())
        {
            IndicatorType = IndicatorTypeEnum.Volume;
            this.kDataSeries.SeriesName = this.GetName(IndicatorType);
            // One palette instance is attached here and keeps receiving later parameter changes,
            // so it must not be replaced without updating OnParameterChanged.
            this.indicatorRenderableSeriesViewModel.PaletteProvider = this.UpDownSciChartPaletteProvider;
        }

        /// <summary>
        /// 成交量指标
        /// </summary>
        /// <param name="kData">K线元组</param>
        /// <returns>计算结果</returns>
        private double VOLUMN(KData kData) => kData.TodayVolume;

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="kData">K线元组</param>
        /// <returns>值</returns>
        protected override double GetValue(KData kData)
        {
            return this.VOLUMN(kData);
        }

        /// <summary>
        /// 重置系列视图模型样式
        /// </summary>
        protected override void ResetStyle()
        {
            // 1 compares closes with the previous bar; any other value compares each bar's open
            // and close.
            SetParameter(ParameterTypeEnum.IsBarColorBaseOnClosePrice, 1);
        }

        /// <summary>
        /// 当当前参数改变时调用.
        /// </summary>
        /// <param name="parameterType">参数</param>
        protected override void OnParameterChanged(ParameterTypeEnum parameterType)
        {
            // Base handling runs first, then the palette is updated.
            base.OnParameterChanged(parameterType);
            if (parameterType == ParameterTypeEnum.IsBarColorBaseOnClosePrice)
            {
                // Only exactly 1 turns close-based colouring on; 0, 2 or any other value turns it
                // off.
                this.UpDownSciChartPaletteProvider.IsBarColorBaseOnClosePrice = this.GetParameter(parameterType) == 1;
            }
        }

        /// <summary>
        /// 获取Y轴标签格式
        /// </summary>
        /// <returns>Y轴标签格式</returns>
        protected override string GetYAxisLabelFormat()
        {
            // "#" shows whole numbers without decimal places or group separators, which suits
            // volume counts.
            return "#";
        }
    }
}
