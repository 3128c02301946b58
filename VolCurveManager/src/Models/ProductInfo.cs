using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 商品資訊
    /// </summary>
    internal class ProductInfo
    {
        /// <summary>
        /// 欄位是否可視
        /// </summary>
        public List<bool> ColumnVisibility { get; set; }

        /// <summary>
        /// 來源資料集合
        /// </summary>
        public ObservableCollection<BindableBase> ItemsSource { get; set; }
    }
}
