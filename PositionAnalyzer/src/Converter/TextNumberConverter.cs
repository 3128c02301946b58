/*
 * Blanks zero numbers for display. When the bound value is a zero of one of the listed numeric
 * types, Convert returns an empty string; otherwise it passes the original object through
 * unchanged. Decimal and the integer types must equal zero exactly, while double and float count
 * as zero when their absolute value is below 0.0001. ConvertBack hands back whatever the target
 * supplies without parsing it.
 */
using System;
using System.Windows.Data;

namespace PositionAnalyzer.Converter
{
    /// <summary>
    /// 文字数值转换器
    /// </summary>
    [ValueConversion(typeof(string), typeof(object))]
    internal class TextNumberConverter : IValueConverter
    {
        #region Public Methods and Operators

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
            // A null value skips every test and is returned as null.
            if (value != null)
            {
                // The checks use "is" on the boxed value, so only the listed types are blanked. A
                // zero of an unlisted type, such as sbyte or char, is returned unchanged.
                if (value is decimal)
                {
                    var number = (decimal)value;
                    if (number == decimal.Zero)
                    {
                        return string.Empty;
                    }
                }
                else if (value is double)
                {
                    var number = (double)value;
                    // Example: 0.00005 and -0.00009 become empty strings. Exactly 0.0001 fails the
                    // strict comparison and is shown, and so is -0.0002.
                    if (Math.Abs(number) < 0.0001)
                    {
                        return string.Empty;
                    }
                }
                else if (value is float)
                {
                    var number = (float)value;
                    // Uses the same 0.0001 threshold as double; the float result of Math.Abs is
                    // widened to double for the comparison.
                    if (Math.Abs(number) < 0.0001)
                    {
                        return string.Empty;
                    }
                }
                else if (value is Int32)
                {
                    var number = (int)value;
                    if (number == 0)
                    {
                        return string.Empty;
                    }
                }
                else if (value is byte)
                {
                    var number = (byte)value;
                    if (number == 0)
                    {
                        return string.Empty;
                    }
                }
                else if (value is Int64)
                {
                    var number = (Int64)value;
                    if (number == 0)
                    {
                        return string.Empty;
                    }
                }
                else if (value is Int16)
                {
                    var number = (Int16)value;
                    if (number == 0)
                    {
                        return string.Empty;
                    }
                }
                else if (value is ushort)
                {
                    var number = (ushort)value;
                    if (number == 0)
                    {
                        return string.Empty;
                    }
                }
                else if (value is UInt32)
                {
                    var number = (uint)value;
                    if (number == 0)
                    {
                        return string.Empty;
                    }
                }
                else if (value is UInt64)
                {
                    var number = (ulong)value;
                    if (number == 0)
                    {
                        return string.Empty;
                    }
                }
            }

            // Non-zero and unlisted values come back as the original object, not as a formatted
            // string, so any formatting is left to the binding.
            return value;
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
            // Nothing is parsed on the way back. An empty string entered in the target reaches the
            // source as an empty string, not as zero.
            return value;
        }

        #endregion
    }
}
