using NewOrderBox;
using TCTradeWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.NewOrderBox
{
    /// <summary>
    /// The order ticket's account check over the shared trade API (COM stand-in, fed here). The ticket itself
    /// (OrderBox: prefill, subscriptions, order building, pre-trade checks, input rules) and its OrderBoxData hold WPF
    /// controls and Visibility fields, so they don't load under Mono.
    /// </summary>
    public class CheckTradeAPITests
    {
        [Fact]
        public void AccountUpdateOfTheTradeApi_ReachesTheTicketsAccountCheck()
        {
            var tradeApi = new CTCTradeAPIEx();
            MutilControl.TradeAPI = tradeApi;
            var check = new CheckTradeAPI();
            int type = 0, count = 0;
            string mask = null;
            check.OnAccountUpdate += (t, m, c) => { type = t; mask = m; count = c; };

            tradeApi.FeedAccountData(1, "B1-A1", new ADIAccount { BrokerID = "B1", Account = "A1" });

            Assert.Equal(1, type);
            Assert.Equal("B1-A1", mask);
            Assert.Equal(1, count);
        }
    }
}
