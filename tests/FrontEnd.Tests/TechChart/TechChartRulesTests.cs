/*
 * Checks the technical chart's indicator maths, UTC time conversion, session bounds, tick-size
 * text, Excel export and axis labels by feeding small hand-built inputs to the static helpers and
 * comparing against values that can be traced by hand. Bars makes flat one-minute bars so each
 * indicator result follows from the closes alone. The export test writes to a fresh temporary file
 * and deletes it in a finally block, so a failing assertion leaves no file behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.XSSF.UserModel;
using TechChart.Models;
using TechChart.Providers;
using TechChart.Utilities;
using Xunit;

namespace FrontEnd.Tests.TechChart
{
    /// <summary>
    /// The technical chart's rules that load under Mono. TechChartGraphViewModel and the indicator
    /// view models hold PresentationCore types (colours, brushes, SciChart series view models), so
    /// the history/real-time handling, Greeks series, indicator management and drawing tools are
    /// followed in the code, not loaded here.
    /// </summary>
    public class TechChartRulesTests
    {
        /// <summary>
        /// Each close becomes a bar one minute after the previous one, starting at 09:00, with
        /// open, high, low and close all equal to it and a volume of 1; the list is typed as the
        /// base DataModel the parsers take.
        /// </summary>
        private static List<DataModel> Bars(params double[] closes)
        {
            var start = new DateTime(2024, 1, 15, 9, 0, 0);
            return closes.Select((c, i) => (DataModel)new KDataModel { TradingTime = start.AddMinutes(i), Open = c, High = c, Low = c, Close = c, Value = 1 }).ToList();
        }

        [Fact]
        public void ClassicIndicators_SmaWaitsForAFullWindow_EmaSeedsWithTheRunningMean()
        {
            var bars = Bars(10, 11, 12, 13);
            // Period 3 over 10, 11, 12, 13: the first two entries are NaN, then (10+11+12)/3 = 11
            // and (11+12+13)/3 = 12.
            var sma = IndicatorDataParser.ParseToSMA(bars, 3);
            Assert.True(double.IsNaN(sma[1].Value));
            Assert.Equal(new[] { 11d, 12d }, sma.Skip(2).Select(i => i.Value));
            // The output keeps one entry per input bar, NaN warm-up entries included, each
            // carrying its bar's time.
            Assert.Equal(bars.Select(i => i.TradingTime), sma.Select(i => i.TradingTime));

            // smooth 2, period 3: weight 0.5 from the third bar on, on top of the mean 10.5.
            var ema = IndicatorDataParser.ParseToEMA(bars, 3, 2);
            // Traced: 10 alone gives 10, the mean of 10 and 11 gives 10.5, then 0.5*12 + 0.5*10.5
            // = 11.25 and 0.5*13 + 0.5*11.25 = 12.125.
            Assert.Equal(new[] { 10d, 10.5d, 11.25d, 12.125d }, ema.Select(i => i.Value));
        }

        [Fact]
        public void Rsi_AllRisesIsHundred_OutputLinesUpWithTheBars()
        {
            // Closes that only rise leave no loss to average, so the last value is 100 (checked to
            // six decimals), and warm-up bars still get an entry, giving 6 for 6 bars.
            var rsi = IndicatorDataParser.ParseToRSI(Bars(1, 2, 3, 4, 5, 6), 3);
            Assert.Equal(6, rsi.Count);
            Assert.Equal(100d, rsi.Last().Value, 6);
        }

        [Fact]
        public void ChartASymbol_CoreTimesAreUtc_TradingSessionsBoundWhatIsDrawn()
        {
            // The time 13005 is read as hhmmss, 01:30:05 UTC on 2024-01-15, and compared after
            // conversion to local time.
            Assert.True(GlobalFunction.GetLocalTime(20240115, 13005, false, out DateTime local));
            Assert.Equal(new DateTime(2024, 1, 15, 1, 30, 5, DateTimeKind.Utc).ToLocalTime(), local);
            // With true only the local date part comes back; a zero date and time return false.
            Assert.True(GlobalFunction.GetLocalTime(20240115, 13005, true, out DateTime day));
            Assert.Equal(local.Date, day);
            Assert.False(GlobalFunction.GetLocalTime(0, 0, false, out _));

            // The second session opens at 15:00 and closes at 05:00, so it runs across midnight.
            var sessions = new List<TradingTimeModel>
            {
                new TradingTimeModel { OpenTime = new DateTime(1, 1, 1, 8, 45, 0), CloseTime = new DateTime(1, 1, 1, 13, 45, 0) },
                new TradingTimeModel { OpenTime = new DateTime(1, 1, 1, 15, 0, 0), CloseTime = new DateTime(1, 1, 1, 5, 0, 0) },
            };
            // 13:45:59 is still inside the session that closes at 13:45, so the closing minute
            // itself can be drawn; 14:00 lies between sessions and 02:00 the next day lies in the
            // overnight one.
            Assert.True(GlobalFunction.CanDraw(sessions, new DateTime(2024, 1, 15, 13, 45, 59)));
            Assert.False(GlobalFunction.CanDraw(sessions, new DateTime(2024, 1, 15, 14, 0, 0)));
            Assert.True(GlobalFunction.CanDraw(sessions, new DateTime(2024, 1, 16, 2, 0, 0)));
        }

        [Fact]
        public void PricesFollowTheTickSize()
        {
            // A 0.05 tick has two decimals, so 17250.5 is written as 17250.50; a tick of 1 has
            // none, so 17250.6 rounds to 17251.
            Assert.Equal("17250.50", GlobalFunction.ConvertValueByTickSize(17250.5m, 0.05m));
            Assert.Equal("17251", GlobalFunction.ConvertValueByTickSize(17250.6m, 1m));
        }

        [Fact]
        public void Export_WritesOneRowPerTimeOfTheFirstSeries_OthersJoinByTime()
        {
            // Close has rows on the 15th and 16th; the SMA has one value on the 16th that must
            // join Close's row and one on the 24th that has no Close row.
            var t0 = new DateTime(2024, 1, 15);
            var price = new ExportInfo { Title = "Close", ValueFormat = "0.00" };
            price.Data.Add(new DataModel { TradingTime = t0, Value = 100 });
            price.Data.Add(new DataModel { TradingTime = t0.AddDays(1), Value = 101.5 });
            var sma = new ExportInfo { Title = "SMA", ValueFormat = "0.0" };
            sma.Data.Add(new DataModel { TradingTime = t0.AddDays(1), Value = 100.75 });
            sma.Data.Add(new DataModel { TradingTime = t0.AddDays(9), Value = 1 });

            // A GUID name keeps concurrent runs from writing the same file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                ExcelHelper.Export(path, new List<ExportInfo> { price, sma }, true);
                using (var stream = File.OpenRead(path))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheet("Data");
                    Assert.Equal(new[] { "DateTime", "Close", "SMA" }, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
                    // Header row 0 plus one row per Close time gives LastRowNum 2; the SMA value
                    // on the 24th gets no row of its own.
                    Assert.Equal(2, sheet.LastRowNum);
                    Assert.Equal("2024/01/16", sheet.GetRow(2).GetCell(0).StringCellValue);
                    // Each series uses its own ValueFormat: 101.5 with "0.00" gives 101.50, 100.75
                    // with "0.0" gives 100.8.
                    Assert.Equal("101.50", sheet.GetRow(2).GetCell(1).StringCellValue);
                    Assert.Equal("100.8", sheet.GetRow(2).GetCell(2).StringCellValue);
                    // The 15th has no SMA value, so that cell is never created.
                    Assert.Null(sheet.GetRow(1).GetCell(2));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AxisLabels_VolumeUsesKmb_CursorShowsTheFullValue()
        {
            // With the volume flag, 1500 is labelled 1.5K and 1234567 is labelled 1.23M, while the
            // cursor label keeps the whole number in the "0" format.
            var volume = new YAxisLabelProviderRaw("0", true);
            Assert.Equal("1.5K", volume.FormatLabel(1500d));
            Assert.Equal("1.23M", volume.FormatLabel(1234567d));
            Assert.Equal("1500", volume.FormatCursorLabel(1500d));
            // A NaN value gets no axis label at all.
            Assert.Null(new YAxisLabelProviderRaw(2).FormatLabel(double.NaN));
        }
    }
}
