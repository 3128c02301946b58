/*
 * Carries a string key, an integer index and a flag into SubHistoryData calls.
 */
namespace QuikVol.Models
{
    public class SubHistoryInfo
    {
        public string PiecewiseKey { get; set; }
        public int QueryIndex { get; set; }
        public bool IsQuerying { get; set; }
    }
}
