/*
 * Declares adding one DataModel, or a sequence of them, to a named series that defaults to
 * "Default".
 */
using SpreadTechChart.Models;
using System.Collections.Generic;

namespace SpreadTechChart.ViewModels.Indicators.Interfaces
{
    /// <summary>
    /// 可新增/順向更新的時間序列XY圖資料
    /// </summary>
    interface IAddData
    {
        void AddData(DataModel value, string seriesName = "Default");

        void AddRagneData(IEnumerable<DataModel> values, string seriesName = "Default");
    }
}
