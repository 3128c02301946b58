using System.Collections.Generic;
using System.Linq;
using ExerciseStatus;
using ExerciseStatus.ViewModels;
using FrontEnd.Tests.TimeAndSales;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Xunit;

namespace FrontEnd.Tests.ExerciseStatus
{
    /// <summary>
    /// The exercise-status widget's view model as its view joins it (SetServiceEvents on creation, the query
    /// button), with the order service a recording fake (the real one, TCoreOrderService, needs a connected trading core),
    /// and the module's spread-symbol helper. The rows (ExerciseDataViewModel: cancel-button state, row
    /// visibility) hold a WPF Visibility, so neither they nor the cancel requests built from them run under
    /// Mono; the column settings and the CSV export live in the views.
    /// </summary>
    public class ExerciseStatusTests
    {
        private readonly FakeService<IOrderService> orders = new FakeService<IOrderService>();
        private readonly List<TradingAccount> accounts = new List<TradingAccount>
        {
            new TradingAccount { BrokerId = "B1", AccountId = "O1", AccountType = "O", DisplayName = "Broker-O1" },
            new TradingAccount { BrokerId = "B1", AccountId = "S1", AccountType = "S", DisplayName = "Broker-S1" },
        };

        public ExerciseStatusTests()
        {
            typeof(ExerciseStatusModule).GetProperty("OrderService").SetValue(null, orders.Service);
            typeof(ExerciseStatusModule).GetProperty("CommonLogs").SetValue(null, new FakeService<ICommonLogs>().Service);
            orders.Answers["GetTradingAccount"] = a => accounts;
        }

        [Fact]
        public void Query_AsksForTheExercisesOfOptionAccountsOnly_AlsoAccountsAddedLater()
        {
            var viewModel = new ExerciseStatusViewModel();
            viewModel.SetServiceEvents();
            Assert.Equal(new[] { "QueryExerciseData(B1,O1,100)" }, orders.Calls.Where(c => c.StartsWith("QueryExerciseData")));

            accounts.Add(new TradingAccount { BrokerId = "B2", AccountId = "O2", AccountType = "SO", DisplayName = "Other-O2" });
            orders.Raise("OnAccountUpdate");
            viewModel.DoQueryExecEtfOptExercise();
            Assert.Contains("QueryExerciseData(B2,O2,100)", orders.Calls);
            Assert.Equal(2, orders.Calls.Count(c => c == "QueryExerciseData(B1,O1,100)"));
            Assert.DoesNotContain(orders.Calls, c => c.Contains(",S1,"));

            viewModel.UnSetServiceEvents();
            accounts.Add(new TradingAccount { BrokerId = "B3", AccountId = "O3", AccountType = "O" });
            orders.Raise("OnAccountUpdate");
            viewModel.DoQueryExecEtfOptExercise();
            Assert.DoesNotContain(orders.Calls, c => c.Contains(",O3,"));
        }

        [Theory]
        [InlineData("TC.FO.X.C.100^2403", "TC.O.X.C.100", "TC.F.X.2403")]
        [InlineData("TC.FO.X.2403^C.100", "TC.F.X.2403", "TC.O.X.C.100")]
        [InlineData("TC.F2.X.2403^2406", "TC.F.X.2403", "TC.F.X.2406")]
        [InlineData("TC.O.SSE.510050.C", "", "")]
        public void SymbolAB_SplitsASpreadIntoItsLegs(string symbol, string a, string b)
        {
            string symbolA = "", symbolB = "";
            ExerciseStatusModule.GetSymbolAB(symbol, ref symbolA, ref symbolB);
            Assert.Equal(a, symbolA);
            Assert.Equal(b, symbolB);
        }

        [Fact]
        public void SymbolAB_LegsAlreadyGivenAreKept()
        {
            string symbolA = "A", symbolB = "";
            ExerciseStatusModule.GetSymbolAB("TC.F2.X.2403^2406", ref symbolA, ref symbolB);
            Assert.Equal("A", symbolA);
            Assert.Equal("", symbolB);
        }
    }
}
