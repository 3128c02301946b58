/*
 * These tests check ChartManager's bookkeeping. Creating a line ties together its name, symbol,
 * subscription info and formula, so each can be looked up. Deleting the line removes all of them.
 * A symbol that one line already holds cannot be given to another line.
 */
using System;
using IntercommoditySpread.Enums;
using IntercommoditySpread.Models;
using Xunit;

namespace FrontEnd.Tests.IntercommoditySpread
{
    // The widget keeps its lines, their subscriptions and formulas in ChartManager.
    public class ChartManagerTests
    {
        [Fact]
        public void CreateAndDeleteLine_KeepSymbolSubscriptionAndFormulaInStep()
        {
            var manager = new ChartManager();
            manager.CreateLine("A-B", "TC.F.SPREAD.A-B", default(SubscriptionType));
            manager.SetFormula("A-B", "A.Price-B.Price");

            Assert.True(manager.TryGetLineName("TC.F.SPREAD.A-B", out var lineName));
            Assert.Equal("A-B", lineName);
            Assert.True(manager.TryGetSubscriptionInfo("A-B", out var info));
            // The PiecewiseKey from the line's subscription info is kept in info so the test can
            // check it is gone after DeleteLine.
            Assert.True(manager.ContainsPiecewiseKey(info.PiecewiseKey));
            Assert.Equal("A.Price-B.Price", manager.GetFormula("A-B"));

            manager.DeleteLine("A-B");
            Assert.False(manager.TryGetLineName("TC.F.SPREAD.A-B", out _));
            Assert.False(manager.ContainsPiecewiseKey(info.PiecewiseKey));
            Assert.Empty(manager.GetLineNameList());
        }

        [Fact]
        public void CreateLine_ASymbolHeldByAnotherLineThrows()
        {
            var manager = new ChartManager();
            manager.CreateLine("first", "TC.F.X", default(SubscriptionType));
            // Same symbol under a new line name throws ArgumentException, so a symbol maps to at
            // most one line.
            Assert.Throws<ArgumentException>(() => manager.CreateLine("second", "TC.F.X", default(SubscriptionType)));
        }
    }
}
