/*
 * Chooses a foreground brush for a bound value according to the converter parameter. Brushes are
 * read from resources once, in static field initializers that run when the type is first used, and
 * every call returns one of these shared instances. Parameter "1" and any unrecognised value map
 * five change states, "2" maps three states, "6" uses the sign of an integer, and "String" uses
 * the sign of a decimal parsed from the value's text. Every branch except "String" unboxes the
 * value as Int32, so a null value throws there.
 */
using Prism.Mvvm;
using Prism.Commands;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using I4Framework;

namespace PositionTracker.Converter
{
    internal class ForegroundColorConverter : IValueConverter
    {
        /// <summary>
        /// These three-state brushes serve parameters "2", "6" and "String". OM_FG_Par is also the
        /// neutral and fallback brush for those branches.
        /// </summary>
        private static SolidColorBrush OM_FG_Up = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
        private static SolidColorBrush OM_FG_Down = Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
        private static SolidColorBrush OM_FG_Par = Func.GetResource("OM_FG_Par", null) as SolidColorBrush;

        /// <summary>
        /// These sign-based brushes are used only by parameter "6".
        /// </summary>
        private static SolidColorBrush BuyFG = Func.GetResource("BuyFG", null) as SolidColorBrush;
        private static SolidColorBrush SellFG = Func.GetResource("SellFG", null) as SolidColorBrush;

        /// <summary>
        /// These five-state brushes are used by parameter "1" and by the final fallback branch.
        /// </summary>
        private static SolidColorBrush PT_FG_Par = Func.GetResource("PT_FG_Par", null) as SolidColorBrush;
        private static SolidColorBrush PT_FG_Up = Func.GetResource("PT_FG_Up", null) as SolidColorBrush;
        private static SolidColorBrush PT_FG_Down = Func.GetResource("PT_FG_Down", null) as SolidColorBrush;
        private static SolidColorBrush PT_FG_UpperLimit = Func.GetResource("PT_FG_UpperLimit", null) as SolidColorBrush;
        private static SolidColorBrush PT_FG_LowerLimit = Func.GetResource("PT_FG_LowerLimit", null) as SolidColorBrush;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string p = (string)parameter;
            // The parameter is compared exactly, so "string" in lower case or " 1" with a space
            // falls through to the final else branch and gets the five-state mapping.
            if (p == "1")
            {
                Int32 item = (Int32)value;
                if (item == (int)I4Framework.Enums.ContentChange.Default)
                {
                    return PT_FG_Par;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Up)
                {
                    return PT_FG_Up;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Down)
                {
                    return PT_FG_Down;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.UpperLimit)
                {
                    return PT_FG_UpperLimit;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.LowerLimit)
                {
                    return PT_FG_LowerLimit;
                }
                else
                {
                    return PT_FG_Par;
                }
            }
            else if (p == "2")
            {
               
                // Only Default, Up and Down are told apart here. UpperLimit, LowerLimit and any
                // other state fall through to OM_FG_Par.
                Int32 item = (Int32)value;
                if (item == (int)I4Framework.Enums.ContentChange.Default)
                {
                    return OM_FG_Par;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Up)
                {
                    return OM_FG_Up;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Down)
                {
                    return OM_FG_Down;
                }
                return OM_FG_Par;

            }
            else if (p=="6")
            {
                Int32 item = (Int32)value;
                // Tests the sign of the raw integer: 5 gives BuyFG, -3 gives SellFG and 0 gives
                // OM_FG_Par.
                if (item == 0)
                {
                    return OM_FG_Par;
                }
                else if (item > 0)
                {
                    return BuyFG; 
                }
                return SellFG; 

            }
            else if(p=="String")
            {
                Decimal item;
                try
                {
                    // Any value type is accepted here because it is turned into text with
                    // ToString. That text is parsed with the current thread culture, not with the
                    // culture argument. For example, "12.5" gives OM_FG_Up, "-0.3" gives
                    // OM_FG_Down, and null or "abc" reaches the OM_FG_Par return after the block.
                    if (value != null && Decimal.TryParse(value.ToString(), out item))
                    {
                       
                        if (item > 0)
                        {
                            return OM_FG_Up;
                        }
                        else if (item < 0)
                        {
                            return OM_FG_Down;
                        }
                        return OM_FG_Par;
                    }
                }
                catch
                {

                }
                // Also the result when anything in the try block throws, because the empty catch
                // swallows every exception.
                return OM_FG_Par;
            }
            else
            {
                // Applies the same five-state mapping as parameter "1" to every unrecognised
                // parameter, including null.
                Int32 item = (Int32)value;
                if (item == (int)I4Framework.Enums.ContentChange.Default)
                {
                    return PT_FG_Par;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Up)
                {
                    return PT_FG_Up;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.Down)
                {
                    return PT_FG_Down;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.UpperLimit)
                {
                    return PT_FG_UpperLimit;
                }
                else if (item == (int)I4Framework.Enums.ContentChange.LowerLimit)
                {
                    return PT_FG_LowerLimit;
                }
                else
                {
                    return PT_FG_Par;
                }
            }
        }

        /// <summary>
        /// Conversion is one-way only, so writing back through this converter throws
        /// NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
