/*
 * Runs the hold-limit view model against a recording fake of the order service, wired in the way
 * its view wires it. Each test gets its own account list and its own temp folder of reply files.
 * The test class constructor puts the fakes into the module's static fields, then builds the view
 * model and hooks its events. Each test then either calls DoQuery and checks the GeneralQuery text
 * the fake recorded, or raises OnGeneralQueryReturn with a reply file path and checks the grid
 * rows and header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrontEnd.Tests.TimeAndSales;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryHoldLimit;
using QueryHoldLimit.ViewModels;
using Xunit;

namespace FrontEnd.Tests.QueryHoldLimit
{
    /// <summary>
    /// The hold-limit widget's view model as its view joins it, with the order service a recording fake (the
    /// real one needs a connected trading core). The view (WPF) isn't made: its settings and widget_menu.txt
    /// names live only in QueryHoldLimitView.
    /// </summary>
    public class QueryHoldLimitViewModelTests : IDisposable
    {
        /// <summary>
        /// Records each call as text in Calls, returns the result of any function registered in
        /// Answers, and can raise the service's events by name.
        /// </summary>
        private readonly FakeService<IOrderService> orders = new FakeService<IOrderService>();
        private readonly List<TradingAccount> accounts = new List<TradingAccount>
        {
            new TradingAccount { BrokerId = "B1", AccountId = "A1", DisplayName = "Broker-A1", AccountGroupType = AccountGroupType.Single },
            new TradingAccount { BrokerId = "B1", AccountId = "U1", DisplayName = "Broker-U1", AccountGroupType = AccountGroupType.Underlying },
            new TradingAccount { BrokerId = "B2", AccountId = "A2", DisplayName = "Broker-A2", AccountGroupType = AccountGroupType.Single },
        };
        /// <summary>
        /// A fresh GUID folder per test instance, so reply files from different tests never meet;
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "QueryHoldLimitTests_" + Guid.NewGuid().ToString("N"));
        private readonly QueryHoldLimitViewModel viewModel;

        public QueryHoldLimitViewModelTests()
        {
            Directory.CreateDirectory(folder);
            // Reflection fills the module's private static service fields before the view model is
            // built, so the view model finds the fakes there.
            typeof(QueryHoldLimitModule).GetField("m_orderService", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, orders.Service);
            typeof(QueryHoldLimitModule).GetField("m_commonLogs", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, new FakeService<ICommonLogs>().Service);
            // Registered before construction so the account list the view model reads comes from
            // the three accounts above.
            orders.Answers["GetTradingAccount"] = a => accounts;
            viewModel = new QueryHoldLimitViewModel();
            // Hooks the view model to the service's events, which the raised OnGeneralQueryReturn
            // replies below rely on.
            viewModel.SetServiceEvents();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes a reply as name.txt in the test folder and returns its path, the form a reply
        /// takes in OnGeneralQueryReturn.
        /// </summary>
        private string Reply(string name, params string[] lines)
        {
            string path = Path.Combine(folder, name + ".txt");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void QueryHoldLimits_ForTheChosenAccount_NoneWithoutAccount()
        {
            // The Underlying account U1 is left out of the list; only the two Single accounts
            // appear, keyed as broker-account.
            Assert.Equal(new[] { "B1-A1", "B2-A2" }, viewModel.ListAccount.Select(a => a.BrokerId + "-" + a.AccountId));
            viewModel.SelectTradingAccount = viewModel.ListAccount[1];
            viewModel.DoQuery();
            // The recorded call carries the view model's hash code as requester, the query name,
            // an empty field, 1 and the chosen account key.
            Assert.Contains($"GeneralQuery({viewModel.GetHashCode()},QueryHoldLimit,,1,B2-A2)", orders.Calls);

            viewModel.SelectTradingAccount = null;
            viewModel.DoQuery();
            // With no account chosen DoQuery sends nothing, so the first query is still the only
            // one.
            Assert.Single(orders.Calls, c => c.StartsWith("GeneralQuery"));
        }

        [Fact]
        public void ShowRows_ReplyFileReplacesRows_OtherAccountOrIndexDropped()
        {
            // The hash code is the requester id the view model matches replies against.
            int self = viewModel.GetHashCode();
            // The file name carries the account key B1-A1; after this reply the header is Symbol,
            // Limit, and the short line "MXF" becomes a row whose missing second cell is an empty
            // string.
            orders.Raise("OnGeneralQueryReturn", self, "QueryHoldLimit", Reply("HoldLimit_B1-A1_20240131", "**", "*Symbol,Limit", "TXF,100", "MXF"));
            Assert.Equal(new[] { "Symbol", "Limit" }, viewModel.listHeader);
            Assert.Equal(new object[] { "TXF", "100", "MXF", "" },
                new[] { viewModel.listQueryHoldLimitDataGrid[0]["Col0"], viewModel.listQueryHoldLimitDataGrid[0]["Col1"],
                        viewModel.listQueryHoldLimitDataGrid[1].Col0, viewModel.listQueryHoldLimitDataGrid[1].Col1 });

            // A later reply replaces the earlier rows rather than adding to them.
            orders.Raise("OnGeneralQueryReturn", self, "QueryHoldLimit", Reply("HoldLimit_B1-A1", "*Symbol", "FITX"));
            Assert.Equal("FITX", Assert.Single(viewModel.listQueryHoldLimitDataGrid).Col0);

            // Each of these is expected to change nothing: a file for another account, another
            // requester id, another query name, and a path to a file that doesn't exist.
            orders.Raise("OnGeneralQueryReturn", self, "QueryHoldLimit", Reply("HoldLimit_B2-A2", "x"));
            orders.Raise("OnGeneralQueryReturn", self + 1, "QueryHoldLimit", Reply("HoldLimit_B1-A1", "y"));
            orders.Raise("OnGeneralQueryReturn", self, "QueryRiskToday", Reply("HoldLimit_B1-A1", "z"));
            orders.Raise("OnGeneralQueryReturn", self, "QueryHoldLimit", Path.Combine(folder, "missing_B1-A1.txt"));
            Assert.Equal("FITX", Assert.Single(viewModel.listQueryHoldLimitDataGrid).Col0);

            // Choosing another account empties the grid.
            viewModel.SelectTradingAccount = viewModel.ListAccount[1];
            Assert.Empty(viewModel.listQueryHoldLimitDataGrid);
        }

        [Fact]
        public void ErrorPopups_ReplyCodeToDialog_ErrorShowsNoRows()
        {
            // Case of "Error" doesn't matter and text after the code is ignored; a code outside
            // the known set maps to -1.
            Assert.Equal(new[] { 14, 15, 16, 17, -1 },
                new[] { "ERROR:-300", "ERROR:-400", "Error:0", "ERROR:-500 x", "ERROR:99" }.Select(QueryHoldLimitViewModel.ToDialogType));
            // An error reply in place of a file path leaves the grid with no rows.
            orders.Raise("OnGeneralQueryReturn", viewModel.GetHashCode(), "QueryHoldLimit", "ERROR:-400");
            Assert.Empty(viewModel.listQueryHoldLimitDataGrid);
        }
    }
}
