/*
 * Formats Y-axis labels with a numeric format string that can be changed while the provider is in
 * use. The cursor label and the tick labels share that format.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace VolCurveManager.Providers
{
    /// <summary>
    /// 用來設定Y軸數值的精確度
    /// </summary>
    internal class YAxisLabelProviderRaw : LabelProviderBase
    {
        private string _valueFormat;

        /// <summary>
        /// 建構，預設精度為小數點兩位
        /// </summary>
        public YAxisLabelProviderRaw()
        {
            // "F2" gives fixed two decimals, for example 0.1234 becomes "0.12".
            _valueFormat = "F2";
        }

        /// <summary>
        /// 建構子可用來決定要顯示的數值的精度
        /// </summary>
        /// <param name="valueFormat">小數點格式</param>
        public YAxisLabelProviderRaw(string valueFormat)
        {
            _valueFormat = valueFormat;
        }

        /// <summary>
        /// Later labels use the new format once the chart asks for them again. The string is not
        /// checked here, so a bad format only fails when a label is drawn.
        /// </summary>
        public void UpdateFormat(string valueFormat)
        {
            _valueFormat = valueFormat;
        }

        /// <summary>
        /// 繪製游標時的格式
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        /// <summary>
        /// 繪製座標軸時的格式
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            // Non-null values must be boxed doubles, otherwise the cast throws.
            return dataValue != null ? ((double)dataValue).ToString(_valueFormat) : "";
        }
    }
}
