namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// A stock's symbol info; SpreadEditor's symbol lookup lists stocks by their symbol in the month list.
    /// </summary>
    public class StockSymbolInfo : SymbolInfoBase
    {
    }
}
