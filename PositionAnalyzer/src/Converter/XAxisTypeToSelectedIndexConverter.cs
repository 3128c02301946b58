/*
 * Maps an XAxisType to a combo-box index and back: Price is index 0 and PricePercent is index 1.
 * Any other value falls back to Price, or index 0, in both directions.
 */
using PositionAnalyzer.DataStruct;
using System;
using System.Windows.Data;

namespace PositionAnalyzer.Converter
{
    /// <summary>
    /// X轴类型转化为下拉框索引,经典策略下combox的index
    /// </summary>
    internal class XAxisTypeToSelectedIndexConverter : IValueConverter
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
            // This unboxes the value directly, so a null value throws NullReferenceException
            // instead of reaching the default case.
            XAxisType xAxisType = (XAxisType)value;
            switch (xAxisType)
            {
                case XAxisType.Price:
                    return 0;
                case XAxisType.PricePercent:
                    return 1;
                default:
                    return 0;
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
            // The value is unboxed as an int, which a combo box's SelectedIndex supplies. Example:
            // -1, meaning no selection, hits the default case and maps back to Price.
            int xAxisType = (int)value;
            switch (xAxisType)
            {
                case 0:
                    return XAxisType.Price;
                case 1:
                    return XAxisType.PricePercent;
                default:
                    return XAxisType.Price;
            }
        }
    }
}
