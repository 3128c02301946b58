using System;

namespace SpreadTechChart.Models
{
    /// <summary>
    /// 图表数据结构
    /// </summary>
    public class DataModel
    {
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TradingTime { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// NaN marks a point that has no value yet; the palette providers treat a NaN value as
        /// down.
        /// </summary>
        public DataModel()
        {
            Value = double.NaN;
        }
    }
}
