/*
 * Maps an integer change state to a resource looked up by key, for one-way WPF bindings. The
 * converter parameter picks which family of resources is used. "1", "3" and any other value,
 * including null, yield a SolidColorBrush from the PT_BG_* keys. "2" yields a Style from the
 * OrderManager_ButtonStyle_* keys. Resources are fetched on every call rather than cached, and a
 * resource of the wrong type comes back as null because of the as-cast.
 */
using Prism.Commands;
using System;
using System.Windows;
using System.Windows.Data;
using I4Framework;
using System.Windows.Media;

namespace PositionTracker.Converter
{
    internal class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed Int32. A null, a boxed long or a string makes this
            // unboxing throw, and nothing here catches that exception.
            Int32 item = (Int32)value;
            // The parameter must be a string or null, because any other type makes this cast
            // throw. The comparisons below are exact and case-sensitive.
            string p = (string)parameter;

            // Five states have their own brush. Any state value not listed falls back to the Par
            // brush, the same as Default.
            if (p == "1" || p == "3")
            {
                if (item == (int)I4Framework.Enums.ContentChange.Default)
                {
                    return Func.GetResource("PT_BG_Par", null) as SolidColorBrush;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Up)
                {
                    return Func.GetResource("PT_BG_Up", null) as SolidColorBrush;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Down)
                {
                    return Func.GetResource("PT_BG_Down", null) as SolidColorBrush;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.UpperLimit)
                {
                    return Func.GetResource("PT_BG_UpperLimit", null) as SolidColorBrush;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.LowerLimit)
                {
                    return Func.GetResource("PT_BG_LowerLimit", null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("PT_BG_Par", null) as SolidColorBrush;
                }
            }
            else if (p == "2")
            {
                // In this branch the result is a Style rather than a brush, so the binding target
                // property has to accept a Style.
                if (item == (int)I4Framework.Enums.ContentChange.Default)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_Par", null) as Style;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Up)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_Up", null) as Style;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Down)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_Down", null) as Style;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.UpperLimit)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_UpperLimit", null) as Style;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.LowerLimit)
                {
                    return Func.GetResource("OrderManager_ButtonStyle_LowerLimit", null) as Style;
                }
                else
                {
                    return Func.GetResource("OrderManager_ButtonStyle_Par", null) as Style;
                }
            }

            // Reached for any parameter other than "1", "2" or "3", and repeats the brush mapping
            // of the "1"/"3" branch. For example, the value Up with a null parameter gives the
            // PT_BG_Up brush.
            if (item == (int)I4Framework.Enums.ContentChange.Default)
            {
                return Func.GetResource("PT_BG_Par", null) as SolidColorBrush;
            }
            else if (item == (int)I4Framework.Enums.ContentChange.Up)
            {
                return Func.GetResource("PT_BG_Up", null) as SolidColorBrush;
            }
            else if (item == (int)I4Framework.Enums.ContentChange.Down)
            {
                return Func.GetResource("PT_BG_Down", null) as SolidColorBrush;
            }
            else if (item == (int)I4Framework.Enums.ContentChange.UpperLimit)
            {
                return Func.GetResource("PT_BG_UpperLimit", null) as SolidColorBrush;
            }
            else if (item == (int)I4Framework.Enums.ContentChange.LowerLimit)
            {
                return Func.GetResource("PT_BG_LowerLimit", null) as SolidColorBrush;
            }
            else
            {
                return Func.GetResource("PT_BG_Par", null) as SolidColorBrush;
            }

        }

        /// <summary>
        /// Conversion is one-way only, so a TwoWay or OneWayToSource binding through this converter
        /// gets NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
