using System.Reflection;
using System.Runtime.Serialization;
using FilledReportModule;
using FilledReportModule.ViewModels;
using FrontEnd.Tests.TimeAndSales;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Xunit;

namespace FrontEnd.Tests.FilledReportModule
{
    /// <summary>The fills summary's sums and the amount display, as the summary view model and the grid's converter call them.</summary>
    public class FilledReportModuleTests
    {
        /// <summary>
        /// A one-side group row as the SumReportData constructor seeds it from a fill (price and amount scaled by 10^10);
        /// filled through its setters, since the constructor reads FilledReport.BuySell, whose getter looks up a WPF
        /// resource (PresentationFramework, which Mono lacks).
        /// </summary>
        private static SumReportData Fill(int side, int qty, long price)
        {
            var row = (SumReportData)FormatterServices.GetUninitializedObject(typeof(SumReportData));
            row.Symbol = "TC.F.TWF.TXF.202312";
            if (side == 1)
            {
                row.MatchBuyQty = qty;
                row.MatchBuyPrice = price * 10000000000L;
                row.MatchBuyAmount = price * qty;
            }
            else
            {
                row.MatchSellQty = qty;
                row.MatchSellPrice = price * 10000000000L;
                row.MatchSellAmount = price * qty;
            }
            return row;
        }

        [Fact]
        public void GroupRowSumsItsFillsAndAveragesThePricePerSide()
        {
            SumReportData row = Fill(1, 2, 100);
            row.SumTheNewReport(Fill(1, 1, 103));
            row.SumTheNewReport(Fill(2, 4, 99));

            Assert.Equal(3, row.MatchBuyQty);
            Assert.Equal(303m, row.MatchBuyAmount);
            Assert.Equal(1010000000000L, row.MatchBuyPrice);
            Assert.Equal(4, row.MatchSellQty);
            Assert.Equal(990000000000L, row.MatchSellPrice);
        }

        [Fact]
        public void AmountsShowAsTheGlobalSettingSays()
        {
            var setting = new FakeService<IGobalSetting>();
            var orders = new FakeService<IOrderService>();
            typeof(FilledReportModuleClass).GetProperty("GobalSetting").SetValue(null, setting.Service);
            typeof(FilledReportModuleClass).GetProperty("OrderService").SetValue(null, orders.Service);

            Assert.Equal(1234.57m.ToString("N2"), FilledReportViewModel.DecimalToDisplay(1234.567m));

            setting.Answers["get_MarginIsIntegerType"] = a => MarginIsIntegerTypeEnum.Yes;
            Assert.Equal(1235m.ToString("N0"), FilledReportViewModel.DecimalToDisplay(1234.567m));

            // Short dollar display is the order service's format.
            setting.Answers["get_ShortDollarGreeks"] = a => 1;
            orders.Answers["ConvertToDollarGreeksString"] = a => "1.23K";
            Assert.Equal("1.23K", FilledReportViewModel.DecimalToDisplay(1234.567m));
        }
    }
}
