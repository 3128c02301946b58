/*
 * Formats Greeks grid values as text rounded to two decimal places. Null, DBNull or unparsable
 * input gives "0.00". The gap column's values pass through unchanged.
 */
using System.Globalization;
using System.Windows.Data;

using System;

using PositionAnalyzerPortfolio.Model;

namespace PositionAnalyzerPortfolio.Converter;

[ValueConversion(typeof(object), typeof(string))]
public class GreeksDataGridCellStringFormatConverter : IValueConverter
{
    static readonly int decimals = 2;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter != null && parameter.ToString() == ColumnName.COLUMN_NAME_GAP)
        {
            return value;
        }

        if (value != null)
        {
            if (value == DBNull.Value)
                return "0.00";

            if (value.GetType() == typeof(decimal))
            {
                // Math.Round rounds half to even and does not pad to two places: 2.345m gives
                // "2.34", and 1.5m gives "1.5". ToString uses the current culture, not the culture
                // argument.
                return Math.Round((decimal)value, decimals).ToString();
            }
            if (decimal.TryParse(value.ToString(), out decimal result))
            {
                return Math.Round(result, decimals).ToString();
            }
        }

        return "0.00";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
