/*
 * Formats Y-axis tick and cursor labels for double values, either with a fixed number of decimals
 * chosen at construction or as a two-decimal percentage; cursor labels use the same formatting as
 * tick labels.
 */
using M2UIControl.Utilities;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace M2UIControl.Providers
{
    /// <summary>
    /// Y軸的標籤格式化
    /// </summary>
    internal class YAxisLabelProvider : LabelProviderBase
    {
        #region Constructors
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="iDecimalPoint">小數點位數</param>
        public YAxisLabelProvider(int iDecimalPoint = 2)
        {
            // Builds a standard fixed-point format string; the default of 2 gives "F2", so 3.14159
            // is shown as "3.14".
            m_strPointFormat = string.Format("F{0}", iDecimalPoint);
        }

        #endregion Constructors


        /// <summary>
        /// 百分比模式
        /// </summary>
        public bool IsPercentMode { get; set; }

        /// <summary>
        /// Y軸的 label 格式化
        /// </summary>
        /// <param name="dataValue">Y軸座標值</param>
        /// <returns>格式化完畢後的字串</returns>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue); ;
        }

        /// <summary>
        /// Y軸的 label 格式化
        /// </summary>
        /// <param name="dataValue">Y軸座標值</param>
        /// <returns>格式化完畢後的字串</returns>
        public override string FormatLabel(IComparable dataValue)
        {
            try
            {
                if (dataValue is double)
                {
                    double d = (double)dataValue;
                    string strResult = "";
                    // Percent mode ignores the decimal setting and always uses two decimals: 1.234
                    // becomes "1.23%". The value is appended as it is, not multiplied by 100.
                    if (IsPercentMode)
                    {
                        strResult = d.ToString("F2") + "%";
                    }
                    else
                    {
                        strResult = d.ToString(m_strPointFormat);
                    }

                    if (strResult == null) return "";
                    return strResult;
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), false);
            }
            // Reached for non-double values or after a formatting exception, which is logged at
            // Info level.
            return "";
        }


        private readonly LogManager m_objLog = new LogManager("YAxisLabelProvider", "");
        private readonly string m_strPointFormat;
    }
}
