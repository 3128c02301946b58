/*
 * Tests VolatilityTrend2Lite's Excel export and two private rules of its view model. The export
 * test writes a temporary workbook through ExcelHelper, reads it back with NPOI and deletes it in
 * finally. The other tests go through Call, which sets static module properties, creates the view
 * model without a constructor, seeds its alias dictionary and invokes a private method by
 * reflection. Those statics and TestLog.Lines are shared by the whole process, so the log
 * assertion only checks that a matching line is present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using NPOI.XSSF.UserModel;
using VolatilityTrend2.Models;
using VolatilityTrend2Lite.Utilities;
using VolatilityTrend2Lite.ViewModels;
using Xunit;

namespace FrontEnd.Tests.VolatilityTrend2Lite
{
    public class VolatilityTrend2LiteTests
    {
        [Fact]
        public void Export_WritesOneColumnPerLineOnEveryLinesTimes()
        {
            // A new file name on each run keeps repeated or parallel runs from sharing one
            // workbook.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var t0 = new DateTime(2025, 4, 22, 9, 0, 0);
            // The two lines have different times: the first has t0+1 and t0+9 minutes, and the
            // second has t0, t0+1 and t0+2.
            var data = new Dictionary<string, SortedDictionary<DateTime, double>>
            {
                ["2505"] = new SortedDictionary<DateTime, double> { [t0.AddMinutes(1)] = 1.5, [t0.AddMinutes(9)] = 9.9 },
                ["2506"] = new SortedDictionary<DateTime, double> { [t0] = 20.0, [t0.AddMinutes(1)] = 20.5, [t0.AddMinutes(2)] = 21.0 },
            };
            try
            {
                new ExcelHelper().Export(path, "IV", data);
                using (var stream = File.OpenRead(path))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheet("Data");
                    // Row 0 holds one header per line, made of the key and then the value name,
                    // starting at column 1 in key order.
                    Assert.Equal("2505 IV", sheet.GetRow(0).GetCell(1).ToString());
                    Assert.Equal("2506 IV", sheet.GetRow(0).GetCell(2).ToString());
                    // Rows follow the union of all times in order: t0, t0+1, t0+2 and t0+9 fill
                    // rows 1 to 4. The first line's value at t0+1 therefore lands in row 2, and
                    // the second line's value at t0+2 lands in row 3.
                    Assert.Equal("1.5", sheet.GetRow(2).GetCell(1).ToString());
                    Assert.Equal("21", sheet.GetRow(3).GetCell(2).ToString());
                    Assert.Equal("9.9", sheet.GetRow(4).GetCell(1).ToString());   // 09:09 is only on the shorter line
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        // The view model's session and month rules, called on an instance made without its
        // constructor (which needs the workspace's services).
        private static object Call(string method, params object[] args)
        {
            // The log goes to TestLog so that the session parser's error line can be asserted.
            typeof(global::VolatilityTrend2Lite.VolatilityTrend2LiteModule).GetProperty("m_objCommonLogs").SetValue(null, new M2UIControl.TestLog());
            // The sessions are anchored to the server date, read through VolatilityTrend2's module as the workspace registers it.
            typeof(global::VolatilityTrend2.VolatilityTrend2Module).GetProperty("m_objIGobalSetting").SetValue(null, new WidgetsContainer.Services.GobalSetting());
            // GetUninitializedObject skips every constructor and field initializer, so any field a
            // method needs has to be set by hand, as _aliasByMonth is next.
            var viewModel = FormatterServices.GetUninitializedObject(typeof(VolatilityTrend2LiteViewModel));
            typeof(VolatilityTrend2LiteViewModel).GetField("_aliasByMonth", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.SetValue(viewModel, new Dictionary<string, string>());
            var result = typeof(VolatilityTrend2LiteViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewModel, args);
            // CreateMonthAlias reports through _aliasByMonth, so for that method Call returns the
            // field instead of the method's result.
            return method == "CreateMonthAlias"
                ? typeof(VolatilityTrend2LiteViewModel).GetField("_aliasByMonth", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewModel)
                : result;
        }

        [Fact]
        public void TradingTime_SessionsFollowEachOtherAcrossMidnight()
        {
            // The first session crosses midnight, so its close falls on the next day, 14 hours
            // after the open. The second session is placed after that close.
            var sessions = (List<TradingTimeInfo>)Call("GetTradingTime", "15:00~05:00;08:45~13:45", false);
            Assert.Equal(2, sessions.Count);
            Assert.Equal(TimeSpan.FromHours(14), sessions[0].CloseTime - sessions[0].OpenTime);
            Assert.True(sessions[1].OpenTime > sessions[0].CloseTime);
            Assert.Equal(new TimeSpan(8, 45, 0), sessions[1].OpenTime.TimeOfDay);
            // A part that cannot be parsed is logged and skipped, which leaves the one good
            // session.
            Assert.Single((List<TradingTimeInfo>)Call("GetTradingTime", "bad;08:45~13:45", false));
            Assert.Contains(M2UIControl.TestLog.Lines, line => line.Contains("Daypart time error! value:bad"));
            // An empty setting gives null, not an empty list.
            Assert.Null(Call("GetTradingTime", "", false));
        }

        [Fact]
        public void MonthAlias_FourMonthsGetHotAndQuarterNames()
        {
            // The first month is found under its full six-character text. The QUT2 alias is found
            // under the last month written in four characters.
            var aliases = (Dictionary<string, string>)Call("CreateMonthAlias", new List<string> { "202505", "202506", "202509", "202512" });
            Assert.Equal("HOT", aliases["202505"]);
            Assert.Equal("QUT2", aliases["2512"]);
            // A single month gets no aliases at all.
            Assert.Empty((Dictionary<string, string>)Call("CreateMonthAlias", new List<string> { "202505" }));
        }
    }
}
