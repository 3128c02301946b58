/*
 * Converts between a Set/Add mode and a bool so that two check or radio controls can each bind to
 * one mode value. Each control passes its own mode name as the converter parameter. Convert
 * returns true only when the bound mode matches that name. ConvertBack returns the named mode when
 * the control becomes checked.
 */
using SpreadTrade.DataModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SpreadTrade.Converter
{
    [ValueConversion(typeof(NumberSetterOperatingTypeEnum), typeof(bool))]
    class NumberSetterOperatingTypeEnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                // Matching is ordinal and case-sensitive, so a parameter of "add" never yields
                // true.
                string enumStr = parameter.ToString();
                // A null or non-enum value gives false, as does a null parameter.
                if (value is NumberSetterOperatingTypeEnum)
                {
                    switch ((NumberSetterOperatingTypeEnum)value)
                    {
                        case NumberSetterOperatingTypeEnum.Set:
                            // Example: mode Add with parameter "Add" gives true, and with
                            // parameter "Set" gives false.
                            return "Set" == enumStr;
                        case NumberSetterOperatingTypeEnum.Add:
                            return "Add" == enumStr;
                        default:
                            break;
                    }
                }
            }
            return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A button being unchecked (false) leaves the mode as the checked button set it.
            if (value is bool isChecked && !isChecked)
            {
                return Binding.DoNothing;
            }
            // The returned mode comes from the parameter. A null or unrecognised parameter
            // gives Set.
            NumberSetterOperatingTypeEnum Result = NumberSetterOperatingTypeEnum.Set;
            if (parameter != null)
            {
                switch (parameter.ToString())
                {
                    case "Add":
                        Result = NumberSetterOperatingTypeEnum.Add;
                        break;
                    case "Set":
                        Result = NumberSetterOperatingTypeEnum.Set;
                        break;
                    default:
                        break;
                }
            }
            return Result;
        }
    }
}
