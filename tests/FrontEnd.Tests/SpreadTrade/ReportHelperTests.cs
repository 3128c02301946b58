/*
 * These tests feed SpreadReport objects into ReportHelper and read the results back through its
 * lookups. GetBidQtyL and GetAskQtyL take a price in its fixed-point long form. priceMap,
 * GetQtyByPrice and GetExecutionReportList give the decimal-keyed, per-account and per-price
 * views. BidQty and AskQty are read only after UpdateQty. Reports are tracked by ReportID, so a
 * repeated id updates one order instead of adding a second.
 */
using System.Linq;
using Puzzle.Predefine.Domains.Services.Order;
using SpreadTrade.DataModels;
using Xunit;

namespace FrontEnd.Tests.SpreadTrade
{
    /// <summary>
    /// The working spread orders the ladder shows and cancels (SpreadTradeView.HandlerReport adds each
    /// report of the subscribed spread; UpdateBidAskGrid reads the quantities by price, the cancel
    /// buttons the side totals, CancelOrder the reports). Prices come as the order service sends them,
    /// fixed point with ten implied decimals.
    /// </summary>
    public class ReportHelperTests
    {
        /// <summary>
        /// Builds a report for account "A" where side 1 is a buy and any other side is a sell. The
        /// price is scaled by 10^10, so 12.5 becomes 125000000000, the long form the lookups below
        /// take.
        /// </summary>
        private static SpreadReport Report(string id, int side, decimal price, int qty)
        {
            return new SpreadReport
            {
                ReportID = id,
                Account = "A",
                Symbol = "TC.SP.Algo.SpreadQuote.TXF",
                Side = side,
                BSType = side == 1 ? BSType.Buy : BSType.Sell,
                Price = (long)(price * 10000000000m),
                OrderQty = qty,
            };
        }

        [Fact]
        public void WorkingSpreadOrdersAreCountedByPriceAndSide()
        {
            var helper = new ReportHelper();
            helper.Add(Report("1", 1, 12.5m, 2));
            helper.Add(Report("2", 1, 12.5m, 1));
            helper.Add(Report("3", 2, 13m, 3));

            // Both buys rest at 12.5, so the bid quantity there is 2 + 1 = 3; no sell was added at
            // that price, so the ask quantity is 0.
            Assert.Equal(3, helper.GetBidQtyL(125000000000));
            Assert.Equal(0, helper.GetAskQtyL(125000000000));
            Assert.Equal(3, helper.GetAskQtyL(130000000000));
            // priceMap holds one decimal key per distinct price whatever the side, here 12.5 for
            // the buys and 13 for the sell.
            Assert.Equal(new[] { 12.5m, 13m }, helper.priceMap.Keys.OrderBy(p => p));
            Assert.Equal(new[] { "1", "2" }, helper.GetExecutionReportList(125000000000).Select(r => r.ReportID).OrderBy(id => id));

            // The side totals are checked only after this call, which sums the bid side (2 + 1)
            // and the ask side (3) over all held reports.
            helper.UpdateQty();
            Assert.Equal(3, helper.BidQty);
            Assert.Equal(3, helper.AskQty);
            Assert.Equal(new[] { "1", "2", "3" }, helper.AllSpreadReport.Select(r => r.ReportID).OrderBy(id => id));
        }

        [Fact]
        public void AnAccountsWorkingQuantityIsSummedPerDisplayPriceAndSide()
        {
            var helper = new ReportHelper();
            helper.Add(Report("1", 1, 12.5m, 2));
            helper.Add(Report("2", 1, 12.5m, 1));
            helper.Add(Report("3", 1, 12m, 4));
            helper.Add(Report("4", 2, 13m, 3));
            SpreadReport other = Report("5", 1, 12.5m, 7);
            other.Account = "B";
            helper.Add(other);

            // Quantities are filtered by account and side and keyed by the price's display text,
            // so "12.5" sums orders 1 and 2 to 3, and account B's 7 lots stay out of account A's
            // map.
            var buy = helper.GetQtyByPrice("A", 1);
            Assert.Equal(2, buy.Count);
            Assert.Equal(3, buy["12.5"]);
            Assert.Equal(4, buy["12"]);
            Assert.Equal(3, helper.GetQtyByPrice("A", 2)["13"]);
            Assert.Equal(7, helper.GetQtyByPrice("B", 1)["12.5"]);
        }

        [Fact]
        public void ALaterReportOfAnOrderReplacesItAndOneWithoutQuantityDropsIt()
        {
            var helper = new ReportHelper();
            helper.Add(Report("1", 1, 12.5m, 2));
            // The second report reuses id "1", so the order moves from 12.5 to 12 with 4 lots; the
            // old level drops to 0 and leaves priceMap.
            helper.Add(Report("1", 1, 12m, 4));

            Assert.Equal(0, helper.GetBidQtyL(125000000000));
            Assert.Equal(4, helper.GetBidQtyL(120000000000));
            Assert.Equal(new[] { 12m }, helper.priceMap.Keys);

            // A zero-quantity report removes the order, leaving no reports and no price keys.
            helper.Add(Report("1", 1, 12m, 0));
            Assert.Equal(0, helper.Count);
            Assert.Empty(helper.priceMap);
            helper.UpdateQty();
            Assert.Equal(0, helper.BidQty);

            helper.Add(Report("2", 2, 13m, 1));
            // Clear discards the report added just before, so nothing is left at 13 either.
            helper.Clear();
            Assert.Equal(0, helper.Count);
            Assert.Empty(helper.GetExecutionReportList(130000000000));
        }
    }
}
