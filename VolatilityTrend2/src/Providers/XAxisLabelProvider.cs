/*
 * Formats DateTime axis and cursor labels as yyyy/MM/dd HH:mm:ss. Text appears only for years from
 * 2000 through DisplayLimitTime. Out-of-range times, non-DateTime values and formatting errors all
 * give an empty string.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using VolatilityTrend2.Models;

namespace VolatilityTrend2.Providers
{
    public class XAxisLabelProvider : LabelProviderBase
    {
        public DateTime CursorTime;            // 紀錄游標目前的時間
        /// <summary>
        /// Defaults to DateTime.MinValue, so every label stays blank until this is set.
        /// </summary>
        public DateTime DisplayLimitTime;   // 時間右上顯示極限

        public override string FormatCursorLabel(IComparable dataValue)
        {
            try
            {
                if (dataValue is DateTime)
                {
                    DateTime dt = (DateTime)dataValue;
                    // Stored before the range check, so CursorTime updates even when the label
                    // comes out blank.
                    CursorTime = dt;    // 記錄下游標的時間

                    if (dt.Year >= 2000 && dt <= DisplayLimitTime)
                    {
                        return ((DateTime)dataValue).ToString("yyyy/MM/dd HH:mm:ss");
                    }
                }
            }
            catch
            {
            }

            return "";
        }

        public override string FormatLabel(IComparable dataValue)
        {
            try
            {
                if (dataValue is DateTime)
                {
                    DateTime dt = (DateTime)dataValue;
                    if (dt.Year >= 2000 && dt <= DisplayLimitTime)
                    {
                        return ((DateTime)dataValue).ToString("yyyy/MM/dd HH:mm:ss");
                    }
                }
            }
            catch
            {
            }

            return "";
        }
    }
}
