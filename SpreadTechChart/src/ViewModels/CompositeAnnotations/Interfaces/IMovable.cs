/*
 * Declares StartMoving returning success, a MoveNext step, and read-only initializing state and
 * move count.
 */
using SpreadTechChart.Enums;

namespace SpreadTechChart.ViewModels.CompositeAnnotations.Interfaces
{
    /// <summary>
    /// 自動平移下一個上面的標記.
    /// </summary>
    interface IMovable
    {
        bool StartMoving();
        void MoveNext();
        bool IsInitializing { get; } //True: 初始化狀態;
        int MoveTimes { get; } //初始化狀態中的移動次數. 
    }
}
