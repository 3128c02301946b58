using PositionModule.Interface;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// A position row of the grid (DefaultPositionView) that shows its detail while it is the selected row.
    /// </summary>
    public class DetailPositionViewData : PositionViewData
    {
        private bool isShowDetail;

        public DetailPositionViewData(IQuoteService quoteService, IOrderService orderService, string key, IIsShowSummaryRow isShowSummaryRow)
            : base(quoteService, orderService, key, isShowSummaryRow)
        {
        }

        public bool IsShowDetail
        {
            get { return isShowDetail; }
            set { SetProperty(ref isShowDetail, value); }
        }
    }
}
