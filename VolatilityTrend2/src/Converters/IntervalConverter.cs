/*
 * Drives a set of interval toggles from one pair of values, an interval count and an IntervalType,
 * where each toggle's parameter is text such as "5 S" or "1 M". Convert checks a toggle against
 * the current pair. ConvertBack turns a checked toggle back into a pair and raises
 * OnIntervalChanged. Both share the last matched pair through two fields.
 */
using System;
using System.Windows.Data;
using VolatilityTrend2.Enums;

namespace VolatilityTrend2.Converters
{
    public class IntervalConverter : IMultiValueConverter
    {
        IntervalType m_enumIntervalType;
        int m_iInterval;
        public event Action<int, IntervalType> OnIntervalChanged;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string unit = "";
            switch ((IntervalType)values[1])
            {
                case IntervalType.Second:
                    unit = "S";
                    break;
                case IntervalType.Minute:
                    unit = "M";
                    break;
            }

            // Example: values 30 and Second build "30 S", so only the toggle with parameter "30 S"
            // returns true; other interval types get an empty unit, giving "30 ".
            if (parameter.ToString() == string.Format("{0} {1}", values[0], unit))
            {
                m_iInterval = (int)values[0];
                m_enumIntervalType = (IntervalType)values[1];
                return true;
            }
            else
            {
                return false;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] result = new object[2];
            result[0] = m_iInterval;
            result[1] = m_enumIntervalType;

            // An unchecked toggle returns the remembered pair, so the source keeps its current
            // interval.
            bool bValue = (bool)value;

            if (bValue)
            {
                var arrStrings = parameter.ToString().Split(' ');
                int iInterval;
                IntervalType enumIntervalType = IntervalType.Second;

                iInterval = int.Parse(arrStrings[0]);
                result[0] = iInterval;

                // An unknown unit letter falls back to Second.
                switch (arrStrings[1])
                {
                    case "S":
                        enumIntervalType = IntervalType.Second;
                        break;
                    case "M":
                        enumIntervalType = IntervalType.Minute;
                        break;
                }
                result[1] = enumIntervalType;

                m_iInterval = iInterval;
                m_enumIntervalType = enumIntervalType;

                OnIntervalChanged?.Invoke(iInterval, enumIntervalType);
            }

            return result;
        }
    }
}
