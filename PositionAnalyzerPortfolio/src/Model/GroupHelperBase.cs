/*
 * Base for strategies that turn a symbol into a grouping key and bucket positions by that key;
 * subclasses share the symbol info service given at construction.
 */
using System.Collections.Generic;
using PositionAnalyzerPortfolio.DataStruct;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionAnalyzerPortfolio.Model
{
    internal abstract class GroupHelperBase
    {
        protected ISymbolInfoService SymbolInfoService;

        protected GroupHelperBase(ISymbolInfoService symbolInfoService)
        {
            SymbolInfoService = symbolInfoService;
        }

        public abstract string GetGrouping(string symbol);
        public abstract Dictionary<string, List<PositionCache>> GetGrouping(IEnumerable<PositionCache> list);
    }
}
