/*
 * Exercises PositionMonitorModule's static lookups of months and underlying through the symbol
 * service, and the summary row's ClearAll. The fake symbol service is put into the module's static
 * property by reflection, and it records the arguments of each call.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FrontEnd.Tests.TimeAndSales;
using PositionMonitor;
using PositionMonitor.DataModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Xunit;

namespace FrontEnd.Tests.PositionMonitor
{
    public class PositionMonitorTests
    {
        // The monitor's months and underlying come from the symbol lists of its section
        // ("exchange.class code"); until the lists are in, a section has no months and no underlying.
        [Fact]
        public void SectionMonthsAndUnderlyingComeFromTheSymbolLists()
        {
            FakeService<ISymbolInfoService> symbols = new FakeService<ISymbolInfoService>();
            List<object[]> asked = new List<object[]>();
            // Records every call's arguments and answers only SSE and 510050; anything else gets
            // null.
            symbols.Answers["GetClassTypeInfo"] = a =>
            {
                asked.Add(a);
                return (string)a[0] == "SSE" && (string)a[1] == "510050"
                    ? new ClassTypeInfo { MonthList = new List<string> { "202401", "", "202402" }, UnderlyingList = new List<string> { "TC.S.SSE.510050" } }
                    : null;
            };
            typeof(PositionMonitorModule).GetProperty("SymbolInfoService").SetValue(null, symbols.Service);

            // "SSE.510050" is split into exchange and class code, and the blank month is dropped
            // from the list.
            Assert.Equal(new[] { "202401", "202402" }, PositionMonitorModule.getSymbolMonthList("SSE.510050"));
            // The third argument asks for the Option symbol type by its name.
            Assert.Equal(Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option.ToString(), asked[0][2]);
            Assert.Equal("TC.S.SSE.510050", PositionMonitorModule.GetUnderlying("SSE.510050"));

            // An unknown section gives an empty month list and an empty underlying, and a null
            // section gives an empty underlying too.
            Assert.Empty(PositionMonitorModule.getSymbolMonthList("SSE.999999"));
            Assert.Equal("", PositionMonitorModule.GetUnderlying("SSE.999999"));
            Assert.Equal("", PositionMonitorModule.GetUnderlying(null));
        }

        // An account change blanks every summary row and tells its bindings at once.
        [Fact]
        public void ClearAllBlanksTheRowAndNotifiesEveryValue()
        {
            PositionSummary row = new PositionSummary(new Position(), 0, "Sum") { Security = "Total", Section = "Position" };
            row.QtyDelta = 12.5m;
            row.TotalQty = 3;
            row.CallOI = "7";
            List<string> changed = new List<string>();
            row.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Numbers go to zero and text to "-", while Security keeps "Total".
            row.ClearAll();

            Assert.Equal(0m, row.QtyDelta);
            Assert.Equal(0, row.TotalQty);
            Assert.Equal("-", row.CallOI);
            // A single notification with an empty name tells bindings that every property changed.
            Assert.Equal(new[] { "" }, changed);
            Assert.Equal("Total", row.Security);
        }
    }
}
