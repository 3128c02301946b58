/*
 * Formats double values on axis and cursor labels with a format whose number of optional decimals
 * follows the tick size.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace PositionAnalyzerPortfolio.Provider
{
    public class XAxisLabelProvider : LabelProviderBase
    {
        public string Format { get; private set; } = "0.###";

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return this.FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            if (dataValue is double)
            {
                return ((double)dataValue).ToString(this.Format);
            }
            return dataValue.ToString();
        }

        /// <summary>
        /// For example, tickSize 2 gives "0.##", so 1.5 shows as 1.5 and 1.257 as 1.26; tickSize 0
        /// gives "0", which rounds to whole numbers.
        /// </summary>
        public void SetTickSize(byte tickSize)
        {
            if (tickSize > 0)
            {
                Format = "0." + new string('#', tickSize);
            }
            else
            {
                Format = "0";
            }
        }
    }
}
