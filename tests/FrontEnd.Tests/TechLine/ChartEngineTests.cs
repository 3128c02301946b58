/*
 * Drives MultiMainControl's quote-job queue, real-time bar merging, row scale limits, value and
 * date formatting, symbol checks and history-window defaults without ever constructing the
 * control. Chart makes an uninitialised instance and fills its string and collection fields; Set
 * and Call reach private members by name through reflection. Each test body runs through
 * ChartDomain.Run, so the WPF base types the control names can be loaded. The quote test feeds
 * TCQuoteAPIEx and polls for delivery, because the queued request does not arrive at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using TCQuoteWrapperAPILib;
using TechLine;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Controller;
using Xunit;

namespace FrontEnd.Tests.TechLine
{
    /// <summary>
    /// The engine's jobs as MultiMainControl runs them. The control can't be constructed under Mono (it is a WPF
    /// UserControl), so each test takes it uninitialised, with the empty collections its constructor makes, in
    /// its own domain (ChartDomain), and calls its own methods.
    /// </summary>
    public class ChartEngineTests
    {
        /// <summary>
        /// Public and private, instance and static, so a member is found by name whatever its
        /// access.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private static object Chart()
        {
            // Invariant culture keeps "." as the decimal separator in the formatted values the
            // tests compare.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The constructor does not run, so every field starts null or zero.
            object chart = FormatterServices.GetUninitializedObject(typeof(MultiMainControl));
            foreach (FieldInfo field in typeof(MultiMainControl).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Strings become "" and each collection type with a parameterless constructor gets
                // a new empty instance, so methods that read those lists or strings don't meet
                // null; any other field stays at its default.
                if (field.FieldType == typeof(string))
                    field.SetValue(chart, "");
                else if (typeof(ICollection).IsAssignableFrom(field.FieldType) && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(chart, Activator.CreateInstance(field.FieldType));
            }
            return chart;
        }

        private static void Set(object chart, string name, object value)
        {
            // A misspelt name makes GetField return null and the call throws.
            typeof(MultiMainControl).GetField(name, Any).SetValue(chart, value);
        }

        private static object Call(object chart, string name, params object[] args)
        {
            // The overload is chosen by the exact runtime types of the arguments, so every
            // argument must be non-null and of the parameter's own type.
            return typeof(MultiMainControl).GetMethod(name, Any, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(chart, args);
        }

        private static QuoteAPIJob Job(QuoteAPIJobType jobType, int dataType, string symbol)
        {
            // Start and end times are 0; only the job type, data type and symbol vary.
            return new QuoteAPIJob { JobType = jobType, DataType = dataType, DataParameters = new DataParameters { Symbol = symbol, StartTime = 0, EndTime = 0 } };
        }

        private static int WaitDelivered(int dataType, string symbol, int expected)
        {
            int delivered = 0;
            // Polls up to 50 times, 100 ms apart, about five seconds in all, and returns the last
            // count, so a timeout shows as a failed equality rather than a hang.
            for (int i = 0; i < 50 && delivered != expected; i++)
            {
                Thread.Sleep(100);
                delivered = TCQuoteAPIEx.FeedQuoteData(2, dataType, new TechanicalAnalysis { Symbol = symbol });
            }
            return delivered;
        }

        [Fact]
        public void QuoteJobs_SubscribeTheQueuedBarRequest_OneAtATime()
        {
            ChartDomain.Run(() =>
            {
                var chart = (MultiMainControl)Chart();
                Set(chart, "QuoteAPI", new TCQuoteAPIEx());
                // m_nRecoveringHashCode is static, so it lives per domain and each test's domain
                // starts it afresh; here it is pointed at this chart before the jobs run.
                MultiMainControl.m_nRecoveringHashCode = chart.GetHashCode();
                chart.m_qQuoteAPIJob.Enqueue(Job(QuoteAPIJobType.SubQuote, 4, "TC.F.TWF.FITX.HOT"));
                chart.m_qQuoteAPIJob.Enqueue(Job(QuoteAPIJobType.SubQuote, 5, "TC.F.TWF.FITX.HOT"));
                chart.DoQuoteAPIJob(false);

                // The minute-bar request reaches the quote API; the day-bar one waits while the first recovers.
                Assert.Equal(1, WaitDelivered(4, "TC.F.TWF.FITX.HOT", 1));
                // Data type 5 has reached nothing and its job is still the one left in the queue.
                Assert.Equal(0, TCQuoteAPIEx.FeedQuoteData(2, 5, new TechanicalAnalysis { Symbol = "TC.F.TWF.FITX.HOT" }));
                Assert.Single(chart.m_qQuoteAPIJob);
            });
        }

        [Fact]
        public void DayBars_ATickOfTheSameTradingDateWidensTheLastBar_ANewDateAddsOne()
        {
            ChartDomain.Run(() =>
            {
                var chart = (MultiMainControl)Chart();
                // m_type decides how a tick is merged; Day makes bars per trading date.
                Set(chart, "m_type", (int)TypePeriod.Day);
                var ori = new List<KData>();
                var bars = (List<KData>)typeof(MultiMainControl).GetField("XDataList", Any).GetValue(chart);
                bars.Add(new KData { TRADINGDATE = 20240115, Date = 20240115, utcDate = 20240115, Open = 100, High = 110, Low = 90, Close = 105 });
                // ori holds the same bar object as XDataList, so both see the merge.
                ori.Add(bars[0]);
                bool added = false, redraw = false;

                chart.setNowData("TC.F.CME.ES", new KData { TRADINGDATE = 20240115, Date = 20240115, utcDate = 20240115, Open = 100, High = 105, Low = 85, Close = 88, todayVolume = 7 }, ori, bars, new List<KData>(), ref added, ref redraw);
                // Same trading date: high stays at max(110, 105) = 110, low falls to min(90, 85) =
                // 85, close takes 88 and volume takes the tick's todayVolume of 7.
                Assert.Equal((1, 110L, 85L, 88L, 7L), (bars.Count, bars[0].High, bars[0].Low, bars[0].Close, bars[0].Volume));
                Assert.False(added);

                chart.setNowData("TC.F.CME.ES", new KData { TRADINGDATE = 20240116, Date = 20240116, utcDate = 20240116, Open = 1, High = 2, Low = 1, Close = 95 }, ori, bars, new List<KData>(), ref added, ref redraw);
                // A new day with no volume yet starts flat at the close.
                Assert.Equal((2, 95L, 95L, 95L), (bars.Count, bars[1].Open, bars[1].High, bars[1].Low));
                // A new trading date appends to both lists and sets both flags.
                Assert.True(added && redraw);
                Assert.Equal(2, ori.Count);
            });
        }

        [Fact]
        public void WeekBars_EachTradingDayAddsItsVolumeOnce()
        {
            ChartDomain.Run(() =>
            {
                var chart = (MultiMainControl)Chart();
                Set(chart, "m_type", (int)TypePeriod.Week);
                var bars = new List<KData> { new KData { TRADINGDATE = 20240115, Date = 20240115, Close = 5, Volume = 100 } };
                bool added = false, redraw = false;
                // Traced: 20240115 is a Monday, so all three dates fall in one week bar; 100 + 50
                // (the later figure of the 16th replaces 30) + 20 = 170.
                foreach (var (date, volume) in new[] { (20240116, 30L), (20240116, 50L), (20240117, 20L) })
                    chart.setNowData("TC.F.CME.ES", new KData { TRADINGDATE = date, Date = date, utcDate = date, Close = 5, todayVolume = volume }, new List<KData>(), bars, new List<KData>(), ref added, ref redraw);
                Assert.Equal((1, 170L), (bars.Count, bars[0].Volume));
            });
        }

        [Fact]
        public void ShownBars_ALateTickReplacesTheBarOfItsOwnDayOnly()
        {
            ChartDomain.Run(() =>
            {
                var chart = (MultiMainControl)Chart();
                // The ready flag is set before updating the shown bars.
                chart.IsKDataReady = true;
                var shown = (List<KData>)typeof(MultiMainControl).GetField("KDataList", Any).GetValue(chart);
                shown.Add(new KData { Date = 20240115, Time = "09:03", Close = 1 });
                shown.Add(new KData { Date = 20240116, Time = "09:00", Close = 2 });
                shown.Add(new KData { Date = 20240116, Time = "09:05", Close = 3 });

                // No shown bar has 20240116 09:03, so nothing changes; the 09:03 bar of 20240115
                // is left alone.
                Call(chart, "UpdateMuiltiData", new KData { Date = 20240116, Time = "09:03", Close = 9 });
                // This tick matches the second bar's date and time and replaces it, giving close
                // 8.
                Call(chart, "UpdateMuiltiData", new KData { Date = 20240116, Time = "09:00", Close = 8 });
                Assert.Equal((3, 1L, 8L, 3L), (shown.Count, shown[0].Close, shown[1].Close, shown[2].Close));
            });
        }

        private static object Tech(Type type, int row, double viewMax, double viewMin)
        {
            // Only the row and view bounds are set on the uninitialised indicator; they are what
            // the row scale is built from.
            var tech = (BaseControl)FormatterServices.GetUninitializedObject(type);
            tech.TC_row = row;
            tech.TC_viewMax = viewMax;
            tech.TC_viewMin = viewMin;
            return tech;
        }

        [Fact]
        public void Scales_ARowScaleIsRebuiltFromItsIndicators_TheLowerTrendRowKeepsItsFirstBounds()
        {
            ChartDomain.Run(() =>
            {
                var chart = (MultiMainControl)Chart();
                ((List<KData>)typeof(MultiMainControl).GetField("KDataList", Any).GetValue(chart)).Add(new KData());
                var techs = (List<BaseControl>)typeof(MultiMainControl).GetField("techList", Any).GetValue(chart);
                var kbar = (BaseControl)Tech(typeof(KBar), 0, 110, 100);
                techs.Add(kbar);
                techs.Add((BaseControl)Tech(typeof(Avg), 0, 105, 95));
                chart.TC_SetRowViewLimit(0, false);
                // Row 0 takes the highest view max, max(110, 105) = 110, and the lowest view min,
                // min(100, 95) = 95.
                Assert.Equal((110d, 95d), (chart.TC_GetScaleMax(0), chart.TC_GetScaleMin(0)));

                // A narrower view shrinks the scale: it is built again, not only widened.
                kbar.TC_viewMax = 104;
                techs[1].TC_viewMin = 99;
                chart.TC_SetRowViewLimit(0, false);
                // Traced: max(104, 105) = 105 and min(100, 99) = 99.
                Assert.Equal((105d, 99d), (chart.TC_GetScaleMax(0), chart.TC_GetScaleMin(0)));
                // Row 3 has no indicator, so its max stays double.MinValue and its min
                // double.MaxValue.
                Assert.Equal((double.MinValue, double.MaxValue), (chart.TC_GetScaleMax(3), chart.TC_GetScaleMin(3)));

                Set(chart, "m_GlogbalBindingName", "lDayTrend");
                techs.Add((BaseControl)Tech(typeof(OptGreeks), 1, 2, 1));
                techs.Add((BaseControl)Tech(typeof(OptVol), 1, 5, 0));
                chart.TC_SetRowViewLimit(1, false);
                // With the binding name lDayTrend, row 1 keeps OptGreeks' 2 and 1; OptVol's 5 and
                // 0, added after it, are not merged in.
                Assert.Equal((2d, 1d), (chart.TC_GetScaleMax(1), chart.TC_GetScaleMin(1)));
            });
        }

        [Fact]
        public void Formatting_ValuesRoundToTheAskedDecimals_TinyValuesKeepSix_DatesAreShort()
        {
            ChartDomain.Run(() =>
            {
                var chart = (MultiMainControl)Chart();
                // Two decimals round 1234.5678 to 1234.57; with 12 as the third argument
                // 123456.789 comes back with none.
                Assert.Equal("1234.57", chart.TC_ValueFormat(1234.5678, 2, 2));
                Assert.Equal("123457", chart.TC_ValueFormat(123456.789, 2, 12));
                // A value below one keeps six decimals, so 0.00005 becomes 0.000050; zero is plain
                // 0.
                Assert.Equal("0.000050", chart.TC_ValueFormat(0.00005));
                Assert.Equal("0", chart.TC_ValueFormat(0.0));
                // Eight digits give a short two-digit-year date, or a full year with 1; a
                // seven-digit string gives "".
                Assert.Equal(("24/1/5", "2024/1/5", ""), (MultiMainControl.TC_GetTimeFormat("20240105"), MultiMainControl.TC_GetTimeFormat("20240105", 1), MultiMainControl.TC_GetTimeFormat("2024015")));
                // The expected DateTime has no kind, so ToLocalTime treats it as UTC, the same
                // reading the method gives 093045.
                Assert.Equal(new DateTime(2024, 1, 15, 9, 30, 45).ToLocalTime(), MultiMainControl.UtcToLocal(20240115, 93045));
                // Month 13 gives DateTime.MinValue instead of throwing.
                Assert.Equal(DateTime.MinValue, MultiMainControl.UtcToLocal(20241315, 0));
            });
        }

        [Fact]
        public void Symbols_TaiwanFuturesAndOptionsArePrefixed_PairChartsNeverCount()
        {
            ChartDomain.Run(() =>
            {
                var chart = (MultiMainControl)Chart();
                // Futures and options on TWF both count; a CME symbol does not.
                Assert.True((bool)Call(chart, "isTWFSymbol", "TC.F.TWF.FITX.HOT"));
                Assert.True((bool)Call(chart, "isTWFSymbol", "TC.O.TWF.TXO.202401.C.17000"));
                Assert.False((bool)Call(chart, "isTWFSymbol", "TC.F.CME.ES.HOT"));
                Set(chart, "m_symbol", "TC.F.TWF.FITX.HOT");
                Set(chart, "m_symbol2", "TC.F.TWF.FIMTX.HOT");
                // The parameterless overload reads the chart's own symbols; with m_symbol2 set as
                // a second symbol it returns false even though both are TWF.
                Assert.False((bool)typeof(MultiMainControl).GetMethod("isTWFSymbol", Any, null, Type.EmptyTypes, null).Invoke(chart, null));
            });
        }

        [Fact]
        public void HistoryWindow_DaysByPeriodAndMinuteInterval()
        {
            ChartDomain.Run(() =>
            {
                var chart = (MultiMainControl)Chart();
                // Data type 4 by minute interval: 5 gives 5 days, 10 gives 15, 30 gives 30 and 61
                // gives 60.
                Assert.Equal((5, 15, 30, 60), (chart.getDefaultDays(4, 5), chart.getDefaultDays(4, 10), chart.getDefaultDays(4, 30), chart.getDefaultDays(4, 61)));
                // Data types 0 to 3 with no interval give 365, 730, 1460 and 30 days.
                Assert.Equal((365, 730, 1460, 30), (chart.getDefaultDays(0, 0), chart.getDefaultDays(1, 0), chart.getDefaultDays(2, 0), chart.getDefaultDays(3, 0)));
            });
        }
    }
}
