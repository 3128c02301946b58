/*
 * Maps a YAxisType to its enum ordinal for use as a combo-box index, and back again. This relies
 * on the list items appearing in the enum's declared order. Input of the wrong type falls back to
 * PnLFloatProfitByDay, which is index 0.
 */
using PositionAnalyzer.DataStruct;
using System;
using System.Windows.Data;

namespace PositionAnalyzer.Converter
{
    /// <summary>
    /// Y轴类型转化为下拉框索引
    /// </summary>
    internal class YAxisTypeToSelectedIndexConverter : IValueConverter
    {
        /// <summary>
        /// 正向转换
        /// </summary>
        /// <param name="value">属性值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">全球化，本地化</param>
        /// <returns>数据或字符串</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is YAxisType)
            {
                // The index is the ordinal. Example: Theta, declared fifth, becomes 4.
                return (int)value;
            }
            else
            {
                return (int)YAxisType.PnLFloatProfitByDay;
            }
        }

        /// <summary>
        /// 反向转换
        /// </summary>
        /// <param name="value">属性值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">全球化，本地化</param>
        /// <returns>数据或字符串</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                int index = (int)value;
                // The cast does no range check. A SelectedIndex of -1 or 9 becomes an undefined
                // YAxisType value instead of falling back to the default.
                return (YAxisType)index;
            }
            else
            {
                // Non-int input, including null, maps back to PnLFloatProfitByDay.
                return YAxisType.PnLFloatProfitByDay;
            }
        }
    }
}
