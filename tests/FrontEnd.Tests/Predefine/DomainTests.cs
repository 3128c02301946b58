/*
 * Checks small domain objects built in place, with no shared state: account keys and their
 * refresh, the HOT wrapper of a settlement contract, symbol-info creation by type, and event args
 * that carry a channel.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Xunit;

namespace FrontEnd.Tests.Predefine
{
    // Objects the order (TCoreOrderService) and quote (RenneTix) services build and other widgets read.
    public class DomainTests
    {
        [Fact]
        public void An_account_key_is_broker_and_account_and_a_refresh_reports_a_change()
        {
            // TCoreOrderService's GetAccountKey is account.ToString().
            var account = new TradingAccount { BrokerId = "F002000", AccountId = "9801234" };
            // The key is BrokerId, a hyphen, then AccountId.
            Assert.Equal("F002000-9801234", account.ToString());

            var fresh = new TradingAccount { BrokerId = "F002000", AccountId = "9801234", AccountName = "new name" };
            // update copies the changed AccountName and returns true because something changed.
            Assert.True(account.update(fresh));
            Assert.Equal("new name", account.AccountName);
            // The same data a second time changes nothing, so update returns false.
            Assert.False(account.update(fresh));
        }

        [Fact]
        public void A_virtual_month_stands_for_its_contract()
        {
            // RenneTix adds the HOT wrapper of a settlement contract next to the contract itself.
            var contract = new SettlementSymbolInfo { Symbol = "TC.F.SHFE.rb.202405", Name = "rb2405" };
            // The wrapper replaces the last dot-separated part, 202405, with HOT
            // (TC.F.SHFE.rb.202405 becomes TC.F.SHFE.rb.HOT). It keeps the contract's Name and
            // holds the contract instance itself.
            VirtualSettlementSymbolInfo hot = contract.CreateVirtualSettlementSymbolInfo("HOT");

            Assert.Equal("TC.F.SHFE.rb.HOT", hot.Symbol);
            Assert.Equal("rb2405", hot.Name);
            Assert.Same(contract, hot.SymbolInfo);
            // Creating the wrapper leaves the contract's own Symbol unchanged.
            Assert.Equal("TC.F.SHFE.rb.202405", contract.Symbol);
        }

        [Fact]
        public void Options_get_option_symbol_info()
        {
            // The factory picks the subclass from the type: Option yields OptionSymbolInfo, and
            // any type it yields carries that SymbolType.
            Assert.IsType<OptionSymbolInfo>(SymbolInfoBase.CreateSymbolInfo(SymbolType.Option));
            Assert.Equal(SymbolType.Future, SymbolInfoBase.CreateSymbolInfo(SymbolType.Future).SymbolType);
        }

        [Fact]
        public void Published_args_carry_the_channel_they_were_set_to()
        {
            var args = new OpenWidgetEventPlatformArgs(this) { Symbol = "TC.F.TWF.FITX.HOT" };
            args.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_OpenWidget);
            // Reading back through the base type shows that the channel and the sender given to
            // the constructor are stored on EventPlatformArgs.
            EventPlatformArgs received = args;
            Assert.Equal(EventPlatformChannelEnum.EventPlatformChannel_OpenWidget, received.EventPlatformChannel);
            Assert.Same(this, received.Sender);
        }
    }
}
