/*
 * Blanks out zero numbers for display. A zero of any listed numeric type becomes an empty string.
 * Every other value, whether non-zero or of another type, is returned as it came. Converting back
 * hands the value through untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PositionAnalyzerPortfolio.Converter;

[ValueConversion(typeof(string), typeof(object))]
internal class TextNumberConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null)
        {
            // Types missing from the list, such as sbyte or string, reach the final return
            // unchanged.
            switch (value)
            {
                case decimal decimalValue:
                    if (decimalValue == 0)
                        return string.Empty;
                    break;

                // Floating types use a tolerance instead of exact zero: 0.00005 and -0.00009 are
                // blanked, while 0.0001 itself is shown because the test is strictly less than.
                case double doubleValue:
                    if (Math.Abs(doubleValue) < 0.0001)
                        return string.Empty;
                    break;

                case float floatValue:
                    if (Math.Abs(floatValue) < 0.0001)
                        return string.Empty;
                    break;

                case int intValue:
                    if (intValue == 0)
                        return string.Empty;
                    break;

                case byte byteValue:
                    if (byteValue == 0)
                        return string.Empty;
                    break;

                case long longValue:
                    if (longValue == 0)
                        return string.Empty;
                    break;

                case short shortValue:
                    if (shortValue == 0)
                        return string.Empty;
                    break;

                case ushort ushortValue:
                    if (ushortValue == 0)
                        return string.Empty;
                    break;

                case uint uintValue:
                    if (uintValue == 0)
                        return string.Empty;
                    break;

                case ulong ulongValue:
                    if (ulongValue == 0)
                        return string.Empty;
                    break;
            }
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A blanked cell comes back as an empty string, not as zero. No parsing happens here.
        return value;
    }
}
