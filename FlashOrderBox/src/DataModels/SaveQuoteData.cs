using Puzzle.Predefine.Domains.Services.Quote;
using System.Collections.Concurrent;

namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// The quotes a ladder box keeps by symbol (FlashOrderBoxView.saveQuoteData); the views empty it
    /// when they reset their data. Its one use is Clear.
    /// </summary>
    public class SaveQuoteData : ConcurrentDictionary<string, QuoteData>
    {
    }
}
