using System;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace TechnologyChart.Model
{
    /// <summary>
    /// 历史天K数据提供者
    /// </summary>
    internal class HistoryDaysKDataProvider : HistoryKDataProvider
    {
        /// <summary>
        /// 天K数据获取者
        /// </summary>
        /// <param name="quoteService">行情服务</param>
        /// <param name="symbolInfo">商品信息</param>
        public HistoryDaysKDataProvider(IQuoteService quoteService, SymbolInfoBase symbolInfo) : base(quoteService, symbolInfo)
        {
        }

        /// <summary>
        /// 默认订阅范围时长
        /// </summary>
        public override TimeSpan DefaultOrderTimeSpan { get; } = new TimeSpan(1825, 0, 0, 0);

        /// <summary>
        /// 获取K线数据
        /// </summary>
        /// <param name="quoteService">行情服务</param>
        /// <param name="symbol">商品编码</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="count">个数</param>
        /// <returns>返回的K线数据</returns>
        protected override KDataBase GetKData(IQuoteService quoteService, string symbol, int startTime, int endTime, int count)
        {
            // Uses the field quoteService rather than the parameter of the same name.
            return this.quoteService.GetDayKData(symbol, startTime, endTime, count);
        }

        /// <summary>
        /// 订阅Kdata
        /// </summary>
        /// <param name="quoteService">行情服务</param>
        /// <param name="symbol">商品编码</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        protected override void SubKData(IQuoteService quoteService, string symbol, int startTime, int endTime)
        {
            // Subscribes with this.Symbol, but the log line below records the symbol parameter, so
            // the two can differ.
            this.quoteService.SubDayK(this.Symbol, startTime, endTime);
            TechnologyChartModule.Logger.Debug($"HistoryDaysKDataProvider SubKData() symbol = {symbol}, startTime = {startTime}, endTime = {endTime}");
        }

        /// <summary>
        /// 取消订阅Kdata
        /// </summary>
        /// <param name="quoteService">行情服务</param>
        /// <param name="symbol">商品编码</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        protected override void UnSubKData(IQuoteService quoteService, string symbol, int startTime, int endTime)
        {
            // Unsubscribes with the symbol parameter, unlike SubKData, which uses this.Symbol;
            // both must name the same symbol for the pair to match.
            this.quoteService.UnSubDayK(symbol, startTime, endTime);
            TechnologyChartModule.Logger.Debug($"HistoryDaysKDataProvider UnSubKData() symbol = {symbol}, startTime = {startTime}, endTime = {endTime}");
        }
    }
}
