using OptionQuoteSheets;
using Xunit;

namespace FrontEnd.Tests.OptionQuoteSheets
{
    /// <summary>
    /// The option sheet's saved widget state. The sheet's view model, rows (QuoteTableData and its vertical
    /// form), order greeks and alert rows name the view, Visibility or alignment values in their fields, so
    /// they don't load under Mono: subscribing the chain, the row values, ATM/IV, positions, order entry,
    /// alerts and the pickers are followed through the code only.
    /// </summary>
    public class OptionQuoteSheetsTests
    {
        [Fact]
        public void WidgetState_LayoutRoundTripsThroughTheSavedString()
        {
            // MainControl.GetSettingString saves this, SetSettingString reads it back into the same class.
            var saved = new LayoutSettingData
            {
                Tag = "TXO",
                ExchangeInfoCode = "TWF",
                ClassTypeInfoCode = "TXO",
                SymbolType = "Option",
                AlertKey = "TWF.TXO",
                IsLockAccount = true,
                LockAccMask = "BRK-ACC1",
            }.Serializable();

            var data = new LayoutSettingData().Deserializable<LayoutSettingData>(saved);
            Assert.Equal("TXO", data.Tag);
            Assert.Equal("TWF", data.ExchangeInfoCode);
            Assert.Equal("TXO", data.ClassTypeInfoCode);
            Assert.Equal("TWF.TXO", data.AlertKey);
            Assert.True(data.IsLockAccount);
            Assert.Equal("BRK-ACC1", data.LockAccMask);

            // An empty layout (no product yet) keeps no codes, which makes the sheet show its search mask.
            var empty = new LayoutSettingData().Deserializable<LayoutSettingData>(new LayoutSettingData { Tag = "-" }.Serializable());
            Assert.True(string.IsNullOrEmpty(empty.ClassTypeInfoCode));
        }
    }
}
