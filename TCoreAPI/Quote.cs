using System;
using System.Collections.Generic;
using System.Linq;
using TCQuoteWrapperAPILib;

namespace TCoreAPI
{
    /// <summary>Quote subscriptions and look-ups through the caller's quote API of the trading core.</summary>
    public static class Quote
    {
        /// <summary>Kinds of data the quote API's data callbacks carry.</summary>
        public enum CallBackDataType
        {
            DT_QUOTE = 1,
            DT_OPTION_GREEKS = 6
        }

        public static int Connect(TCQuoteAPIEx quoteApi, int connectType)
        {
            return Convert.ToInt32((object)quoteApi.Connect(connectType));
        }

        /// <summary>Subscribes the symbol's quotes; securityType is the symbol's kind (TSecurityType).</summary>
        public static string SubSymbol(TCQuoteAPIEx quoteApi, int securityType, string symbol)
        {
            if (quoteApi == null || string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            quoteApi.SubSymbol(symbol);
            return symbol;
        }

        public static string UnSubSymbol(TCQuoteAPIEx quoteApi, int securityType, string symbol)
        {
            if (quoteApi == null || string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            quoteApi.UnSubSymbol(symbol);
            return symbol;
        }

        public static string SubGreeks(TCQuoteAPIEx quoteApi, string symbol, string param = "")
        {
            if (quoteApi == null || string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            quoteApi.SubGreeks(symbol, param ?? "");
            return symbol;
        }

        public static string UnSubGreeks(TCQuoteAPIEx quoteApi, string symbol, string param = "")
        {
            if (quoteApi == null || string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            quoteApi.UnSubGreeks(symbol, param ?? "");
            return symbol;
        }

        /// <summary>The core's look-up answer split into its entries ('|'-separated; each "symbol,name", or the total count first for a paged look-up).</summary>
        public static List<string> SymbolLookup(TCQuoteAPIEx quoteApi, int type, string keyword)
        {
            string result = quoteApi == null ? "" : Convert.ToString((object)quoteApi.SymbolLookup(type, keyword)) ?? "";
            return result.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>Trading days of the symbol's calendar from startDate to endDate (yyyyMMdd), as the core counts them.</summary>
        public static int GetTradeingDays(TCQuoteAPIEx quoteApi, string symbol, int startDate, int endDate)
        {
            return Convert.ToInt32((object)quoteApi.GetTradeingDays(symbol + "|#|" + startDate, endDate));
        }
    }
}
