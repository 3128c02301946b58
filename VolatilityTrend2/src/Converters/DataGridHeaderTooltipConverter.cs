/*
 * Turns data grid header text into a tooltip. Four straddle headers are mapped to localized
 * strings through the module's language support, and any other header, including null, is returned
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VolatilityTrend2.Enums;

namespace VolatilityTrend2.Converters
{
    class DataGridHeaderTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch(value?.ToString())
            {
                case "STD":
                    return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.Straddle");
                case "STD Chg(%)":
                    return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.StraddleChg");
                case "STD TV(%)":
                    return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ATV");
                case "STD TV Chg(%)":
                    return VolatilityTrend2Module.m_objLanguageSupport.GetString("VolatilityTrend2.ATVPercent");
                // Unmatched text falls through here, so each header's spelling and spacing must
                // match its case exactly.
                default:
                    return value;
            }
        }

        /// <summary>
        /// The conversion is one-way, and nothing is pushed back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
