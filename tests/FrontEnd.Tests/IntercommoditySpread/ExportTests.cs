/*
 * These tests check ExcelHelper.Export by reading the written .xlsx back with NPOI's XSSFWorkbook.
 * The sheet is "Data", with "DateTime" in the first header cell, each point's time in column 0 and
 * its value in the line's column. They also check GetSafeMapData on a dictionary, which returns
 * the stored value or the given default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IntercommoditySpread.Models;
using IntercommoditySpread.Utilities;
using NPOI.XSSF.UserModel;
using Xunit;

namespace FrontEnd.Tests.IntercommoditySpread
{
    // Export data to Excel: one time column, then a column per line, through NPOI.
    public class ExportTests
    {
        [Fact]
        public void Export_WritesTimesAndOneColumnPerLine()
        {
            // A unique temp path per run; the finally block deletes it even if an assertion fails.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var time = new DateTime(2024, 5, 2, 9, 0, 0);
            var line = new ExportInfo { Title = "A-B" };
            line.Data.Add(new DataModel { TradingTime = time, Value = 12.5 });
            try
            {
                ExcelHelper.Export(path, new List<ExportInfo> { line }, true);
                using (var stream = File.OpenRead(path))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheet("Data");
                    Assert.Equal("DateTime", sheet.GetRow(0).GetCell(0).StringCellValue);
                    // With the last Export argument true, the 09:00 time reads back as the date
                    // alone.
                    Assert.Equal("2024/05/02", sheet.GetRow(1).GetCell(0).ToString());
                    // Contains rather than Equal lets the cell's text carry formatting around
                    // 12.5.
                    Assert.Contains("12.5", sheet.GetRow(1).GetCell(1).ToString());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GetSafeMapData_MissingKeyGivesTheDefault()
        {
            var map = new Dictionary<string, string> { { "Symbol", "TC.F.X" } };
            Assert.Equal("TC.F.X", map.GetSafeMapData("Symbol"));
            // "Mode" is absent, so the passed default "none" comes back.
            Assert.Equal("none", map.GetSafeMapData("Mode", "none"));
        }
    }
}
