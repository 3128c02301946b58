/*
 * Shared base for settings items that edit one parameter, chosen by parameterType, of an indicator
 * wrapper. Derived classes fix the value type T and implement Parameter on top of the wrapper's
 * GetParameter and SetParameter.
 */
using TechnologyChart.DataStruct;

namespace TechnologyChart.Model
{
    internal abstract class IndicatorParameterSettingProxyItemBase<T> : IndicatorSettingProxyItemBase
    {
        protected readonly IndicatorRenderSeriesViewModelWapperBase indicatorRenderSeriesViewModelWapperBase;
        protected readonly ParameterTypeEnum parameterType;

        /// <summary>
        /// Set by the derived Parameter setters when the wrapper accepts a new value. Nothing here
        /// clears it.
        /// </summary>
        public bool IsModify { get; protected set; }

        public IndicatorParameterSettingProxyItemBase(IndicatorRenderSeriesViewModelWapperBase indicatorRenderSeriesViewModelWapperBase, ParameterTypeEnum parameterType)
        {
            this.indicatorRenderSeriesViewModelWapperBase = indicatorRenderSeriesViewModelWapperBase;
            this.parameterType = parameterType;
        }

        public abstract T Parameter { get; set; }
    }
}
