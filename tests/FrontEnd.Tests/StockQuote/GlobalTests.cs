using System.Collections.Generic;
using Xunit;

namespace FrontEnd.Tests.StockQuote
{
    /// <summary>
    /// The stock quote board's settings lookup (the view reads the saved category and its varieties
    /// with it). Its view model and rows name the view and WPF cursors in their fields, so they don't
    /// load under Mono; the board's other jobs are followed through the code only.
    /// </summary>
    public class GlobalTests
    {
        [Fact]
        public void GetSafeMapData_DefaultOnlyForAbsentKey()
        {
            var map = new Dictionary<string, string> { { "CategoryCode", "SSE" }, { "VarietyName", null } };
            Assert.Equal("SSE", global::StockQuote.Global.GetSafeMapData(map, "CategoryCode", ""));
            Assert.Null(global::StockQuote.Global.GetSafeMapData(map, "VarietyName", "x"));
            Assert.Equal("", global::StockQuote.Global.GetSafeMapData(map, "Missing", ""));
        }
    }
}
