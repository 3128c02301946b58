/*
 * Feeds order reports into the ladder's ReportHelper and reads them back by price and side.
 * Reports are keyed by ReportID, so a later report with the same ID replaces the earlier one at
 * its new price. Filled or cancelled reports, and spread reports with nothing left, drop out of
 * the counts and lists. Spread reports are tracked apart from plain ones, together with their
 * executed and waiting copies.
 */
using System.Linq;
using FlashOrderBox.DataModels;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Xunit;

namespace FrontEnd.Tests.FlashOrderBox
{
    /// <summary>
    /// The ladder's working orders: the views hand each order report to ReportHelper.Add (under
    /// lockObj in HandlerReport) and read the rows back by ladder price and side.
    /// </summary>
    public class ReportHelperTests
    {
        /// <summary>
        /// Prices travel as longs scaled by 10^10, so 100.5 is sent as 1005000000000 and read back
        /// as 100.5m.
        /// </summary>
        private const long Scale = 10000000000L;

        /// <summary>
        /// The state defaults to a partial fill, which keeps the order on the ladder.
        /// </summary>
        private static ExecutionReport Report(string id, int side, decimal price, int leaves, decimal stopPrice = 0, OrderState state = OrderState.PartialFill)
        {
            return new ExecutionReport
            {
                ReportID = id, OrderID = "O" + id, Side = side, Price = (long)(price * Scale), StopPrice = (long)(stopPrice * Scale),
                LeavesQty = leaves, OrderState = state,
            };
        }

        [Fact]
        public void WorkingOrdersShowAtTheirLadderPriceBySide()
        {
            var helper = new ReportHelper();
            helper.Add(Report("1", 1, 100.5m, 3));
            helper.Add(Report("2", 1, 100.5m, 2));
            helper.Add(Report("3", 2, 100.5m, 4));
            // A stop order with no limit price sits at its stop price, 101, and is counted in the
            // ask stop column rather than at 0.
            helper.Add(Report("4", 2, 0, 1, stopPrice: 101m));

            // Two bids at 100.5 add up to 3 + 2 = 5, while the ask at the same price is counted
            // apart.
            Assert.Equal(5, helper.GetBidQtyL(100.5m));
            Assert.Equal(4, helper.GetAskQtyL(100.5m));
            Assert.Equal(1, helper.GetAskQtyS(101m));
            Assert.Equal(0, helper.GetBidQtyS(101m));
            Assert.Equal(4, helper.Count);
            // The test does not rely on the list's order, so the IDs are sorted first.
            Assert.Equal(new[] { "1", "2", "3" }, helper.GetExecutionReportList(100.5m).Select(r => r.ReportID).OrderBy(i => i));
            Assert.Equal("4", helper.GetExecutionReportList(101m).Single().ReportID);
            Assert.Equal(4, helper.AllExecutionReport.Count);
        }

        [Fact]
        public void ALaterReportMovesTheOrderAndAFinishedOneLeavesTheLadder()
        {
            var helper = new ReportHelper();
            helper.Add(Report("1", 1, 100m, 3));
            helper.Add(Report("2", 2, 102m, 2));

            helper.Add(Report("1", 1, 99m, 1));
            Assert.Equal(0, helper.GetBidQtyL(100m));
            // Moving the only order off a price removes that price's entry from the map, not just
            // its quantity.
            Assert.False(helper.priceMap.ContainsKey(100m));
            Assert.Equal(1, helper.GetBidQtyL(99m));

            helper.Add(Report("2", 2, 102m, 0, state: OrderState.Fill));
            helper.Add(Report("1", 1, 99m, 1, state: OrderState.Cancel));
            Assert.Empty(helper.GetExecutionReportList(102m));
            Assert.Empty(helper.AllExecutionReport);
            Assert.Equal(0, helper.Count);
        }

        [Fact]
        public void ClearForgetsEveryReport()
        {
            var helper = new ReportHelper();
            helper.Add(Report("1", 1, 100m, 3));
            helper.Add(new SpreadReport { ReportID = "S1", Side = 1, Price = 5 * Scale, LeavesQty = 2 });

            helper.Clear();
            Assert.Equal(0, helper.Count);
            Assert.Empty(helper.AllExecutionReport);
            Assert.Empty(helper.AllSpreadReport);
            Assert.Empty(helper.GetExecutionReportList(100m));
        }

        [Fact]
        public void SpreadOrdersCountTheirCopiesAndQuantitiesBySide()
        {
            var helper = new ReportHelper { IsSpread = true };
            helper.Add(new SpreadReport { ReportID = "S1", Side = 1, Price = 5 * Scale, LeavesQty = 2, ExecCopies = 1, WaitCopies = 3 });
            helper.Add(new SpreadReport { ReportID = "S2", Side = 1, Price = 5 * Scale, LeavesQty = 4, ExecCopies = 2, WaitCopies = 0 });
            helper.Add(new SpreadReport { ReportID = "S3", Side = 2, Price = 6 * Scale, LeavesQty = 1, ExecCopies = 0, WaitCopies = 1 });

            // Copies add up per side and price: executed 1 + 2 = 3, waiting 3 + 0 = 3.
            Assert.Equal(3, helper.GetBidExecCopies(5m));
            Assert.Equal(3, helper.GetBidWaitCopies(5m));
            Assert.Equal(0, helper.GetAskExecCopies(5m));
            Assert.Equal(1, helper.GetAskWaitCopies(6m));
            Assert.Equal(6, helper.BidQty2);
            Assert.Equal(1, helper.AskQty2);
            Assert.Equal(2, helper.GetSpreadReportList(5m).Count);

            // Resending S2 with nothing left takes its 4 off the bid total, 6 - 4 = 2, and its row
            // off the list.
            helper.Add(new SpreadReport { ReportID = "S2", Side = 1, Price = 5 * Scale, LeavesQty = 0 });
            Assert.Equal(2, helper.BidQty2);
            Assert.Equal("S1", helper.GetSpreadReportList(5m).Single().ReportID);
            // Both prices stay in priceMapSpread, since each still holds an order.
            Assert.Equal(new[] { 5m, 6m }, helper.priceMapSpread.Keys.OrderBy(p => p));
        }
    }
}
