using System.Threading;
using CombReport;
using CombReport.ViewModels;
using Puzzle.Predefine.Domains.Services.Order;
using Xunit;

namespace FrontEnd.Tests.CombReport
{
    public class CombReportTests
    {
        private static CombReportData Report(string orderId, string filledId, string side, string execType, decimal qty)
        {
            return new CombReportData
            {
                BrokerID = "B", Account = "B-123", CombSide = side, ExecType = execType, OrderID = orderId,
                FilledID = filledId, Quantity = qty, FilledQuantity = 0, IsLast = true, StatusMsg = "",
                Symbol = "TC.F.X.202001", SpreadType = "", SpreadTypeString = "", OptCombCode = "", OptCombID = ""
            };
        }

        // Combo reports from the order service become grid rows: a report of a known order and fill
        // updates its row, a new one goes on top; side and state pick the row colours.
        [Fact]
        public void ComboReportsBecomeRowsAndUpdateTheirRow()
        {
            var vm = new CombReportViewModel();
            vm.OnCombReportData(Report("O1", "", "1", "0", 2), "", false);
            vm.OnCombReportData(Report("O1", "", "1", "1", 3), "", false);
            vm.OnCombReportData(Report("O2", "", "2", "-1", 1), "", true);
            vm.ApplyQueue();

            Assert.Equal(2, vm.Datas.Count);
            Assert.Equal("O2", vm.Datas[0].OrderID);
            Assert.Equal(4, vm.Datas[0].ColorSide);
            Assert.Equal(0, vm.Datas[0].ColorExecType);
            ShowReportData first = vm.Datas[1];
            Assert.Equal("3", first.Quantity);
            Assert.Equal(3, first.ColorSide);
            Assert.Equal(2, first.ColorExecType);
        }

        // The account column shows the mapped name, else the 1998_/1999_ account whole, else the text
        // between the first and second '-'.
        [Fact]
        public void AccountColumnShowsMappedNameOrAccountPart()
        {
            var row = new ShowReportData(Report("O1", "", "1", "0", 1));
            Assert.Equal("123", row.DisplayName);
            CombReportModule.mapDisplayName["B-B-123"] = "Main";
            Assert.Equal("Main", row.DisplayName);
            CombReportModule.mapDisplayName.TryRemove("B-B-123", out _);
            row.Account = "1998_7";
            Assert.Equal("1998_7", row.DisplayName);
        }

        // Background refresh: the worker runs at start, once per Resume, and once more on Stop.
        [Fact]
        public void WorkerRunsAtStartPerResumeAndOnStop()
        {
            int runs = 0;
            var worker = new Worker(() => Interlocked.Increment(ref runs));
            worker.Start();
            Thread.Sleep(200);
            Assert.Equal(1, runs);
            worker.Resume();
            Thread.Sleep(200);
            Assert.Equal(2, runs);
            worker.Stop();
            Assert.Equal(3, runs);
        }
    }
}
