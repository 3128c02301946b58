/*
 * Exercises the analyzer's logic that runs without its view: break-even prices and expiry P/L from
 * ZeroPnlPointCalculator, the what-if settings table, and chart parameters through Clone and a
 * JSON round trip. The break-even tests feed instrument data for each symbol into TCQuoteAPIEx
 * before they calculate. The what-if test swaps the module's static language service for a fake
 * before it builds the settings, so that headers and group titles resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrontEnd.Tests.TimeAndSales;
using Newtonsoft.Json;
using PositionAnalyzer;
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.Model;
using PositionAnalyzer.Utilities;
using PositionAnalyzer.ViewModels;
using Puzzle.Predefine.Interfaces.Culture;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.PositionAnalyzer
{
    // The analyzer's logic that runs without its view: break-even points, what-if settings and the chart
    // parameters it saves. PositionAnalyzerViewModel, PositionsFilterViewModel and PositionItemViewModel take the
    // view or hold WPF combo items, which do not load under Mono.
    public class PositionAnalyzerTests
    {
        /// <summary>
        /// Two TXO December contracts: a 17000 call and a 16800 put.
        /// </summary>
        private const string Call = "TC.O.TWF.TXO.202312.C.17000";
        private const string Put = "TC.O.TWF.TXO.202312.P.16800";

        /// <summary>
        /// One lot of one leg; Side carries the SIDE_TYPE as an int and AvgPrice is the premium
        /// paid or received.
        /// </summary>
        private static ZeroPnlCalData Leg(string symbol, string callPut, decimal strike, SIDE_TYPE side, decimal premium)
        {
            return new ZeroPnlCalData { Symbol = symbol, CallPut = callPut, StrikePrice = strike, Side = (int)side, Quantity = 1, AvgPrice = premium };
        }

        [Fact]
        public void BreakEven_LongCallBreaksEvenAtStrikePlusPremium()
        {
            // The calculator looks up the symbol's instrument data, so it has to be fed first.
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "50", "6", Call);

            var points = new ZeroPnlPointCalculator().FindBepPrice(new List<ZeroPnlCalData> { Leg(Call, "C", 17000, SIDE_TYPE.BUY, 120) }, 0, null, 0);

            // 17000 strike plus 120 premium gives the single break-even point, 17120.
            Assert.Equal(new List<decimal> { 17120m }, points);
        }

        [Fact]
        public void BreakEven_LongStrangleHasAPointOnEachSideAndLegsPayTheirIntrinsicValue()
        {
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "50", "6", Call);
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "50", "6", Put);
            var calculator = new ZeroPnlPointCalculator();

            var longStrangle = new List<ZeroPnlCalData> { Leg(Call, "C", 17000, SIDE_TYPE.BUY, 100), Leg(Put, "P", 16800, SIDE_TYPE.BUY, 80) };
            // The total premium is 100 + 80 = 180. The put side breaks even at 16800 - 180 = 16620
            // and the call side at 17000 + 180 = 17180, returned in ascending order.
            Assert.Equal(new List<decimal> { 16620m, 17180m }, calculator.FindBepPrice(longStrangle, 0, null, 0));

            // At expiry (no end date) a leg is worth its intrinsic value: the short call loses above the strike.
            Assert.Equal(-2500m, calculator.CalcPL(17150, Leg(Call, "C", 17000, SIDE_TYPE.SEL, 100), null, 0));
            // At 17150 the call is 150 in the money; the 100 premium leaves 50 points. The buyer
            // gains what the seller loses, so only the sign differs.
            Assert.Equal(2500m, calculator.CalcPL(17150, Leg(Call, "C", 17000, SIDE_TYPE.BUY, 100), null, 0));
        }

        [Fact]
        public void WhatIf_GroupsAreAddedToEveryMonthRenumberedOnDeleteAndCloned()
        {
            var language = new FakeService<ILanguageSupport>();
            // The "PositionAnalyzer.Group" key answers "G", which becomes the group title prefix;
            // every other key answers "Day".
            language.Answers["GetString"] = args => ((string[])args[0])[0] == "PositionAnalyzer.Group" ? "G" : "Day";
            typeof(PositionAnalyzerModule).GetProperty("m_objLanguageSupport").SetValue(null, language.Service);
            var setting = new WhatIfSettingViewModel { LinesSelectedIndex = 2 };

            // Months arrive as yyyyMM and show as yyMM row headers, so "202312" becomes "2312".
            setting.UpdateMonth(new List<string> { "202312", "202401" });
            setting.AddCommand.Execute(null);
            setting.AddCommand.Execute(null);
            // After two groups are added and G1 is deleted, the one remaining group is renumbered
            // to G1 and each row keeps a single cell.
            setting.OnDeleteGroup("G1");

            Assert.Equal(new[] { null, "Day", "2312", "2401" }, setting.SettingTable.Select(r => r.Header));
            Assert.Equal("G1", ((TitleCellViewModel)setting.SettingTable[0].Content[0]).Value);
            Assert.All(setting.SettingTable, row => Assert.Single(row.Content));

            // Clone copies the cells: setting 5 on the copy leaves the original at 0.
            var copy = setting.Clone();
            ((DecimalUpDownCellViewModel)copy.SettingTable[2].Content[0]).Value = 5;
            Assert.Equal(0m, ((DecimalUpDownCellViewModel)setting.SettingTable[2].Content[0]).Value);

            setting.InitialSetting();
            Assert.Equal(4, setting.TimeChangeSetting.Count);
            Assert.Equal(4, setting.VolatilityShiftSetting.Count);
        }

        [Fact]
        public void ChartParameters_CloneAndSavedLayoutKeepTheRangeAxesAndDisplayType()
        {
            var parameters = new ChartParameters
            {
                TickSize = 2,
                Percent = 30,
                GapPercent = 5,
                CenterPriceString = "101.239",
                XAxisType = XAxisType.PricePercent,
                YAxisType = YAxisType.Delta,
                DisplayType = DisplayTypeEnum.PositionVsSIMs
            };

            // "101.239" comes back as 101.23, cut to two decimals and not rounded up to 101.24.
            var copy = (ChartParameters)parameters.Clone();
            Assert.Equal(101.23m, copy.CenterPrice);
            Assert.Equal(30, copy.Percent);
            Assert.Equal(5m, copy.GapPercent);
            Assert.Equal(XAxisType.PricePercent, copy.XAxisType);
            Assert.Equal(DisplayTypeEnum.PositionVsSIMs, copy.DisplayType);
            // The clone shares the same WhatIfSetting instance and does not copy it.
            Assert.Same(parameters.WhatIfSetting, copy.WhatIfSetting);

            // The layout is saved and read back through Newtonsoft JSON, so these values must
            // survive serialization.
            var saved = JsonConvert.DeserializeObject<LayoutSetting>(JsonConvert.SerializeObject(new LayoutSetting { ChartParameters = parameters }));
            Assert.Equal(DisplayTypeEnum.PositionVsSIMs, saved.ChartParameters.DisplayType);
            Assert.Equal(YAxisType.Delta, saved.ChartParameters.YAxisType);
            Assert.Equal(30, saved.ChartParameters.Percent);
        }
    }
}
