/*
 * Plain holder pairing a full symbol with integer start and end times.
 */
namespace CandlestickChart.DataStructures
{
    public class SubscribedHistory
    {
        public string FullSymbol { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
    }
}
