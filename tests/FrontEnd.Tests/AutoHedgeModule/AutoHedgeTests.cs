/*
 * Tests AutoHedgeViewModel through fakes and the hedge-pool and position batching lists directly.
 * Every view-model test calls Create, which answers the fake log factory, order-service factory
 * and order service and installs a dictionary-backed service locator before constructing the view
 * model, so the constructor picks up the shared orders fake. Each call the view model makes on
 * that fake is recorded in orders.Calls as a string such as "QueryHedgePool(,,)", and
 * NewExtendOrder also stores its request in sent for field checks. The list tests show the
 * publishing rules: rows buffer until a Feed flagged last, appear newest first, and update in
 * place by report ID or position Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoHedge;
using AutoHedgeModule.ViewModels;
using CommonServiceLocator;
using FrontEnd.Tests.TimeAndSales;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Xunit;

namespace FrontEnd.Tests.AutoHedgeModule
{
    /// <summary>
    /// The hedge-pool manager as the workspace builds it: AutoHedgeViewModel takes the log and order services from the
    /// service locator, and its commands send the extend-order requests to the order service (faked here; TCoreOrderService passes
    /// them on to the trade core). The pool and position rows arrive through the batching lists. OnHedgePool/OnPosition
    /// hand rows to the WPF dispatcher, which doesn't load under Mono, so the lists are fed directly.
    /// </summary>
    public class AutoHedgeTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own recording fake and
        /// empty Calls list.
        /// </summary>
        private readonly FakeService<IOrderService> orders = new FakeService<IOrderService>();
        /// <summary>
        /// The last ExtendOrder handed to NewExtendOrder; stays null until AcceptCommand sends one.
        /// </summary>
        private ExtendOrder sent;

        /// <summary>
        /// A minimal locator over a fixed dictionary: lookup goes by type only, the key argument is
        /// ignored, and a type missing from the dictionary fails in the indexer.
        /// </summary>
        private class Locator : ServiceLocatorImplBase
        {
            private readonly Dictionary<Type, object> services;
            public Locator(Dictionary<Type, object> services) { this.services = services; }
            protected override object DoGetInstance(Type serviceType, string key) => services[serviceType];
            /// <summary>
            /// Returns a one-element sequence holding the single registered object.
            /// </summary>
            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => new[] { services[serviceType] };
        }

        /// <summary>
        /// Answers and the locator provider are set before the view model is constructed, because
        /// construction already uses the services (the first test sees QueryHedgePool and the
        /// accounts right after Create).
        /// </summary>
        private AutoHedgeViewModel Create()
        {
            var logs = new FakeService<ICommonLogsFactory>();
            // Each GetInstance call returns a fresh do-nothing logger fake.
            logs.Answers["GetInstance"] = a => new FakeService<ICommonLogs>().Service;
            var factory = new FakeService<IOrderServiceFactory>();
            // Every FetchOrderService returns the shared orders fake, so the view model's calls
            // land in orders.Calls.
            factory.Answers["FetchOrderService"] = a => orders.Service;
            // Both accounts share broker B1 and login L1; tests take Accounts[0] (M1) as the
            // monitor account and Accounts[1] (O1) as the order account.
            orders.Answers["GetTradingAccount"] = a => new List<TradingAccount>
            {
                new TradingAccount { BrokerId = "B1", LoginId = "L1", AccountId = "M1", DisplayName = "monitor" },
                new TradingAccount { BrokerId = "B1", LoginId = "L1", AccountId = "O1", DisplayName = "order" },
            };
            // Records the request and returns null as the call's result.
            orders.Answers["NewExtendOrder"] = a => { sent = (ExtendOrder)a[0]; return null; };
            // SetLocatorProvider replaces the global locator, so each Create swaps in locators
            // over its own fakes.
            ServiceLocator.SetLocatorProvider(() => new Locator(new Dictionary<Type, object>
            {
                { typeof(ICommonLogsFactory), logs.Service },
                { typeof(IOrderServiceFactory), factory.Service },
            }));
            return new AutoHedgeViewModel();
        }

        /// <summary>
        /// Status starts at 1 so the in-place update test can detect a change to 2 on the original
        /// object.
        /// </summary>
        private static HedgePool Pool(string reportId, string account = "M1") => new HedgePool { ReportID = reportId, MonitorAccount = account, Status = 1 };

        [Fact]
        public void Start_QueriesTheHedgePoolsAndLoadsTheAccounts()
        {
            var vm = Create();
            Assert.Contains("QueryHedgePool(,,)", orders.Calls);
            // Accounts come back in the order the order service returned them.
            Assert.Equal(new[] { "M1", "O1" }, vm.Accounts.Select(a => a.AccountId));
        }

        [Fact]
        public void NewHedgeOrder_NeedsEveryField_SendsTheMonitoredOptionCode_ThenClearsTheForm()
        {
            var vm = Create();
            // The command stays disabled while account, security and symbol are unset; setting
            // only the accounts and security is still not enough.
            Assert.False(vm.AcceptCommand.CanExecute(null));
            vm.SelectedMonitorAccount = vm.Accounts[0];
            vm.SelectedOrderAccount = vm.Accounts[1];
            vm.MonitorSecurity = new ClassTypeInfo { Code = "510050", Name = "50ETF", ExchangeInfo = new Puzzle.Predefine.Domains.Services.Quote.ExchangeInfo { Code = "SSE" } };
            Assert.False(vm.AcceptCommand.CanExecute(null));
            vm.SymbolInfo = new SymbolInfoBase { Symbol = "TC.S.SSE.510050" };
            vm.InputCondtionDelta = 1.5m;
            // symbolesearchzindex reads 10 while the form is filled and is back to 0 after the
            // send clears it.
            Assert.Equal(10, vm.symbolesearchzindex);
            Assert.True(vm.AcceptCommand.CanExecute(null));

            vm.AcceptCommand.Execute(null);

            Assert.Equal(2, sent.DataType);
            // The monitored code is rebuilt from the security's exchange and code (SSE, 510050
            // gives TC.O.SSE.510050), while the order symbol is taken unchanged from SymbolInfo.
            Assert.Equal("TC.O.SSE.510050", sent.MonitorSecurity);
            // The delta 1.5m goes out as the string "1.5", and UserKey takes the security's Name.
            Assert.Equal(new[] { "B1", "L1", "M1", "O1", "TC.S.SSE.510050", "1.5", "50ETF" },
                new[] { sent.BrokerID, sent.LoginID, sent.MonitorAccount, sent.OrderAccount, sent.OrderSymbol, sent.ConditionDelta, sent.UserKey });
            Assert.Null(vm.SelectedMonitorAccount);
            Assert.Equal(0, vm.symbolesearchzindex);
            Assert.False(vm.AcceptCommand.CanExecute(null));
        }

        [Fact]
        public void NewHedgeOrder_IsPlacedWithTheOrderAccountsBrokerAndLogin()
        {
            var vm = Create();
            vm.SelectedMonitorAccount = vm.Accounts[0];
            vm.SelectedOrderAccount = new TradingAccount { BrokerId = "B2", LoginId = "L2", AccountId = "O2" };
            vm.MonitorSecurity = new ClassTypeInfo { Code = "510050", ExchangeInfo = new Puzzle.Predefine.Domains.Services.Quote.ExchangeInfo { Code = "SSE" } };
            vm.SymbolInfo = new SymbolInfoBase { Symbol = "TC.S.SSE.510050" };
            vm.AcceptCommand.Execute(null);
            // Broker and login come from the monitor account (B1, L1); the separate order broker
            // and login come from the order account (B2, L2), even though that account is not in
            // Accounts.
            Assert.Equal(new[] { "B1", "L1", "B2", "L2", "O2" }, new[] { sent.BrokerID, sent.LoginID, sent.OrderBrokerID, sent.OrderLoginID, sent.OrderAccount });
        }

        [Fact]
        public void ManageHedgeOrders_RowCommandsAndTheSelectedRowsGoToTheOrderService()
        {
            var vm = Create();
            // With no list published yet, ActiveCommand sends nothing.
            vm.ActiveCommand.Execute(null); // nothing published yet: no call
            vm.HedgePools.Feed(Pool("R1"), "R1", false);
            vm.HedgePools.Feed(Pool("R2"), "R2", true);
            vm.SelectAllItemCommand.Execute("True");
            Assert.All(vm.HedgePools.HedgePoolList, p => Assert.True(p.IsSelected));
            // Rows are newest first, so index 0 is R2; after this only R1 stays selected for the
            // batch commands.
            vm.HedgePools.HedgePoolList[0].IsSelected = false; // newest first: R2

            // Active and Stop act on the selected rows, giving calls for R1 only.
            vm.ActiveCommand.Execute(null);
            vm.StopCommand.Execute(null);
            // Row commands take their row from the parameter: R2 here, while a parameter that is
            // not a row sends nothing.
            vm.DeleteHPCommand.Execute(vm.HedgePools.HedgePoolList[0]);
            vm.ActiveHPCommand.Execute(vm.HedgePools.HedgePoolList[0]);
            vm.DeActiveHPCommand.Execute("not a row");
            // Selecting a pool queries its positions, recorded as QueryPosition with five empty
            // arguments.
            vm.SelectedPool = vm.HedgePools.HedgePoolList[1];

            Assert.Equal(new[] { "ActiveExtendOrder(R1)", "StopExtendOrder(R1)", "DeleteExtendOrder(R2)", "ActiveExtendOrder(R2)", "QueryPosition(,,,,)" },
                orders.Calls.Where(c => c.Contains("ExtendOrder") || c.StartsWith("QueryPosition")));
        }

        [Fact]
        public void HedgePoolLists_BufferUntilTheLastReport_UpdateKnownKeysInPlace_NewRowsFirst_ResetDropsAll()
        {
            var lists = new HedgePoolLists<HedgePool>();
            var first = Pool("R1");
            // A Feed not flagged last is buffered, so HedgePoolList is still null.
            lists.Feed(first, "R1", false);
            Assert.Null(lists.HedgePoolList);
            lists.Feed(Pool("R2"), "R2", true);
            // The last flag publishes the buffer with the newest row first: R2 then R1.
            Assert.Equal(new[] { "R2", "R1" }, lists.HedgePoolList.Select(p => p.ReportID));

            var update = Pool("R1");
            update.Status = 2;
            // Feeding a known report ID copies onto the existing row (first.Status becomes 2)
            // instead of adding a second row.
            lists.Feed(update, "R1", true);
            Assert.Equal(2, first.Status);
            Assert.Equal(2, lists.HedgePoolList.Count);

            // Once published, even a non-last Feed shows at once, placed at the front.
            lists.Feed(Pool("R3"), "R3", false);
            Assert.Equal("R3", lists.HedgePoolList[0].ReportID);
            lists.Remove(Pool("R2"), "R2", false);
            Assert.Equal(new[] { "R3", "R1" }, lists.HedgePoolList.Select(p => p.ReportID));

            // ReportReset drops the published list; the next last-flagged Feed starts from empty
            // and yields one row.
            lists.ReportReset();
            Assert.Null(lists.HedgePoolList);
            lists.Feed(Pool("R1"), "R1", true);
            Assert.Single(lists.HedgePoolList);
        }

        [Fact]
        public void BatchLists_ARowRemovedBeforeTheLastReportStaysOut_ALastReportOfAKnownKeyPublishes()
        {
            var pools = new HedgePoolLists<HedgePool>();
            pools.Feed(Pool("R1"), "R1", false);
            pools.Feed(Pool("R2"), "R2", false);
            // R1 is removed while still buffered, so the later publish holds only R2; feeding the
            // already buffered R2 again with last set publishes the buffer.
            pools.Remove(Pool("R1"), "R1", false);
            pools.Feed(Pool("R2"), "R2", true);
            Assert.Equal(new[] { "R2" }, pools.HedgePoolList.Select(p => p.ReportID));

            var positions = new PositionLists<Position>();
            // Position rows are keyed by Position.Key, so the key argument is left empty; the
            // re-fed K1 survives the earlier removal.
            positions.Feed(new Position { Key = "K1" }, "", false);
            positions.Remove(new Position { Key = "K1" }, "", false);
            positions.Feed(new Position { Key = "K1", Quantity = 1 }, "", true);
            Assert.Single(positions.PositionList);
        }

        [Fact]
        public void PositionLists_KeepOneRowPerPositionKey()
        {
            var lists = new PositionLists<Position>();
            lists.Feed(new Position { Key = "K1", AccountID = "M1", Quantity = 1 }, "", false);
            lists.Feed(new Position { Key = "K2", AccountID = "M1", Quantity = 2 }, "", true);
            // K1 is updated in place and keeps its slot behind the newer K2, giving K2, K1.
            lists.Feed(new Position { Key = "K1", AccountID = "M1", Quantity = 5 }, "", true);
            Assert.Equal(new[] { "K2", "K1" }, lists.PositionList.Select(p => p.Key));

            lists.Remove(new Position { Key = "K2" }, "", true);
            Assert.Equal(new[] { "K1" }, lists.PositionList.Select(p => p.Key));
        }
    }
}
