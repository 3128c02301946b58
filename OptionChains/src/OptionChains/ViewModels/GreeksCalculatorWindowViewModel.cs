/*
 * Holds a greeks calculator's inputs for one option. SetGreeksData parses the option symbol,
 * builds the strike list and map, fills in the underlying, its tick size, the expiry and the days
 * left, then subscribes to quotes and greeks. The two handlers run only after SetServiceEvents and
 * stop after UnSetServiceEvents. They fill the underlying price and the volatility only while
 * those fields are empty, so later ticks never overwrite a value already set.
 */
using OptionChains.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OptionChains.ViewModels
{
    /// <summary>
    /// The greeks calculator window's inputs for one option: its strike (stepped through the strikes
    /// of the same month and side), the underlying's price, the days left, the volatility and the rate.
    /// </summary>
    public class GreeksCalculatorWindowViewModel : BindableBase
    {
        public GreeksCalculatorWindowView view;

        public string strSymbol = "";
        public string strTargetSymbol = "";
        public string strCP = "";
        public string strEndDate = "";
        public string strTargetPriceTickSize = "";
        /// <summary>
        /// Strike texts sorted by numeric value; dic_StrikePrice2Symbol maps each strike text to
        /// its full symbol.
        /// </summary>
        public List<string> list_StrikePrice = new List<string>();
        public Dictionary<string, string> dic_StrikePrice2Symbol = new Dictionary<string, string>();

        private string _strStrikePrice = "";
        public string strStrikePrice { get => _strStrikePrice; set => SetProperty(ref _strStrikePrice, value); }

        private string _strTargetPrice = "";
        public string strTargetPrice { get => _strTargetPrice; set => SetProperty(ref _strTargetPrice, value); }

        private string _strLeftDate = "";
        public string strLeftDate { get => _strLeftDate; set => SetProperty(ref _strLeftDate, value); }

        private string _strIV = "";
        public string strIV { get => _strIV; set => SetProperty(ref _strIV, value); }

        private string _strRate = "0.00";
        public string strRate { get => _strRate; set => SetProperty(ref _strRate, value); }

        public void SetServiceEvents()
        {
            OptionChainsModule.QuoteService.OnQuoteData += QuoteService_OnQuoteData;
            OptionChainsModule.QuoteService.OnGreeksData += QuoteService_OnGreeksData;
        }

        public void UnSetServiceEvents()
        {
            OptionChainsModule.QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
            OptionChainsModule.QuoteService.OnGreeksData -= QuoteService_OnGreeksData;
        }

        /// <summary>
        /// Takes the option's data: side and strike from the symbol (TC.O.EXCH.CLASS.MONTH.C|P.STRIKE),
        /// the strikes of the same month and side, the underlying and its tick size, the expiry and
        /// the days left, and subscribes the option and the underlying for their price and volatility.
        /// </summary>
        public void SetGreeksData(string symbol)
        {
            string[] parts = symbol.Split('.');
            // A symbol with fewer than seven dot-separated parts returns here and leaves every
            // field unchanged.
            if (parts.Length < 7)
            {
                return;
            }
            strSymbol = symbol;
            strCP = parts[5];
            // Example: "TC.O.EXCH.CLASS.MONTH.C.10.5" gives the prefix "TC.O.EXCH.CLASS.MONTH.C."
            // and the strike "10.5", because the strike is everything after the prefix, dots
            // included.
            string prefix = string.Join(".", parts, 0, 6) + ".";
            strStrikePrice = symbol.Substring(prefix.Length);

            list_StrikePrice.Clear();
            dic_StrikePrice2Symbol.Clear();
            // Symbols are fetched by the first five parts, and the prefix filter then keeps only
            // those on the same side.
            var symbols = OptionChainsModule.SymbolInfoService.GetSymbolListBySymbolKey(string.Join(".", parts, 0, 5));
            foreach (string s in symbols.Where(s => s.StartsWith(prefix)))
            {
                string strike = s.Substring(prefix.Length);
                // A repeated strike text overwrites the earlier entry, so the last symbol wins.
                dic_StrikePrice2Symbol[strike] = s;
            }
            // A strike that fails to parse sorts as 0, ahead of the positive strikes. OrderBy is
            // stable, so ties keep their dictionary order.
            list_StrikePrice.AddRange(dic_StrikePrice2Symbol.Keys.OrderBy(k => decimal.TryParse(k, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) ? d : 0m));
            // If the option's own strike was not found, it is appended at the end, outside the
            // sorted order.
            if (!dic_StrikePrice2Symbol.ContainsKey(strStrikePrice))
            {
                dic_StrikePrice2Symbol[strStrikePrice] = symbol;
                list_StrikePrice.Add(strStrikePrice);
            }

            // A null underlying becomes "", which skips its subscription and makes the quote
            // handler ignore every quote.
            strTargetSymbol = OptionChainsModule.SymbolInfoService.GetUnderlying(symbol) ?? "";
            strTargetPriceTickSize = OptionChainsModule.SymbolInfoService.GetTickSize(strTargetSymbol).ToString(CultureInfo.InvariantCulture);
            DateTime endDate = OptionChainsModule.SymbolInfoService.GetExpirationDateByDateTime(symbol);
            strEndDate = endDate.ToString("yyyy/MM/dd");
            // Expiry ten days ahead gives "10"; a past expiry is clamped to "0".
            strLeftDate = Math.Max(0, (endDate.Date - DateTime.Today).Days).ToString();

            OptionChainsModule.QuoteService.SubSymbol(symbol);
            OptionChainsModule.QuoteService.SubGreeks(symbol);
            if (!string.IsNullOrEmpty(strTargetSymbol))
            {
                OptionChainsModule.QuoteService.SubSymbol(strTargetSymbol);
            }
        }

        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            // Only a positive trading price counts. Once strTargetPrice is empty again, the next
            // quote refills it.
            if (!string.IsNullOrEmpty(strTargetSymbol) && symbol == strTargetSymbol && string.IsNullOrEmpty(strTargetPrice) && quote.TradingPrice > 0)
            {
                strTargetPrice = TCoreAPI.Util.ConvertToDisplay(symbol, quote.TradingPrice);
            }
        }

        private void QuoteService_OnGreeksData(string symbol, GreeksData greeks)
        {
            if (!string.IsNullOrEmpty(strSymbol) && symbol == strSymbol && string.IsNullOrEmpty(strIV) && !string.IsNullOrEmpty(greeks.ImpVolString))
            {
                strIV = greeks.ImpVolString;
            }
        }

        /// <summary>The window asks for a calculation on each input change; it shows no result, and nothing opens it.</summary>
        public void StartCalc()
        {
        }
    }
}
