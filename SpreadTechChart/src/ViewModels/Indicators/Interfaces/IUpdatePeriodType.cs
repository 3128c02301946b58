/*
 * Declares one method that receives both the previous and the new PeriodType.
 */
using SpreadTechChart.Enums;

namespace SpreadTechChart.ViewModels.Indicators.Interfaces
{
    /// <summary>
    /// 可以更新週期的類別
    /// </summary>
    interface IUpdatePeriodType
    {
        void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType);
    }
}
