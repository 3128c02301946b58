using FuturesMarketGrid.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Enum;
using System.Windows.Input;

namespace FuturesMarketGrid.ViewModels
{
    /// <summary>
    /// One contract row of the grid, under its class header (parent). Text fields start as "-"
    /// until the first quote.
    /// </summary>
    public class QuoteItemModel : BindableBase
    {
        public GroupItemModel parent;

        private string _Symbol;
        public string Symbol { get { return _Symbol; } set { SetProperty(ref _Symbol, value); } }

        private int _Position;
        public int Position { get { return _Position; } set { SetProperty(ref _Position, value); } }

        private int _WrkBuys;
        public int WrkBuys { get { return _WrkBuys; } set { SetProperty(ref _WrkBuys, value); } }

        private int _WrkSells;
        public int WrkSells { get { return _WrkSells; } set { SetProperty(ref _WrkSells, value); } }

        private string _BidQty = "-";
        public string BidQty { get { return _BidQty; } set { SetProperty(ref _BidQty, value); } }

        private string _Bid = "-";
        public string Bid { get { return _Bid; } set { SetProperty(ref _Bid, value); } }

        private string _Ask = "-";
        public string Ask { get { return _Ask; } set { SetProperty(ref _Ask, value); } }

        private string _AskQty = "-";
        public string AskQty { get { return _AskQty; } set { SetProperty(ref _AskQty, value); } }

        private string _Last = "-";
        public string Last { get { return _Last; } set { SetProperty(ref _Last, value); } }

        private string _Amount = "-";
        public string Amount { get { return _Amount; } set { SetProperty(ref _Amount, value); } }

        private object _Cursor;
        /// <summary>
        /// Hand in one-click buy/sell mode, else arrow; set by UpdateCursor when the click type
        /// changes (FuturesMarketGridView.SetOrderBoxClickType). Held as object so the row loads
        /// without the presentation assemblies.
        /// </summary>
        public Cursor Cursor { get { return (Cursor)_Cursor; } set { SetProperty(ref _Cursor, value); } }

        public void UpdateCursor()
        {
            Cursor = FuturesMarketGridView.gobalSetting != null && FuturesMarketGridView.gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.OneClickToBuySell
                ? Cursors.Hand : Cursors.Arrow;
        }
    }
}
