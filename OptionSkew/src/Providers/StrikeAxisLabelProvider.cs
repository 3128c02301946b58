/*
 * Formats X-axis tick and cursor labels for the skew chart. In Time, Delta and StandardStrike
 * modes, values get two decimals. In any other mode they use the display format given to the
 * constructor and may gain a suffix looked up by exact strike. Any failure yields an empty label.
 */
using OptionSkew.Enums;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Collections.Generic;

namespace OptionSkew.Providers
{
    public class StrikeAxisLabelProvider : LabelProviderBase
    {
        public bool DisplayStockSplit { get; set; }
        private readonly Dictionary<decimal, string> m_mapStrikeSuffix = new Dictionary<decimal, string>();
        private readonly string m_strDisplayFormat = "#";
        /// <summary>
        /// Holds SkewType's default value until SetMode is called.
        /// </summary>
        private SkewType m_enumType;

        public StrikeAxisLabelProvider(Dictionary<decimal, string> mapStrikeSuffix, string strDisplayFormat)
        {
            m_mapStrikeSuffix = mapStrikeSuffix;
            m_strDisplayFormat = strDisplayFormat;
        }

        public void SetMode(SkewType enumType)
        {
            m_enumType = enumType;
        }

        public override string FormatCursorLabel(System.IComparable dataValue)
        {
            try
            {
                // The unboxing cast throws for anything but a boxed double; that case and NaN both
                // produce an empty cursor label.
                if (double.IsNaN((double)dataValue))
                {
                    return "";
                }
                return FormatLabel(dataValue);
            }
            catch
            { }
            return "";
        }

        public override string FormatLabel(System.IComparable dataValue)
        {
            string strResult;
            try
            {
                // Converting NaN or an out-of-range double to decimal throws, and the catch turns
                // that into "". The decimal key must equal the map key exactly: 105.5 finds
                // 105.5m.
                decimal strikePrice = (decimal)(double)dataValue;
                if (m_enumType == SkewType.Time || m_enumType == SkewType.Delta || m_enumType == SkewType.StandardStrike)
                {
                    strResult = strikePrice.ToString("0.00");
                }
                else
                {
                    string tempStrikePrice = strikePrice.ToString(m_strDisplayFormat);
                    if (m_mapStrikeSuffix.TryGetValue(strikePrice, out string strSuffix))
                    {
                        // A suffix of "MS" is always shown, and any other suffix only when
                        // DisplayStockSplit is set. With format "#", a strike of 105 with suffix
                        // "A" reads "105A" or "105".
                        if (strSuffix == "MS" || DisplayStockSplit)
                        {
                            strResult = tempStrikePrice + strSuffix;
                        }
                        else
                        {
                            strResult = tempStrikePrice;
                        }
                    }
                    else
                    {
                        strResult = tempStrikePrice;
                    }
                }
            }
            catch
            {
                return "";
            }

            return strResult;
        }
    }
}
