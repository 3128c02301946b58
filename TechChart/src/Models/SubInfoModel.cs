/*
 * Describes a data subscription: symbol, data and period type, time range and parameters.
 * Assigning StartTime records the first start hour once, as a yyyyMMddHH integer, in
 * FirstStartTime. Update clears that record before assigning StartTime, so each Update starts a
 * new first. GreeksType is derived from the symbol in both the constructor and Update.
 */
using System;
using TechChart.Enums;

namespace TechChart.Models
{
    public class SubInfoModel
    {
        private DateTime _startTime;

        public bool IsReceived { get; set; }

        public string Symbol { get; set; }

        public string Param { get; set; }

        public string GreeksType { get; set; }
        public int FirstSubDays { get; set; }
        public int NextSubDays { get; set; }

        /// <summary>
        /// Only the first StartTime assigned after construction or Update is kept in
        /// FirstStartTime. Later assignments change StartTime but leave FirstStartTime as it was.
        /// </summary>
        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                if (!FirstStartTime.HasValue)
                {
                    FirstStartTime = int.Parse(value.ToString("yyyyMMddHH"));
                }
            }
        }

        /// <summary>
        /// 不直接保存intstartTime
        /// 方便此处区分是否是第一次sub
        /// </summary>
        public int StartTimeNum => int.Parse(_startTime.ToString("yyyyMMddHH"));

        public DateTime EndTime { get; set; }

        /// <summary>
        /// Computed on every read in the same yyyyMMddHH integer form as StartTimeNum.
        /// </summary>
        public int EndTimeNum => int.Parse(EndTime.ToString("yyyyMMddHH"));

        public int? FirstStartTime { get; private set; }

        public SubDataType SubDataType { get; set; }

        public PeriodType PeriodType { get; set; }

        public SubInfoModel(string symbol, SubDataType subDataType, PeriodType periodType)
        {
            FirstStartTime = null;
            IsReceived = true;
            SubDataType = subDataType;
            PeriodType = periodType;
            Symbol = symbol;
            SetGreeksType(symbol);
        }

        public void Update(string symbol, SubDataType subDataType, PeriodType periodType, DateTime startTime, DateTime endTime, string param, int firstSubDays, int nextSubDays)
        {
            // The reset has to come before StartTime is assigned below, so this call's startTime
            // becomes the new FirstStartTime. Reversing the order would leave FirstStartTime null.
            FirstStartTime = null;
            IsReceived = true;
            SubDataType = subDataType;
            PeriodType = periodType;
            Symbol = symbol;
            StartTime = startTime;
            EndTime = endTime;
            Param = param;
            FirstSubDays = firstSubDays;
            NextSubDays = nextSubDays;
            SetGreeksType(symbol);
        }

        public override string ToString()
        {
            return $"symbol:{Symbol}, startTime:{StartTime}. endTime:{EndTime}, subDataType:{SubDataType}, periodType:{PeriodType}, " +
                   "param:" + Param;
        }

        private void SetGreeksType(string symbol)
        {
            // Symbols containing ".F." get "Volatility", and every other symbol gets "REAL".
            if (symbol.Contains(".F."))
            {
                GreeksType = "Volatility";
            }
            else
            {
                GreeksType = "REAL";
            }
        }
    }
}
