/*
 * Formats a day count for display, with the unit text taken from ILanguageSupport through the
 * service locator. Multiples of 365 become years: 730 shows as 2 plus the year text, and 30 shows
 * as 30 plus the day text. Since 0 % 365 is 0, a value of 0 shows as 0 years.
 */
using M2UIControl.Utilities;
using Puzzle.Predefine.Interfaces.Culture;
using System;
using System.Text;
using System.Windows.Data;
using CommonServiceLocator;

namespace M2UIControl.Converters
{
    internal class TimeAmountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var languageService = ServiceLocator.Current.GetInstance<ILanguageSupport>();

            if(value is int)
            {
                int iDay = (int)value;
                if((iDay % 365) == 0)
                {
                    int iYear = iDay / 365;
                    return string.Format("{0}{1}", iYear, languageService.GetString("M2UIControl.Year"));
                }
            }
            // Values that are not int, and day counts that are not whole years, are formatted as
            // they are with the day unit.
            return string.Format("{0}{1}", value, languageService.GetString("M2UIControl.Day"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way, and DoNothing leaves the source unchanged.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
