/*
 * Turns the quote feed into one-price bars. StartQuoteData attaches the handler and subscribes the
 * symbol, and StopQuoteData undoes both; isStarted makes repeated calls do nothing. The handler
 * drops unusable quotes and raises KDataAdded for each trade, and Dispose simply stops.
 */
using System;
using Predefine.Utilities;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;

namespace TechnologyChart.Model
{
    /// <summary>
    /// Live bars of one symbol: between StartQuoteData and StopQuoteData each trade of the symbol
    /// (a quote with a trading price) becomes a one-trade bar at the trade's time, with the trade's
    /// quantity as its volume.
    /// </summary>
    internal class QuoteKDataProvider : KDataProviderBase, IQuoteKDataProvider
    {
        private readonly IQuoteService quoteService;
        private readonly ITradingSessionService tradingSessionService;
        private bool isStarted;

        public QuoteKDataProvider(IQuoteService quoteService, ITradingSessionService tradingSessionService, SymbolInfoBase symbolInfo) : base(symbolInfo)
        {
            this.quoteService = quoteService;
            this.tradingSessionService = tradingSessionService;
        }

        public event Action<IQuoteKDataProvider, KData> KDataAdded;

        public void StartQuoteData()
        {
            // With no quote service, the provider never starts.
            if (isStarted || quoteService == null)
            {
                return;
            }

            isStarted = true;
            // The handler is attached before the subscription, so the first quote after
            // subscribing is not missed.
            quoteService.OnQuoteData += OnQuoteData;
            quoteService.SubSymbol(Symbol);
        }

        public void StopQuoteData()
        {
            if (!isStarted)
            {
                return;
            }

            isStarted = false;
            quoteService.OnQuoteData -= OnQuoteData;
            quoteService.UnSubSymbol(Symbol);
        }

        private void OnQuoteData(string symbol, QuoteData quoteData)
        {
            // The service event carries a symbol, so quotes of other symbols are dropped here; a
            // trading price of long.MinValue counts as no trade, and a zero TradeDate is also
            // rejected.
            if (symbol != Symbol || quoteData == null || quoteData.TradingPrice == long.MinValue || quoteData.TradeDate == 0)
            {
                return;
            }

            // The price is parsed from its text form into a decimal, and all four prices of the
            // bar take that one value.
            var price = quoteData.TradingPriceString.ToDecimal();
            var kData = new KData
            {
                Open = price,
                High = price,
                Low = price,
                Close = price,
                Volume = quoteData.TradeQuantity,
                DataDateTime = GetDateTime(quoteData.TradeDate, quoteData.FilledTime).ToLocalTime()
            };
            KDataAdded?.Invoke(this, kData);
        }

        public override void Dispose()
        {
            StopQuoteData();
        }
    }
}
