/*
 * Formats Y-axis and cursor labels identically: fixed decimals chosen in the constructor, or, in
 * percent mode, always two decimals plus a % sign. Null or non-double values give an empty string.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace VolatilityTrend2.Providers
{
    class YAxisLabelProvider : LabelProviderBase
    {
        private readonly string _mStrPointFormat;

        public bool IsPercentMode { get; set; }

        public YAxisLabelProvider(int iDecimalPoint = 2)
        {
            // The default 2 gives format F2; passing 4 gives F4, so 3.14159 shows as 3.1416.
            this._mStrPointFormat = $"F{iDecimalPoint}";
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            try
            {
                if (dataValue != null)
                {
                    string strValue = "";

                    if (this.IsPercentMode)
                    {
                        // Percent mode only appends the sign without scaling: 12.3456 shows as
                        // 12.35%, and the constructor's decimals are ignored.
                        strValue = ((double)dataValue).ToString("F2") + "%";
                    }
                    else
                    {
                        // Unboxing needs an actual double; an int or other boxed type throws, and
                        // the catch turns that into an empty string.
                        strValue = ((double)dataValue).ToString(_mStrPointFormat);
                    }

                    return strValue;
                }
            }
            catch
            {
            }

            return "";
        }
    }
}
