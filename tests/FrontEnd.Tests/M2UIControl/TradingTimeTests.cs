using System;
using System.Collections.Generic;
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Utilities;
using Xunit;

namespace FrontEnd.Tests.M2UIControl
{
    // The timeline chart places every tick and history point through GlobalFunction: whether a time is in a
    // session (CanDraw, TryGetDrawableTime), which bar it belongs to (AdjustPeriodTime) and where a day opens
    // (GetOpenTime, used when a picked date jumps to the session open).
    public class TradingTimeTests
    {
        private static readonly List<TradingTimeInfo> DaySession = new List<TradingTimeInfo>
        {
            new TradingTimeInfo { OpenTime = new DateTime(1, 1, 1, 8, 45, 0), CloseTime = new DateTime(1, 1, 1, 13, 45, 0) },
        };

        private static readonly List<TradingTimeInfo> NightSession = new List<TradingTimeInfo>
        {
            new TradingTimeInfo { OpenTime = new DateTime(1, 1, 1, 15, 0, 0), CloseTime = new DateTime(1, 1, 1, 5, 0, 0) },
        };

        [Fact]
        public void CanDraw_KeepsSessionsWithOpenExcludedAndCloseIncluded()
        {
            var day = new DateTime(2024, 5, 2);
            Assert.False(GlobalFunction.CanDraw(day.AddHours(8.75), DaySession));
            Assert.True(GlobalFunction.CanDraw(day.AddHours(8.75), DaySession, includeOpenTime: true));
            Assert.True(GlobalFunction.CanDraw(day.AddHours(13.75), DaySession));
            Assert.False(GlobalFunction.CanDraw(day.AddHours(13.75).AddSeconds(1), DaySession));
            // Overnight session: after the open or up to the close the next morning.
            Assert.True(GlobalFunction.CanDraw(day.AddHours(23), NightSession));
            Assert.True(GlobalFunction.CanDraw(day.AddHours(4), NightSession));
            Assert.False(GlobalFunction.CanDraw(day.AddHours(10), NightSession));
            Assert.False(GlobalFunction.CanDraw(day.AddHours(10), new List<TradingTimeInfo>()));
        }

        [Fact]
        public void TryGetDrawableTime_TruncatesOnlyInTheLastMinute()
        {
            var day = new DateTime(2024, 5, 2);
            Assert.True(GlobalFunction.TryGetDrawableTime(day.AddHours(13).AddMinutes(44).AddSeconds(30), DaySession, out var last));
            Assert.Equal(day.AddHours(13).AddMinutes(44), last);
            Assert.True(GlobalFunction.TryGetDrawableTime(day.AddHours(10).AddSeconds(30), DaySession, out var mid));
            Assert.Equal(day.AddHours(10).AddSeconds(30), mid);
            Assert.False(GlobalFunction.TryGetDrawableTime(day.AddHours(14), DaySession, out var outside));
            Assert.Equal(day.AddHours(14), outside);
        }

        [Fact]
        public void AdjustPeriodTime_RoundsUpToTheBarAndStaysInTheSession()
        {
            var t = new DateTime(2024, 5, 2, 10, 7, 20);
            Assert.Equal(new DateTime(2024, 5, 2, 10, 10, 0), GlobalFunction.AdjustPeriodTime(t, IntervalType.Minute, 5));
            Assert.Equal(new DateTime(2024, 5, 2, 10, 7, 30), GlobalFunction.AdjustPeriodTime(t, IntervalType.Second, 15));
            // Seconds carry into the next minute; interval 0 counts as 1.
            Assert.Equal(new DateTime(2024, 5, 2, 10, 8, 0), GlobalFunction.AdjustPeriodTime(new DateTime(2024, 5, 2, 10, 7, 58), IntervalType.Second, 5));
            Assert.Equal(new DateTime(2024, 5, 2, 10, 7, 0), GlobalFunction.AdjustPeriodTime(t, IntervalType.Minute, 0));

            // A live tick rounds up to the next minute unless that leaves the session (close 13:44:30):
            // then it stays on its own minute. History is truncated to its minute first.
            var closeSession = new List<TradingTimeInfo> { new TradingTimeInfo { OpenTime = new DateTime(1, 1, 1, 8, 45, 0), CloseTime = new DateTime(1, 1, 1, 13, 44, 30) } };
            var live = new DateTime(2024, 5, 2, 13, 44, 10);
            Assert.Equal(new DateTime(2024, 5, 2, 13, 44, 0), GlobalFunction.AdjustPeriodTime(live, IntervalType.Minute, 1, true, closeSession));
            Assert.Equal(new DateTime(2024, 5, 2, 13, 45, 0), GlobalFunction.AdjustPeriodTime(live, IntervalType.Minute, 1, true, DaySession));
            Assert.Equal(new DateTime(2024, 5, 2, 13, 44, 0), GlobalFunction.AdjustPeriodTime(live, IntervalType.Minute, 1, false, DaySession));
        }

        [Fact]
        public void GetOpenTime_IsTheFirstBarAfterTheFirstOpen()
        {
            var sessions = new List<TradingTimeInfo> { new TradingTimeInfo { OpenTime = new DateTime(2024, 5, 2, 8, 45, 20) } };
            Assert.True(GlobalFunction.GetOpenTime(sessions, IntervalType.Minute, 5, out var minute));
            Assert.Equal(new DateTime(2024, 5, 2, 8, 50, 0), minute);
            Assert.True(GlobalFunction.GetOpenTime(sessions, IntervalType.Second, 15, out var second));
            Assert.Equal(new DateTime(2024, 5, 2, 8, 45, 30), second);
            Assert.False(GlobalFunction.GetOpenTime(new List<TradingTimeInfo>(), IntervalType.Minute, 1, out var none));
            Assert.Equal(default(DateTime), none);
        }
    }
}
