using CondOrderList;
using ExecutionReport = Puzzle.Predefine.Domains.Services.Order.ExecutionReport;
using Xunit;

namespace FrontEnd.Tests.CondOrderList
{
    /// <summary>
    /// Status tracking of a conditional order row: the reports of its latest send decide its status, its filled quantity
    /// and which of its Start/Cancel buttons is enabled.
    /// </summary>
    public class OrderDataTests
    {
        private static OrderData Order(int orderQty, params (int execType, int leavesQty, int cumQty)[] reports)
        {
            var data = new OrderData { OrderQty = orderQty };
            for (int i = 0; i < reports.Length; i++)
                data.dict_report["R" + i] = new ExecutionReport { ReportID = "R" + i, ExecType = reports[i].execType, LeavesQty = reports[i].leavesQty, CumQty = reports[i].cumQty };
            data.GetStatus();
            data.GetCumQty();
            return data;
        }

        [Fact]
        public void GetStatus_WorkingBeatsErrorBeatsComplete_AndButtonsFollow()
        {
            // Complete then error: error (2), Start enabled again.
            OrderData errored = Order(10, (3, 0, 2), (8, 0, 0));
            Assert.Equal(2, errored.Status);
            Assert.True(errored.StartBtnEnable);
            Assert.False(errored.CancelBtnEnable);

            // Any report with quantity left is working (1), whatever its code: only Cancel is enabled.
            OrderData working = Order(10, (3, 0, 2), (2, 4, 0), (8, 0, 0));
            Assert.Equal(1, working.Status);
            Assert.False(working.StartBtnEnable);
            Assert.True(working.CancelBtnEnable);

            // Only complete codes: complete (3); a code in neither list changes nothing.
            Assert.Equal(3, Order(10, (0, 0, 0), (3, 0, 5)).Status);
            Assert.Equal(0, Order(10, (0, 0, 0)).Status);
        }

        [Fact]
        public void GetStatus_FilledQuantityReachingOrderQtyIsComplete_NoReportsIsNotStarted()
        {
            OrderData filled = Order(10, (3, 0, 4), (8, 0, 6));
            Assert.Equal(3, filled.Status);
            Assert.Equal(10, filled.CumQty);

            OrderData none = Order(10);
            Assert.Equal(0, none.Status);
            Assert.Equal(0, none.CumQty);
            Assert.True(none.StartBtnEnable);
        }
    }
}
