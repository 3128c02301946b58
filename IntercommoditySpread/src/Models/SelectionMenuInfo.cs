/*
 * Plain data for one selectable menu entry: the line and symbol it refers to, its display text and
 * its check state.
 */
namespace IntercommoditySpread.Models
{
    internal class SelectionMenuInfo
    {
        public string SelectedLineName { get; set; }
        public string LineName { get; set; }
        public string Symbol { get; set; }
        public string DisplayName { get; set; }
        public bool IsChecked { get; set; }
    }
}
