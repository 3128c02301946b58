/*
 * Works out an option symbol's underlying and, for some exchange-tagged underlyings, also a future
 * code. Both are returned through ref arguments and logged.
 */
using System;
using OptionBreakdown;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;

namespace OptionBreakdown
{
    public static class Common
    {
        /// <summary>
        /// Common Logs 
        /// </summary>
        private static readonly ICommonLogs commonLogs = OptionBreakdownModule.CommonLogs;

        public static void GetUnderlying(string symbol, ref string _underlying, ref string _future)
        {
            try
            {
                _underlying = Util.GetUnderlying(symbol);

                // A future is looked up only when a "TC.S." or "TC.F.TWF." prefix is combined with
                // ".SSE."; otherwise _future keeps the caller's value.
                if (_underlying.StartsWith("TC.S.") || _underlying.StartsWith("TC.F.TWF."))
                {
                    if (_underlying.Contains(".SSE."))
                    {
                        _future = Util.GetUnderlying_F(symbol);
                        commonLogs.Debug("OptionBreakdown.Common", "[GetUnderlying] symbol=" + symbol + " Future =" + _future);
                    }
                }

                commonLogs.Debug("OptionBreakdown.Common", "[GetUnderlying] symbol=" + symbol + " underlying=" + _underlying);
            }
            catch (Exception e)
            {
                // On failure the ref arguments keep whatever was assigned before the throw.
                Func.SystemLogger(Define.LogStatus.Debug, null, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
