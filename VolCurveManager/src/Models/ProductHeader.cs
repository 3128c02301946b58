/*
 * Extends ProductBase with the state of one product header row: display and enable flags,
 * preformatted change texts, change directions and an expiry colour. Every member is a plain
 * auto-property that raises no change notification, so a bound view only sees new values through
 * whatever notification exists elsewhere.
 */
using System.Windows.Media;
using VolCurveManager.Enums;

namespace VolCurveManager.Models
{
    public class ProductHeader : ProductBase
    {
        public bool IsHeader { get; set; }
        public bool IsExpand { get; set; }
        public bool IsLock { get; set; }
        public bool IsSelected { get; set; }
        public bool SaveIsEnabled { get; set; }
        public bool DeleteIsEnabled { get; set; }
        public bool EditIsEnabled { get; set; }
        public bool IsHot { get; set; }
        public bool IsShowMonth { get; set; }
        public bool IsShowMonthEnable { get; set; }
        public string Expiry { get; set; }
        /// <summary>
        /// Change values are held as ready-made strings, not numbers, so any formatting happens
        /// before they are assigned.
        /// </summary>
        public string PriceChanged { get; set; }
        public string IVChanged { get; set; }
        public string IVValueChanged { get; set; }
        public string IVPercentageChanged { get; set; }
        public string QuoteChanged { get; set; }
        public string QuotePercentageChanged { get; set; }
        public string StraddleChanged { get; set; }
        public string StraddlePercentageChanged { get; set; }
        /// <summary>
        /// Both directions start as Par, the zero enum value, until assigned.
        /// </summary>
        public ChangedType IVValueChangedType { get; set; }
        public ChangedType PriceChangedType { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public SolidColorBrush ExpiryColor { get; set; }
    }
}
