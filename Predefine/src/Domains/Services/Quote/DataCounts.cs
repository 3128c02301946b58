/*
 * Defines small records, one per kind of data series, that pair a Symbol and a Count with a
 * StartTime/EndTime window. Some also carry a PiecewiseKey or ExtendGreeks. KDataBase is the
 * shared bar shape that MinKData and DayKData extend. The window types differ: most are int,
 * SecDataCount uses string and the two smile counts use long. Because of this the classes cannot
 * stand in for one another or share one comparison routine.
 */
namespace Puzzle.Predefine.Domains.Services.Quote
{
    public class MatchListDataCount
    {
        public int Count { get; set; }
        public int EndTime { get; set; }
        public string PiecewiseKey { get; set; }
        public int StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public class PriceListDataCount
    {
        public int Count { get; set; }
        public int EndTime { get; set; }
        public int StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public class DayKDataCount
    {
        public int Count { get; set; }
        public int EndTime { get; set; }
        public int StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public class MinKDataCount
    {
        public int Count { get; set; }
        public int EndTime { get; set; }
        public string PiecewiseKey { get; set; }
        public int StartTime { get; set; }
        public string Symbol { get; set; }
    }

    /// <summary>
    /// StartTime and EndTime are strings here. Compared as text they order character by character,
    /// so "930" sorts after "1000" unless both have the same width.
    /// </summary>
    public class SecDataCount
    {
        public int Count { get; set; }
        public string EndTime { get; set; }
        public string PiecewiseKey { get; set; }
        public string StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public class HistoryTickDataCount
    {
        public int Count { get; set; }
        public int EndTime { get; set; }
        public int StartTime { get; set; }
        public string Symbol { get; set; }
    }

    /// <summary>
    /// The smile counts hold their window as long, so assigning one of their times to an int field
    /// elsewhere needs a cast that can truncate.
    /// </summary>
    public class DaySmileDataCount
    {
        public int Count { get; set; }
        public long EndTime { get; set; }
        public long StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public class SmileDataCount
    {
        public int Count { get; set; }
        public long EndTime { get; set; }
        public long StartTime { get; set; }
        public string Symbol { get; set; }
    }

    /// <summary>
    /// SecGreeksDataCount, VolDataCount and DayVolDataCount add ExtendGreeks as a plain int.
    /// Nothing here limits it to particular values.
    /// </summary>
    public class SecGreeksDataCount
    {
        public int Count { get; set; }
        public int EndTime { get; set; }
        public int ExtendGreeks { get; set; }
        public string PiecewiseKey { get; set; }
        public int StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public class VolDataCount
    {
        public int Count { get; set; }
        public int EndTime { get; set; }
        public int ExtendGreeks { get; set; }
        public string PiecewiseKey { get; set; }
        public int StartTime { get; set; }
        public string Symbol { get; set; }
    }

    public class DayVolDataCount
    {
        public int Count { get; set; }
        public int EndTime { get; set; }
        public int ExtendGreeks { get; set; }
        public string PiecewiseKey { get; set; }
        public int StartTime { get; set; }
        public string Symbol { get; set; }
    }

    /// <summary>
    /// Holds one bar: Open, High, Low and Close as long with String text, Volume as long but
    /// UnchVolume as int, and IsLast as a flag. No rule such as Low &lt;= Open &lt;= High is
    /// checked, and each String member stays as it was when its long changes.
    /// </summary>
    public class KDataBase
    {
        public long Close { get; set; }
        public string CloseString { get; set; }
        public int Date { get; set; }
        public long High { get; set; }
        public string HighString { get; set; }
        public bool IsLast { get; set; }
        public long Low { get; set; }
        public string LowString { get; set; }
        public long Open { get; set; }
        public string OpenString { get; set; }
        public int Time { get; set; }
        public int UnchVolume { get; set; }
        public long Volume { get; set; }
    }
}
