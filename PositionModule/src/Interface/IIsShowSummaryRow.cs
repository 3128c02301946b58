using System.ComponentModel;

namespace PositionModule.Interface
{
    /// <summary>
    /// 是否顯示匯總欄位
    /// </summary>
    public interface IIsShowSummaryRow : INotifyPropertyChanged
    {
        /// <summary>
        /// 取或設是否顯示匯總欄位
        /// </summary>
        bool IsShowSummaryRow { get; set; }
    }
}
