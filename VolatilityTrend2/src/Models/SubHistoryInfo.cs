/*
 * Tracks one history query by PiecewiseKey, QryIndex and completion state.
 */
namespace VolatilityTrend2.Models
{
    class SubHistoryInfo
    {
        public string PiecewiseKey { get; set; }
        public int QryIndex { get; set; }
        public bool IsComplete { get; set; }
    }
}
