/*
 * Exposes one numeric indicator parameter as a bindable int for a settings view. It reads and
 * writes the value through the wrapper's GetParameter and SetParameter.
 */
using TechnologyChart.DataStruct;

namespace TechnologyChart.Model
{
    internal class IndicatorIntParameterSettingProxyItem : IndicatorParameterSettingProxyItemBase<int>
    {
        public override int Parameter
        {
            get
            {
                return (int)indicatorRenderSeriesViewModelWapperBase.GetParameter(parameterType);
            }
            set
            {
                if (Parameter == value)
                {
                    return;
                }
                // An unchanged value has already returned above. IsModify is set only when
                // SetParameter accepts the value, while PropertyChanged fires whether or not it
                // did.
                if (indicatorRenderSeriesViewModelWapperBase.SetParameter(parameterType, value))
                {
                    IsModify = true;
                }
                RaisePropertyChanged();
            }
        }

        public IndicatorIntParameterSettingProxyItem(IndicatorRenderSeriesViewModelWapperBase indicatorRenderSeriesViewModelWapperBase, ParameterTypeEnum parameterType) : base(indicatorRenderSeriesViewModelWapperBase, parameterType)
        {
        }
    }
}
