/*
 * Line dash styles numbered 0 to 3. Each style carries a Description key in the same dotted
 * VolatilityTrend2 form as the language keys used for the chart titles.
 */
using System.ComponentModel;

namespace VolatilityTrend2.Enums
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum LineType
    {
        [Description("VolatilityTrend2.LineStyle.Solid")]
        Solid = 0,
        [Description("VolatilityTrend2.LineStyle.Dash")]
        Dash = 1,
        [Description("VolatilityTrend2.LineStyle.Dotted")]
        Dot = 2,
        [Description("VolatilityTrend2.LineStyle.DashDotted")]
        DashDot = 3,
    }
}
