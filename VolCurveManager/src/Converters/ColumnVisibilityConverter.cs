/*
 * Converts a List<bool> plus a column index parameter into that column's visibility flag. The
 * first list it receives is cached, so ConvertBack writes a toggled flag straight into that same
 * list rather than returning a value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SciChart.Charting.Visuals;
using System.Collections.Generic;

namespace VolCurveManager.Converters
{
    internal class ColumnVisibilityConverter : IValueConverter
    {
        List<bool> m_arrVisible;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<bool> arrVisible = (List<bool>)value;
            int nIndex = System.Convert.ToInt32(parameter.ToString());

            if (m_arrVisible == null)
            {
                // Only the first list is kept; lists passed in later are read but never written
                // back.
                m_arrVisible = arrVisible;
            }

            if (arrVisible.Count > nIndex)
            {
                return arrVisible[nIndex];
            }
            // A missing entry defaults to visible; for example, index 5 on a three-item list gives
            // true.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int nIndex = System.Convert.ToInt32(parameter.ToString());
            if (m_arrVisible != null && m_arrVisible.Count > nIndex)
            {
                m_arrVisible[nIndex] = (bool)value;
            }
            return Binding.DoNothing;
        }
    }
}
