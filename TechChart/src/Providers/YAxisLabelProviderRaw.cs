/*
 * Formats numeric Y-axis labels with a standard .NET numeric format string, three fixed decimals
 * by default. When the KMB flag is set, axis labels are shortened with a K, M or B suffix through
 * ToKMB, while cursor labels always use the full format. NaN values produce null, so no label is
 * drawn.
 */
using System;
using System.Globalization;
using SciChart.Charting.Model;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace TechChart.Providers
{
    public class YAxisLabelProviderRaw : LabelProviderBase
    {
        private string _format = "f3";
        private bool _isKMB;

        public string Format
        {
            get { return _format; }
        }

        public bool IsKMB
        {
            get{ return _isKMB; }
        }

        public YAxisLabelProviderRaw(int digits)
        {
            // For example, 2 digits gives the format f2, so 3.14159 shows as 3.14.
            _format = String.Format("f{0}", digits);
        }
        public YAxisLabelProviderRaw(string format, bool isKMB)
        {
            _format = format;
            _isKMB = isKMB;
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel((double)dataValue, true);
        }

        public void SetFloatDigits(int digits)
        {
            _format = string.Format("f{0}", digits);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            return FormatLabel((double) dataValue);
        }

        private string FormatLabel(double value, bool fromCursor = false)
        {
            if (double.IsNaN(value))
                return null;

            if (_isKMB && !fromCursor)
            {
                return ToKMB(value);
            }

            return value.ToString(_format);
        }

        public string ToKMB(double num)
        {
            // Each comma right before the decimal point divides by 1000, so 1234567 falls to the M
            // branch and shows as 1.23M, and 1500 shows as 1.5K.
            if (num > 999999999 || num < -999999999)
                return num.ToString("0,,,.###B", CultureInfo.InvariantCulture);
            if (num > 999999 || num < -999999)
                return num.ToString("0,,.##M", CultureInfo.InvariantCulture);

            if (num > 999 || num < -999)
                return num.ToString("0,.#K", CultureInfo.InvariantCulture);

            return num.ToString("0.##", CultureInfo.InvariantCulture);
        }

    }
}
