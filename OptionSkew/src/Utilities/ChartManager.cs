/*
 * Keeps one option chart in step with live market data: it turns a chart name and the view model's
 * settings into a list of option or underlying symbols, subscribes them through the quote service,
 * and plots incoming greeks and volume as points on up to four XY series. UpdateChart picks the
 * symbols and hands them to SubDrawSymbol, which stores them as the draw sets, redraws from cached
 * data and subscribes. The quote-service events then cache each update and call DrawData or
 * DrawVolumeData. Every series is rebuilt from a per-symbol point map in DrawPoint, so the maps
 * hold the state. Zoom and annotation refreshes go out through event platforms named with the
 * unique key, and Dispose detaches the handlers and cancels subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OptionSkew.Models;
using OptionSkew.Enums;
using OptionSkew.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using OptionSkew.Views;
using OptionSkew.Utilities;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.DataSeries;
using System.Linq;
using System.Runtime.CompilerServices;
using SciChart.Core.Utility;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using TCoreAPI;

namespace OptionSkew.Utilities
{
    /// <summary>
    /// ChartManager 負責此組圖表的所有事情
    /// 負責更新跟訂閱行情相關東西
    /// </summary>
    internal class ChartManager
    {
        /// <summary>
        /// Static copy of the module's quote service, read once when the class is initialized; all
        /// subscribe and unsubscribe calls in this class go through it.
        /// </summary>
        static readonly IQuoteService m_objQuoteService = OptionSkewModule.m_objQuoteService;
        /// <summary>
        /// Instance copy of the same module field, read at each construction; the event attach in
        /// the constructor and the detach in Dispose both use this field.
        /// </summary>
        readonly IQuoteService m_objQuoteAPI = OptionSkewModule.m_objQuoteService;
        readonly OptionSkewViewModel m_objViewModel;
        /// <summary>
        /// Call and put series for the main curve; the dotted previous-IV curve drawn by DrawData
        /// also goes into the put series.
        /// </summary>
        readonly XyDataSeries<double, double> m_objCallDataSeries;
        readonly XyDataSeries<double, double> m_objPutDataSeries;
        /// <summary>
        /// Volume series are set only by the second constructor and stay null otherwise; ClearData,
        /// DrawVolumeData, UpdateChart and RefreshGreeksQuote check for null before using them.
        /// </summary>
        readonly XyDataSeries<double, double> m_objCallVolumeDataSeries;
        readonly XyDataSeries<double, double> m_objPutVolumeDataSeries;
        public readonly OptionVolumeSeriesViewModel OptionVolumeSeriesViewModel;
        /// <summary>
        /// Chart name: one of the volatility names in the switches, a strike text in time skew, or
        /// an expiry key of m_mapExpireDateSymbol in the other skew types.
        /// </summary>
        readonly String m_strName;
        /// <summary>
        /// Unique key sent with every subscribe and unsubscribe call, and used to name the event
        /// platforms and tag log lines.
        /// </summary>
        readonly int m_iUniKey;
        /// <summary>
        /// Symbols already subscribed, one list per subscription kind; they stop duplicate
        /// subscriptions, let the event handlers ignore other symbols, and drive the unsubscribe
        /// loops in Dispose.
        /// </summary>
        readonly List<String> m_arrSubGreeks = new List<String>();
        readonly List<String> m_arrSubQuote = new List<String>();
        readonly List<String> m_arrSubGreeksVolatility = new List<String>();
        /// <summary>
        /// Zoom-extent is published when a symbol gets its first point or after a full refresh;
        /// update-annotation after each greeks point is drawn.
        /// </summary>
        readonly IEventPlatform m_objZoomExtentEventPlatform;
        readonly IEventPlatform m_objUpdateAnnotationEventPlatform;

        /// <summary>
        /// Current draw sets, replaced by SubDrawSymbol; DrawData and DrawVolumeData drop any
        /// update whose symbol is not in them. The volume list is set to null whenever UpdateChart
        /// takes the path without volume.
        /// </summary>
        private List<string> m_arrDrawSymbol = new List<string>();
        private List<string> m_arrDrawVolumeSymbol = new List<string>();

        /// <summary>
        /// Expiry keys in order; the constructor replaces this list with the caller's list itself,
        /// not a copy.
        /// </summary>
        readonly List<string> m_monthList = new List<string>();
        /// <summary>
        /// Expiry key mapped to its call and put symbol lists, filled by CloneExpireDataSymbol.
        /// </summary>
        readonly Dictionary<string, SymbolData> m_mapExpireDateSymbol = new Dictionary<string, SymbolData>();
        /// <summary>
        /// Latest greeks and quote per symbol, kept so RefreshGreeksQuote can redraw after the draw
        /// sets or settings change without waiting for new ticks.
        /// </summary>
        readonly ConcurrentDictionary<string, GreeksInfo> m_mapGreeksInfo = new ConcurrentDictionary<string, GreeksInfo>();
        readonly ConcurrentDictionary<string, QuoteInfo> m_mapQuoteInfo = new ConcurrentDictionary<string, QuoteInfo>();
        /// <summary>
        /// Per-symbol (x, y) points behind each series; DrawPoint rewrites one entry and rebuilds
        /// the series from the whole map. The volume maps may also hold "sync-" keys added by
        /// SyncVolumnStrike.
        /// </summary>
        readonly ConcurrentDictionary<string, KeyValuePair<double, double>> m_mapCallPointInfo = new ConcurrentDictionary<string, KeyValuePair<double, double>>();
        readonly ConcurrentDictionary<string, KeyValuePair<double, double>> m_mapPutPointInfo = new ConcurrentDictionary<string, KeyValuePair<double, double>>();
        readonly ConcurrentDictionary<string, KeyValuePair<double, double>> m_mapCallVolumePointInfo = new ConcurrentDictionary<string, KeyValuePair<double, double>>();
        readonly ConcurrentDictionary<string, KeyValuePair<double, double>> m_mapPutVolumePointInfo = new ConcurrentDictionary<string, KeyValuePair<double, double>>();

        /// <summary>
        /// Builds a chart without volume series: stores the series and view model, hooks the quote
        /// events, copies the expiry symbols and fetches the two event platforms for this unique
        /// key.
        /// </summary>
        public ChartManager(int iUniKey, XyDataSeries<double, double> objCallDataSeries, XyDataSeries<double, double> objPutDataSeries,
            OptionSkewViewModel objViewModel, string strName, List<string> monthList, Dictionary<string, SymbolData> expireDateSymbol)
        {
            m_iUniKey = iUniKey;
            m_objCallDataSeries = objCallDataSeries;
            m_objPutDataSeries = objPutDataSeries;
            m_objViewModel = objViewModel;
            // Field initializers have already created the subscription lists, so an event arriving
            // before the rest of the constructor finds no subscribed symbol and is ignored.
            m_objQuoteAPI.OnGreeksData += QuoteService_OnGreeksData;
            m_objQuoteAPI.OnQuoteData += QuoteService_OnQuoteData;
            m_strName = strName;
            m_monthList = monthList;
            CloneExpireDataSymbol(expireDateSymbol);
            // The platform names embed the unique key, so each key fetches its own named zoom and
            // annotation platforms.
            m_objZoomExtentEventPlatform = OptionSkewModule.m_objEventPlatformFactory.FetchEventPlatform($"OptionSkewModule.ZoomExtent-{iUniKey}");
            m_objUpdateAnnotationEventPlatform = OptionSkewModule.m_objEventPlatformFactory.FetchEventPlatform($"OptionSkewModule.UpdateAnnotation-{iUniKey}");
        }

        /// <summary>
        /// Runs the base constructor first, then adds the two volume series and the volume view
        /// model; only this constructor makes the volume paths in UpdateChart, DrawVolumeData and
        /// RefreshGreeksQuote active.
        /// </summary>
        public ChartManager(int iUniKey, XyDataSeries<double, double> objCallDataSeries, XyDataSeries<double, double> objPutDataSeries,
            XyDataSeries<double, double> objCallVolumeDataSeries, XyDataSeries<double, double> objPutVolumeDataSeries,
            OptionSkewViewModel objViewModel, string strName, List<string> monthList, Dictionary<string, SymbolData> expireDateSymbol
            , OptionVolumeSeriesViewModel optionVolumeSeriesViewModel
            )        
            :this( iUniKey, objCallDataSeries, objPutDataSeries, objViewModel, strName, monthList, expireDateSymbol
            )
        {
            m_objCallVolumeDataSeries = objCallVolumeDataSeries;
            m_objPutVolumeDataSeries = objPutVolumeDataSeries;
            OptionVolumeSeriesViewModel = optionVolumeSeriesViewModel;
        }
        /// <summary>
        /// Copies each expiry's call and put lists into new lists inside new SymbolData objects, so
        /// later changes to the caller's lists do not alter this chart's symbol sets.
        /// </summary>
        private void CloneExpireDataSymbol(Dictionary<string, SymbolData> expireDateSymbol)
        {
            foreach (var pair in expireDateSymbol)
            {
                SymbolData symobl = new SymbolData
                {
                    Call = new List<string>(pair.Value.Call),
                    Put = new List<string>(pair.Value.Put)
                };
                m_mapExpireDateSymbol[pair.Key] = symobl;
            }
        }

        /// <summary>
        /// 取得報價資訊 若不存在回傳false 反之则回傳true
        /// </summary>
        public bool TryGetQuoteInfo(string strSymbol, out QuoteInfo objInfo)
        {
            objInfo = new QuoteInfo();
            if (m_mapQuoteInfo.ContainsKey(strSymbol))
            {
                objInfo = m_mapQuoteInfo[strSymbol];
                return true;
            }

            return false;
        }

        #region Event
        /// <summary>
        /// Quote handler: drops symbols this chart never subscribed, normalizes bid and ask text,
        /// caches the quote and forwards its volume to the volume chart.
        /// </summary>
        private void QuoteService_OnQuoteData(string strSymbol, QuoteData quoteData)
        {
            if (!m_arrSubQuote.Contains(strSymbol))
            {
                return;
            }
            QuoteInfo quote = new QuoteInfo();
            quote.Symbol = strSymbol;
            // Parsing and reformatting trims trailing zeros and keeps at most five decimals, e.g.
            // "12.500000" becomes "12.5"; text that does not parse leaves Bid or Ask at the new
            // QuoteInfo's default.
            if (double.TryParse(quoteData.BidString, out double bid))
            {
                quote.Bid = bid.ToString("0.#####");
            }
            if (double.TryParse(quoteData.AskString, out double ask))
            {
                quote.Ask = ask.ToString("0.#####");
            }
            // long.MinValue is treated as no volume and stored as 0, so it never reaches the chart
            // as a huge negative bar.
            if (quoteData.TradeVolume == long.MinValue)
            {
                quote.Volume = 0;
            }
            else
            {
                quote.Volume = quoteData.TradeVolume;
            }
            // The cache is filled for every subscribed symbol, but DrawVolumeData only plots those
            // in the current volume draw set.
            m_mapQuoteInfo[strSymbol] = quote;
            UpdateVolume(quote);
        }
        /// <summary>
        /// Greeks handler: accepts symbols subscribed by SubGreeks, or symbols subscribed by
        /// SubGreeksVolatility only when the update's GreeksType is "Volatility"; anything else is
        /// ignored.
        /// </summary>
        private void QuoteService_OnGreeksData(string strSymbol, GreeksData quoteData)
        {
            if (m_arrSubGreeks.Contains(strSymbol)||(m_arrSubGreeksVolatility.Contains(strSymbol) && quoteData.GreeksType=="Volatility"))               
            {
                // Copies the string fields as received; "-" marks a missing value and DrawData
                // checks for it before parsing.
                GreeksInfo greeks = new GreeksInfo()
                {
                    Delta = quoteData.DeltaString, 
                    Theta = quoteData.ThetaString,
                    CPIV = quoteData.CPIVString,
                    MIV = quoteData.MIVString, 
                    ATMCIV = quoteData.ATMCIVString,
                    PreImpVol = quoteData.PreImpVolString,
                    YCloseImpVol = quoteData.YCloseImpVolString,
                    ATMPIV = quoteData.ATMPIVString,
                    Volatility = quoteData.VolatilityString,
                    PreVolatility = quoteData.PreVolatilityString,
                    FIV = quoteData.FIVString,
                    YFIV = quoteData.YFIVString,
                    CIV10 = quoteData.CIV10DString,
                    PIV10 = quoteData.PIV10DString,
                    CIV25 = quoteData.CIV25DString,
                    PIV25 = quoteData.PIV25DString,
                    TDTime = quoteData.TDTimeString,
                    Symbol = quoteData.Symbol
                };
                // Cached under the event's symbol, while DrawData matches the draw set against the
                // Symbol copied from the payload.
                m_mapGreeksInfo[strSymbol] = greeks;
                UpdateGreeks(greeks);
            }
        }

       
        #endregion

        #region Update of chart
        private void UpdateGreeks(GreeksInfo objInfo)
        {
            DrawData(objInfo);
        }

        private void UpdateVolume(QuoteInfo objInfo)
        {          
            DrawVolumeData(objInfo.Volume, objInfo.Symbol);
        }

        /// <summary>
        /// Empties every series together with its point map; clearing only a series would let the
        /// next DrawPoint rebuild the old points from the map.
        /// </summary>
        private void ClearData()
        {
            m_objCallDataSeries.Clear();
            m_mapCallPointInfo.Clear();

            m_objCallVolumeDataSeries?.Clear();
            m_mapCallVolumePointInfo.Clear();

            m_mapPutPointInfo.Clear();
            m_objPutDataSeries.Clear();
            m_objPutVolumeDataSeries?.Clear();
            m_mapPutVolumePointInfo.Clear();
        }
        /// <summary>
        /// Time-skew helper: for each of the first SkewCount keys in m_monthList (fewer if the list
        /// is shorter), appends the call or put symbol whose strike text equals strSkewData. Months
        /// with no entry or no match add nothing, so the result can be shorter than SkewCount and
        /// stays in month order.
        /// </summary>
        private void ProcessTimeCountSymbol(List<string> arrSymbol, string strSkewData, CallPutType enumType)
        {
            for (int iIndex = 0;iIndex<m_objViewModel.SkewCount;++iIndex)
            {
                if (iIndex>=m_monthList.Count)
                {
                    break;
                }
                if (m_mapExpireDateSymbol.ContainsKey(m_monthList[iIndex]))
                {
                    SymbolData objSymbolData = m_mapExpireDateSymbol[m_monthList[iIndex]];
                    int iSelectedIndex;
                    if (enumType==CallPutType.Call)
                    {
                        // FindIndex keeps only the first matching symbol per month.
                        iSelectedIndex = objSymbolData.Call.FindIndex((x) =>
                        {
                            return IsMatchStrikePrice(x, strSkewData);
                        });
                        if (iSelectedIndex!=-1)
                        {
                            arrSymbol.Add(objSymbolData.Call[iSelectedIndex]);
                        }
                    }
                    else
                    {
                        iSelectedIndex = objSymbolData.Put.FindIndex((x) =>
                        {
                            return IsMatchStrikePrice(x, strSkewData);
                        });
                        if (iSelectedIndex != -1)
                        {
                            arrSymbol.Add(objSymbolData.Put[iSelectedIndex]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Compares the text after the first ".C." marker, or after ".P." if there is none, as
        /// plain strings: "ABC.C.100" matches "100" but not "100.0". If neither marker is present,
        /// index becomes -1 + 3 = 2 and the text from the third character on is compared.
        /// </summary>
        private bool IsMatchStrikePrice(string strSymbol, string strSearchStrikePrice)
        {
            int index = strSymbol.IndexOf(".C.");
            if (index == -1)
            {
                index = strSymbol.IndexOf(".P.");
            }

            index += 3;
            string strStrikePrice = strSymbol.Substring(index,strSymbol.Length- index);

            if (strStrikePrice==strSearchStrikePrice)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Chooses this chart's symbols from the skew type, option type and chart name, then passes
        /// them to SubDrawSymbol; an empty name returns at once and leaves the draw sets and series
        /// unchanged.
        /// </summary>
        public void UpdateChart()
        {
            if (string.IsNullOrEmpty(m_strName))
            {
                return;
            }
            List<string> arrTmpSymbol = new List<string>();
            if(m_objViewModel.SkewType == SkewType.Time)
            {
                switch (m_strName)
                {
                    case "ATM":
                    case "YATM":
                    case "FIV":
                    case "YFIV":
                    case "CIV10":
                    case "CIV25":
                    case "PIV10":
                    case "PIV25":            
                        // Volatility names plot one value per expiry, so the symbols are
                        // underlyings derived from each expiry's first call symbol, taken from the
                        // first SkewCount entries in the map's enumeration order; each expiry
                        // needs at least one call symbol.
                        int iCount = 0;
                        foreach(var pair in m_mapExpireDateSymbol)
                        {
                            if (iCount++ >= m_objViewModel.SkewCount)
                            {
                                break;
                            }
                            arrTmpSymbol.Add(TCoreAPI.Util.GetUnderlying_F(pair.Value.Call[0]));
                        }                        
                        break;
                    default:                        
                        // In OTM mode the name is a strike: calls are used above the ATM last
                        // price and puts at or below it, e.g. with ATMLastPrice 100, "105" picks
                        // calls while "100" or "95" pick puts. Text that fails to parse becomes 0.
                        if (m_objViewModel.OptionType == OptionType.OTM)
                        {
                            double.TryParse(m_strName, out double dName);
                            double.TryParse(m_objViewModel.ATMLastPrice, out double ATMLastPrice);
                            if (ATMLastPrice< dName)
                            {
                                ProcessTimeCountSymbol(arrTmpSymbol, m_strName, CallPutType.Call);
                            }
                            else
                            {
                                ProcessTimeCountSymbol(arrTmpSymbol, m_strName, CallPutType.Put);
                            }
                        
                        }
                        else
                        {
                            // Both runs the call search and then the put search, so the list holds
                            // all matching calls first, then all puts.
                            if (m_objViewModel.OptionType == OptionType.Call || m_objViewModel.OptionType == OptionType.Both)
                            {
                                ProcessTimeCountSymbol(arrTmpSymbol, m_strName, CallPutType.Call);
                            }
                            if (m_objViewModel.OptionType == OptionType.Put || m_objViewModel.OptionType == OptionType.Both)
                            {
                                ProcessTimeCountSymbol(arrTmpSymbol, m_strName, CallPutType.Put);
                            }
                        }                                               
                        break;
                }
            }
            else
            {
                // In the other skew types the name is an expiry key; a key not in the map leaves
                // the list empty, and SubDrawSymbol then redraws nothing on the main series.
                if (m_mapExpireDateSymbol.ContainsKey(m_strName))
                {
                    SymbolData objSymbolData = m_mapExpireDateSymbol[m_strName];                    

                    int iCallMiddlePriceIndex = 0, iPutMiddlePriceIndex = 0;
                    bool bIsCallStock = false,bIsPutStock = false;
                    // A last price that does not parse becomes 0; the call and put middle indices
                    // and stock flags found here feed the ProcessStrikeCountSymbol calls below.
                    decimal.TryParse(m_objViewModel.SelectedSymbolLastPrice, out decimal dSelectedSymbolLastPrice);
                    GlobalFunction.GetMiddlePriceIndex(objSymbolData.Call, dSelectedSymbolLastPrice, ref iCallMiddlePriceIndex, ref bIsCallStock);
                    GlobalFunction.GetMiddlePriceIndex(objSymbolData.Put, dSelectedSymbolLastPrice, ref iPutMiddlePriceIndex, ref bIsPutStock);

                    if (m_objViewModel.OptionType == OptionType.OTM)
                    {
                        // The OTM overload takes both lists but only the call middle index and
                        // flag.
                        GlobalFunction.ProcessStrikeCountSymbol(ref arrTmpSymbol, objSymbolData.Call, objSymbolData.Put, iCallMiddlePriceIndex, bIsCallStock, m_objViewModel.SkewCount,m_objViewModel.IsDisplayStockSplit);
                    }
                    else
                    {
                        if (m_objViewModel.OptionType == OptionType.Call || m_objViewModel.OptionType == OptionType.Both)
                        {
                            GlobalFunction.ProcessStrikeCountSymbol(ref arrTmpSymbol, objSymbolData.Call, iCallMiddlePriceIndex, bIsCallStock, m_objViewModel.SkewCount, m_objViewModel.IsDisplayStockSplit);

                        }
                        if (m_objViewModel.OptionType == OptionType.Put || m_objViewModel.OptionType == OptionType.Both)
                        {
                            GlobalFunction.ProcessStrikeCountSymbol(ref arrTmpSymbol, objSymbolData.Put, iPutMiddlePriceIndex, bIsPutStock, m_objViewModel.SkewCount, m_objViewModel.IsDisplayStockSplit);
                        }
                    }

                    // When the put volume series exists, volume symbols are gathered from both
                    // calls and puts whatever the OptionType. The method then returns after
                    // drawing, so the final call without volume is skipped.
                    if(m_objPutVolumeDataSeries != null)
                    {
                        List<string> arrTmpVolumeSymbol = new List<string>();
                        GlobalFunction.ProcessStrikeCountSymbol(ref arrTmpVolumeSymbol, objSymbolData.Call, iCallMiddlePriceIndex, bIsCallStock, m_objViewModel.SkewCount, m_objViewModel.IsDisplayStockSplit);
                        GlobalFunction.ProcessStrikeCountSymbol(ref arrTmpVolumeSymbol, objSymbolData.Put, iPutMiddlePriceIndex, bIsPutStock, m_objViewModel.SkewCount, m_objViewModel.IsDisplayStockSplit);

                        SubDrawSymbol(arrTmpSymbol, arrTmpVolumeSymbol);
                        return;
                    }                   
                    
                }                
            }                                              
            
            // Reached in time skew, when the expiry key is missing, or when there is no put volume
            // series; passing null turns volume drawing off.
            SubDrawSymbol(arrTmpSymbol, null);
        }

        /// <summary>
        /// Strikes of the current volume symbols as a set, so a call and a put sharing a strike
        /// count once.
        /// </summary>
        public HashSet<double> GetVolumnStrikeSet()
        {
            HashSet<double> strikeSet = new HashSet<double>();
            foreach (string symbol in m_arrDrawVolumeSymbol)
            {
                var symbolStrike = GlobalFunction.GetStrikePriceFromSymbol(symbol);
                strikeSet.Add(symbolStrike);
            }
            return strikeSet;
        }

        /// <summary>
        /// Makes the volume series cover every strike in strikeList: each strike gets a zero point
        /// plus a "sync-" entry in both volume maps, then existing series values overwrite those
        /// zeros. E.g. list [100, 105] with a call series holding (100, 30) rebuilds to (100, 30),
        /// (105, 0). Needs both volume series.
        /// </summary>
        public void SyncVolumnStrike(List<double> strikeList)
        {
            var newCallSeries = new SortedDictionary<double, double>();
            var newPutSeries = new SortedDictionary<double, double>();

            try
            {
                foreach (var strike in strikeList)
                {
                    newCallSeries[strike] = 0;
                    newPutSeries[strike] = 0;
                    // The sync- entries keep the filler strikes in place when DrawPoint later
                    // rebuilds the series from the map.
                    m_mapCallVolumePointInfo[$"sync-{strike}"] = new KeyValuePair<double, double>(strike, 0);
                    m_mapPutVolumePointInfo[$"sync-{strike}"] = new KeyValuePair<double, double>(strike, 0);
                }

                // Existing points are read under each series' SyncRoot and merged over the zeros,
                // so real values win; points at strikes outside the list are kept too.
                lock (m_objCallVolumeDataSeries.SyncRoot)
                {
                    for (int i = 0; i < m_objCallVolumeDataSeries.Count; i++)
                    {
                        var xVal = m_objCallVolumeDataSeries.XValues[i];
                        var yVal = m_objCallVolumeDataSeries.YValues[i];
                        newCallSeries[xVal] = yVal;
                    }
                }
                lock (m_objPutVolumeDataSeries.SyncRoot)
                {
                    for (int i = 0; i < m_objPutVolumeDataSeries.Count; i++)
                    {
                        var xVal = m_objPutVolumeDataSeries.XValues[i];
                        var yVal = m_objPutVolumeDataSeries.YValues[i];
                        newPutSeries[xVal] = yVal;
                    }
                }

                // SuspendUpdates batches Clear and Append so the chart redraws once with the
                // sorted result.
                using (m_objCallVolumeDataSeries.SuspendUpdates())
                {
                    m_objCallVolumeDataSeries.Clear();
                    m_objCallVolumeDataSeries.Append(newCallSeries.Keys, newCallSeries.Values);
                }
                using (m_objPutVolumeDataSeries.SuspendUpdates())
                {
                    m_objPutVolumeDataSeries.Clear();
                    m_objPutVolumeDataSeries.Append(newPutSeries.Keys, newPutSeries.Values);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}",true);
            }
        }

        /// <summary>
        /// Stores the new draw sets before redrawing, because DrawData and DrawVolumeData filter
        /// against them, then subscribes each symbol. Subscriptions from earlier draw sets are not
        /// removed here; in this class only Dispose unsubscribes.
        /// </summary>
        private void SubDrawSymbol(List<string> arrDrawSymbol, List<string> arrDrawVolumeSymbol)
        {
            m_arrDrawSymbol = arrDrawSymbol;
            m_arrDrawVolumeSymbol = arrDrawVolumeSymbol;

            if (arrDrawVolumeSymbol != null)
            {
                CreateDefaultVolumeStrike(arrDrawVolumeSymbol);
            }
            
            RefreshGreeksQuote();
            for (int iIndex = 0; iIndex < arrDrawSymbol.Count; ++iIndex)
            {
                // Volatility-name charts subscribe underlyings to the "Volatility" greeks stream;
                // strike or expiry charts subscribe both greeks and quotes for each option symbol.
                switch (m_strName)
                {
                    case "ATM":
                    case "YATM":
                    case "FIV":
                    case "YFIV":
                    case "CIV10":
                    case "CIV25":
                    case "PIV10":
                    case "PIV25":
                        SubGreeksVolatility(arrDrawSymbol[iIndex]);
                        break;
                    default:
                        SubGreeks(arrDrawSymbol[iIndex]);
                        SubQuote(arrDrawSymbol[iIndex]);
                        break;
                }

            }

            // Volume symbols are subscribed for quotes only, since volume comes from the quote's
            // TradeVolume.
            if (arrDrawVolumeSymbol != null)
            {
                for (int i = 0; i < arrDrawVolumeSymbol.Count; i++)
                {
                    SubQuote(arrDrawVolumeSymbol[i]);
                }
            }
        }

        /// <summary>
        /// Seeds a zero-height point at each volume symbol's strike, routed to the call series when
        /// the symbol contains ".C." and to the put series otherwise; tryExtent is false, so no
        /// zoom event is sent.
        /// </summary>
        private void CreateDefaultVolumeStrike(List<string> arrDrawVolumeSymbol)
        {
            foreach (var symbol in arrDrawVolumeSymbol)
            {
                var strike = GlobalFunction.GetStrikePriceFromSymbol(symbol);

                if (symbol.Contains(".C."))
                {
                    DrawPoint(m_objCallVolumeDataSeries, m_mapCallVolumePointInfo, symbol, strike, 0, false);
                }
                else
                {
                    DrawPoint(m_objPutVolumeDataSeries, m_mapPutVolumePointInfo, symbol, strike, 0, false);
                }
            }
        }

        /// <summary>
        /// Routes one greeks update to a plot: ignores symbols outside the draw set, then picks the
        /// field to plot from the chart name and, for strike or expiry charts, from the display
        /// data type. Fields equal to "-" are skipped.
        /// </summary>
        private void DrawData(GreeksInfo objGreeks)
        {
            if (!m_arrDrawSymbol.Contains(objGreeks.Symbol))
            {
                return;
            }
            switch (m_strName)
            {
                // ATM draws only for MIV or CPIV display; OTM plots Volatility on the call series,
                // Call and Put plot ATMCIV and ATMPIV, and Both plots both.
                case "ATM":
                    if (m_objViewModel.DisplayDataType != DisplayDataType.MIV && 
                        m_objViewModel.DisplayDataType != DisplayDataType.CPIV)
                    {
                        break;
                    }
                    switch (m_objViewModel.OptionType)
                    {
                        case OptionType.OTM:
                            if (objGreeks.Volatility != "-")
                            {
                                DrawSpreadData(CallPutType.Call, objGreeks.Symbol, double.Parse(objGreeks.Volatility), objGreeks);
                            }
                            break;
                        case OptionType.Call:
                            if (objGreeks.ATMCIV != "-")
                            {
                                DrawSpreadData(CallPutType.Call, objGreeks.Symbol, double.Parse(objGreeks.ATMCIV), objGreeks);
                            }
                            break;
                        case OptionType.Put:
                            if (objGreeks.ATMPIV != "-")
                            {
                                DrawSpreadData(CallPutType.Put, objGreeks.Symbol, double.Parse(objGreeks.ATMPIV), objGreeks);
                            }
                            break;
                        case OptionType.Both:
                            if (objGreeks.ATMCIV != "-")
                            {
                                DrawSpreadData(CallPutType.Call, objGreeks.Symbol, double.Parse(objGreeks.ATMCIV), objGreeks);
                            }
                            if (objGreeks.ATMPIV != "-")
                            {
                                DrawSpreadData(CallPutType.Put, objGreeks.Symbol, double.Parse(objGreeks.ATMPIV), objGreeks);
                            }
                            break;
                    }
                    break;
                // YATM, FIV and YFIV need MIV or CPIV display and the OTM option type, and each
                // plots on the call series.
                case "YATM":
                    if ((m_objViewModel.DisplayDataType != DisplayDataType.MIV &&
                        m_objViewModel.DisplayDataType != DisplayDataType.CPIV)||
                        m_objViewModel.OptionType!=OptionType.OTM)
                    {
                        break;
                    }
                    if (objGreeks.PreVolatility != "-")
                    {
                        DrawSpreadData(CallPutType.Call, objGreeks.Symbol, double.Parse(objGreeks.PreVolatility), objGreeks);
                    }
                    break;
                case "FIV":
                    if ((m_objViewModel.DisplayDataType != DisplayDataType.MIV &&
                        m_objViewModel.DisplayDataType != DisplayDataType.CPIV)||
                        m_objViewModel.OptionType != OptionType.OTM)
                    {
                        break;
                    }
                    if (objGreeks.FIV != "-")
                    {
                        DrawSpreadData(CallPutType.Call, objGreeks.Symbol, double.Parse(objGreeks.FIV), objGreeks);
                    }
                    break;
                case "YFIV":
                    if ((m_objViewModel.DisplayDataType != DisplayDataType.MIV &&
                        m_objViewModel.DisplayDataType != DisplayDataType.CPIV)||
                        m_objViewModel.OptionType != OptionType.OTM)
                    {
                        break;
                    }
                    if (objGreeks.YFIV != "-")
                    {
                        DrawSpreadData(CallPutType.Call, objGreeks.Symbol, double.Parse(objGreeks.YFIV), objGreeks);
                    }
                    break;
                // The call-side curves are skipped only in Put mode and the put-side curves only
                // in Call mode; these four ignore DisplayDataType.
                case "CIV10":
                    if (m_objViewModel.OptionType==OptionType.Put)
                    {
                        break;
                    }
                    if (objGreeks.CIV10 != "-")
                    {
                        DrawSpreadData(CallPutType.Call, objGreeks.Symbol, double.Parse(objGreeks.CIV10), objGreeks);
                    }
                    break;
                case "CIV25":
                    if (m_objViewModel.OptionType == OptionType.Put)
                    {
                        break;
                    }
                    if (objGreeks.CIV25 != "-")
                    {
                        DrawSpreadData(CallPutType.Call, objGreeks.Symbol, double.Parse(objGreeks.CIV25), objGreeks);
                    }
                    break;
                case "PIV10":
                    if (m_objViewModel.OptionType == OptionType.Call)
                    {
                        break;
                    }
                    if (objGreeks.PIV10 != "-")
                    {
                        DrawSpreadData(CallPutType.Put, objGreeks.Symbol, double.Parse(objGreeks.PIV10), objGreeks);
                    }
                    break;
                case "PIV25":
                    if (m_objViewModel.OptionType == OptionType.Call)
                    {
                        break;
                    }
                    if (objGreeks.PIV25 != "-")
                    {
                        DrawSpreadData(CallPutType.Put, objGreeks.Symbol, double.Parse(objGreeks.PIV25), objGreeks);
                    }
                    break;
                default:
                    // Strike or expiry charts plot the field matching DisplayDataType; any other
                    // display type draws nothing.
                    switch (m_objViewModel.DisplayDataType)
                    {
                        case DisplayDataType.MIV:
                            if (objGreeks.MIV != "-")
                            {
                                DrawData(double.Parse(objGreeks.MIV), objGreeks.Symbol, objGreeks);                                
                               
                            }
                            // With the YIV option shown and on, the previous IV (PreImpVol or
                            // YCloseImpVol, by ShowYIVType) is drawn as a second, dotted curve.
                            if (m_objViewModel.ShowYIVCheckBox &&m_objViewModel.IsShowYIV)
                            {
                                if (m_objViewModel.ShowYIVType== ShowYIVType.PreImpVol && objGreeks.PreImpVol != "-")
                                {
                                    DrawData(double.Parse(objGreeks.PreImpVol), objGreeks.Symbol, objGreeks, true);
                                }
                                else if (m_objViewModel.ShowYIVType == ShowYIVType.YCloseImpVol && objGreeks.YCloseImpVol != "-")
                                {
                                    DrawData(double.Parse(objGreeks.YCloseImpVol), objGreeks.Symbol, objGreeks, true);
                                }
                            }
                            break;
                        case DisplayDataType.CPIV:
                            if (objGreeks.CPIV != "-")
                            {
                                DrawData(double.Parse(objGreeks.CPIV), objGreeks.Symbol, objGreeks);
                            }
                            break;
                        case DisplayDataType.Delta:
                            if (objGreeks.Delta != "-")
                            {
                                DrawData(double.Parse(objGreeks.Delta), objGreeks.Symbol, objGreeks);
                            }
                            break;
                        case DisplayDataType.Theta:
                            if (objGreeks.Theta != "-")
                            {
                                DrawData(double.Parse(objGreeks.Theta), objGreeks.Symbol, objGreeks);
                            }
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Plots one value for an option symbol: returns without drawing when TDTime is missing,
        /// works out x from the skew type, picks the call or put series and publishes an annotation
        /// update. Exceptions are logged, not thrown.
        /// </summary>
        private void DrawData(double dData, string strSymbol, GreeksInfo objGreeks,bool toDottedLine = false)
        {
            try
            {
                // xVal stays -1 when no case sets it, e.g. StandardStrike with no quote for the
                // underlying, or mode 4 with no greeks for it.
                var xVal = -1d;
               
                if (!GetCountdownDays(objGreeks.TDTime, out double dCountdownDays))
                {
                    return;
                }
                switch (m_objViewModel.SkewType)
                {
                   
                    case SkewType.Strike:
                        xVal = GlobalFunction.GetStrikePriceFromSymbol(strSymbol);
                        break;
                    case SkewType.Time:
                        xVal = dCountdownDays;
                        break;
                    // Delta is shifted and scaled to percent: in OTM mode a put delta of -0.3
                    // becomes 0.7 then 70, so puts and calls share the positive side; otherwise
                    // -0.3 becomes -30 and is checked against the negative range.
                    case SkewType.Delta:
                        if (objGreeks.Delta != "-")
                        {
                            xVal = double.Parse(objGreeks.Delta);
                            if (m_objViewModel.OptionType==OptionType.OTM && xVal<0)
                            {
                                xVal += 1;
                            }
                            xVal *= 100;
                            if (!CheckDeltaInRange(xVal))
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }                        
                        break;
                    // x is built from strike K and underlying trading price F: mode 1 is K/F, mode
                    // 2 ln(K/F), mode 3 ln(K/F) divided by the root of TDTime, mode 4 ln(K/F)
                    // divided by IV times that root. E.g. K 110 and F 100 give 1.1 in mode 1 and
                    // about 0.0953 in mode 2. A missing or "-" price gives 0.
                    case SkewType.StandardStrike:
                        string strUnderlying = TCoreAPI.Util.GetUnderlying_F(strSymbol);
                        if (m_objViewModel.MapQuoteInfo.ContainsKey(strUnderlying))
                        {
                            if (string.IsNullOrEmpty(m_objViewModel.MapQuoteInfo[strUnderlying].TradingPrice) || 
                                m_objViewModel.MapQuoteInfo[strUnderlying].TradingPrice=="-")
                            {
                                xVal = 0;
                            }
                            else if (m_objViewModel.StandardStrikeMode == 1)
                            {
                                double dTradingPrice =
                                    double.Parse(m_objViewModel.MapQuoteInfo[strUnderlying].TradingPrice);
                                xVal = (GlobalFunction.GetStrikePriceFromSymbol(strSymbol) / dTradingPrice);
                            }
                            else if (m_objViewModel.StandardStrikeMode == 2)
                            {
                                double dTradingPrice =
                                    double.Parse(m_objViewModel.MapQuoteInfo[strUnderlying].TradingPrice);
                                xVal = Math.Log(GlobalFunction.GetStrikePriceFromSymbol(strSymbol) / dTradingPrice);
                            }
                            else if (m_objViewModel.StandardStrikeMode == 3)
                            {
                                double dTradingPrice =
                                    double.Parse(m_objViewModel.MapQuoteInfo[strUnderlying].TradingPrice);
                                // dCountdownDays is already the square root of TDTime. TDTime 0
                                // gives a zero divisor here and in mode 4.
                                xVal = Math.Log(GlobalFunction.GetStrikePriceFromSymbol(strSymbol) / dTradingPrice) /
                                         dCountdownDays;
                            }
                            else if (m_objViewModel.StandardStrikeMode == 4 && m_objViewModel.MapGreeksInfo.ContainsKey(strUnderlying))
                            {
                                double dTradingPrice =
                                    double.Parse(m_objViewModel.MapQuoteInfo[strUnderlying].TradingPrice);
                                double iv = (double)m_objViewModel.MapGreeksInfo[strUnderlying].IV;
                                xVal = Math.Log(GlobalFunction.GetStrikePriceFromSymbol(strSymbol) / dTradingPrice) /
                                         (iv * dCountdownDays);
                            }
                        }
                        break;
                }


                // The dotted previous-IV curve uses the put series and put map, keyed by the
                // option's own symbol.
                if (toDottedLine)
                {
                    DrawPoint(m_objPutDataSeries, m_mapPutPointInfo, strSymbol, xVal, dData);
                }
                else
                {
                    // OTM mode merges calls and puts into one curve on the call series; otherwise
                    // the ".C." marker decides the side.
                    if (strSymbol.Contains(".C.") ||m_objViewModel.OptionType == OptionType.OTM)
                    {
                        DrawPoint(m_objCallDataSeries, m_mapCallPointInfo, strSymbol, xVal, dData);
                    }
                    else
                    {
                        DrawPoint(m_objPutDataSeries, m_mapPutPointInfo, strSymbol, xVal, dData);
                    }
                }
          
                m_objUpdateAnnotationEventPlatform.Publish();

            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Plots traded volume against strike; skipped without both volume series or when the
        /// symbol is outside the volume draw set. tryExtent is false, so volume ticks never trigger
        /// a zoom.
        /// </summary>
        private void DrawVolumeData(double dData, string strSymbol)
        {
            try
            {
                if (m_objPutVolumeDataSeries == null || m_objCallVolumeDataSeries == null)
                {
                    return;
                }
                if (!m_arrDrawVolumeSymbol.Contains(strSymbol))
                {
                    return;
                }
                var xVal = GlobalFunction.GetStrikePriceFromSymbol(strSymbol);               
                if (strSymbol.Contains(".C."))
                {
                    DrawPoint(m_objCallVolumeDataSeries, m_mapCallVolumePointInfo, strSymbol, xVal, dData, false);
                }
                else
                {
                    DrawPoint(m_objPutVolumeDataSeries, m_mapPutVolumePointInfo, strSymbol, xVal, dData, false);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 繪製BS價差部位
        /// </summary>
        private void DrawSpreadData(CallPutType enumType, string strSymbol, double dData, GreeksInfo objGreeks)
        {
            var xVal = -1d;
         
            if (!GetCountdownDays(objGreeks.TDTime,out double dCountdownDays))
            {
                return;
            }
            switch (m_objViewModel.SkewType)
            {
                case SkewType.Time:
                    xVal = dCountdownDays;
                    break;
                case SkewType.Delta:
                    if (objGreeks.Delta != "-")
                    {
                        xVal = double.Parse(objGreeks.Delta);
                    }
                    else
                    {
                        return;
                    }
                    break;
            }
            if (enumType==CallPutType.Call)
            {
                DrawPoint(m_objCallDataSeries, m_mapCallPointInfo, strSymbol, xVal, dData);
            }
            else
            {
                DrawPoint(m_objPutDataSeries, m_mapPutPointInfo, strSymbol, xVal, dData);
            }
            m_objUpdateAnnotationEventPlatform.Publish();
        }
        /// <summary>
        /// 新增筆
        /// </summary>
        private void DrawPoint(XyDataSeries<double,double> dataSeries, IDictionary<string, KeyValuePair<double,double>> mapPointInfo, string strSymbol, double xValue,double yValue, bool tryExtent = true)
        {
            try
            {
                bool addNew = false;
                if (mapPointInfo.ContainsKey(strSymbol))
                {
                    addNew = true;
                }
                mapPointInfo[strSymbol] = new KeyValuePair<double, double>(xValue, yValue);

                var sortedDict = new SortedDictionary<double, double>();
                foreach (var data in mapPointInfo)
                {
                    var pointdata = data.Value;
                    if (data.Key.Contains("sync-"))
                    {
                        // Sync 是一定要讓資料補上的點，但是此點已經被實際商品(Call Put)數據填入時，取消原本的Sync
                        // 否則 double/double Series 會因為 x 座標衝突而拋出錯誤
                        if (!sortedDict.ContainsKey(pointdata.Key))
                        {
                            sortedDict[pointdata.Key] = pointdata.Value;
                        }
                    }
                    else
                    {
                        sortedDict[pointdata.Key] = pointdata.Value;
                    }
                }

                
                using (dataSeries.SuspendUpdates())
                {
                    dataSeries.Clear();
                    dataSeries.Append(sortedDict.Keys, sortedDict.Values);
                }

                if (!addNew & tryExtent)
                {
                    m_objZoomExtentEventPlatform.Publish(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// 取得距離到期日
        /// </summary>
        private bool GetCountdownDays(string strTDTime,out double dCountdownDays)
        {
            if (!string.IsNullOrEmpty(strTDTime)&&strTDTime!="-")
            {
                double dTmpTDTime;
                double.TryParse(strTDTime, out dTmpTDTime);
                dCountdownDays = Math.Pow(dTmpTDTime, 0.5); //开根号；
                return true;
            }
            else 
            {
                dCountdownDays = 0;
                return false;
            }            
        }
        /// <summary>
        /// 檢查Delta必須在範圍內
        /// </summary>
        private bool CheckDeltaInRange(double dValue)
        {
            if (dValue<0)
            {//负值的Delta需移到坐标轴的左边               
                switch (m_objViewModel.DeltaRange)
                {
                    case DeltaRange.Five_To_NinetyFive:
                        if (dValue<-95 || dValue>-5)
                        {
                            return false;
                        }
                        break;
                    case DeltaRange.Ten_To_Ninety:
                        if (dValue < -90 || dValue > -10)
                        {
                            return false;
                        }
                        break;
                    case DeltaRange.Fifteen_To_EightyFive:
                        if (dValue < -85 || dValue > -15)
                        {
                            return false;
                        }
                        break;
                    case DeltaRange.TwentyFive_To_SeventyFive:
                        if (dValue < -75 || dValue > -25)
                        {
                            return false;
                        }
                        break;
                    case DeltaRange.ThirtyFive_To_SixtyFive:
                        if (dValue < -65 || dValue > -35)
                        {
                            return false;
                        }
                        break;
                }
            }
            else
            {
                switch (m_objViewModel.DeltaRange)
                {
                    case DeltaRange.Five_To_NinetyFive:
                        if (dValue > 95 || dValue < 5)
                        {
                            return false;
                        }
                        break;
                    case DeltaRange.Ten_To_Ninety:
                        if (dValue > 90 || dValue < 10)
                        {
                            return false;
                        }
                        break;
                    case DeltaRange.Fifteen_To_EightyFive:
                        if (dValue > 85 || dValue < 15)
                        {
                            return false;
                        }
                        break;
                    case DeltaRange.TwentyFive_To_SeventyFive:
                        if (dValue > 75 || dValue < 25)
                        {
                            return false;
                        }
                        break;
                    case DeltaRange.ThirtyFive_To_SixtyFive:
                        if (dValue > 65 || dValue < 35)
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        #endregion

        #region API
        /// <summary>
        /// 訂閱
        /// </summary>
        private void SubGreeks(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    return;
                }
                if (!m_arrSubGreeks.Contains(strSymbol))
                {
                    m_objQuoteService.SubGreeksEx(strSymbol, m_iUniKey.ToString(),"");                    
                    WriteLog("symbol:"+strSymbol);
                    m_arrSubGreeks.Add(strSymbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// 訂閱
        /// </summary>
        private void SubQuote(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    return;
                }
                if (!m_arrSubQuote.Contains(strSymbol))
                {
                    m_objQuoteService.SubSymbolEx(strSymbol, m_iUniKey.ToString());
                    WriteLog("symbol:" + strSymbol);
                    m_arrSubQuote.Add(strSymbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }


        /// <summary>
        /// 取消所有訂閱
        /// </summary>
        private void UnsubAll()
        {
            try
            {
                for (int iIndex = 0; iIndex < m_arrSubGreeks.Count; ++iIndex)
                {
                    m_objQuoteService.UnSubGreeksEx(m_arrSubGreeks[iIndex], m_iUniKey.ToString(),"");
                    WriteLog("symbol:" + m_arrSubGreeks[iIndex]);
                }
                for (int iIndex = 0; iIndex < m_arrSubQuote.Count; ++iIndex)
                {
                    m_objQuoteService.UnSubSymbolEx(m_arrSubQuote[iIndex], m_iUniKey.ToString());
                    WriteLog("symbol:" + m_arrSubQuote[iIndex]);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }


        /// <summary>
        /// 訂閱
        /// </summary>
        private void SubGreeksVolatility(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    return;
                }
                if (!m_arrSubGreeksVolatility.Contains(strSymbol))
                {
                    m_objQuoteService.SubGreeksEx(strSymbol, m_iUniKey.ToString(),"Volatility");
                    WriteLog("symbol:" + strSymbol);
                    m_arrSubGreeksVolatility.Add(strSymbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取消所有希臘字母訂閱
        /// </summary>
        private void UnsubAllGreeksVolatility()
        {
            try
            {
                for (int iIndex = 0; iIndex < m_arrSubGreeksVolatility.Count; ++iIndex)
                {
                    m_objQuoteService.UnSubGreeksEx(m_arrSubGreeksVolatility[iIndex], m_iUniKey.ToString(),"Volatility");
                    WriteLog("symbol:" + m_arrSubGreeksVolatility[iIndex]);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Clears all series and point maps, then replays cached greeks and, when both volume
        /// series exist, cached quotes through the normal drawing paths, so the current draw sets
        /// and view-model settings decide what reappears. Ends with one zoom-extent event.
        /// </summary>
        public void RefreshGreeksQuote()
        {
            try
            {
                ClearData();
                foreach (var item in m_mapGreeksInfo.Values)
                {
                    DrawData(item);
                }

                // 初始化成交量所需 Strike Area
                if (m_objCallVolumeDataSeries != null && m_objPutVolumeDataSeries != null)
                {
                    foreach (var item in m_mapQuoteInfo.Values)
                    {
                        DrawVolumeData(item.Volume, item.Symbol);
                    }
                }

                m_objZoomExtentEventPlatform.Publish();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Detaches the event handlers first, so the handlers stop running before the subscriptions
        /// are cancelled, then clears the greeks cache, expiry map and draw sets.
        /// </summary>
        public void Dispose()
        {
            try
            {
                WriteLog();
                m_objQuoteAPI.OnGreeksData -= QuoteService_OnGreeksData;
                m_objQuoteAPI.OnQuoteData -= QuoteService_OnQuoteData;
                UnsubAll();
                UnsubAllGreeksVolatility();
                m_mapGreeksInfo?.Clear();               
                m_mapExpireDateSymbol?.Clear();
                m_arrDrawSymbol?.Clear();
                m_arrDrawVolumeSymbol?.Clear();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Prefixes every log line with the view model's VarietyNameCode, the unique key, the class
        /// name and the calling member's name supplied by CallerMemberName, e.g. a call from
        /// SubQuote logs "...[ChartManager]SubQuote() symbol:...".
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            OptionSkewModule.WriteLog($"[{m_objViewModel.VarietyNameCode}-{m_iUniKey}][ChartManager]{strCallerName}() {strMsg}", bIsException);
        }
        #endregion
    }
}
