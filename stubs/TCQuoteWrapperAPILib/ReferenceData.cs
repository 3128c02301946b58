// Stand-in for the trading core's COM API (interop library TCQuoteWrapperAPILib): the core's reference data
// (instruments, symbol names, expiry dates, exchange rates, symbol lookups, trading days, classifications).
// One core process serves every connection, so the data is process-wide; the quote server that would fill it
// can't be had, so it holds only what FeedReferenceData (a test's own call) puts in, and "" / 0 otherwise.
using System;

namespace TCQuoteWrapperAPILib
{
    public partial class TCQuoteAPIEx
    {
        private static readonly object _core = new object();

        /// <summary>
        /// Feed: the answer a reference-data getter gives for the given arguments, for every connection, e.g.
        /// FeedReferenceData("GetInstrumentInfo", "1", "2", "TC.F.TWF.FITX.HOT") or FeedReferenceData("GetSymbolName", "Index future", "TC.F.TWF.FITX.HOT").
        /// </summary>
        public static void FeedReferenceData(string getter, object value, params object[] args)
        {
            Store.Put(_core, getter, value, args);
        }

        public string GetInstrumentInfo(object a0, object a1) { return Store.Get<string>(_core, "GetInstrumentInfo", a0, a1); }
        public dynamic GetCurrencyExchangeRate(object a0) { return Store.Get<string>(_core, "GetCurrencyExchangeRate", a0); }
        public string GetExpirationDate(object a0) { return Store.Get<string>(_core, "GetExpirationDate", a0); }
        public dynamic GetProductCurrency(object a0) { return Store.Get<string>(_core, "GetProductCurrency", a0); }
        public string GetSymbolName(object a0) { return Store.Get<string>(_core, "GetSymbolName", a0); }
        public int GetTradeingDays(object a0, object a1) { return Store.Get<int>(_core, "GetTradeingDays", a0, a1); }
        public string SymbolLookup(object a0, object a1) { return Store.Get<string>(_core, "SymbolLookup", a0, a1); }
        public int isHoliday(object a0, object a1) { return Store.Get<int>(_core, "isHoliday", a0, a1); }
        public int isUnderlying(object a0) { return Store.Get<int>(_core, "isUnderlying", a0); }
        public string GetSymbolClassifications(object a0, object a1, object a2, object a3, object a4) { return Store.Get<string>(_core, "GetSymbolClassifications", a0, a1, a2, a3, a4); }
    }
}
