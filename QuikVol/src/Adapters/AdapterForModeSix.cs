/*
 * Adapter that works with the underlying symbols of the mix list rather than the mix symbols
 * themselves. Initial registers the underlying of the last list entry, normalized when it contains
 * ".F.", plus every entry's UnderlyingF as default symbols. History subscriptions use second or
 * minute K-line feeds and real-time subscriptions use plain symbol quotes. Expiry checks and
 * display names split symbols on '.' like the IV adapter but never add a suffix.
 */
using M2UIControl.Enums;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Utilities;
using QuikVol.Utilities;
using QuikVol.Models;
using QuikVol.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuikVol.Adapters
{
    class AdapterForModeSix : AdapterBase
    {
        public AdapterForModeSix(QuikVolViewModel vm) :base(vm, nameof(AdapterForModeSix))
        {
        }

        /// <summary>
        /// Only symbols with exactly five dot-separated parts are checked. Part 3 is the variety,
        /// and a weekly TX variety gets "W" plus its third character appended to the month. A month
        /// missing from monthList returns true with msg "variety.month"; any other shape counts as
        /// not expired.
        /// </summary>
        public override bool CheckSymbolExpired(string symbol, List<string> monthList, out string msg)
        {
            if (IsDefaultSymbol(symbol))
            {
                msg = "";
                return false;
            }

            string[] arrInfo = symbol.Split('.');
            if (arrInfo.Length == 5)
            {
                string variteyName = arrInfo[3];
                string symbolMonth = GetSymbolMonth(symbol);

                if (variteyName.CheckVarietyIsTXWeek())
                {
                    symbolMonth = symbolMonth + $"W{variteyName[2]}";
                }

                var b2 = monthList.Contains(symbolMonth);

                if (b2 == false)
                {
                    msg = variteyName + "." + symbolMonth;

                    WriteLog("Expired Symbol: " + msg, false);
                    return true;
                }
            }

            msg = "";
            return false;
        }

        /// <summary>
        /// Known default symbols show their stored month. Four-part symbols show part 3 as it is.
        /// Others show part 4's month display, with "W" plus the third variety character for weekly
        /// TX varieties or "MS" for varieties containing "_MS". The suffix argument is ignored, and
        /// only " *" for hot symbols is appended.
        /// </summary>
        public override string GetSymbolDisplayName(string symbol, bool isHot, string suffix = "")
        {
            string strResult;
            if (_monthBySymbol.TryGetValue(symbol, out string reverseMonth))
            {
                strResult = reverseMonth.ConvertMonthDisplay();
            }
            else
            {
                var info = symbol.Split('.');
                switch (info.Length)
                {
                    case 4:
                        strResult = info[3];
                        break;
                    default:
                        var displayName = info[4].ConvertMonthDisplay();
                        if (info[3].CheckVarietyIsTXWeek())
                        {
                            displayName = $"{displayName}W{info[3][2]}";
                        }
                        else if (info[3].Contains("_MS"))
                        {
                            displayName += $"MS";
                        }
                        strResult = displayName;
                        break;
                }
            }

            if (isHot)
            {
                strResult += " *";
            }
            return strResult;
        }

        /// <summary>
        /// An empty list makes Last() throw, and so does a ".F." symbol with fewer than four parts.
        /// The catch logs the error and nothing more is added.
        /// </summary>
        public override void Initial(ClassTypeInfo typeInfo)
        {
            try
            {
                WriteLog(AdapterName + " start initializing", false);
                var list = Utility.GetMixSymbolList(typeInfo);
                string symbol = GetUnderlying(list.Last().UnderlyingF);
                // A ".F." symbol is rebuilt from its first four parts with ".000000" as the last
                // part, so "A.F.B.C.D" becomes "A.F.B.C.000000".
                if (symbol.Contains(".F."))
                {
                    string[] arr = symbol.Split('.');
                    symbol = arr[0] + "." + arr[1] + "." + arr[2] + "." + arr[3] + ".000000";
                    DefaultSymbols.Add(symbol);
                }
                else
                {
                    DefaultSymbols.Add(symbol);
                }
                foreach (var info in list)
                {
                    DefaultSymbols.Add(info.UnderlyingF);
                    _monthBySymbol[info.UnderlyingF] = info.Month;
                }
                WriteLog(string.Join(", ", DefaultSymbols), false);
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        /// <summary>
        /// Appends ".C" to the symbol before handing it to TCoreAPI.Util.GetUnderlying.
        /// </summary>
        string GetUnderlying(string symbol)
        {
            return TCoreAPI.Util.GetUnderlying(symbol + ".C");
        }

        /// <summary>
        /// Second intervals use the 1-second feed; every other interval type uses minute K-lines.
        /// </summary>
        public override void SubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            if (intervalType == IntervalType.Second)
            {
                WriteLog($"Sub1Sec symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}");
                QuoteService.Sub1Sec(symbol, (int)SubscribeModeEnum.OnlySource, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            }
            else
            {
                WriteLog($"SubMinK symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}");
                QuoteService.SubMinK(symbol, (int)SubscribeModeEnum.OnlySource, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            }
        }

        public override void SubRealTimeData(string symbol)
        {

            WriteLog("SubSymbol symbol:[" + symbol + "]");
            QuoteService.SubSymbol(symbol);
            base.SubRealTimeData(symbol);
        }

        /// <summary>
        /// QueryIndex is incremented after unsubscribing, so the next subscription with this
        /// historyInfo sends a different index.
        /// </summary>
        public override void UnsubHistoryData(string symbol, SubHistoryInfo historyInfo, IntervalType intervalType)
        {
            if (intervalType == IntervalType.Second)
            {
                WriteLog($"UnSub1Sec symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}");
                QuoteService.UnSub1Sec(symbol, (int)SubscribeModeEnum.OnlySource, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            }
            else
            {
                WriteLog($"UnSubMinK symbol:[{symbol}], QueryIndex:{historyInfo.QueryIndex}, PiecewiseKey:{historyInfo.PiecewiseKey}");
                QuoteService.UnSubMinK(symbol, (int)SubscribeModeEnum.OnlySource, historyInfo.QueryIndex, historyInfo.PiecewiseKey);
            }

            historyInfo.QueryIndex++;
        }

        /// <summary>
        /// Reverses SubRealTimeData: the symbol quote is released before the base unsubscribe runs.
        /// </summary>
        public override void UnsubRealTimeData(string symbol)
        {
            QuoteService.UnSubSymbol(symbol);
            WriteLog("UnSubSymbol symbol:[" + symbol + "]");
            base.UnsubRealTimeData(symbol);
        }
    }
}
