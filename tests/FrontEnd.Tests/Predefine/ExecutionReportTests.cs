/*
 * Checks ExecutionReport's button-enable rules and the visibility of its report tree, building
 * every case in place.
 */
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Order;
using Xunit;

namespace FrontEnd.Tests.Predefine
{
    // Report grids (ReportModule, SpreadReportModule, FilledReportModule) enable their change/cancel buttons and fold group orders through these rules.
    public class ExecutionReportTests
    {
        /// <summary>
        /// ExecType 0 with quantity left enables both change and cancel. ExecType 0 with nothing
        /// left enables only change. ExecType 5, or zero quantities, enables neither. In every row
        /// MarketBtnEnable equals CancelBtnEnable.
        /// </summary>
        [Theory]
        [InlineData(0, 5, 5, true, true)]
        [InlineData(0, 5, 0, true, false)]
        [InlineData(5, 5, 5, false, false)]
        [InlineData(0, 0, 0, false, false)]
        public void Buttons_follow_quantities_and_exec_type(int execType, int orderQty, int leavesQty, bool change, bool cancel)
        {
            var r = new ExecutionReport { ExecType = execType, OrderQty = orderQty, LeavesQty = leavesQty };
            Assert.Equal(change, r.ChangeBtnEnable);
            Assert.Equal(cancel, r.CancelBtnEnable);
            Assert.Equal(cancel, r.MarketBtnEnable);
        }

        [Fact]
        public void Collapsing_a_group_hides_its_whole_subtree()
        {
            var root = new ExecutionReport();
            var child = new ExecutionReport { Parent = root };
            var grandChild = new ExecutionReport { Parent = child };
            // Children and Parent are both set by hand, so the links run in both directions.
            child.Children = new List<ExecutionReport> { grandChild };
            root.Children = new List<ExecutionReport> { child };
            root.bIsExpanded = true;
            child.bIsExpanded = true;
            // With both levels expanded, VisibleDescendants lists the child before the grandchild.
            Assert.Equal(new[] { child, grandChild }, root.VisibleDescendants.ToArray());

            // Only the root is collapsed, yet the grandchild is hidden too, even though its own
            // parent stays expanded.
            root.bIsExpanded = false;

            Assert.Empty(root.VisibleDescendants);
            Assert.False(grandChild.bIsVisible);
        }
    }
}
