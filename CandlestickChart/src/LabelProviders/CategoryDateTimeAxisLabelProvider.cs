/*
 * Formats X axis values, and the cursor label identically, as year/month/day with 24-hour hours
 * and minutes.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;
namespace CandlestickChart.LabelProviders
{
    public class CategoryDateTimeAxisLabelProvider : LabelProviderBase
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // Values must be boxed DateTime or the cast throws.
            return ((DateTime)dataValue).ToString("yyyy/MM/dd HH:mm");
        }
    }
}
