/*
 * Pairs a symbol with a parameter string, neither one checked.
 */
namespace VolatilityTrend2.Models
{
    class UserDefineInfo
    {
        public string Symbol { get; set; }
        public string Param { get; set; }
    }
}
