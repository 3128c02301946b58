/*
 * Formats Y values with two decimals and a percent sign, for example 12.3 becomes "12.30%". The
 * value is not multiplied by 100, so callers must pass percentages. Null gives an empty label.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace VolCurveManager.Providers
{
    public class YAxisLabelProviderPercentage : LabelProviderBase
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
        public override string FormatLabel(IComparable dataValue)
        {
            return dataValue != null ? ((double)dataValue).ToString("0.00") + "%" : "";
        }
    }
}
