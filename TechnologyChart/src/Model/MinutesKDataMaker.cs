using System;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;

namespace TechnologyChart.Model
{
    /// <summary>
    /// Makes minute bars: history from the minute K service, live bars from the quotes. Bars are
    /// compared after the interval provider has moved them to their bucket time, so one bucket is
    /// one bar.
    /// </summary>
    internal class MinutesKDataMaker : KDataMakerBase
    {
        public override KTypeEnum KType => KTypeEnum.Minutes;

        public MinutesKDataMaker(SymbolInfoBase symbolInfoBase, IIntervalProvider intervalProvider, ITradingSessionService tradingSessionService) : base(symbolInfoBase, intervalProvider, new HistoryMinutesKDataProvider(quoteService, symbolInfoBase), new QuoteKDataProvider(quoteService, tradingSessionService, symbolInfoBase))
        {
        }

        public override TimeSpan DefaultOrderTimeSpan { get; } = new TimeSpan(7, 0, 0, 0);

        protected override bool IsSameDateTime(DateTime dateTime1, DateTime dateTime2)
        {
            return dateTime1 == dateTime2;
        }
    }
}
