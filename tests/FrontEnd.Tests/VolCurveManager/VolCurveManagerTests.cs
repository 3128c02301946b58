/*
 * Exercises the widget's window-free helpers: parsing of core symbol strings, month and value
 * display, the toolbar's month selection and what it publishes, the strike axis labels and the
 * readers for saved layout values. Reference data fed to TCQuoteAPIEx is process-wide and changes
 * how later symbols parse, so each feed comes before the parse it affects. The toolbar test puts a
 * fresh event platform factory on the module's static field before creating the toolbar. It also
 * subscribes before the months are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using TCQuoteWrapperAPILib;
using VolCurveManager;
using VolCurveManager.Enums;
using VolCurveManager.Providers;
using VolCurveManager.Utilities;
using VolCurveManager.ViewModels;
using Xunit;

namespace FrontEnd.Tests.VolCurveManager
{
    // The widget's logic that runs without a window. The grid rows, the chart view model and the
    // toolbar's saved setting hold WPF types (brushes, the chart view, DataObject) that do not load
    // under Mono, so greeks/history pushes, the grid and the curve drawing are followed in the code;
    // the grid's settings dialog reads UserSetting.ini beside the entry assembly, which a test host has not.
    public class VolCurveManagerTests
    {
        private static List<string> Strikes(string callPut, params int[] strikes)
        {
            return new List<string>(Array.ConvertAll(strikes, s => $"TC.O.TWF.TXO.202505.{callPut}.{s}"));
        }

        [Fact]
        public void Symbols_ParsedWithTheirAdjustmentAndUnderlyingRules()
        {
            // The strike keeps "19.5" whole, although it holds a dot like the separators between
            // segments.
            var info = GlobalFunction.ParseTCoreSymbol("TC.O.TWF.TXO.202505.C.19.5");
            Assert.Equal("O", info.Type);
            Assert.Equal("TXO", info.Variety);
            Assert.Equal("C", info.CallPut);
            Assert.Equal("19.5", info.Strike);
            // An empty symbol yields null, not an exception.
            Assert.Null(GlobalFunction.ParseTCoreSymbol(""));

            // With the flag fed for the HHI product, its month reads "202505A". The same flag on
            // the SSE product below leaves the month plain but makes IsStockSplit true.
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "A", "SetPRIADJ", "TC.O.HKEX.HHI.202505");
            Assert.Equal("202505A", GlobalFunction.ParseTCoreSymbol("TC.O.HKEX.HHI.202505.P.8000").Month);
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "A", "SetPRIADJ", "TC.O.SSE.510050.202505");
            Assert.Equal("202505", GlobalFunction.ParseTCoreSymbol("TC.O.SSE.510050.202505.C.2.5").Month);
            Assert.True(GlobalFunction.IsStockSplit("TC.O.SSE.510050.202505.C.2.5"));
            Assert.False(GlobalFunction.IsStockSplit("TC.O.HKEX.HHI.202505.P.8000"));   // adjusted, but not SSE/SZSE
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "A", "SetPRIADJ", "TC.S.HKEX.00700");
            Assert.Equal("00700", GlobalFunction.ParseTCoreSymbol("TC.S.HKEX.00700").Variety);   // adjusted, without a month

            // For this future the exchange segment gains a "U_" prefix; the stock symbol below
            // comes back unchanged.
            Assert.Equal("TC.F.U_TWF.TXF.202505", GlobalFunction.GetUSymbol("TC.F.TWF.TXF.202505", "TC.F.TWF.TXF.202505"));
            Assert.Equal("TC.S.SSE.510050", GlobalFunction.GetUSymbol("TC.S.SSE.510050", "TC.S.SSE.510050"));
            Assert.Equal("2505", GlobalFunction.ConvertMonthToDisplay("YM2505"));
            // 12.3 on a 0.05 tick is shown with two decimals, as many as the tick has.
            Assert.Equal("12.30", GlobalFunction.ConvertValueByTickSize(12.3m, 0.05m));
        }

        [Fact]
        public void Toolbar_PublishesTheTickedMonthsOnTheWidgetsChannel()
        {
            // The toolbar test publishes through this static factory, which is set before the
            // toolbar is made. The channel name joins the event name, the code and the number
            // later passed to InitialMonth.
            VolCurveManagerModule.m_objEventPlatformFactory = new WidgetsContainer.Services.EventPlatformFactory();
            var published = new List<object>();
            VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform("VolCurveManager.ToolbarMonthChanged-TXO-5").Subscribe(published.Add);
            var toolbar = new VCMToolbarViewModel();
            toolbar.InitialMonth(new ClassTypeInfo { Code = "TXO", MonthList = new List<string> { "YM2505", "YM2506", "YM2509" } }, 5);

            Assert.Equal("Month", toolbar.MonthList[0]);      // the drop-down's caption, then every month ticked
            var months = toolbar.MonthList.OfType<MonthItem>().ToList();
            Assert.All(months, m => Assert.True(m.IsSelected));

            // Unticking 2506 publishes once, with the months still ticked in their short form.
            // Assert.Single also shows that loading the months published nothing.
            months[1].IsSelected = false;
            Assert.Equal(new List<string> { "2505", "2509" }, Assert.Single(published));
        }

        [Fact]
        public void AxisLabels_ShowStrikesWithTheirSuffixOnly()
        {
            var provider = new StrikeAxisLabelProvider(new Dictionary<decimal, string> { [19000m] = "*" });
            Assert.Equal("19000*", provider.FormatLabel(19000.0));
            // A strike missing from the dictionary gets no label at all, so only marked strikes
            // show on the axis.
            Assert.Equal("", provider.FormatLabel(19050.0));
            Assert.Equal("", provider.FormatLabel(null));
        }

        [Fact]
        public void SavedLayout_ReadsBackWithDefaultsForMissingKeys()
        {
            var saved = new Dictionary<string, string> { ["Exchange"] = "TWF", ["ATMVolatilityGraph-ChartPeriod"] = "" };
            Assert.Equal("TWF", saved.GetSafeMapData("Exchange"));
            // A missing key with no default reads as an empty string.
            Assert.Equal("", saved.GetSafeMapData("VarietyNameCode"));
            Assert.Equal("", saved.GetSafeMapData("ATMVolatilityGraph-ChartPeriod", "1"));   // present, even empty, wins
            Assert.Equal("False", saved.GetSafeMapData("ATMVolatilityGraph-IsOneDayMode", "False"));

            var graph = "{\"SkewType\":\"Delta\",\"AutoRange\":false}".TryParseJObject();
            // The enum is read by its name in the JSON.
            Assert.Equal(SkewType.Delta, JsonHelper.GetSafeJsonEnumData(graph, "SkewType", SkewType.Strike));
            Assert.False(JsonHelper.GetSafeJsonBooleanData(graph, "AutoRange", true));
            Assert.Empty("not json".TryParseJObject());   // a bad layout reads as empty
        }
    }
}
