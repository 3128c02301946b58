/*
 * Formats Y-axis and cursor labels as doubles with a numeric format string. The default is "f3",
 * which can be changed through SetValueFormat.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace SpreadTechChart.Providers
{
    public class YAxisLabelProviderRaw : LabelProviderBase
    {
        private string _format = "f3";

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return this.FormatLabel(dataValue);
        }

        public void SetValueFormat(string format)
        {
            _format = format;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // dataValue must be a double, or the cast throws. With "f3", 1.23456 becomes "1.235".
            var result = ((double)dataValue).ToString(_format);
            // When the formatted text is "NaN", null is returned instead of that text.
            if (result == "NaN")
            {
                result = null;
            }
            return result;
        }
    }
}
