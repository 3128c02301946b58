using SpreadTechChart.ViewModels.Indicators;
using System;
using System.ServiceModel;

namespace SpreadTechChart.Enums
{
    /// <summary>
    /// Enum,資料類型
    /// </summary>
    public enum HistoryDataType
    {
        /// <summary>
        /// 一般資料
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 前權還原資料
        /// </summary>
        Ex_Dividend,
    }
}
