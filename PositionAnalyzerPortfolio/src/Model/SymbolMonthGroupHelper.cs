/*
 * Groups positions by a symbol-derived key: an option's class name plus its month, or the name of
 * any other symbol.
 */
using System.Collections.Generic;
using PositionAnalyzerPortfolio.DataStruct;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionAnalyzerPortfolio.Model
{
    internal class SymbolMonthGroupHelper : GroupHelperBase
    {
        public SymbolMonthGroupHelper(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }

        public override string GetGrouping(string symbol)
        {
            var info = SymbolInfoService.GetSymbolInfo(symbol);

            if (info is OptionSymbolInfo option)
            {
                // Substring(2) drops the first two characters of Month, so a six-digit year-month
                // keeps its last four digits; a Month shorter than two characters throws.
                return option.ClassTypeInfo.Name + " " + option.Month.Substring(2);
            }
            
            return info.Name;
        }

        public override Dictionary<string, List<PositionCache>> GetGrouping(IEnumerable<PositionCache> list)
        {
            var dic = new Dictionary<string, List<PositionCache>>();
            foreach (var p in list)
            {
                var symbol = p.Symbol;

                // Unlike the expiration grouping, no key is skipped here; a null name makes the
                // dictionary throw ArgumentNullException.
                var key = GetGrouping(symbol);
                if (!dic.ContainsKey(key))
                    dic.Add(key, new List<PositionCache>());
                dic[key].Add(p);
            }

            return dic;
        }
    }
}
