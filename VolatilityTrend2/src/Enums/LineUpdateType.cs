/*
 * When lines update, on each tick or at bar close, each with a Description key.
 */
using System.ComponentModel;

namespace VolatilityTrend2.Enums
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum LineUpdateType
    {
        [Description("VolatilityTrend2.OnTick")]
        OnTick = 0,
        [Description("VolatilityTrend2.OnBarClose")]
        OnBarClose = 1
    }
}
