using System;
using System.Collections.Generic;
using System.IO;
using Puzzle.Predefine.Domains.Services.Order;
using StrategyOrder;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.StrategyOrder
{
    /// <summary>
    /// The order widget's helpers as its legs use them: the account a leg is sent from comes from the
    /// ACCOUNT section of OrderStrategy.ini (OrderSpread.ini for a spread), keyed by the symbol's
    /// exchange and product; a HOT/HOT2 code is turned into the month the core names.
    /// </summary>
    public class StrategyOrderCommonTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "StrategyOrderTests-" + Guid.NewGuid().ToString("N"));
        private readonly TradingAccount futures = new TradingAccount { BrokerId = "8888", AccountId = "F01" };
        private readonly TradingAccount options = new TradingAccount { BrokerId = "8888", AccountId = "O01" };

        public StrategyOrderCommonTests()
        {
            Directory.CreateDirectory(folder);
            Common.file = Path.Combine(folder, "OrderStrategy.ini");
            Common.file_spread = Path.Combine(folder, "OrderSpread.ini");
            File.WriteAllText(Common.file, "[ACCOUNT]\r\nCFFEX.F=8888-F01\r\nCFFEX.O=8888-O01\r\nSHFE.F=9999-X\r\n");
            File.WriteAllText(Common.file_spread, "[ACCOUNT]\r\nCFFEX.F=8888-O01\r\n");
            Common.list_tradingAccount = new List<TradingAccount> { futures, options };
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void GetAccount_TakesTheAccountSavedForTheLegsExchangeAndProduct()
        {
            Assert.Same(futures, Common.GetAccount("TC.F.CFFEX.IF.202606", false));
            Assert.Same(options, Common.GetAccount("TC.O.CFFEX.IO.202606.C.4000", false));
            // A spread strategy reads its own file.
            Assert.Same(options, Common.GetAccount("TC.F.CFFEX.IF.202606", true));
        }

        [Fact]
        public void GetAccount_IsNullWithoutASettingOrALoggedInAccount()
        {
            // No key for DCE, and the SHFE setting names an account that is not in the list.
            Assert.Null(Common.GetAccount("TC.F.DCE.m.202609", false));
            Assert.Null(Common.GetAccount("TC.F.SHFE.rb.202610", false));
        }

        [Fact]
        public void ConvertFromHOT_ResolvesTheMainMonthsOnly()
        {
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.SHFE.ru.202609", "HotMonth", "TC.F.SHFE.ru.HOT");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.SHFE.ru.202701", "HotMonth2", "TC.F.SHFE.ru.HOT2");

            Assert.Equal("TC.F.SHFE.ru.202609", Common.ConvertFromHOT("TC.F.SHFE.ru.HOT"));
            Assert.Equal("TC.F.SHFE.ru.202701", Common.ConvertFromHOT("TC.F.SHFE.ru.HOT2"));
            Assert.Equal("TC.F.SHFE.ru.202605", Common.ConvertFromHOT("TC.F.SHFE.ru.202605"));
        }
    }
}
