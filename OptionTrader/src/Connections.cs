using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace OptionTrader
{
    // The connections the panels open off the UI thread when first loaded: each quote panel makes its own quote
    // connection, hooks its callbacks and connects (the subscriptions follow on the connected message,
    // QuoteAPI_OnCommandMsg); the account selector makes the shared trade API and hooks the connection state and the
    // account data replies.

    public partial class AccountSelector
    {
        private void TradeThreadStart()
        {
            CTCTradeAPIEx api = new CTCTradeAPIEx();
            api.OnCommandMsg += TradeAPI_OnCommandMsg;
            api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
            TradeAPI = api;
        }
    }

    public partial class TQuote
    {
        private void ct()
        {
            TCQuoteAPIEx api = new TCQuoteAPIEx();
            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
            api.OnQuoteData += QuoteAPI_OnQuoteData;
            api.OnSetTopic += QuoteAPI_OnSetTopic;
            QuoteAPI = api;
            TCoreAPI.Quote.Connect(api, 0);
        }
    }

    public partial class StrategyOrder
    {
        /// <summary>The strategy legs' quote connection (Common.GetQuoteAPI): legs' quotes and greeks, and the margin and
        /// greeks-setting topics subscribed once connected.</summary>
        internal TCQuoteAPIEx ConnectQuote()
        {
            TCQuoteAPIEx api = new TCQuoteAPIEx();
            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
            api.OnQuoteData += QuoteAPI_OnQuoteData;
            api.OnSetTopic += QuoteAPI_OnSetTopic;
            QuoteAPI = api;
            TCoreAPI.Quote.Connect(api, 0);
            return api;
        }
    }

    public partial class TargetQuote
    {
        private void ck()
        {
            TCQuoteAPIEx api = new TCQuoteAPIEx();
            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
            api.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI = api;
            TCoreAPI.Quote.Connect(api, 0);
        }
    }

    public partial class TargetQuote2
    {
        private void cm()
        {
            TCQuoteAPIEx api = new TCQuoteAPIEx();
            api.OnCommandMsg += QuoteAPI_OnCommandMsg;
            api.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI = api;
            TCoreAPI.Quote.Connect(api, 0);
        }
    }
}
