using Newtonsoft.Json;
using TVChart.Models;
using Xunit;

namespace FrontEnd.Tests.TVChart
{
    /// <summary>
    /// The chart page's parameters after the '#' of the address that TVChartView.GetUrlHash hands to
    /// WebView2 (the rest of the address and the symbol rules live in the view, a control that can't
    /// be created under Mono).
    /// </summary>
    public class ChartPageHashTests
    {
        [Fact]
        public void ChartPageGetsShortKeysAndLeavesOutWhatIsNotSet()
        {
            var hash = new UrlHash { To = "TVC", Symbol = "I.F.SHFE.rb.202505", Interval = "1D", Act = "search" };
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

            Assert.Equal("{\"to\":\"TVC\",\"s\":\"I.F.SHFE.rb.202505\",\"r\":\"1D\",\"act\":\"search\"}", JsonConvert.SerializeObject(hash, settings));

            hash.SynUSymbolList = new[] { "I.F.SHFE.rb.202505.1" };
            Assert.Contains("\"synUList\":[\"I.F.SHFE.rb.202505.1\"]", JsonConvert.SerializeObject(hash, settings));
        }
    }
}
