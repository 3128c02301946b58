/*
 * Runs the widget's window-free code: ExcelHelper's export read back with NPOI,
 * NoiseClearingModel's smoothing sizes, and the session and time helpers in GlobalFunction. It
 * also covers AppendSafety on a SciChart data series, the module's statistics sending, and the
 * JSON and map readers. The export writes to a uniquely named temp file that finally deletes even
 * when an assertion fails. The statistics test reaches the module's static
 * SendStatisticsDataPlatform property by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using SciChart.Charting.Model.DataSeries;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using Xunit;

namespace FrontEnd.Tests.VolatilityTrend2
{
    // The widget's own logic that runs without a window: export, noise smoothing, sessions, data
    // times and saved settings. The view models and the module need SciChart's WPF surface,
    // which does not load under Mono.
    public class VolatilityTrend2Tests
    {
        /// <summary>
        /// Places each point at 09:mm on 22 April 2025; the dictionary keeps them in time order,
        /// and a repeated minute overwrites the earlier value.
        /// </summary>
        private static SortedDictionary<DateTime, double> Series(params (int minute, double value)[] points)
        {
            var series = new SortedDictionary<DateTime, double>();
            foreach (var (minute, value) in points) series[new DateTime(2025, 4, 22, 9, minute, 0)] = value;
            return series;
        }

        [Fact]
        public void Export_PutsEachLineInAColumnOnTheLongestSeriesTimes()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            // IV has three points, at 09:00, 09:01 and 09:02, and Skew has two, at 09:01 and
            // 09:07, so IV's times become the rows: row 0 holds headers and rows 1 to 3 the
            // minutes.
            var iv = new ExportInfo { Suffix = "IV", Data = new Dictionary<string, SortedDictionary<DateTime, double>> { ["2505"] = Series((0, 21.5), (1, 22.0), (2, 22.5)) } };
            var skew = new ExportInfo { Suffix = "Skew", Data = new Dictionary<string, SortedDictionary<DateTime, double>> { ["2505"] = Series((1, 1.5), (7, 9.9)) } };
            try
            {
                new ExcelHelper().Export(path, new List<ExportInfo> { iv, skew });
                using (var stream = File.OpenRead(path))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheet("Data");
                    Assert.Equal("2505 IV", sheet.GetRow(0).GetCell(1).ToString());
                    Assert.Equal("2505 Skew", sheet.GetRow(0).GetCell(2).ToString());
                    // Row 3 is 09:02, where IV is 22.5; row 2 is 09:01, where Skew is 1.5.
                    Assert.Equal("22.5", sheet.GetRow(3).GetCell(1).ToString());
                    Assert.Equal("1.5", sheet.GetRow(2).GetCell(2).ToString());
                    Assert.Null(sheet.GetRow(1).GetCell(2));   // no skew point at 09:00
                    Assert.Null(sheet.GetRow(4));              // 09:07 is not on the time axis
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NoiseClearing_SmoothsOverSecondsOrWholeMinutes()
        {
            // 120 seconds of smoothing and a 90-second EMA: per second that is 120 points, per
            // minute 120/60 = 2.
            var model = new NoiseClearingModel(120, 90, true);
            Assert.Equal(120, model.GetCalSmoothingPoints(IntervalType.Second));
            Assert.Equal(2, model.GetCalSmoothingPoints(IntervalType.Minute));
            Assert.Equal(2, model.GetCalEMAPeriod(IntervalType.Minute));   // 1.5 minutes rounds to 2

            // 20 seconds is a third of a minute, yet a minute chart still smooths over 1 point.
            var small = new NoiseClearingModel(20, 20, true);
            Assert.Equal(1, small.GetCalSmoothingPoints(IntervalType.Minute));

            // Edits take effect only after Update; a disabled model does not smooth.
            model.IsEnable = false;
            Assert.Equal(120, model.GetCalSmoothingPoints(IntervalType.Second));
            model.Update();
            // After Update the disabled model uses 1 point, which leaves the data as it is.
            Assert.Equal(1, model.GetCalSmoothingPoints(IntervalType.Second));
        }

        [Fact]
        public void Sessions_OpenTimeIsRoundedToTheIntervalAndOnlySessionTimesDraw()
        {
            var day = new TradingTimeInfo { OpenTime = new DateTime(2025, 4, 22, 8, 45, 0), CloseTime = new DateTime(2025, 4, 22, 13, 45, 0) };
            var night = new TradingTimeInfo { OpenTime = new DateTime(2025, 4, 22, 15, 0, 0), CloseTime = new DateTime(2025, 4, 23, 5, 0, 0) };

            // With the session opening at 08:45 and 15-minute bars, the expected open is 09:00.
            Assert.True(GlobalFunction.GetOpenTime(new List<TradingTimeInfo> { day }, IntervalType.Minute, 15, out var open));
            Assert.Equal(new DateTime(2025, 4, 22, 9, 0, 0), open);
            Assert.False(GlobalFunction.GetOpenTime(new List<TradingTimeInfo>(), IntervalType.Minute, 1, out _));

            var sessions = new List<TradingTimeInfo> { day, night };
            Assert.True(GlobalFunction.CanDraw(sessions, new DateTime(2025, 4, 22, 10, 0, 0)));
            Assert.True(GlobalFunction.CanDraw(sessions, new DateTime(2025, 4, 23, 2, 0, 0)));   // night session past midnight
            // 14:00 falls between the day close at 13:45 and the night open at 15:00.
            Assert.False(GlobalFunction.CanDraw(sessions, new DateTime(2025, 4, 22, 14, 0, 0)));
            Assert.False(GlobalFunction.CanDraw(sessions, day.OpenTime));
            // The exact open time is refused unless the third argument is true.
            Assert.True(GlobalFunction.CanDraw(sessions, day.OpenTime, true));
        }

        [Fact]
        public void Sessions_ATimeInTheBreakMapsToTheEarlierClose()
        {
            var day = new TradingTimeInfo { OpenTime = new DateTime(2025, 4, 22, 8, 45, 0), CloseTime = new DateTime(2025, 4, 22, 13, 45, 0) };
            var night = new TradingTimeInfo { OpenTime = new DateTime(2025, 4, 22, 15, 0, 0), CloseTime = new DateTime(2025, 4, 23, 5, 0, 0) };
            // The call succeeds and hands back 13:45, the close before the break; the night open
            // is not chosen.
            Assert.True(GlobalFunction.TryFormatToCloseTime("TC.F.TWF.TXF.202505", new List<TradingTimeInfo> { day, night }, new DateTime(2025, 4, 22, 14, 0, 0), out var close));
            Assert.Equal(day.CloseTime, close);
        }

        [Fact]
        public void History_OverlappingTheSeriesReplacesOnlyTheCoveredTail()
        {
            var series = new XyDataSeries<DateTime, double>();
            series.Append(new[] { new DateTime(2025, 4, 22, 9, 0, 0), new DateTime(2025, 4, 22, 9, 2, 0) }, new[] { 1.0, 2.0 });
            // The new batch starts at 09:01, so the 09:02 point is dropped, and 09:01 = 3 and
            // 09:03 = 4 follow 09:00 = 1.
            series.AppendSafety(new[] { new DateTime(2025, 4, 22, 9, 1, 0), new DateTime(2025, 4, 22, 9, 3, 0) }, new[] { 3.0, 4.0 });
            Assert.Equal(new[] { 1.0, 3.0, 4.0 }, series.YValues);

            series.AppendSafety(new[] { new DateTime(2025, 4, 22, 8, 59, 0) }, new[] { 5.0 });   // earlier than every point
            // A batch that starts before every point replaces the whole series.
            Assert.Equal(new[] { 5.0 }, series.YValues);
        }

        [Fact]
        public void QuoteTimes_AreReadAsUtcDateAndTime()
        {
            // The date is read as yyyymmdd and the time as hhmmss, taken as UTC and converted to
            // local time.
            Assert.True(GlobalFunction.GetLocalTime(20250422, 84500, out var time));
            Assert.Equal(new DateTime(2025, 4, 22, 8, 45, 0, DateTimeKind.Utc).ToLocalTime(), time);
            // A six-digit date and a zero date are both rejected.
            Assert.False(GlobalFunction.GetLocalTime(250422, 84500, out _));
            Assert.False(GlobalFunction.GetLocalTime(0, 84500, out _));
            Assert.Equal("2505", GlobalFunction.ConvertMonthToDisplay("202505"));
        }

        [Fact]
        public void UsageStatistics_GoOutOnTheExtChannelOnceItIsFetched()
        {
            var platform = typeof(global::VolatilityTrend2.VolatilityTrend2Module).GetProperty("SendStatisticsDataPlatform");
            // Set to null, so the first send finds no channel whatever an earlier test left.
            platform.SetValue(null, null);
            global::VolatilityTrend2.VolatilityTrend2Module.SendStatisticsData(7, "5-Minute");   // no channel yet: nothing happens

            // OnInitialized fetches the Ext channel from the workspace's event platform factory.
            var factory = new WidgetsContainer.Services.EventPlatformFactory();
            platform.SetValue(null, factory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.Ext));
            var received = new List<object>();
            factory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.Ext).Subscribe(received.Add);
            global::VolatilityTrend2.VolatilityTrend2Module.SendStatisticsData(7, "5-Minute");
            // The count and the interval text arrive together as one tuple.
            Assert.Equal(Tuple.Create(7, "5-Minute"), Assert.Single(received));
        }

        [Fact]
        public void SavedSettings_ReadBackWithDefaultsForMissingOrBadValues()
        {
            var saved = JsonHelper.TryParseJObject("{\"TimeAmount\":\"FiveDays\",\"Interval\":5,\"Mode\":\"Bad\"}");
            Assert.Equal(TimeAmount.FiveDays, JsonHelper.GetSafeJsonEnumData(saved, "TimeAmount", TimeAmount.None));
            Assert.Equal(5, (int)JsonHelper.GetSafeJsonEnumData(saved, "TimeAmount", TimeAmount.None));   // values are day counts
            // "Bad" names no ChartMode value, so the reader falls back to the default given.
            Assert.Equal(ChartMode.None, JsonHelper.GetSafeJsonEnumData(saved, "Mode", ChartMode.None));
            Assert.Equal(5, JsonHelper.GetSafeJsonIntegerData(saved, "Interval", 1));
            Assert.Equal(1, JsonHelper.GetSafeJsonIntegerData(saved, "Missing", 1));
            Assert.Empty(JsonHelper.TryParseJObject("not json"));
            // The map reader takes a default too, returned when the key is absent.
            Assert.Equal("x", new Dictionary<string, string>().GetSafeMapData("Tag", "x"));
        }
    }
}
