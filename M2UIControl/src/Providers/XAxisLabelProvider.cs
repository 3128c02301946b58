/*
 * Formats X-axis tick and cursor labels for DateTime values, choosing precision from IntervalType.
 * It returns an empty string for anything that is not a DateTime, is before the year 2000, or is
 * later than DisplayLimitTime. The cursor path also records the last DateTime it saw in
 * CursorTime. Any exception is logged at Info level and yields an empty label.
 */
using M2UIControl.Enums;
using M2UIControl.Utilities;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace M2UIControl.Providers
{
    /// <summary>
    /// X軸的標籤格式化
    /// </summary>
    public class XAxisLabelProvider : LabelProviderBase
    {
        private readonly LogManager m_objLog = new LogManager("XAxisLabelProvider", "");

        /// <summary>
        /// Set on every cursor formatting call with a DateTime, even when the label is blanked
        /// because the time is out of range.
        /// </summary>
        public DateTime CursorTime;
        /// <summary>
        /// Upper bound for labelled times; until set it is DateTime.MinValue, so every time from
        /// 2000 on lies past it and all labels come out empty.
        /// </summary>
        public DateTime DisplayLimitTime;

        /// <summary>
        /// Interval Type
        /// </summary>
        public IntervalType IntervalType { get; set; }

        /// <summary>
        /// Converts the X axis cursor label value (the double representing X in data units) to a formatted string
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            try
            {
                if (dataValue is DateTime)
                {
                    DateTime time = (DateTime)dataValue;
                    CursorTime = time;
                    if (time.Year >= 2000 && time <= DisplayLimitTime)
                    {
                        return FormatDateTime((DateTime)dataValue);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), false);
            }
            return "";
        }

        /// <summary>
        /// Converts an X axis label value (the double representing X in data units) to a formatted string
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            try
            {
                if (dataValue is DateTime)
                {
                    DateTime time = (DateTime)dataValue;
                    if (time.Year >= 2000 && time <= DisplayLimitTime)
                    {
                        return FormatDateTime((DateTime)dataValue);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), false);
            }
            return "";
        }

        /// <summary>
        /// Format DateTime
        /// </summary>
        /// <param name="dtTime">The DateTime</param>
        /// <returns>Result</returns>
        private string FormatDateTime(DateTime dtTime)
        {
            // Second gives "yyyy/MM/dd HH:mm:ss", Minute drops the seconds, Day keeps only the
            // date, and any other type falls back to the seconds form; '/' in a custom format is
            // replaced by the current culture's date separator.
            if (IntervalType == IntervalType.Second)
            {
                return dtTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            else if (IntervalType == IntervalType.Minute)
            {
                return dtTime.ToString("yyyy/MM/dd HH:mm");
            }
            else if (IntervalType == IntervalType.Day)
            {
                return dtTime.ToString("yyyy/MM/dd");
            }
            else
            {
                return dtTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
        }
    }
}
