using Puzzle.Predefine.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// A symbol's trading hours as ITradingSessionService gives them (PositionAnalyzerPortfolio and PositionAnalyzer ask InSession): the core's tradable time,
    /// "open~close" spans in UTC "HH:mm" separated by ';', turned into spans of local time of day.
    /// </summary>
    public class TradingSessionBase
    {
        public TradingSessionBase(string symbol, string tradableTime)
        {
            Symbol = symbol;
            foreach (string span in (tradableTime ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] ends = span.Split('~');
                DateTime open, close;
                if (ends.Length != 2
                    || !DateTime.TryParseExact(ends[0].Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out open)
                    || !DateTime.TryParseExact(ends[1].Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out close))
                    throw new TradingSessionMisConfigurationException(symbol + " " + span);
                Sessions.Add(Tuple.Create(open.ToLocalTime().TimeOfDay, close.ToLocalTime().TimeOfDay));
            }
        }

        public string Symbol { get; }

        /// <summary>Open and close, local time of day; a span that closes before it opens runs past midnight.</summary>
        public List<Tuple<TimeSpan, TimeSpan>> Sessions { get; } = new List<Tuple<TimeSpan, TimeSpan>>();

        public bool InSession(DateTime time)
        {
            TimeSpan t = time.TimeOfDay;
            foreach (Tuple<TimeSpan, TimeSpan> session in Sessions)
            {
                if (session.Item1 <= session.Item2 ? t >= session.Item1 && t < session.Item2 : t >= session.Item1 || t < session.Item2)
                    return true;
            }
            return false;
        }
    }
}
