using System;
using System.Globalization;
using System.Windows.Data;
using VolCurveManager.Enums;

namespace VolCurveManager.Converters
{
    internal class ATMDisplayModeBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both the bound value and the parameter must already be ATMDisplayMode values; a null
            // or a string throws here.
            ATMDisplayMode mode = (ATMDisplayMode)value;
            ATMDisplayMode checkMode = (ATMDisplayMode)parameter;

            return mode == checkMode;
        }
        /// <summary>
        /// Returns the parameter when the control is checked, so checking it selects that mode; an
        /// unchecked control writes nothing back and leaves the newly chosen mode in place.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? (ATMDisplayMode)parameter : Binding.DoNothing;
        }
    }
}
