/*
 * Formats category-axis values as times of day, and uses the same text for the cursor label and
 * the tick labels.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace VolCurveManager.Providers
{
    /// <summary>
    /// CategoryAxis的數值轉換器
    /// </summary>
    public class CategoryDateTimeAxisLabelProvider : LabelProviderBase
    {
        /// <summary>
        /// 當游標移動到刻度時，要顯示的值
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
        /// <summary>
        /// 刻度要顯示的值
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            // Each non-null value must be a boxed DateTime, otherwise the unboxing cast throws.
            // Only hours, minutes and seconds are shown, so points from two dates at the same time
            // get the same label.
            return dataValue != null ? ((DateTime)dataValue).ToString("HH:mm:ss") : "";
        }
    }
}
