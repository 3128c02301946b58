/*
 * Formats a Greek value for display through a multi-binding whose first item is the value and
 * whose second item is the PositionTrackerViewModel. Text that already carries a unit suffix is
 * passed through unchanged. Any other value is turned into a decimal and handed to the view model,
 * which formats it with GreeksToDisplayOri or GreeksToDisplayPer according to m_GreeksType. Every
 * failure path, including a caught exception, returns "-".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Predefine;
using I4Framework;

namespace PositionTracker.Converter
{
    /// <summary>
    /// Greeks值转换为字符\n注意转换器有两种字符
    /// 1 一种是普通转换{Binding Path=Gamma.Value, Converter={StaticResource valueConvert}}
    /// 2 一种是额外增加了一个参数用于转换{Binding Path =Gamma,Converter={StaticResource cgStringConvert},ConverterParameter={Binding}}
    /// 他们对于的转换方法不一样。不要擅自修改或者合并
    /// </summary>
    internal class GreeksToStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// Unit suffixes are read from resources once, when the type is first used. Incoming
        /// strings are matched against them to detect values that were already formatted.
        /// </summary>
        static string DisplayUnitString_100000000 = Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
        static string DisplayUnitString_10000 = Func.GetResource("DisplayUnitString.10000", "万").ToString();
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return "-";
                // A value[0] that is not a string, such as a boxed decimal or double, leaves input
                // null and is parsed from its ToString text in the block below.
                string input = value[0] as string;
                if (input != null)
                {
                    if (input.Contains(DisplayUnitString_100000000) || input.Contains(DisplayUnitString_10000))
                        return input;
                }
                // A literal "-" goes through the same parse, which fails, so "-" is returned
                // again.
                if (input == "-" || input == null)
                {
                    if (value[0] == null)
                        return "-";
                    // decimal.MinValue is the "not parsed" sentinel; TryParse sets zero on
                    // failure, so the sentinel is restored when the parse fails.
                    var temp = decimal.MinValue;
                    if (!decimal.TryParse(value[0].ToString(), out temp))
                        temp = decimal.MinValue;
                    if (temp == decimal.MinValue)
                        return "-";
                    input = temp.ToString();
                }
                decimal toCon = decimal.MinValue;
                decimal.TryParse(input, out toCon);
                if (toCon == decimal.MinValue)
                    return "-";
                // If the binding supplies fewer than two items, value[1] throws
                // IndexOutOfRangeException. The catch below logs it and the method returns "-".
                var model = value[1] as ViewModels.PositionTrackerViewModel;
                if (model == null)
                    return "-";
                return model.m_GreeksType == ViewModels.PositionTrackerViewModel.GreeksType.Ori
                    ? model.GreeksToDisplayOri(toCon) : model.GreeksToDisplayPer(toCon);
            }
            catch (Exception ex)
            {
                // Errors are logged with message and stack trace at Error level and are not
                // rethrown, so a bad binding shows "-" instead of breaking the view.
                PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)NLoggerLevel.Error);
            }
            return "-";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
