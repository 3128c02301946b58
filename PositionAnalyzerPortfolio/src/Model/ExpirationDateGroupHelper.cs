/*
 * Groups positions by the expiration month of their symbol, using the date from the symbol info
 * service formatted as year and month.
 */
using System.Collections.Generic;
using PositionAnalyzerPortfolio.DataStruct;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionAnalyzerPortfolio.Model
{
    internal class ExpirationDateGroupHelper : GroupHelperBase
    {
        private string format = "yyyyMM";

        public ExpirationDateGroupHelper(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }

        public override string GetGrouping(string symbol)
        {
            return SymbolInfoService.GetExpirationDateByDateTime(symbol).ToString(format);
        }

        /// <summary>
        /// Builds one list per month key, appending positions in input order; a position whose key
        /// comes out null or empty is dropped rather than grouped.
        /// </summary>
        public override Dictionary<string, List<PositionCache>> GetGrouping(IEnumerable<PositionCache> list)
        {
            var dic = new Dictionary<string, List<PositionCache>>();
            foreach (var p in list)
            {
                var key = GetGrouping(p.Symbol);
                if (string.IsNullOrEmpty(key))
                    continue;
                if (!dic.ContainsKey(key))
                    dic.Add(key, new List<PositionCache>());
                dic[key].Add(p);
            }

            return dic;
        }
    }
}
