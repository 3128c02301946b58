using System.IO;
using System.Reflection;
using FrontEnd.Tests.RenneTix;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using TCoreOrderService;
using TCQuoteWrapperAPILib;
using Xunit;
using Service = TCoreOrderService.TCoreOrderService;

namespace FrontEnd.Tests.TCoreOrderService
{
    /// <summary>
    /// The rules the order service holds. Its trade jobs (orders and their reports, positions, margin, accounts) run
    /// only behind the login that sends the service key, which the trade core refuses without a key; Connect, which
    /// makes that login, also names the WPF Application for its error dialog and can't be compiled under Mono.
    /// </summary>
    public class OrderServiceTests
    {
        [Fact]
        public void SpreadSymbolIdsSplitIntoTheirLegsAndIdsGiveTheirKind()
        {
            var orders = TradingServices.Get<IOrderService>();
            string a = "", b = "";
            Service.GetSymbolAB("TC.F2.TWF.TXF.202603^TXF.202606", ref a, ref b);
            Assert.Equal(new[] { "TC.F.TWF.TXF.202603", "TC.F.TWF.TXF.202606" }, new[] { a, b });

            a = b = "";
            Service.GetSymbolAB("TC.FO.TWF.TXO.202603.C.20000^TXF.202603", ref a, ref b);
            Assert.Equal(new[] { "TC.O.TWF.TXO.202603.C.20000", "TC.F.TWF.TXF.202603" }, new[] { a, b });

            Assert.Equal(SymbolType.Stock, new SimpleTCSymbol("TC.S.SSE.600000").SymbolType);
            Assert.Equal(SymbolType.Option, new SimpleTCSymbol("TC.O.TWF.TXO.202603.C.20000").SymbolType);
            Assert.Equal(SymbolType.Futopt, new SimpleTCSymbol("TC.F.TWF.TXF.202603").SymbolType);
        }

        /// <summary>The execution types of the trade core's reports (as its stand-in numbers them) as order states.</summary>
        [Fact]
        public void ExecutionTypesOfTheReportsGiveTheOrderState()
        {
            var orders = TradingServices.Get<IOrderService>();
            Assert.Equal(OrderState.Pending, Service.GetOrderState(0));
            Assert.Equal(OrderState.PartialFill, Service.GetOrderState(1));
            Assert.Equal(OrderState.Fill, Service.GetOrderState(2));
            Assert.Equal(OrderState.Cancel, Service.GetOrderState(4));
            Assert.Equal(OrderState.Replace, Service.GetOrderState(5));
            Assert.Equal(OrderState.Reject, Service.GetOrderState(8));
        }

        /// <summary>Closing a part of a position: round lots of 100 for combinations (the odd lot when less), at least 1 otherwise, never more than the net quantity.</summary>
        [Fact]
        public void ThePartOfAPositionToCloseFollowsTheLotRules()
        {
            var orders = TradingServices.Get<IOrderService>();
            var combination = new Position { SymbolType = SymbolType.Combination, NetQty = 1250, LongAvailable = 1250 };
            var future = new Position { SymbolType = SymbolType.Future, NetQty = 3 };

            Assert.Equal(600, orders.QtyOfCloseNetPositionByPercent("B", "A", "TC.S.SSE.600000", 0.5m, combination));
            Assert.Equal(50, orders.QtyOfCloseNetPositionByPercent("B", "A", "TC.S.SSE.600000", 0.01m, combination));
            Assert.Equal(1, orders.QtyOfCloseNetPositionByPercent("B", "A", "TC.F.TWF.TXF.202603", 0.1m, future));
            Assert.Equal(3, orders.QtyOfCloseNetPositionByPercent("B", "A", "TC.F.TWF.TXF.202603", 2m, future));
        }

        /// <summary>A buy above, or a sell below, the wider of the percent band and the tick band around the reference price breaks it.</summary>
        [Fact]
        public void PricesBeyondTheReferenceBandBreakIt()
        {
            var orders = TradingServices.Get<IOrderService>();
            var setting = TradingServices.Get<IGobalSetting>();
            setting.BreakRefPercent["TWF"] = 0.1m;
            setting.BreakRefMultiple["TWF"] = 30;
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "0.5", "2", "TC.F.TWF.MXF.202603");

            Assert.True(orders.CheckBreakRefPrice("TC.F.TWF.MXF.202603", 116m, 100m, (int)BSType.Buy));
            Assert.False(orders.CheckBreakRefPrice("TC.F.TWF.MXF.202603", 114m, 100m, (int)BSType.Buy));
            Assert.True(orders.CheckBreakRefPrice("TC.F.TWF.MXF.202603", 84m, 100m, (int)BSType.Sell));
            Assert.False(orders.CheckBreakRefPrice("TC.F.TWF.MXF.202603", 86m, 100m, (int)BSType.Sell));
        }

        /// <summary>A strategy leg's fills roll up into one report whose average price weighs each fill by its quantity, also when the
        /// leg's first report is a fill: 100 x1, 110 x1 and 130 x2 give 470/4 = 117.</summary>
        [Fact]
        public void AStrategyLegsAveragePriceWeighsEachFillByItsQuantity()
        {
            var orders = (Service)TradingServices.Get<IOrderService>();
            string dir = Path.Combine(Path.GetTempPath(), "FrontEnd.Tests.StrategyReports");
            Directory.CreateDirectory(dir);
            Service.OrderStrategyFile = Path.Combine(dir, "OrderStrategy.ini");
            Service.OrderStrategyHistoryFile = Path.Combine(dir, "OrderStrategyHistory.ini");
            File.WriteAllText(Service.OrderStrategyFile, "[S1]\nName=Spread\n");
            File.Delete(Service.OrderStrategyHistoryFile);
            // The report work set that the login builds first (Init), which the rolled-up report is fed to.
            typeof(Service).GetMethod("FeedReportReset", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(orders, new object[] { "" });

            long[] prices = { 100, 110, 130 };
            int[] qtys = { 1, 1, 2 };
            for (int i = 0; i < prices.Length; i++)
            {
                orders.HandleStrategyReport(new StrategyReport { Strategy = "S1_1", Symbol = "TC.F.TWF.TXF.202603", BrokerID = "B", Account = "A",
                    ReportID = "R" + i, ExecType = (int)TCTradeWrapperAPILib.eTCReportExecType.Cum, AvgPrice = prices[i], CumQty = qtys[i] });
            }

            Assert.Equal(117, Service.dict_strategy_report["S1_1"]["TC.F.TWF.TXF.202603,B-A"].AvgPrice);
        }
    }
}
