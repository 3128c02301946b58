using System;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace TechnologyChart.Model
{
    /// <summary>
    /// 历史分钟K数据提供者
    /// </summary>
    internal class HistoryMinutesKDataProvider : HistoryKDataProvider
    {
        /// <summary>
        /// 分钟K数据获取者
        /// </summary>
        /// <param name="quoteService">行情服务</param>
        /// <param name="symbolInfo">商品信息</param>
        public HistoryMinutesKDataProvider(IQuoteService quoteService, SymbolInfoBase symbolInfo) : base(quoteService, symbolInfo)
        {
        }

        /// <summary>
        /// 默认订阅范围时长
        /// </summary>
        public override TimeSpan DefaultOrderTimeSpan { get; } = new TimeSpan(7, 0, 0, 0);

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
            return quoteService.GetMinKData(symbol, startTime, endTime, count);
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
            // Subscribes with this.Symbol, while UnSubKData uses the symbol parameter.
            this.quoteService.SubMinK(this.Symbol, startTime, endTime);
            TechnologyChartModule.Logger.Debug($"HistoryMinutesKDataProvider SubKData() symbol = {symbol}, startTime = {startTime}, endTime = {endTime}");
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
            // Uses the quoteService field, not the parameter.
            this.quoteService.UnSubMinK(symbol, startTime, endTime);
            TechnologyChartModule.Logger.Debug($"HistoryMinutesKDataProvider UnSubKData() symbol = {symbol}, startTime = {startTime}, endTime = {endTime}");
        }
    }
}
