/*
 * Binds a column's visibility to one index of a list of flags, with the converter parameter giving
 * the index as text, and writes user changes back into that list in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace VolatilityTrend2.Converters
{
    class ColumnVisibilityConverter : IValueConverter
    {
        List<bool> m_arrVisible;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<bool> arrVisible = (List<bool>)value;
            int iIndex = int.Parse(parameter.ToString());

            // Only the first list seen is kept, and ConvertBack writes into that one even if later
            // bindings pass another.
            if (m_arrVisible == null)
            {
                m_arrVisible = arrVisible;
            }

            // An index past the end counts as visible.
            if (arrVisible.Count > iIndex)
            {
                return arrVisible[iIndex];
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int iIndex = int.Parse(parameter.ToString());

            if (m_arrVisible != null && m_arrVisible.Count > iIndex)
            {
                m_arrVisible[iIndex] = (bool)value;
            }

            return Binding.DoNothing;
        }
    }
}
