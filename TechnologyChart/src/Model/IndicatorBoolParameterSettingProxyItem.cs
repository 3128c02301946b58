/*
 * Exposes one indicator parameter as a bindable bool for a settings view. It reads and writes the
 * value through the wrapper's GetParameter and SetParameter, storing true as 1 and false as 0.
 */
using TechnologyChart.DataStruct;

namespace TechnologyChart.Model
{
    internal class IndicatorBoolParameterSettingProxyItem : IndicatorParameterSettingProxyItemBase<bool>
    {
        public override bool Parameter
        {
            get
            {
                // Any stored value other than 1 reads as false.
                return indicatorRenderSeriesViewModelWapperBase.GetParameter(parameterType) == 1;
            }
            set
            {
                if (Parameter == value)
                {
                    return;
                }
                // IsModify is set only when SetParameter reports success. PropertyChanged is
                // raised either way, so the binding reads the stored value back.
                if (indicatorRenderSeriesViewModelWapperBase.SetParameter(parameterType, value ? 1 : 0))
                {
                    IsModify = true;
                }
                RaisePropertyChanged();
            }
        }

        public IndicatorBoolParameterSettingProxyItem(IndicatorRenderSeriesViewModelWapperBase indicatorRenderSeriesViewModelWapperBase, ParameterTypeEnum parameterType) : base(indicatorRenderSeriesViewModelWapperBase, parameterType)
        {
        }
    }
}
