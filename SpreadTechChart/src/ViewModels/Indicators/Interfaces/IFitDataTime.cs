/*
 * Declares a single FitDataTime method that receives a list of DateTime values.
 */
using System;
using System.Collections.Generic;

namespace SpreadTechChart.ViewModels.Indicators.Interfaces
{
    /// <summary>
    /// 資料時間若與DataX不吻合則遞補
    /// </summary>
    interface IFitDataTime
    {
        void FitDataTime(List<DateTime> dateTimes);
    }
}
