/*
 * Turns a JSON smile snapshot into points for one smile line. Parse reads the snapshot. Filter
 * then keeps the options of one expiry and splits them into calls and puts. It picks strikes
 * around the middle price with GlobalFunction's strike helpers and maps each kept symbol to its
 * mid, ask or bid IV.
 */
using OptionSkew.Enums;
using OptionSkew.Models;
using OptionSkew.ViewModels;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using System.Collections.Generic;

namespace OptionSkew.Utilities
{
    internal static class SmileDataUtil
    {
        public static SmileData Parse(string jsonString)
        {
            // JObject.Parse throws on malformed JSON; the "opt" entries fill MIV, AIV and BIV by
            // property name.
            var jToken = JObject.Parse(jsonString);
            var smileData = new SmileData()
            {
                Time = jToken["dm"].Value<long>(),
                UnderlyingIvMap = jToken["u"].ToObject<Dictionary<string, double>>(),
                OptionsSmileDataMap = jToken["opt"].ToObject<Dictionary<string, OptionsSmileData>>(),
            };
            return smileData;
        }

        public static Dictionary<string, double> Filter(SmileData smileData, SmileLineInfo smileLineInfo, decimal middlePrice, int skewCount, bool isDisplayStockSplit)
        {
            // ExpiryDate gets a "20" prefix so it can be compared with the Month of the service's
            // symbol info.
            var (callSymbols, putSymbols) = FilterSymbolsByMonth(smileData, $"20{smileLineInfo.ExpiryDate}");
            var filteredSymbols = FilterSymbolsByOptionType(smileLineInfo.OptionType, callSymbols, putSymbols, middlePrice, skewCount, isDisplayStockSplit);
            return FilterSmileDataByPriceType(smileData, filteredSymbols, smileLineInfo.PriceType);
        }

        private static (List<string> callSymbols, List<string> putSymbols) FilterSymbolsByMonth(SmileData smileData, string month)
        {
            var callSymbols = new List<string>();
            var putSymbols = new List<string>();
            // The lists keep the order in which the keys are enumerated, and the later strike
            // search relies on that order rising by strike.
            foreach (var symbol in smileData.OptionsSmileDataMap.Keys)
            {
                // Symbols the service does not know, or that are not OptionSymbolInfo, are
                // skipped; any CallPut other than "C" goes to puts.
                var symbolInfo = OptionSkewModule.m_objSymbolInfoService.GetSymbolInfo(symbol) as OptionSymbolInfo;
                if (symbolInfo != null)
                {
                    if (symbolInfo.Month == month)
                    {
                        if (GlobalFunction.ParseTCoreSymbol(symbol).CallPut == "C")
                        {
                            callSymbols.Add(symbol);
                        }
                        else
                        {
                            putSymbols.Add(symbol);
                        }
                    }
                }
            }

            return (callSymbols, putSymbols);
        }

        private static List<string> FilterSymbolsByOptionType(OptionType optionType, List<string> callSymbols, List<string> putSymbols, decimal middlePrice, int skewCount, bool isDisplayStockSplit)
        {
            var symbols = new List<string >();
            // An empty side returns no symbols, even when only the other side is requested.
            if (callSymbols.Count == 0 || putSymbols.Count == 0)
            {
                return symbols;
            }
            int middleIndex_Call = 0, middleIndex_Put = 0;
            bool isCallMatchPrice = false, isPutMatchPrice = false;
            GlobalFunction.GetMiddlePriceIndex(callSymbols, middlePrice, ref middleIndex_Call, ref isCallMatchPrice);
            GlobalFunction.GetMiddlePriceIndex(putSymbols, middlePrice, ref middleIndex_Put, ref isPutMatchPrice);

            // All walks both lists with the call middle index and match flag; every type other
            // than All and Call takes the put branch.
            if (optionType == OptionType.All)
            {
                GlobalFunction.ProcessStrikeCountSymbol(ref symbols, callSymbols, putSymbols, middleIndex_Call, isCallMatchPrice, skewCount, isDisplayStockSplit);
            }
            else if (optionType == OptionType.Call)
            {
                GlobalFunction.ProcessStrikeCountSymbol(ref symbols, callSymbols, middleIndex_Call, isCallMatchPrice, skewCount, isDisplayStockSplit);
            }
            else
            {
                GlobalFunction.ProcessStrikeCountSymbol(ref symbols, putSymbols, middleIndex_Put, isPutMatchPrice, skewCount, isDisplayStockSplit);
            }

            return symbols;
        }

        /// <summary>
        /// Symbols absent from the snapshot are skipped. An IV of -1, whether stored or left by a
        /// priceType with no case, ends up as NaN.
        /// </summary>
        private static Dictionary<string, double> FilterSmileDataByPriceType(SmileData smileData, List<string> drawSymbol, PriceType priceType)
        {
            var filteredSmileDatas = new Dictionary<string, double>();
            foreach (var symbol in drawSymbol)
            {
                if (smileData.OptionsSmileDataMap.TryGetValue(symbol, out OptionsSmileData info))
                {
                    double IV = -1;
                    switch (priceType)
                    {
                        case PriceType.Mid:
                            IV = info.MIV;
                            break;
                        case PriceType.Ask:
                            IV = info.AIV;
                            break;
                        case PriceType.Bid:
                            IV = info.BIV;
                            break;
                    }
                    if (IV == -1)
                        IV = double.NaN;
                    filteredSmileDatas.Add(symbol, IV);
                }
            }
            return filteredSmileDatas;
        }
    }
}
