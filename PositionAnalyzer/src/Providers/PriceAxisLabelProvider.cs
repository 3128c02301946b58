using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace PositionAnalyzer.Providers
{
    /// <summary>
    /// Labels of the price (X) axis: axis labels in the tick-size format, the cursor in the cursor format, and in
    /// percentage mode (X as percent of the underlying price) a "%" after each.
    /// </summary>
    public class PriceAxisLabelProvider : LabelProviderBase
    {
        public PriceAxisLabelProvider(string strDigitFormat, string strCursorDigitFormat, bool bIsPercentageMode)
        {
            DigitFormat = strDigitFormat;
            CursorDigitFormat = strCursorDigitFormat;
            IsPercentageMode = bIsPercentageMode;
        }

        public string DigitFormat { get; }
        public string CursorDigitFormat { get; }
        public bool IsPercentageMode { get; }

        public override string FormatLabel(IComparable dataValue)
        {
            return Format(dataValue, DigitFormat);
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return Format(dataValue, CursorDigitFormat);
        }

        private string Format(IComparable dataValue, string strFormat)
        {
            string strText = dataValue is IFormattable objValue ? objValue.ToString(strFormat, null) : dataValue?.ToString();
            return IsPercentageMode ? strText + "%" : strText;
        }
    }
}
