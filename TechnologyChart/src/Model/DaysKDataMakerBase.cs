/*
 * Builds daily K data. It pairs a historical day-bar provider and a quote-driven provider with the
 * supplied interval provider, reports the Days bar type, and puts two times in the same bar when
 * they share a calendar date.
 */
using System;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;

namespace TechnologyChart.Model
{
    /// <summary>
    /// 天K制造器
    /// </summary>
    internal class DaysKDataMakerBase : KDataMakerBase
    {
        /// <summary>
        /// 获取K线类型
        /// </summary>
        public override KTypeEnum KType => KTypeEnum.Days;
        /// <summary>
        /// 天K制造器
        /// </summary>
        /// <param name="symbolInfoBase">商品信息</param>
        /// <param name="intervalProvider">区间提供者</param>
        /// <param name="tradingSessionService">交易时段服务</param>
        public DaysKDataMakerBase(SymbolInfoBase symbolInfoBase, IIntervalProvider intervalProvider, ITradingSessionService tradingSessionService) : base(symbolInfoBase, intervalProvider, new HistoryDaysKDataProvider(quoteService, symbolInfoBase), new QuoteKDataProvider(quoteService, tradingSessionService, symbolInfoBase))
        {
        }

        /// <summary>
        /// 默认订阅范围时长
        /// </summary>
        public override TimeSpan DefaultOrderTimeSpan { get; } = new TimeSpan(1825, 0, 0, 0);

        /// <summary>
        /// 判断时间是否相同
        /// </summary>
        /// <param name="dateTime1">时间1</param>
        /// <param name="dateTime2">时间2</param>
        /// <returns>是否相同</returns>
        protected override bool IsSameDateTime(DateTime dateTime1, DateTime dateTime2)
        {
            // Time of day is ignored. Ticks at 09:30 and 14:59 on the same date fall in one daily
            // bar, while 23:59 and 00:01 the next day fall in two.
            return dateTime1.Date == dateTime2.Date;
        }
    }
}
