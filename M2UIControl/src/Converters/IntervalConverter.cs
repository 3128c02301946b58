/*
 * Links interval buttons to the current interval and IntervalType. Each button's parameter has the
 * form "number suffix", for example "5 M". Convert returns true only for the button that matches
 * the current pair. ConvertBack parses the checked button's parameter, stores the pair, raises
 * OnIntervalChanged and returns the pair. Both directions share m_arrValues.
 */
using M2UIControl.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace M2UIControl.Converters
{
    internal class IntervalConverter : IMultiValueConverter
    {
        /// <summary>
        /// Holds the last interval and type pair seen by either direction. ConvertBack returns this
        /// array, so an unchecked button yields the last stored pair, or null if nothing has run
        /// yet.
        /// </summary>
        private object[] m_arrValues;

        public event Action<int, IntervalType> OnIntervalChanged;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strValue = "";

            // Before the view's DataContext is set the values are unset: no button matches. An
            // unlisted type leaves the suffix empty, so no parameter matches.
            if (!(values[1] is IntervalType))
                return false;
            switch ((IntervalType)values[1])
            {
                case IntervalType.Second:
                    strValue = "S";
                    break;
                case IntervalType.Minute:
                    strValue = "M";
                    break;
                case IntervalType.Day:
                    strValue = "D";
                    break;
                default:
                    break;
            }

            // Created on first use and then reused, so both directions keep writing into the same
            // array.
            if(m_arrValues == null)
            {
                m_arrValues = new object[2];
            }
            m_arrValues[0] = values[0];
            m_arrValues[1] = values[1];

            // Worked example: an interval of 5 with Minute gives "5 M", which marks only the
            // button whose parameter is "5 M" as checked.
            if (parameter.ToString() == string.Format("{0} {1}", values[0], strValue))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only a checked button parses its parameter and raises the event. Unchecking one
            // returns the stored pair unchanged.
            if((bool)value == true)
            {
                string[] arrParameter = parameter.ToString().Split(' ');

                // int.Parse throws if the part before the space is not a number.
                int iParamInterval = int.Parse(arrParameter[0]);
                IntervalType enumType = IntervalType.Second;

                if (m_arrValues == null)
                {
                    m_arrValues = new object[2];
                }
                m_arrValues[0] = iParamInterval;

                // A suffix other than S, M or D keeps the Second value set above.
                switch (arrParameter[1])
                {
                    case "S":
                        enumType = IntervalType.Second;
                        break;
                    case "M":
                        enumType = IntervalType.Minute;
                        break;
                    case "D":
                        enumType = IntervalType.Day;
                        break;
                    default:
                        break;
                }

                m_arrValues[1] = enumType;

                // Subscribers receive the parsed pair.
                OnIntervalChanged?.Invoke(iParamInterval, enumType);
            }
            return m_arrValues;
        }
    }
}
