using Newtonsoft.Json;
using Puzzle.Predefine.Interfaces;
using TCQuoteAdvAPILib;
using TCQuoteWrapperAPILib;

namespace TCoreGreeksService
{
    /// <summary>
    /// The workspace's greeks service (IGreeksService): spreads and custom greeks settings go to the core's greeks
    /// engine, and greeks/P&amp;L scenarios are asked through providers sharing this service's quote connection.
    /// </summary>
    public class GreeksService : IGreeksService
    {
        private readonly QuoteAdvAPI m_objQuoteAdvAPI;
        private readonly TCQuoteAPIEx m_objQuoteAPIEx;

        public GreeksService()
        {
            m_objQuoteAdvAPI = new QuoteAdvAPI();
            m_objQuoteAPIEx = new TCQuoteAPIEx();
            // Connected as the workspace's own quote connection is (TCoreService.ConnectChecker), so the providers' greeks subscriptions get replies.
            m_objQuoteAPIEx.Connect(0);
        }

        /// <summary>Starts the core's greeks engine, which computes the volatilities, when it is not running.</summary>
        public void InitializeVolatility()
        {
            if (m_objQuoteAdvAPI.GreekEngineStatus() == 0)
            {
                m_objQuoteAdvAPI.StartGreekEngine();
            }
        }

        /// <summary>Adds or changes a spread in the engine: its setting goes as JSON under the spread's symbol.</summary>
        public void EditSpread(object spread)
        {
            string strSymbol = (string)spread.GetType().GetProperty("Symbol")?.GetValue(spread);
            m_objQuoteAdvAPI.SetGreeksOptions("EditSpread", strSymbol, JsonConvert.SerializeObject(spread));
        }

        public void RemoveSpread(string symbol)
        {
            m_objQuoteAdvAPI.SetGreeksOptions("RemoveSpread", symbol, "");
        }

        public void SetCustomGreekSetting(string setting)
        {
            m_objQuoteAdvAPI.SetCustomGreeksSetting(setting);
        }

        public IGreeksDataProvider GetGreeksDataProvider(decimal targetPrice, string currentDate, string endDay, int count, decimal interval, decimal shock, double iv, string symbol)
        {
            return new GreeksDataProvider(targetPrice, currentDate, endDay, count, interval, shock, iv, m_objQuoteAdvAPI, m_objQuoteAPIEx, symbol);
        }
    }
}
