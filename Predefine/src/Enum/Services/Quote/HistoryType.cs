namespace Puzzle.Predefine.Enum.Services.Quote
{
    /// <summary>
    /// Kinds of history the quote service caches, as passed to RemoveHistoryCache.
    /// </summary>
    public enum HistoryType
    {
        Second,
        SecondIv,
        Minute,
        MinuteIv,
        Day,
        DKbar = 6,
        HistoryMatch = 7,
        MIN_K = 8,
        MKbar = 9,
        Min = 10,
        MinGreek = 11,
        MinK = 12,
        MinuteK = 13,
        R1Greek = 14,
        R1Sec = 15,
        Sec1Kbar = 16,
        Smile = 17,
        WKbar = 18,
    }
}
