/*
 * Records one data subscription for a symbol: data type, period, requested time window, and
 * whether the response has arrived. The window's ends are also exposed as yyyyMMddHH integers for
 * comparison. FirstStartTime keeps the start from the first time StartTime was set.
 */
using SpreadTechChart.Enums;
using System;

namespace SpreadTechChart.Models
{
    /// <summary>
    /// 订阅的合约信息记录
    /// </summary>
    public class SubInfoModel
    {
        private DateTime _startTime;

        /// <summary>
        /// 标记是否已请求,
        /// <para>已完成：<see langword="true"/>, 等待中:<see langword="false"/></para>
        /// </summary>
        public bool IsReceived { get; set; }

        /// <summary>
        /// 合约名称
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// 起始时间
        /// </summary>
        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                // FirstStartTime is filled only while it is null, so later changes to StartTime
                // never alter it. Like StartTimeNum, it keeps hour precision, so minutes and
                // seconds are dropped and two starts within the same hour give equal numbers.
                if (FirstStartTime == null)
                    FirstStartTime = int.Parse(value.ToString("yyyyMMddHH"));
            }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 起始时间数字化
        /// </summary>
        public int StartTimeNum
            => int.Parse(_startTime.ToString("yyyyMMddHH"));

        /// <summary>
        /// 结束时间数字化
        /// </summary>
        public int EndTimeNum
            => int.Parse(EndTime.ToString("yyyyMMddHH"));

        /// <summary>
        /// 首次请求的开始时间
        /// </summary>
        public int? FirstStartTime { get; private set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public SubDataType SubDataType { get; set; }

        /// <summary>
        /// 订阅服务周期
        /// </summary>
        public PeriodType PeriodType { get; set; }

        public SubInfoModel(string symbol, SubDataType subDataType, PeriodType periodType)
        {
            // A new record counts as received (not waiting) until a caller marks it false for an
            // outstanding request.
            this.IsReceived = true;
            this.SubDataType = subDataType;
            this.PeriodType = periodType;
            this.Symbol = symbol;
        }

        public override string ToString()
        {
            return $"symbol:{Symbol}, startTime:{StartTime}. endTime:{EndTime}, subDataType:{SubDataType}, periodType:{PeriodType}";
        }
    }
}
