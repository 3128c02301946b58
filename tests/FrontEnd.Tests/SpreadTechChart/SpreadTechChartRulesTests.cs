using System;
using System.Collections.Generic;
using SpreadTechChart.Enums;
using SpreadTechChart.Models;
using SpreadTechChart.Utilities;
using Xunit;

namespace FrontEnd.Tests.SpreadTechChart
{
    /// <summary>
    /// The spread chart's rules that load under Mono. The chart, trade panel and spread list view
    /// models hold views or PresentationCore types (SpreadTradePanelViewModel.View,
    /// SpreadInfoViewModel.View, brushes and SciChart series), so ordering, withdrawing, the order
    /// confirm and reserve windows, and the indicators are followed in the code, not loaded here.
    /// </summary>
    public class SpreadTechChartRulesTests
    {
        [Fact]
        public void SpreadInfo_TickingShowOnGraphAsksForThatSpread_StatusReadsOnOff()
        {
            var row = new SpreadInfoModel(2);
            var asked = new List<int>();
            row.UpdateGrapgh += asked.Add;

            row.ShowOnGraph = true;
            row.ShowOnGraph = true;
            row.ShowOnGraph = false;
            Assert.Equal(new[] { 2 }, asked);

            row.Status = 1;
            Assert.Equal("on", row.StatusString);
            row.Status = 0;
            Assert.Equal("off", row.StatusString);
        }

        [Fact]
        public void SpreadChart_HistoryPagingKeepsTheFirstStart_TimesAreHourNumbers()
        {
            var sub = new SubInfoModel("SPREAD.A-B", SubDataType.K, PeriodType.FiveMinutes)
            {
                StartTime = new DateTime(2024, 3, 5, 14, 0, 0),
                EndTime = new DateTime(2024, 3, 5, 23, 0, 0)
            };
            sub.StartTime = sub.StartTime.AddDays(-1);
            Assert.Equal(2024030514, sub.FirstStartTime);
            Assert.Equal((2024030414, 2024030523), (sub.StartTimeNum, sub.EndTimeNum));
        }

        [Fact]
        public void SpreadChart_CoreTimesAreUtc_PricesFollowTheTickSize()
        {
            Assert.True(GlobalFunction.GetLocalTime(20240115, 13005, out DateTime local));
            Assert.Equal(new DateTime(2024, 1, 15, 1, 30, 5, DateTimeKind.Utc).ToLocalTime(), local);
            Assert.False(GlobalFunction.GetLocalTime(0, 0, out _));
            Assert.Equal("12.50", GlobalFunction.ConvertValueByTickSize(12.5m, "0.05"));
            Assert.Equal("f0", GlobalFunction.GetValueFormatByTickSize("5"));
        }
    }
}
