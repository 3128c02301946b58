/*
 * Each test runs against a fresh QueryRiskViewModel. The constructor puts the recording order
 * service and a logs service into QueryRiskModule's static properties by reflection. It answers
 * GetTradingAccount with the mutable accounts list, then builds the view model and calls
 * SetServiceEvents. Tests either call DoQuery and inspect orders.Calls, or raise
 * OnGeneralQueryReturn and OnAccountUpdate as the service would, passing reply files written by
 * Reply into a temporary folder. The view model's hash code is the id it sends and the id a reply
 * must carry to be accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrontEnd.Tests.TimeAndSales;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryRisk;
using QueryRisk.ViewModels;
using Xunit;

namespace FrontEnd.Tests.QueryRisk
{
    /// <summary>
    /// The risk query widget's view model as its view joins it (SetServiceEvents, DoQuery), with the order
    /// service a recording fake: the real one (TCoreOrderService) needs a connected trading core, whose GeneralQuery
    /// answers with the path of a reply file. The view itself (WPF) isn't made: its date range, layout JSON,
    /// start-up mode and widget_menu.txt names live only in QueryRiskView.
    /// </summary>
    public class QueryRiskViewModelTests : IDisposable
    {
        private readonly FakeService<IOrderService> orders = new FakeService<IOrderService>();
        /// <summary>
        /// B1-U1 is an Underlying account and B2-A1 repeats B1-A1's DisplayName. So while B1-A1 is
        /// present, only B1-A1 and B3-A3 are listed.
        /// </summary>
        private readonly List<TradingAccount> accounts = new List<TradingAccount>
        {
            new TradingAccount { BrokerId = "B1", AccountId = "A1", BrokerName = "Broker", DisplayName = "Broker-A1", AccountGroupType = AccountGroupType.Single },
            new TradingAccount { BrokerId = "B1", AccountId = "U1", DisplayName = "Broker-U1", AccountGroupType = AccountGroupType.Underlying },
            new TradingAccount { BrokerId = "B2", AccountId = "A1", DisplayName = "Broker-A1", AccountGroupType = AccountGroupType.Single },
            new TradingAccount { BrokerId = "B3", AccountId = "A3", DisplayName = "Other-A3", AccountGroupType = AccountGroupType.Single },
        };
        private readonly string folder = Path.Combine(Path.GetTempPath(), "QueryRiskTests_" + Guid.NewGuid().ToString("N"));
        private readonly QueryRiskViewModel viewModel;

        public QueryRiskViewModelTests()
        {
            Directory.CreateDirectory(folder);
            // The module keeps its services in static properties, so they must be set before
            // SetServiceEvents runs below.
            typeof(QueryRiskModule).GetProperty("OrderService").SetValue(null, orders.Service);
            typeof(QueryRiskModule).GetProperty("CommonLogs").SetValue(null, new FakeService<ICommonLogs>().Service);
            // The lambda returns the live list, so edits to accounts show up on the next
            // OnAccountUpdate.
            orders.Answers["GetTradingAccount"] = a => accounts;
            viewModel = new QueryRiskViewModel();
            viewModel.SetServiceEvents();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes the lines to &lt;name&gt;.txt in the temporary folder and returns the path, which
        /// is what a GeneralQuery reply passes. The name holds a prefix, the broker-account and two
        /// dates.
        /// </summary>
        private string Reply(string name, params string[] lines)
        {
            string path = Path.Combine(folder, name + ".txt");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void Accounts_UnderlyingAndRepeatedNamesLeftOut_FirstSelected_AnotherAccountDropsRows()
        {
            Assert.Equal(new[] { "B1-A1", "B3-A3" }, viewModel.ListAccount.Select(a => a.BrokerId + "-" + a.AccountId));
            // The first listed account is selected at start.
            Assert.Same(viewModel.ListAccount[0], viewModel.SelectTradingAccount);

            // A reply with this view model's id, the selected account in its file name and one
            // data line gives one grid row.
            orders.Raise("OnGeneralQueryReturn", viewModel.GetHashCode(), "QueryRiskToday", Reply("Risk_B1-A1_20240101_20240131", "1,2"));
            Assert.Single(viewModel.listQueryRiskDataGrid);
            // Selecting another account clears the rows of the previous one.
            viewModel.SelectTradingAccount = viewModel.ListAccount[1];
            Assert.Empty(viewModel.listQueryRiskDataGrid);

            // Once B1-A1 is gone its name no longer clashes, so after the update B2-A1 is listed
            // first and selected.
            accounts.RemoveAt(0);
            orders.Raise("OnAccountUpdate");
            Assert.Equal("B2-A1", viewModel.SelectTradingAccount.BrokerId + "-" + viewModel.SelectTradingAccount.AccountId);
        }

        [Fact]
        public void QueryRisk_TodayOrHistoryForTheSelectedAccount_PageByPage()
        {
            // m_type 1 sends QueryRiskToday with page size 50 and the current page index, ending
            // with 1 and the selected broker-account.
            viewModel.m_type = 1;
            viewModel.DoQuery();
            int self = viewModel.GetHashCode();
            Assert.Contains($"GeneralQuery({self},QueryRiskToday,PAGECNT=50&PAGEIDX=0,1,B1-A1)", orders.Calls);

            // m_type 0 sends QueryRiskHistory, whose parameters begin with START_DATE= and end
            // with the page size and page index 2.
            viewModel.m_type = 0;
            viewModel.iPageIndex = 2;
            viewModel.DoQuery();
            Assert.Contains(orders.Calls, c => c.StartsWith($"GeneralQuery({self},QueryRiskHistory,START_DATE=") && c.EndsWith("&PAGECNT=50&PAGEIDX=2,1,B1-A1)"));

            int sent = orders.Calls.Count(c => c.StartsWith("GeneralQuery"));
            // With no account selected, DoQuery sends nothing, so the count of GeneralQuery calls
            // stays the same.
            viewModel.SelectTradingAccount = null;
            viewModel.DoQuery();
            Assert.Equal(sent, orders.Calls.Count(c => c.StartsWith("GeneralQuery")));
        }

        [Fact]
        public void ShowRows_ReplyFileToRowsAndHeaders_NextPageAdds_OthersDropped()
        {
            int self = viewModel.GetHashCode();
            viewModel.m_type = 1;
            // A 60-field line shows that fields far past the two headers are still kept: Col49
            // holds v49.
            string row60 = string.Join(",", Enumerable.Range(0, 60).Select(i => "v" + i));
            // The "**" line is skipped, and the "*" line gives the headers without the star; every
            // other line is a row. After this reply bPageMode is true.
            orders.Raise("OnGeneralQueryReturn", self, "QueryRiskToday",
                Reply("RiskPage_B1-A1_20240101_20240131", "** note", "*Account,Risk", "B1-A1,12.5", row60));

            Assert.True(viewModel.bPageMode);
            Assert.Equal(new[] { "Account", "Risk" }, viewModel.listHeader);
            Assert.Equal(2, viewModel.listQueryRiskDataGrid.Count);
            QueryRiskDataViewModel first = viewModel.listQueryRiskDataGrid[0];
            // Cells can be read through the "Col<n>" indexer as well as through properties. A cell
            // past the row's last field reads "".
            Assert.Equal(new object[] { "B1-A1", "12.5", "" }, new[] { first["Col0"], first["Col1"], first["Col2"] });
            Assert.Equal("v49", viewModel.listQueryRiskDataGrid[1].Col49);

            // The next page keeps the rows and the first page's headers.
            viewModel.iPageIndex = 1;
            viewModel.DoQuery();
            // Page 1's row is added to the two already shown, and its "*Other" line does not
            // replace the first page's headers.
            orders.Raise("OnGeneralQueryReturn", self, "QueryRiskToday", Reply("RiskPage_B1-A1_20240101_20240131", "*Other", "x,y"));
            Assert.Equal(3, viewModel.listQueryRiskDataGrid.Count);
            Assert.Equal(new[] { "Account", "Risk" }, viewModel.listHeader);

            // Another widget's reply, another account's file, a name without dates, another query: nothing added.
            orders.Raise("OnGeneralQueryReturn", self + 1, "QueryRiskToday", Reply("Risk_B1-A1_1_2", "a"));
            orders.Raise("OnGeneralQueryReturn", self, "QueryRiskToday", Reply("Risk_B3-A3_1_2", "a"));
            orders.Raise("OnGeneralQueryReturn", self, "QueryRiskToday", Reply("Risk_B1-A1", "a"));
            orders.Raise("OnGeneralQueryReturn", self, "QueryHoldLimit", Reply("Risk_B1-A1_1_2", "a"));
            Assert.Equal(3, viewModel.listQueryRiskDataGrid.Count);

            // Account names may hold '_': the account is what lies between the prefix and the two dates.
            accounts.Add(new TradingAccount { BrokerId = "B_4", AccountId = "A_4", DisplayName = "x_4" });
            orders.Raise("OnAccountUpdate");
            viewModel.SelectTradingAccount = viewModel.ListAccount.Last();
            // This QueryRiskHistory reply is accepted although m_type is still 1; only a query
            // outside the two risk queries, such as QueryHoldLimit, is refused. Selecting the new
            // account cleared the earlier rows, so exactly one remains.
            orders.Raise("OnGeneralQueryReturn", self, "QueryRiskHistory", Reply("Risk_B_4-A_4_20240101_20240131", "r"));
            Assert.Equal("r", Assert.Single(viewModel.listQueryRiskDataGrid).Col0);
        }

        [Fact]
        public void ErrorPopups_ReplyCodeToDialog_ErrorShowsNoRows()
        {
            // The "ERROR:" prefix is matched regardless of case, and text after the code is
            // ignored. -300 gives 14, -400 gives 15, 0 gives 16 and -500 gives 17, while any other
            // code gives -1.
            Assert.Equal(new[] { 14, 15, 16, 17, -1 },
                new[] { "ERROR:-300", "error:-400 timeout", "ERROR:0", "ERROR:-500", "ERROR:-1" }.Select(QueryRiskViewModel.ToDialogType));
            // An error string passed in place of a file path adds no rows.
            orders.Raise("OnGeneralQueryReturn", viewModel.GetHashCode(), "QueryRiskToday", "ERROR:0");
            Assert.Empty(viewModel.listQueryRiskDataGrid);
        }
    }
}
