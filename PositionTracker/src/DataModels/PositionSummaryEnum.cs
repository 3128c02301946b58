using Predefine;
using System.Collections.Concurrent;
using I4Framework;
using Newtonsoft.Json;

namespace PositionTracker.DataModels
{
    /// <summary>
    /// Summary level, from single position detail (0) up through direction, contract and
    /// underlying.
    /// </summary>
    public enum PositionSummaryEnum
    {
        /// <summary>
        /// 明细
        /// </summary>
        Detail = 0,
        /// <summary>
        /// 方向
        /// </summary>
        PriceBsType,
        /// <summary>
        /// 合约
        /// </summary>
        Symbol,
        /// <summary>
        /// 标的物
        /// </summary>
        Security
    }

}
