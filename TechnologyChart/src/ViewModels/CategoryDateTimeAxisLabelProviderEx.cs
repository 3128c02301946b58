using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using TechnologyChart.DataStruct;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// Labels of the chart's time axis: the date for day bars, date and minute for minute bars.
    /// </summary>
    public class CategoryDateTimeAxisLabelProviderEx : LabelProviderBase
    {
        public KTypeEnum KType { get; set; }

        public override string FormatLabel(IComparable dataValue)
        {
            return Format(dataValue, KType == KTypeEnum.Days ? "yyyy/MM/dd" : "MM/dd HH:mm");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return Format(dataValue, KType == KTypeEnum.Days ? "yyyy/MM/dd" : "yyyy/MM/dd HH:mm");
        }

        private static string Format(IComparable dataValue, string format)
        {
            return dataValue is DateTime dateTime ? dateTime.ToString(format) : dataValue?.ToString();
        }
    }
}
