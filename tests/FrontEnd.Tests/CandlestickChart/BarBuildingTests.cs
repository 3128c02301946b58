/*
 * Checks the chart helpers that run without the WPF view model. It covers decoding the core's
 * numeric date and time into local time, the HHmm strings, cross-day flag and length of a trading
 * session, and the number and time formats of the axis labels.
 */
using System;
using CandlestickChart.DataStructures;
using CandlestickChart.LabelProviders;
using CandlestickChart.Tools;
using Xunit;

namespace FrontEnd.Tests.CandlestickChart
{
    /// <summary>
    /// The chart's rules that load under Mono. CandlestickChartViewModel itself (GetDataListByPeriod, CheckIntervalIndex ...)
    /// can't be loaded there: its fields are PresentationCore types (brushes, colours), which Mono lacks.
    /// </summary>
    public class BarBuildingTests
    {
        [Fact]
        public void LoadBars_CoreDateAndTimeAreUtc_ZeroOrBadDateIsNoValue()
        {
            // The time is an HHmmss integer with its leading zero dropped, so 13005 reads as
            // 01:30:05 UTC.
            Assert.True(GlobalFunction.GetLocalTime(20240115, 13005, out DateTime local));
            Assert.Equal(new DateTime(2024, 1, 15, 1, 30, 5, DateTimeKind.Utc).ToLocalTime(), local);
            Assert.False(GlobalFunction.GetLocalTime(0, 0, out _));
            // Month 13 is not a valid date, so the call fails instead of rolling over into the
            // next year.
            Assert.False(GlobalFunction.GetLocalTime(20241315, 0, out _));
        }

        [Fact]
        public void TradingIntervals_KeepHHmmAndLength_NightSessionIsCrossDay()
        {
            var day = new TradingInterval(new DateTime(2020, 6, 1, 8, 45, 0), new DateTime(2020, 6, 1, 13, 45, 0));
            var night = new TradingInterval(new DateTime(2020, 6, 1, 15, 0, 0), new DateTime(2020, 6, 2, 5, 0, 0));
            Assert.Equal(("0845", "1345", false, 5 * 3600), (day.OpenTime, day.CloseTime, day.IsCrossDay, day.DiffInSec));
            // Closing before opening on the clock makes this the cross-day session: 15:00 to 05:00
            // next day is 14 hours, or 50400 seconds.
            Assert.Equal(("1500", "0500", true, 14 * 3600), (night.OpenTime, night.CloseTime, night.IsCrossDay, night.DiffInSec));
        }

        [Fact]
        public void TickSizeDigits_SetThePriceLabels_TimeLabelsToTheMinute()
        {
            var prices = new YAxisLabelProviderRaw();
            Assert.Equal("17250.500", prices.FormatLabel(17250.5));
            prices.SetFloatDigits(1);
            Assert.Equal("17250.5", prices.FormatCursorLabel(17250.5));
            // Seconds are cut, not rounded, so 09:05:59 still shows as 09:05.
            Assert.Equal("2024/01/15 09:05", new CategoryDateTimeAxisLabelProvider().FormatLabel(new DateTime(2024, 1, 15, 9, 5, 59)));
        }
    }
}
