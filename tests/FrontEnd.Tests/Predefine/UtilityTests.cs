/*
 * Checks Utility helpers. They expand a product's months into option symbols and load a saved
 * layout while dropping widgets that have no permission. They also count a price's decimal places
 * and round-trip text through zip. The layout test installs a ServiceLocator provider that answers
 * every lookup with a Permissions dictionary. ServiceLocator keeps that provider statically, so it
 * stays set after the test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CommonServiceLocator;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;
using Xunit;

namespace FrontEnd.Tests.Predefine
{
    // Option pickers (SymbolPicker, PositionAnalyzerPortfolio, PositionAnalyzer ...) list a product's months through GetMixSymbolList; layouts and
    // column settings go through SerializableToJson/DeserializableFromJson.
    public class UtilityTests
    {
        /// <summary>
        /// For each month, adds "U"+month to UnderlyingList and "F"+month to UnderlyingFList,
        /// keeping the three lists the same length; the refusal test shows GetMixSymbolList needs
        /// that.
        /// </summary>
        private static ClassTypeInfo Product(string exchange, string code, params string[] months)
        {
            var info = new ClassTypeInfo { Code = code, ExchangeInfo = new ExchangeInfo { Code = exchange } };
            foreach (var m in months)
            {
                info.MonthList.Add(m);
                info.UnderlyingList.Add("U" + m);
                info.UnderlyingFList.Add("F" + m);
            }
            return info;
        }

        [Fact]
        public void Months_of_a_product_become_option_symbols()
        {
            // A plain month gives TC.O.<exchange>.<code>.<month>. For "2409MS-X" the MS suffix
            // moves onto the product code and the part after the hyphen is dropped, giving
            // TC.O.CZCE.SR_MS.2409MS.
            List<MixSymbolInfo> list = Utility.GetMixSymbolList(Product("CZCE", "SR", "2405", "2409MS-X"));

            Assert.Equal("TC.O.CZCE.SR.2405", list[0].Symbol);
            Assert.Equal("U2405", list[0].Underlying);
            Assert.Equal("F2405", list[0].UnderlyingF);
            Assert.Equal("TC.O.CZCE.SR_MS.2409MS", list[1].Symbol);
        }

        [Fact]
        public void Months_without_matching_underlyings_are_refused()
        {
            var info = Product("DCE", "M", "2405");
            // The extra month has no U or F entry, so the month list is longer than both
            // underlying lists. Assert.Throws requires the thrown type to be exactly Exception,
            // not a subclass.
            info.MonthList.Add("2409");
            Assert.Throws<Exception>(() => Utility.GetMixSymbolList(info));
        }

        [Fact]
        public void A_saved_layout_whose_widget_is_not_permitted_is_dropped_on_load()
        {
            // OrderTicket maps to "1" and QuikVol to "0", so the layout whose MenuContextList
            // names QuikVol is dropped while the JSON is read.
            var setting = new Permissions { ["OrderTicket"] = "1", ["QuikVol"] = "0" };
            ServiceLocator.SetLocatorProvider(() => new Locator(setting));
            string json = "{\"Name\":\"ws\",\"LayoutSettingCollection\":["
                + "{\"Title\":\"a\",\"MenuContextList\":[{\"ControlName\":\"OrderTicket\"}]},"
                + "{\"Title\":\"b\",\"MenuContextList\":[{\"ControlName\":\"QuikVol\"}]}]}";

            var loaded = Utility.DeserializableFromJson<Workspace>(json);

            Assert.Equal("ws", loaded.Name);
            Assert.Single(loaded.LayoutSettingCollection);
            Assert.Equal("a", loaded.LayoutSettingCollection[0].Title);
            // Serializing the loaded object again writes Name as a plain JSON property.
            Assert.Contains("\"Name\":\"ws\"", Utility.SerializableToJson(loaded));
        }

        /// <summary>
        /// InlineData takes doubles because attribute arguments cannot be decimal, hence the cast
        /// below. 1.25 gives 2 and 3 gives 0, while the nine-place 0.123456789 gives 8.
        /// </summary>
        [Theory]
        [InlineData(1.25, 2)]
        [InlineData(3, 0)]
        [InlineData(0.123456789, 8)]
        public void Digits_of_a_price(double value, int digits)
        {
            Assert.Equal(digits, Utility.GetDigits((decimal)value));
        }

        [Fact]
        public void Zipped_text_comes_back_unchanged()
        {
            string text = "{\"k\":\"價格 12345\"}";
            // Text with non-ASCII characters must come back unchanged from ZipString followed by
            // UnZipString.
            Assert.Equal(text, Utility.UnZipString(Utility.ZipString(text)));
        }

        /// <summary>
        /// The shapes the layout JSON is read into. Layout has no MenuContextList property, yet the
        /// permission check still drops layouts by their ControlName.
        /// </summary>
        public class Workspace
        {
            public string Name { get; set; }
            public List<Layout> LayoutSettingCollection { get; set; }
        }

        public class Layout
        {
            public string Title { get; set; }
        }

        /// <summary>
        /// Implements IGobalSetting over a dictionary. GetWidgetPermission returns the mapped
        /// value, or "" for an unknown widget, and WidgetPermission returns the dictionary itself.
        /// </summary>
        private class Permissions : Dictionary<string, string>, IGobalSetting
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public string GetWidgetPermission(string widgetName) => TryGetValue(widgetName, out var v) ? v : "";
            public int ATMStraddleDisplayType { get; set; }
            public int AvgPriceShowDigitLength => 0;
            public int BDMode { get; set; }
            public Dictionary<string, int> BreakRefMultiple => null;
            public Dictionary<string, decimal> BreakRefPercent => null;
            public int DeltaDisplayType { get; set; }
            public string GreeksList { get; set; }
            public bool HasOG { get; set; }
            public bool HasTG { get; set; }
            public int IVDisplayType { get; set; }
            public int LeftDayType { get; set; }
            public MarginIsIntegerTypeEnum MarginIsIntegerType => MarginIsIntegerTypeEnum.Decimal;
            public OrderBoxClickTypeEnum OrderBoxClickType => OrderBoxClickTypeEnum.Single;
            public Puzzle.Predefine.Enum.Menu.MenuGroupItems OrderBoxType => default(Puzzle.Predefine.Enum.Menu.MenuGroupItems);
            public QuoteTypeEnum QuoteType => QuoteTypeEnum.Default;
            public string ReplayDataType { get; set; }
            public string ReplaySpeed { get; set; }
            public int ShortDollarGreeks => 0;
            public Dictionary<string, List<decimal>> TASPriceLimit => null;
            public List<int> TechnologyChartAutoRefreshSeconds => null;
            public int TechnologyChartSmoothPointCount => 0;
            public int UseDirectX { get; set; }
            public Dictionary<string, string> WidgetPermission => this;
            public int TimeToUnSub => 0;
            public int WingModel { get; set; }
            public void ClearAvgPriceShowDigitLength() { }
            public void ClearMarginIsIntegerType() { }
            public void ClearOrderBoxClickType() { }
            public void ClearShortDollarGreeks() { }
            public object GetResource(string key, string defaultValue) => defaultValue;
            public string GetServerDate() => "";
            public string GetServerTime() => "";
        }

        /// <summary>
        /// Returns the same settings object for every type and key requested, so any lookup made
        /// through ServiceLocator gets the Permissions instance.
        /// </summary>
        private class Locator : ServiceLocatorImplBase
        {
            private readonly object _setting;
            public Locator(object setting) { _setting = setting; }
            protected override object DoGetInstance(Type serviceType, string key) => _setting;
            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => new[] { _setting };
        }
    }
}
