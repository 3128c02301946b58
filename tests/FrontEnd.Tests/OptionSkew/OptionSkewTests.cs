/*
 * Exercises the skew widget's helpers that run without a window: parsing the server's smile JSON,
 * picking a strike window around the underlying price, formatting axis labels, saving chart
 * selector flags to an ini file, debouncing repeated requests and resetting the summary columns.
 * Each test builds its own inputs. The split-strike case first feeds a price-adjustment flag into
 * TCQuoteAPIEx, and the strike window reads that flag when it drops the strike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using OptionSkew.Enums;
using OptionSkew.Models;
using OptionSkew.Providers;
using OptionSkew.Utilities;
using OptionSkew.ViewModels;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.OptionSkew
{
    // The skew widget's logic that runs without a window. The view model, the chart managers, the smile
    // lines (SolidColorBrush) and the chart selector rows hold WPF types that do not load under Mono, so
    // product selection, drawing and the smile filter are followed in the code; the summary table's
    // column switching lives in the view (UpdateTopColumnVisibility / SaveAndPublishColumnVisibility).
    public class OptionSkewTests
    {
        /// <summary>
        /// Builds one month of TXZ symbols in the order the strikes are given. The index assertions
        /// below rely on ascending strikes, so the position in the list is the strike's rank.
        /// </summary>
        private static List<string> Strikes(string callPut, params int[] strikes)
        {
            return new List<string>(Array.ConvertAll(strikes, s => $"TC.O.TWF.TXZ.202505.{callPut}.{s}"));
        }

        [Fact]
        public void SmileData_ParsedFromServerJson()
        {
            // "dm" becomes Time, "u" fills UnderlyingIvMap and "opt" fills OptionsSmileDataMap per
            // symbol; a BIV of -1 is kept as given.
            SmileData data = SmileDataUtil.Parse("{\"dm\":1715000000,\"u\":{\"ATM\":0.21},\"opt\":{\"TC.O.TWF.TXZ.202505.C.100\":{\"MIV\":0.2,\"AIV\":0.22,\"BIV\":-1}}}");
            Assert.Equal(1715000000L, data.Time);
            Assert.Equal(0.21, data.UnderlyingIvMap["ATM"]);
            Assert.Equal(0.22, data.OptionsSmileDataMap["TC.O.TWF.TXZ.202505.C.100"].AIV);
            Assert.Equal(-1, data.OptionsSmileDataMap["TC.O.TWF.TXZ.202505.C.100"].BIV);
            // A body with only "dm" and no "u" or "opt" makes Parse throw.
            Assert.ThrowsAny<Exception>(() => SmileDataUtil.Parse("{\"dm\":1}"));
        }

        [Fact]
        public void StrikeWindow_CentredOnTheUnderlyingAndSkippingSplitStrikes()
        {
            var calls = Strikes("C", 90, 100, 110, 120, 130);
            var puts = Strikes("P", 90, 100, 110, 120, 130);
            int index = 0;
            bool match = false;
            // 105 lies between 100 (index 1) and 110 (index 2): the lower strike's index comes
            // back and match stays false; an exact 110 gives index 2 with match true.
            GlobalFunction.GetMiddlePriceIndex(calls, 105m, ref index, ref match);
            Assert.Equal(1, index);
            Assert.False(match);
            GlobalFunction.GetMiddlePriceIndex(calls, 110m, ref index, ref match);
            Assert.Equal(2, index);
            Assert.True(match);

            var symbols = new List<string>();
            // Middle index 1 without a match counts as a lower strike, so with two per side the
            // result is the two strikes above (110, 120) in ascending order, then 100 and 90 going
            // down.
            GlobalFunction.ProcessStrikeCountSymbol(ref symbols, calls, 1, false, 2, false);
            Assert.Equal(new[] { calls[2], calls[3], calls[1], calls[0] }, symbols);

            // OTM: calls above the middle, the matched middle and lower strikes from the puts.
            symbols = new List<string>();
            // Middle index 2 matched with one per side: the 110 put, then the 120 call above, then
            // the 100 put below.
            GlobalFunction.ProcessStrikeCountSymbol(ref symbols, calls, puts, 2, true, 1, false);
            Assert.Equal(new[] { puts[2], calls[3], puts[1] }, symbols);

            // A split strike is left out and does not count towards the window.
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "A", "SetPRIADJ", calls[3]);
            symbols = new List<string>();
            GlobalFunction.ProcessStrikeCountSymbol(ref symbols, calls, 2, true, 1, false);
            // With 120 skipped the next strike up, 130, fills the one slot above, so the window
            // still holds one strike per side.
            Assert.Equal(new[] { calls[2], calls[4], calls[1] }, symbols);
            // The strike is read from the symbol's last segment, so the adjusted symbol still
            // parses as 120.
            Assert.Equal(120d, GlobalFunction.GetStrikePriceFromSymbol(calls[3]));
        }

        [Fact]
        public void StrikeAxisLabels_FollowTheSkewTypeAndSuffixes()
        {
            // 17500 has the suffix "MS" and 18000 has "A"; "#" is the number format for price
            // labels.
            var provider = new StrikeAxisLabelProvider(new Dictionary<decimal, string> { { 17500m, "MS" }, { 18000m, "A" } }, "#");
            // "MS" is shown even with DisplayStockSplit off, while "A" appears only once it is
            // switched on.
            Assert.Equal("17500MS", provider.FormatLabel(17500d));
            Assert.Equal("18000", provider.FormatLabel(18000d));
            provider.DisplayStockSplit = true;
            Assert.Equal("18000A", provider.FormatLabel(18000d));
            // In delta mode labels use two decimals, so 25 reads "25.00".
            provider.SetMode(SkewType.Delta);
            Assert.Equal("25.00", provider.FormatLabel(25d));
            // A NaN cursor position and a value that is not a number both give an empty label.
            Assert.Equal("", provider.FormatCursorLabel(double.NaN));
            Assert.Equal("", provider.FormatLabel("x"));
        }

        [Fact]
        public void ChartSelectorSetting_SavedAndReadBack()
        {
            // A unique temp file keeps parallel or repeated runs from reading each other's flags.
            string path = Path.Combine(Path.GetTempPath(), $"OptionSkewSelector{Guid.NewGuid():N}.ini");
            try
            {
                // A key that is not in the file yet returns the given default, true.
                Assert.True(ChartSelectorSettingViewModel.GetSelectorSetting("Call", true, path));
                ChartSelectorSettingViewModel.SetSelectorSetting("Call", false, path);
                Assert.False(ChartSelectorSettingViewModel.GetSelectorSetting("Call", true, path));

                var setting = new ChartSelectorSettingViewModel
                {
                    ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ChartSelectorSettingItemViewModel>
                    {
                        new ChartSelectorSettingItemViewModel("Put", "Put", true)
                    }
                };
                // TryGetValue searches only ItemsSource, so "Call" is not found even though the
                // file holds it.
                Assert.True(setting.TryGetValue("Put", out bool value) && value);
                Assert.False(setting.TryGetValue("Call", out value));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ZoomExtent_DebouncedToTheLastRequest()
        {
            // Three runs queued within the 100 ms window should collapse into one call of the last
            // action.
            var debounce = new Debounce(TimeSpan.FromMilliseconds(100));
            int runs = 0, last = 0;
            for (int i = 1; i <= 3; i++)
            {
                // A for loop shares one variable across iterations. Without this copy the lambda
                // would read i after the loop ends, 4, and not 3.
                int n = i;
                debounce.Run(() => { Interlocked.Increment(ref runs); last = n; });
            }
            // 600 ms leaves ample time after the 100 ms delay for the single run to finish.
            Thread.Sleep(600);
            Assert.Equal(1, runs);
            Assert.Equal(3, last);
        }

        [Fact]
        public void TopProductColumns_ResetToTheirDefaults()
        {
            var info = new TopProductInfo();
            var defaults = new Dictionary<string, object>();
            // Flips every property whose name contains "Visible" and records its starting value.
            // The cast below assumes each of them is a bool.
            foreach (var property in typeof(TopProductInfo).GetProperties())
                if (property.Name.Contains("Visible"))
                {
                    defaults[property.Name] = property.GetValue(info);
                    property.SetValue(info, !(bool)property.GetValue(info));
                }
            // Guards against a pass with nothing checked if no property matched.
            Assert.NotEmpty(defaults);
            info.ResetVisible();
            foreach (var pair in defaults)
                Assert.Equal(pair.Value, typeof(TopProductInfo).GetProperty(pair.Key).GetValue(info));
        }
    }
}
