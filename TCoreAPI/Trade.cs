using I4Framework;
using TCTradeWrapperAPILib;

namespace TCoreAPI
{
    /// <summary>Trade helpers over the trading core's trade API.</summary>
    public static class Trade
    {
        private static CTCTradeAPIEx tradeApi;
        private static readonly object tradeApiLock = new object();

        /// <summary>The state text of a report's exec type (resource "TCoreAPI.ExecType.k&lt;n&gt;", else the number).</summary>
        public static string GetExecTypeText(int execType)
        {
            string text = Func.GetResource("TCoreAPI.ExecType.k" + execType, "")?.ToString();
            return string.IsNullOrEmpty(text) ? execType.ToString() : text;
        }

        /// <summary>This library's own trade API of the core, made on first use.</summary>
        public static CTCTradeAPIEx GetTradeAPI()
        {
            lock (tradeApiLock)
            {
                return tradeApi ?? (tradeApi = new CTCTradeAPIEx());
            }
        }
    }
}
