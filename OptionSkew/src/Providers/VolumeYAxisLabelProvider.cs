/*
 * Labels the volume Y axis with K, M and B abbreviations from GlobalFunction.FormatNumber for
 * double values, and falls back to ToString for other types; cursor labels match tick labels.
 */
using OptionSkew.Utilities;

using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace OptionSkew.Providers
{
    public class VolumeYAxisLabelProvider : LabelProviderBase
    {
        public override string FormatCursorLabel(System.IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(System.IComparable dataValue)
        {
            if (dataValue is double value)
            {
                return GlobalFunction.FormatNumber(value);
            }
            else
            {
                return dataValue.ToString();
            }
        }
    }
}
