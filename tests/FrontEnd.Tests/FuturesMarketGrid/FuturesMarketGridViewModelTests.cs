/*
 * Tests FuturesMarketGridViewModel built directly over recording fakes of the quote, symbol and
 * order services. Each test calls SetClass, raises events on the fakes, and reads ItemsSource
 * (group headers followed by their quote rows), updateMap (rows per symbol) and CurrentClass. The
 * layout tests round-trip CurrentClass through LayoutSave and JSON, then rebuild through the
 * three-argument SetClass, which looks each class up again in the symbol service. The last test
 * checks that DataGridColumnsViewModel passes its restore and save requests through to a fake
 * column controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using FrontEnd.Tests.TimeAndSales;
using FuturesMarketGrid.Interface;
using FuturesMarketGrid.ViewModels;
using FuturesMarketGrid.Views;
using Newtonsoft.Json;
using Puzzle.Predefine.Utilities;
using System.Collections.ObjectModel;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Xunit;

namespace FrontEnd.Tests.FuturesMarketGrid
{
    /// <summary>
    /// The futures quote board's view model as its view drives it: classes chosen, quotes, working
    /// quantities and positions per filtered account, and the classes saved in the layout. The
    /// quote, symbol and order services are recording fakes (the real ones need a connected core).
    /// </summary>
    public class FuturesMarketGridViewModelTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test starts with empty call logs and no
        /// answers.
        /// </summary>
        private readonly FakeService<IQuoteService> quote = new FakeService<IQuoteService>();
        private readonly FakeService<ISymbolInfoService> symbols = new FakeService<ISymbolInfoService>();
        private readonly FakeService<IOrderService> orders = new FakeService<IOrderService>();

        /// <summary>
        /// Names are the code plus "-name" so group headers can be told apart from contract
        /// symbols; every class is a CFFEX futures class whose contracts are keyed by symbol.
        /// </summary>
        private static ClassTypeInfo Class(string code, params string[] contracts)
        {
            var info = new ClassTypeInfo { Code = code, Name = code + "-name", SymbolType = SymbolType.Futures, ExchangeInfo = new ExchangeInfo { Code = "CFFEX", Name = "Exchange" } };
            foreach (string c in contracts) info.SymbolInfoDictionary[c] = new SymbolInfoBase { Symbol = c };
            return info;
        }

        private FuturesMarketGridViewModel Make()
        {
            return new FuturesMarketGridViewModel(quote.Service, symbols.Service, orders.Service);
        }

        [Fact]
        public void ShowClasses_GroupsSortedContractsAndSubscribes()
        {
            var vm = Make();
            // IF's contracts are given as 202503 before 202501, and the grid shows them sorted
            // under IF's header, followed by the IC group in the order the classes were passed.
            vm.SetClass(new List<ClassTypeInfo> { Class("IF", "TC.F.CFFEX.IF.202503", "TC.F.CFFEX.IF.202501"), Class("IC", "TC.F.CFFEX.IC.202501") });

            Assert.Equal(new[] { "IF-name", "TC.F.CFFEX.IF.202501", "TC.F.CFFEX.IF.202503", "IC-name", "TC.F.CFFEX.IC.202501" },
                vm.ItemsSource.Select(r => r is GroupItemModel g ? g.GroupName : ((QuoteItemModel)r).Symbol));
            // Each row's parent is its group header item.
            Assert.Same(vm.ItemsSource[0], vm.updateMap["TC.F.CFFEX.IF.202503"].Last().parent);
            Assert.Contains("SubSymbol(TC.F.CFFEX.IC.202501)", quote.Calls);
            // CurrentClass keeps the exchange code in Item2 and the set of class codes in Item3.
            Assert.Equal(new HashSet<string> { "IF", "IC" }, vm.CurrentClass.Item3);
            Assert.Equal("CFFEX", vm.CurrentClass.Item2);
            Assert.False(vm.IsFirstApplyClassType);

            // A quote fills Last, Bid and Ask from the price strings and the quantities from the
            // volumes.
            quote.Raise("OnQuoteData", "TC.F.CFFEX.IF.202501", new QuoteData { TradingPriceString = "3900.2", BidString = "3900", AskString = "3900.4", BidVolume = 3, AskVolume = 5 });
            var row = vm.updateMap["TC.F.CFFEX.IF.202501"].Last();
            Assert.Equal(new[] { "3900.2", "3900", "3900.4", "3", "5" }, new[] { row.Last, row.Bid, row.Ask, row.BidQty, row.AskQty });
            // A row with no quote yet shows "-" as its last price.
            Assert.Equal("-", vm.updateMap["TC.F.CFFEX.IC.202501"].Last().Last);
        }

        [Fact]
        public void WorkingQtyAndPositions_SumFilteredAccounts()
        {
            var vm = Make();
            vm.SetClass(new List<ClassTypeInfo> { Class("IF", "S1") });
            // The order service's sides: 0 buy, 1 sell (TCoreOrderService); others are not kept.
            orders.Raise("OnWorgingOrderQty", "A1", "", "S1", 0, 2);
            orders.Raise("OnWorgingOrderQty", "A2", "", "S1", 0, 3);
            orders.Raise("OnWorgingOrderQty", "A2", "", "S1", 1, 4);
            // An update with an empty account and one with side 2 are both left out of the totals.
            orders.Raise("OnWorgingOrderQty", "", "", "S1", 0, 9);
            orders.Raise("OnWorgingOrderQty", "A1", "", "S1", 2, 9);
            orders.Raise("OnPosition", new Position { BrokerID = "B", AccountID = "A1", Symbol = "S1", Quantity = 5 }, "", true);
            orders.Raise("OnPosition", new Position { BrokerID = "B", AccountID = "A2", Symbol = "S1", Quantity = -2 }, "", true);
            // Unfiltered, the sums run over A1 and A2: buys 2+3=5, sells 4, position 5+(-2)=3.
            var row = vm.updateMap["S1"].Last();
            Assert.Equal(new[] { 5, 4, 3 }, new[] { row.WrkBuys, row.WrkSells, row.Position });

            // The filter names A2 both by account ID and in broker-account form, and the totals
            // are recomputed by explicit calls to the two Update methods.
            vm.list_filter_account = new List<string> { "A2", "B-A2" };
            vm.UpdatePositionQty("");
            vm.UpdateWorkingOrderQty("");
            // Filtered to A2 only: buys 3, sells 4, position -2.
            Assert.Equal(new[] { 3, 4, -2 }, new[] { row.WrkBuys, row.WrkSells, row.Position });
        }

        [Fact]
        public void SavedLayout_ClassesLookedUpAgainAndRebuiltOnSymbolUpdate()
        {
            var shown = Make();
            shown.SetClass(new List<ClassTypeInfo> { Class("IF", "S1"), Class("XX", "S9") });
            // The shown classes include XX, which the later lookup will not find.
            string setting = new LayoutSave { Data = shown.CurrentClass.SerializableToJson(), IsLockAccount = "1" }.Serializable();

            LayoutSave saved = new LayoutSave().Deserializable<LayoutSave>(setting);
            var classes = JsonConvert.DeserializeObject<Tuple<string, string, HashSet<string>>>(saved.Data);
            var known = Class("IF", "S1");
            // The second argument is the class code; only IF resolves, so XX is dropped and
            // updateMap holds only S1.
            symbols.Answers["GetClassTypeInfo"] = a => (string)a[1] == "IF" ? known : null;
            var vm = Make();
            vm.SetClass(classes.Item1, classes.Item2, classes.Item3);
            // The lookup is recorded as exchange, class code and symbol type.
            Assert.Contains($"GetClassTypeInfo(CFFEX,IF,{SymbolType.Futures})", symbols.Calls);
            Assert.Equal(new[] { "S1" }, vm.updateMap.Keys);
            Assert.Equal("1", saved.IsLockAccount);

            known.SymbolInfoDictionary["S2"] = new SymbolInfoBase { Symbol = "S2" };
            // A symbol update rebuilds from the looked-up class, so the new S2 appears and S1 is
            // unsubscribed as part of the rebuild.
            symbols.Raise("SymbolInfoUpdate");
            Assert.Equal(new[] { "S1", "S2" }, vm.updateMap.Keys.OrderBy(k => k));
            Assert.Contains("UnSubSymbol(S1)", quote.Calls);
        }

        [Fact]
        public void SymbolUpdateFromAPoolThread_RebuildsOnTheModelsThread()
        {
            var known = Class("IF", "S1");
            symbols.Answers["GetClassTypeInfo"] = a => known;
            var vm = Make();
            vm.SetClass(new List<ClassTypeInfo> { known });
            known.SymbolInfoDictionary["S2"] = new SymbolInfoBase { Symbol = "S2" };

            // Raised from a pool thread, the update does not touch the map right away; the rebuild
            // is queued to the dispatcher of the thread that made the view model.
            Task.Run(() => symbols.Raise("SymbolInfoUpdate")).Wait();
            Assert.Equal(new[] { "S1" }, vm.updateMap.Keys);

            // Pushing a nested frame that ends on a Background-priority item lets the dispatcher
            // first run the work queued ahead of it, including the rebuild.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
            Assert.Equal(new[] { "S1", "S2" }, vm.updateMap.Keys.OrderBy(k => k));
        }

        [Fact]
        public void ColumnSettings_SaveAndRestoreGoToTheGridsController()
        {
            var controler = new FakeService<IDataGridColumnControler>();
            controler.Answers["get_ItemsSource"] = a => new ObservableCollection<object> { "column" };
            var vm = new DataGridColumnsViewModel(controler.Service);
            vm.RestoreDefaultCommand.Execute(null);
            vm.Save();
            Assert.Equal(new object[] { "column" }, vm.ItemsSource);
            // The view model reads the controller's ItemsSource when constructed, then forwards
            // RestoreDefaultCommand and Save in call order.
            Assert.Equal(new[] { "get_ItemsSource()", "RestoreDefaultValue()", "Save()" }, controler.Calls);
        }
    }
}
