using System.Collections.Concurrent;

namespace VolatilityTrend.Object
{
    /// <summary>Process-wide state of the control: the last "Volatility" greeks per symbol.</summary>
    public static class Global
    {
        public static ConcurrentDictionary<string, GreeksInfo> g_mapGreeksInfo = new ConcurrentDictionary<string, GreeksInfo>();
    }

    /// <summary>Yesterday's and today's volatility of one symbol (raw, scaled by 1e8).</summary>
    public class GreeksInfo
    {
        public decimal PreImpVol { get; set; }
        public decimal Volatility { get; set; }
    }
}
