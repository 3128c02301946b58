/*
 * Turns data grid header text into a localized tooltip. Four exact header strings map to language
 * resource keys, and any other header passes through unchanged. The conversion is one-way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace VolCurveManager.Converters
{
    internal class DataGridHeaderTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null header switches on null, matches no case and falls to the default, which
            // returns null.
            switch (value == null ? null : value.ToString())
            {
                case "STD":
                    return VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.Straddle");
                case "STD Chg(%)":
                    return VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.StraddleChg");
                case "STD TV":
                    return VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.ATV");
                case "STD TV Chg(%)":
                    return VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.ATVPercent");
                default:
                    // Other headers, including ones that differ only in case or spacing, reuse the
                    // header value itself as the tooltip.
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
