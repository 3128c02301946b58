using VolCurveManager.Enums;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 商品資訊
    /// </summary>
    public class ProductData : ProductBase
    {
        /// <summary>
        /// 是否為 Header
        /// </summary>
        public bool IsHeader { get; set; }

        /// <summary>
        /// 是否顯示
        /// </summary>
        public bool IsShow { get; set; }

        /// <summary>
        /// 是否為可編輯狀態
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// 是否為編輯狀態
        /// </summary>
        public bool IsEdit { get; set; }

        /// <summary>
        /// 是否被選取
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// 報價異動形態
        /// </summary>
        public ChangedType QuoteChangedType { get; set; }
    }
}
