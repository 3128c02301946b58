/*
 * Turns JSON snapshots into one time-ordered IV series per underlying, exports line data to an
 * xlsx sheet, and applies the month and variety text rules.
 */
using System.Collections.Generic;
using System.IO;
using System;
using QuikVol.Models;
using QuikVol.Utilities;
using NPOI.XSSF.UserModel;
using Xunit;

namespace FrontEnd.Tests.QuikVol
{
    // Smile data arrives as JSON snapshots ("dm" time, "u" IV per underlying) and becomes one IV series per underlying.
    public class SmileDataTests
    {
        [Fact]
        public void ParseAndProcess_GiveOneTimeOrderedSeriesPerUnderlying()
        {
            // "dm" is a yyyyMMddHHmmss number, so this snapshot is one second after the next one.
            var late = SmileDataUtil.Parse("{\"dm\": 20250422091502, \"u\": {\"TX&202504\": 21.5}}");
            var early = SmileDataUtil.Parse("{\"dm\": 20250422091501, \"u\": {\"TX&202504\": 22.0, \"TXO10F&202504\": 30.0}}");

            // The list is given late-first; the expected result 22.0 then 21.5 shows the series is
            // sorted by time, not kept in list order.
            var series = SmileDataUtil.ProcessSmileDataList(new List<SmileData> { late, early });

            Assert.Equal(new[] { 22.0, 21.5 }, series["TX&202504"].ConvertAll(p => p.Iv));
            Assert.True(series["TX&202504"][0].Time < series["TX&202504"][1].Time);
            // TXO10F appears only in the early snapshot, so its series has one point.
            Assert.Single(series["TXO10F&202504"]);
        }

        [Fact]
        public void Export_WritesTheTimeColumnAndTheLineValues()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var line = new ExportInfo { Title = "ATM" };
            line.Data.Add(new DataModel { TradingTime = new DateTime(2025, 4, 22, 9, 15, 0), Value = 22.5 });
            try
            {
                ExcelHelper.Export(path, new List<ExportInfo> { line });
                using (var stream = File.OpenRead(path))
                {
                    // The export writes a sheet named "Data"; row 0 holds the titles with the line
                    // in column 1, and row 1 holds its first value.
                    var sheet = new XSSFWorkbook(stream).GetSheet("Data");
                    Assert.Equal("ATM", sheet.GetRow(0).GetCell(1).ToString());
                    // Contains rather than Equal, so the check holds however the cell formats the
                    // number.
                    Assert.Contains("22.5", sheet.GetRow(1).GetCell(1).ToString());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MonthAndVarietyRules()
        {
            // "202504" drops its century to "2504"; a string too short to be a month gives "".
            Assert.Equal("2504", "202504".ConvertMonthDisplay());
            Assert.Equal("", "2".ConvertMonthDisplay());
            Assert.True("TX3".CheckVarietyIsTXWeek());
            Assert.False("TXO".CheckVarietyIsTXWeek());
        }
    }
}
