/*
 * Formats bound values for display in one direction only. With the converter parameter "1", the
 * value's text is parsed as a decimal and shown through the report view model's decimal
 * formatting, and "-" is passed through unchanged. With any other parameter, the value is unboxed
 * as an int and printed.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Utilities;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TCoreAPI;
using FilledReportModule.ViewModels;

namespace Order.Converter
{
    class NumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            if ((string)parameter == "1")
            {
                string val = value.ToString();
                if (val == "-")
                    return value;
                else
                {
                    decimal dval = 0;
                    // A failed parse leaves 0, so non-numeric text is shown as a formatted zero.
                    decimal.TryParse(val, out dval);

                    if (dval == decimal.MinValue)
                        return "-";

                    return FilledReportViewModel.DecimalToDisplay(dval);
                }
            }
            else
            {
                int nval = (int)value;
                return nval.ToString();
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

    }
}
