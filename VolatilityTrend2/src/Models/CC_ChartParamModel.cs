/*
 * Holds a chart's interval settings. Only PeriodItem raises property-change notifications through
 * Prism's SetProperty, so bindings to IntervalType or Interval will not see later changes.
 */
using Prism.Mvvm;
using VolatilityTrend2.Enums;

namespace VolatilityTrend2.Models
{
    public class CC_ChartParamModel : BindableBase
    {
        private CC_ParamSelectionItem _periodItem;
        public IntervalType IntervalType { get; set; }
        public int Interval { get; set; }
        public CC_ParamSelectionItem PeriodItem
        {
            get { return _periodItem; }
            set { SetProperty(ref _periodItem, value); }
        }

        public CC_ChartParamModel(IntervalType intervalType, int interval, 
            CC_ParamSelectionItem periodItem)
        {
            this.IntervalType = intervalType;
            this.Interval = interval;
            // Assigns the field directly, so construction raises no notification.
            _periodItem = periodItem;
        }
    }
}
