using SpreadTechChart.ViewModels.Indicators;
using System.ServiceModel;

namespace SpreadTechChart.Enums
{
    /// <summary>
    /// Kind of data series requested besides or instead of the K bars.
    /// </summary>
    public enum SubDataType
    {
        /// <summary>
        /// K棒
        /// </summary>
        K = 0,
        /// <summary>
        /// ATM_IV
        /// </summary>
        ATM_IV,
        /// <summary>
        /// 認售權成交比與認售權未平倉比
        /// </summary>
        PC_Ratio,
    }
}
