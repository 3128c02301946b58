using LockReport.ViewModels;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.LockReport
{
    /// <summary>
    /// The lock-record and coverable-quantity rows as LockReportViewModel builds them from the order service's
    /// lock reports and COVER_QTY replies; names come from the core's reference data (COM stand-in, fed here).
    /// LockReportViewModel itself (COVER_QTY parsing, COVER_LOCK requests, account filter) holds its view and
    /// ComboBoxItem lists, so it doesn't load under Mono; the localized action/status texts go through
    /// Application resources, which don't either.
    /// </summary>
    public class LockReportRowTests
    {
        [Fact]
        public void LockRecord_KeepsTheReportsValues_NamesTheSymbol()
        {
            TCQuoteAPIEx.FeedReferenceData("GetSymbolName", "50ETF", "TC.S.SSE.510050");
            var row = new LockReportDataViewModel("L1", "User", "Broker-A1", "B1", "Broker", "A1", "Name", "TC.S.SSE.510050", "1000",
                "O1", "1", "SSE", "510050", "20261213", "10:00:00", "10:00:01", "0", "ok", "2");

            Assert.Equal("50ETF", row.ProductName);
            Assert.Equal("1000", row.Volume);
            Assert.Equal("2", row.LockStatus);
            Assert.Equal("1000", row["Volume"]);
        }

        [Fact]
        public void CoverableQty_ShowsTheCountsAndTheSymbolsNames()
        {
            TCQuoteAPIEx.FeedReferenceData("GetSymbolName", "300ETF", "TC.S.SSE.510300");
            var row = new CoverQtyDataViewModel("B1-A1", "Broker-A1", "TC.S.SSE.510300", 5000, 0, "5000", "-");

            Assert.Equal("300ETF", row.ProductName);
            Assert.Equal("510300", row.Product);
            Assert.Equal(5000, row.EnableCoverQty);
            Assert.Equal("-", row["EnableStkString"]);
        }
    }
}
