using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Puzzle.Predefine.Enum.Services.Order;
using ReportModule;
using Xunit;

namespace FrontEnd.Tests.ReportModule
{
    /// <summary>
    /// The order report's row rules: which of the grid's buttons (cancel, change, to market, activate) an order allows.
    /// ReportViewModel (the order actions, filters and report stream) holds a ReportView field, so Mono, which lacks
    /// PresentationFramework, can't load it; its jobs are followed through the code only.
    /// </summary>
    public class ReportModuleTests
    {
        /// <summary>
        /// A row filled through its setters, as UpdateData fills it (the constructor reads ExecutionReport.BuySell, whose
        /// getter looks up a WPF resource); setting ExecType last reruns the button rules, as a new report does.
        /// </summary>
        private static ReportData Row(int execType, int leavesQty, OrderType orderType = OrderType.Limit, string group = "", string symbol = "TC.F.TWF.TXF.202312")
        {
            var row = (ReportData)FormatterServices.GetUninitializedObject(typeof(ReportData));
            row.Symbol = symbol;
            row.Group = group;
            row.OrderType = orderType;
            row.OrderQty = 2;
            row.LeavesQty = leavesQty;
            row.ExecType = execType;
            return row;
        }

        [Fact]
        public void RowAllowsOnlyTheActionsItsOrderStateAllows()
        {
            ReportData working = Row(6, 2);
            Assert.True(working.CancelBtnEnable && working.ChangeBtnEnable && working.MarketBtnEnable);

            // Fully filled (ExecType 3, nothing left): nothing can be done with it.
            ReportData filled = Row(3, 0);
            Assert.False(filled.CancelBtnEnable || filled.ChangeBtnEnable || filled.MarketBtnEnable);

            // A paused order (31) can be activated and cancelled, not sent to market or changed.
            ReportData paused = Row(31, 2);
            Assert.True(paused.ActivateBtnEnable && paused.CancelBtnEnable);
            Assert.False(paused.MarketBtnEnable || paused.ChangeBtnEnable);
        }

        [Fact]
        public void ChangeIsLockedForStopOrdersGroupLegsAndOddStockLots()
        {
            ReportData stop = Row(6, 2, OrderType.Stop);
            Assert.True(stop.CancelBtnEnable);
            Assert.False(stop.ChangeBtnEnable || stop.MarketBtnEnable);

            // In an OCO group only limit orders may be changed.
            Assert.True(Row(6, 2, group: "OCO").ChangeBtnEnable);
            Assert.False(Row(6, 2, OrderType.Market, "OCO").ChangeBtnEnable);

            // A stock order trades in lots of 100: 150 left can't be changed or sent to market, 200 can.
            ReportData odd = Row(6, 150, symbol: "TC.S.TWSE.2330");
            Assert.False(odd.ChangeBtnEnable || odd.MarketBtnEnable);
            Assert.True(Row(6, 200, symbol: "TC.S.TWSE.2330").ChangeBtnEnable);
        }

        /// <summary>
        /// Export (the grid's menu, ReportView.xaml.cs ExportToExcel) writes each text column's value as
        /// rowItem.GetType().GetProperty(bindingPath).GetValue(rowItem): a path ReportData lacks throws, and no file
        /// is written. So every text column of the grid binds a property the row holds, the contract among them.
        /// </summary>
        [Fact]
        public void ExportFindsTheRowValueOfEveryTextColumn()
        {
            string xaml = File.ReadAllText(Path.Combine(TestsFolder(), "..", "..", "ReportModule", "src", "Views", "ReportView.xaml"));
            var paths = Regex.Matches(xaml, "<DataGridTextColumn [^>]*Binding=\"\\{Binding (\\w+)\\}\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();

            Assert.Contains("ProductName", paths);
            Assert.All(paths, path => Assert.NotNull(typeof(ReportData).GetProperty(path)));
        }

        private static string TestsFolder([CallerFilePath] string thisFile = "") => Path.GetDirectoryName(Path.GetDirectoryName(thisFile));
    }
}
