/*
 * Common.file_account and Common.list_tradingAccount are static and shared by every caller. The
 * constructor points the file at an OrderSpread.ini in a fresh temporary folder and empties the
 * list, and Dispose empties it again before deleting the folder. Tests write entries with
 * TCoreAPI.Util.WriteString in utf-8, then call GetAccount, which picks an entry by the symbol's
 * exchange and type. ConvertFromHOT depends on instrument data fed to TCQuoteAPIEx beforehand.
 */
using System;
using System.IO;
using Puzzle.Predefine.Domains.Services.Order;
using SpreadSetting;
using TCQuoteWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.SpreadSetting
{
    /// <summary>
    /// SpreadSetting's shared helpers: the account a leg is sent from (ACCOUNT section of OrderSpread.ini,
    /// keyed by exchange and product) and the symbol format helper that turns a HOT symbol into
    /// the month the core names for it.
    /// </summary>
    public class SpreadSettingCommonTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SpreadSettingTests-" + Guid.NewGuid().ToString("N"));

        public SpreadSettingCommonTests()
        {
            Directory.CreateDirectory(folder);
            Common.file_account = Path.Combine(folder, "OrderSpread.ini");
            Common.list_tradingAccount.Clear();
        }

        public void Dispose()
        {
            Common.list_tradingAccount.Clear();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void GetAccount_TakesTheAccountSetForTheLegsExchangeAndProduct()
        {
            // The key is the exchange, a dot, then the symbol's F or O part. TC.F.SHFE.cu.202701
            // looks up SHFE.F and finds B1-A1.
            global::TCoreAPI.Util.WriteString("ACCOUNT", "SHFE.O", "B1-A2", Common.file_account, "utf-8");
            global::TCoreAPI.Util.WriteString("ACCOUNT", "SHFE.F", "B1-A1", Common.file_account, "utf-8");
            var futures = new TradingAccount { BrokerId = "B1", AccountId = "A1", AccountGroupType = AccountGroupType.Single };
            var options = new TradingAccount { BrokerId = "B1", AccountId = "A2", AccountGroupType = AccountGroupType.Single };
            Common.list_tradingAccount.Add(futures);
            Common.list_tradingAccount.Add(options);

            // The ini value is matched against BrokerId-AccountId of the listed accounts, and the
            // listed instance itself is returned.
            Assert.Same(futures, Common.GetAccount("TC.F.SHFE.cu.202701"));
            Assert.Same(options, Common.GetAccount("TC.O.SHFE.cu.202701.C.80000"));
            // There is no DCE.F entry, so the result is null.
            Assert.Null(Common.GetAccount("TC.F.DCE.m.202701"));
        }

        [Fact]
        public void GetAccount_RefusesAGroupAccountThatOnlySimulatesOrAllocatesUngrouped()
        {
            global::TCoreAPI.Util.WriteString("ACCOUNT", "CFFEX.F", "B1-G1", Common.file_account, "utf-8");
            // A Group account set to Internal_Simulation is refused even though the ini names it.
            Common.list_tradingAccount.Add(new TradingAccount { BrokerId = "B1", AccountId = "G1", AccountGroupType = AccountGroupType.Group, GrpAcctOrdType = GrpAcctOrdTypeType.Internal_Simulation });

            Assert.Null(Common.GetAccount("TC.F.CFFEX.IF.202701"));

            // The same account set to Allocation is accepted.
            Common.list_tradingAccount[0].GrpAcctOrdType = GrpAcctOrdTypeType.Allocation;
            Assert.Same(Common.list_tradingAccount[0], Common.GetAccount("TC.F.CFFEX.IF.202701"));
        }

        [Fact]
        public void ConvertFromHOT_NamesTheHotMonthAndLeavesOtherSymbols()
        {
            // Links month 202703 with HOT and 202704 with HOT2, so ConvertFromHOT can map each
            // name back to its month.
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.SHFE.al.202703", "HotMonth", "TC.F.SHFE.al.HOT");
            TCQuoteAPIEx.FeedReferenceData("GetInstrumentInfo", "TC.F.SHFE.al.202704", "HotMonth2", "TC.F.SHFE.al.HOT2");

            Assert.Equal("TC.F.SHFE.al.202703", Common.ConvertFromHOT("TC.F.SHFE.al.HOT"));
            Assert.Equal("TC.F.SHFE.al.202704", Common.ConvertFromHOT("TC.F.SHFE.al.HOT2"));
            // A symbol that already names a month comes back unchanged.
            Assert.Equal("TC.F.SHFE.al.202705", Common.ConvertFromHOT("TC.F.SHFE.al.202705"));
        }
    }
}
