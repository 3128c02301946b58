/*
 * These tests check the timeline chart's axis labels and GlobalFunction's paging search.
 * XAxisLabelProvider formats a time to the IntervalType's precision and gives "" for slots before
 * 2000, slots after DisplayLimitTime and values that are not times. YAxisLabelProvider uses the
 * decimal count given to its constructor, or percent mode. BinarySearch returns the index of an
 * exact time or -1, and IsSorted checks time order.
 */
using System;
using System.Collections.Generic;
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Providers;
using M2UIControl.Utilities;
using Xunit;

namespace FrontEnd.Tests.M2UIControl
{
    // Axis labels of the timeline chart, and the paging search over the pane times.
    public class ProviderTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so TestLog is installed as the ServiceLocator
        /// provider before every test and the providers' logging finds a log.
        /// </summary>
        public ProviderTests() => TestLog.Install();

        [Fact]
        public void XAxisLabels_FollowTheIntervalAndHideBlankAndFutureSlots()
        {
            var provider = new XAxisLabelProvider { IntervalType = IntervalType.Minute, DisplayLimitTime = new DateTime(2024, 5, 2, 13, 45, 0) };
            var t = new DateTime(2024, 5, 2, 9, 5, 7);
            Assert.Equal("2024/05/02 09:05", provider.FormatLabel(t));
            provider.IntervalType = IntervalType.Second;
            Assert.Equal("2024/05/02 09:05:07", provider.FormatLabel(t));
            provider.IntervalType = IntervalType.Day;
            Assert.Equal("2024/05/02", provider.FormatCursorLabel(t));
            // FormatCursorLabel also stores the time it formatted in CursorTime.
            Assert.Equal(t, provider.CursorTime);
            // Blank-space slots (before 2000), slots after the limit and non-times get no label.
            Assert.Equal("", provider.FormatLabel(new DateTime(1990, 1, 1)));
            Assert.Equal("", provider.FormatLabel(new DateTime(2024, 5, 2, 14, 0, 0)));
            // 3.0 is not a DateTime, so the label is "".
            Assert.Equal("", provider.FormatLabel(3.0));
        }

        [Fact]
        public void YAxisLabels_UseTheDecimalsOrPercent()
        {
            var provider = new YAxisLabelProvider(3);
            // The constructor's 3 sets three decimals: 12.34567 rounds to "12.346".
            Assert.Equal("12.346", provider.FormatLabel(12.34567));
            provider.IsPercentMode = true;
            // Percent mode gives two decimals and a '%', ignoring the constructor's 3: 12.34567
            // becomes "12.35%".
            Assert.Equal("12.35%", provider.FormatCursorLabel(12.34567));
            // An int argument in percent mode gives "".
            Assert.Equal("", provider.FormatLabel(12));
        }

        [Fact]
        public void PagingSearch_FindsTheSlotOfATimeOrNone()
        {
            var times = new List<DateTime> { new DateTime(2024, 5, 1, 9, 0, 0), new DateTime(2024, 5, 1, 9, 1, 0), new DateTime(2024, 5, 2, 9, 0, 0) };
            Assert.Equal(2, GlobalFunction.BinarySearch(times, new DateTime(2024, 5, 2, 9, 0, 0)));
            // 09:02 falls between entries but matches none, so the result is -1, not an insertion
            // point.
            Assert.Equal(-1, GlobalFunction.BinarySearch(times, new DateTime(2024, 5, 1, 9, 2, 0)));
            Assert.True(GlobalFunction.IsSorted(times));
            // History points sort by time only, whatever their value.
            Assert.False(GlobalFunction.IsSorted(new List<PointData> { new PointData(times[1], 1), new PointData(times[0], 2) }));
        }
    }
}
