/*
 * Builds a Thickness from four bound values. Primary-axis visibility and width set the right
 * margin, and secondary-axis visibility and width set the left margin. A side whose axis is hidden
 * stays at zero.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace M2UIControl.Converters
{
    public class AxisToLineStatusMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness margin = new Thickness();

            // Any binding that does not supply exactly four values gets a zero margin.
            if (values.Length != 4)
            {
                return margin;
            }

            bool isPrimaryVisible = false;
            // A value that is not a bool counts as hidden.
            if (values[0] is bool)
            {
                isPrimaryVisible = (bool)values[0];
            }
            
            if (isPrimaryVisible)
            {
                var primaryWidth = values[1];
                // A width that is not a double leaves the right margin at zero.
                if (primaryWidth is double)
                {
                    double dWidth = (double)primaryWidth;
                    margin.Right = dWidth;
                }
            }

            bool isSecondaryVisible = false;
            if (values[2] is bool)
            {
                isSecondaryVisible = (bool)values[2];
            }

            if (isSecondaryVisible)
            {
                var secondaryWidth = values[3];
                // The same rule applies to the secondary width, which sets the left margin.
                if (secondaryWidth is double)
                {
                    double dWidth = (double)secondaryWidth;
                    margin.Left = dWidth;
                }
            }

            return margin;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter only works one way, so nothing is converted back.
            return null;
        }
    }
}
