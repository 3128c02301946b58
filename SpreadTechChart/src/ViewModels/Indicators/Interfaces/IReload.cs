/*
 * Declares a single parameterless Reload method with no return value.
 */
namespace SpreadTechChart.ViewModels.Indicators.Interfaces
{
    /// <summary>
    /// 依照ViewResult資料更新時間序列圖時重新讀取資料
    /// </summary>
    interface IReload
    {
        void Reload();
    }
}
