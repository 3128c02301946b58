using System.Collections.Generic;
using I4Framework;
using NewOrderBox;
using TCTradeWrapperAPILib;
using Xunit;

namespace FrontEnd.Tests.NewOrderBox
{
    /// <summary>
    /// The order ticket's account check and account maps over the shared trade API (COM stand-in, fed here). The ticket itself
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

        /// <summary>Hears "NewOrderBox_OnAccountUpdate" as an open ticket does (its OnFrameworkMessageEx).</summary>
        private class Ticket
        {
            public readonly List<string> Kinds = new List<string>();

            public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
            {
                Kinds.Add(MsgData.ToString());
            }
        }

        [Fact]
        public void AccountListOfTheTradeApi_FillsTheTicketsAccountMapAndTellsTheTickets()
        {
            var tradeApi = new CTCTradeAPIEx();
            MutilControl.TradeAPI = tradeApi;
            var ticket = new Ticket();
            Func.RegisterMessage(ticket, "NewOrderBox_OnAccountUpdate", false);
            try
            {
                tradeApi.FeedAccountData(1, "", new ADIAccount { BrokerID = "B1", Account = "A1", AccountName = "One", AccountType = "FO" });

                Assert.Equal(new[] { "1" }, ticket.Kinds);
                Assert.Equal("One", MutilControl.dic_BrokerIDAccount2ADIAccount["B1-A1"].AccountName);
            }
            finally
            {
                Func.UnRegisterMessage(ticket, "NewOrderBox_OnAccountUpdate");
            }
        }

        [Fact]
        public void AccountWithoutType_StaysOutOfTheAccountMap_GroupsAreKeptInTheGroupMap()
        {
            var tradeApi = new CTCTradeAPIEx();
            MutilControl.TradeAPI = tradeApi;

            tradeApi.FeedAccountData(1, "", new ADIAccount { BrokerID = "B1", Account = "A1", AccountType = "" });
            tradeApi.FeedAccountData(31, "", new ADIAccount { BrokerID = "B1", Account = "G1", AccountType = "" });

            Assert.Empty(MutilControl.dic_BrokerIDAccount2ADIAccount);
            Assert.True(MutilControl.dic_BrokerIDAccount2Group.ContainsKey("B1-G1"));
        }
    }
}
