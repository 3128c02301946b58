/*
 * Labels a strike axis by looking up each tick value in a strike-to-suffix map passed in by the
 * caller. Ticks that are not in the map show no text.
 */
using System;
using System.Collections.Generic;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace VolCurveManager.Providers
{
    public class StrikeAxisLabelProvider : LabelProviderBase
    {
        public StrikeAxisLabelProvider(Dictionary<decimal, string> mapStrikeSuffix)
        {
            // The caller's dictionary itself is kept, not a copy, so later changes to it change
            // the labels.
            m_mapStrikeSuffix = mapStrikeSuffix;
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
        public override string FormatLabel(IComparable dataValue)
        {
            if (dataValue != null)
            {
                // The axis hands over a boxed double. It is unboxed first and then converted, so
                // 17500.0 becomes 17500m and can match a decimal key.
                decimal dNumber = (decimal)(double)dataValue;
                if (m_mapStrikeSuffix.ContainsKey(dNumber))
                {
                    // For example, key 17500 with suffix "C" gives "17500C".
                    return string.Format("{0}{1}", dNumber, m_mapStrikeSuffix[dNumber]);
                }
            }
            // Null values and strikes that are not in the map both give an empty label, which
            // hides ticks that fall between real strikes.
            return "";
        }

        /// <summary>
        /// Strike後面要加上'C' or 'P' (b71)
        /// </summary>
        private Dictionary<decimal, string> m_mapStrikeSuffix = new Dictionary<decimal, string>();
    }
}
