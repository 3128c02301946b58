using System;
using System.Threading;
using TCQuoteWrapperAPILib;

namespace RenneTix
{
    public partial class RenneTix
    {
        /// <summary>
        /// A background thread that runs one pass of its work each time it is resumed; resumes that come while a
        /// pass runs lead to one more pass.
        /// </summary>
        private abstract class ResumableWorker
        {
            private readonly AutoResetEvent _resume = new AutoResetEvent(false);
            protected readonly RenneTix _service;

            protected ResumableWorker(RenneTix service)
            {
                _service = service;
            }

            public void Start()
            {
                new Thread(Run) { IsBackground = true, Name = GetType().Name }.Start();
            }

            public void Resume()
            {
                _resume.Set();
            }

            private void Run()
            {
                while (true)
                {
                    _resume.WaitOne();
                    try
                    {
                        DoWork();
                    }
                    catch (Exception ex)
                    {
                        _service._logManager?.Error(_service, ex);
                    }
                }
            }

            protected abstract void DoWork();
        }

        /// <summary>Sends the queued subscriptions and unsubscriptions.</summary>
        private class Worker : ResumableWorker
        {
            public Worker(RenneTix service) : base(service) { }
            protected override void DoWork() { _service.DequeueSubUnsub(_service); }
        }

        /// <summary>Raises the buffered quote (or greeks) updates.</summary>
        private class QuoteUpdateWorker : ResumableWorker
        {
            private readonly bool _bGreeks;

            public QuoteUpdateWorker(RenneTix service, bool bGreeks) : base(service)
            {
                _bGreeks = bGreeks;
            }

            protected override void DoWork() { _service.DoQuoteUpdate(_service, _bGreeks); }
        }

        /// <summary>Creates the quote API, hooks its events to the service's handlers and connects.</summary>
        private void Init()
        {
            _quoteApi = new TCQuoteAPIEx();
            _quoteApi.OnCommandMsg += QuoteAPI_OnCommandMsg;
            _quoteApi.OnQuoteData += QuoteAPI_OnQuoteData;
            _quoteApi.OnQuoteDataSyn += QuoteAPI_OnQuoteDataSyn;
            _quoteApi.OnSetTopic += QuoteAPI_OnSetTopic;
            _quoteApi.OnUserConfigUpdate += _quoteApi_OnUserConfigUpdate;
            _quoteApi.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            _quoteApi.OnGeneralServiceUpdate += QuoteAPI_OnGeneralServiceUpdate;
            Connect(_quoteApi);
        }

        /// <summary>A price (scaled by 10^10) as display text, by the symbol's tick size.</summary>
        private string PriraDorConvertToDisplay(string symbol, long price)
        {
            return TCoreConvertToDisplay(symbol, price);
        }

        /// <summary>At-the-money entry of a parity query by reference (kept per symbol in _dctSubQuoteCPQtyPrt).</summary>
        private class ATMbyRef
        {
        }
    }

    /// <summary>The nType of GreeksConvertToDisplay/IVConvertToDisplay for plain values (an IV) and for money.</summary>
    public enum CurrencyType { None = 1, Dollar = 4 }

    /// <summary>Values of the global setting IVDisplayType.</summary>
    public enum IVDisplayTypeEnum { Percent = 0, Decimal = 1 }
}
