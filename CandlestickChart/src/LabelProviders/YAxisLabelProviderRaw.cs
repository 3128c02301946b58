/*
 * Formats Y axis and cursor values as fixed-point numbers with three decimals unless
 * SetFloatDigits changes the count.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;
namespace CandlestickChart.LabelProviders
{
    public class YAxisLabelProviderRaw : LabelProviderBase
    {
        private string _Format = "f3";
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
        public void SetFloatDigits(int digits)
        {
            // Digits 2 gives "f2", so 12.3456 shows as 12.35.
            _Format = string.Format("f{0}", digits);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            var value = dataValue.ToString();
            // The unboxing cast needs a boxed double; other numeric types throw.
            return ((double)dataValue).ToString(_Format);
        }

    }
}
