using PositionAnalyzerPortfolio.DataStruct;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionAnalyzerPortfolio.Model
{
    internal static class GroupHelperFactory
    {
        /// <summary>
        /// Any value other than Expirations, including ones added later, falls back to grouping
        /// by symbol and month.
        /// </summary>
        public static GroupHelperBase GetFilter(ISymbolInfoService symbolInfoService, FiltersGroupTypeEnum filtersGroupTypeEnum)
        {
            switch (filtersGroupTypeEnum)
            {
                case FiltersGroupTypeEnum.Expirations:
                    return new ExpirationDateGroupHelper(symbolInfoService);
                default:
                    return new SymbolMonthGroupHelper(symbolInfoService);
            }
        }
    }
}
