/*
 * Abstract base for adapters that feed a QuikVolViewModel's charts. It takes the quote, greeks and
 * symbol-info services from QuikVolModule and reference-counts real-time subscriptions per symbol.
 * It creates and removes charts and lines through VM.ChartController on the UI dispatcher. Derived
 * classes supply initialization, history subscription, display names and expiry checks. Shared
 * helpers read a symbol's month from a cache or from its dotted text, and prefix every log message
 * with the view-model key, the adapter name and the calling method.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using M2UIControl.Enums;
using M2UIControl.Models;

using Puzzle.Predefine.Domains;
using QuikVol.Models;
using QuikVol.ViewModels;

using Puzzle.Predefine.Interfaces;

using Puzzle.Predefine.Interfaces.Services.Quote;
using CommonServiceLocator;
using Puzzle.Predefine.Interfaces.Services;
using System.Windows;
using QuikVol.Enums;
using System.Xml.Linq;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace QuikVol.Adapters
{
    public abstract class AdapterBase : IDisposable
    {
        public bool IsShowAddingButton;
        public bool IsShowIntervalTypeDayButton;
        protected string AdapterName { get; }
        protected IQuoteService QuoteService { get; }
        protected IGreeksService GreekServices { get; }
        protected Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService SymbolInfoService { get; }
        /// <summary>
        /// Reference count per symbol: each SubRealTimeData adds one and each UnsubRealTimeData
        /// removes one. A key exists only while its count is at least one.
        /// </summary>
        private Dictionary<string, int> SymbolSubscribedCount { get; } = new();
        /// <summary>
        /// Returns a new list of the currently counted symbols, so callers may iterate it while
        /// subscriptions change.
        /// </summary>
        public List<string> SubscribedSymbols => SymbolSubscribedCount.Keys.ToList();
        public List<string> DefaultSymbols { get; set; }
        protected QuikVolViewModel VM { get; }
        /// <summary>
        /// Month strings that GetSymbolMonth returns before it tries parsing the symbol text;
        /// protected, so derived adapters can read and fill it.
        /// </summary>
        protected readonly Dictionary<string, string> _monthBySymbol = new();
        /// <summary>
        /// Services are read from QuikVolModule once here, so they must already be set there when
        /// an adapter is constructed; DefaultSymbols starts empty.
        /// </summary>
        public AdapterBase(QuikVolViewModel vm, string adapterName)
        {
            QuoteService = QuikVolModule.QuoteService;
            GreekServices = QuikVolModule.GreekServices;
            SymbolInfoService = QuikVolModule.SymbolInfoService;
            AdapterName = adapterName;
            VM = vm;
            DefaultSymbols = [];
        }

        public abstract void Initial(ClassTypeInfo typeInfo);

        #region 資料訂閱
        /// <summary>
        /// <para>訂閱 Data Service 公開報價</para>
        /// 如果需要定閱其他事件或設定其他屬性，請 override 這個方法
        /// </summary>
        /// <param name="symbol"></param>
        public virtual void SubRealTimeData(string symbol)
        {
            // The first subscription inserts 1, and repeated calls for the same symbol only raise
            // the count; the base version does nothing beyond counting and logging.
            if (SymbolSubscribedCount.ContainsKey(symbol))
                SymbolSubscribedCount[symbol]++;
            else
                SymbolSubscribedCount.Add(symbol, 1);

            WriteLog($"Subscribed to {symbol}, count: {SymbolSubscribedCount[symbol]}");
        }

        /// <summary>
        /// 取消訂閱 Data Service 公開報價
        /// </summary>
        /// <param name="symbol"></param>
        public virtual void UnsubRealTimeData(string symbol)
        {
            // Unknown symbols are ignored without logging, so extra unsubscribe calls cannot drive
            // a count below zero.
            if (SymbolSubscribedCount.ContainsKey(symbol))
            {
                SymbolSubscribedCount[symbol]--;
                WriteLog($"Unsubscribed from {symbol}, count: {SymbolSubscribedCount[symbol]}");

                // Removing the key at zero keeps SubscribedSymbols limited to symbols still held.
                if (SymbolSubscribedCount[symbol] == 0) SymbolSubscribedCount.Remove(symbol);
            }
        }

        /// <summary>
        /// Releases every subscription one at a time through the virtual UnsubRealTimeData, so an
        /// override sees one call per earlier subscribe; for example, a symbol counted 3 produces
        /// three calls.
        /// </summary>
        public void UnsubAllRealTimeData()
        {
            // ToList takes a snapshot because UnsubRealTimeData removes keys that reach zero, and
            // removing from the dictionary while enumerating it would throw.
            foreach (var pair in SymbolSubscribedCount.ToList())
                for (int n = 0; n < pair.Value; n++)
                    UnsubRealTimeData(pair.Key);
        }

        /// <summary>
        /// 訂閱歷史K線
        /// </summary>
        /// <param name="symbol"></param>
        public abstract void SubHistoryData(
            string symbol,
            SubHistoryInfo historyInfo,
            IntervalType intervalType);

        /// <summary>
        /// 取消訂閱歷史K線
        /// </summary>
        /// <param name="symbol"></param>
        public abstract void UnsubHistoryData(
            string symbol,
            SubHistoryInfo historyInfo,
            IntervalType intervalType);
        #endregion
        #region Chart

        /// <summary>
        /// Number of decimal places, not a price step; CreateChart sets it, and it drives
        /// ValueFormat and the chart's precision.
        /// </summary>
        public int TickSize { get; set; }
        public string ValueFormat { get; set; }
        /// <summary>
        /// An explicit tickSize wins. Otherwise the adapter named "AdapterForIV" uses 2, and any
        /// other adapter takes the largest decimal count among its DefaultSymbols' instrument tick
        /// sizes. Example: tick sizes "0.5" and "0.05" give 2, so ValueFormat becomes "0.00".
        /// </summary>
        public virtual void CreateChart(string chartName, int? tickSize = null)
        {
            if (tickSize is not null)
                TickSize = tickSize.Value;
            else
            {
                if (AdapterName is "AdapterForIV")
                {
                    TickSize = 2;
                }
                else
                {
                    // The loop only raises TickSize through Math.Max, starting from its current
                    // value. A tick size string without "." or an empty DefaultSymbols therefore
                    // leaves the previous value in place.
                    foreach (var symbol in DefaultSymbols)
                    {
                        var instrument = TCoreAPI.Util.GetInstrumentInfo(symbol);
                        if (instrument.TickSize.Contains("."))
                            TickSize = Math.Max(instrument.TickSize.Split('.')[1].Length, TickSize);
                    }
                }
            }

            // Builds a numeric format with TickSize zeros after the point; for example, 3 gives
            // "0.000".
            ValueFormat = "0." + new string('0', TickSize);

            // Dispatcher.Invoke runs the chart change synchronously on the UI thread, so this may
            // be called from another thread and returns only after AddChart has finished.
            Application.Current.Dispatcher.Invoke(() =>
            {
                VM.ChartController.AddChart(chartName, TickSize);
            });
        }

        /// <summary>
        /// Removal goes through the same synchronous UI-thread call as creation, as do the line
        /// methods below.
        /// </summary>
        public void DeleteChart(string chartName)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                VM.ChartController.DeleteChart(chartName);
            });
        }

        public virtual void CreateLine(string chartName, string lineName, System.Windows.Media.Color lineColor)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                VM.ChartController.AddLine(chartName, lineName, lineColor, false);
            });
        }

        public virtual void DeleteLine(string chartName, string lineName)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                VM.ChartController.DeleteLine(chartName, lineName);
            });
        }
        #endregion

        /// <summary>
        /// 取得該商品代碼的標題格式字串
        /// </summary>
        /// <param name="symbol"></param>
        public abstract string GetSymbolDisplayName(string symbol, bool isHot, string suffix = "");

        /// <summary>
        /// Returns a cached month when one is present. Otherwise it splits the symbol on '.', needs
        /// at least five parts, uses the fifth part as the month and appends "MS" when the fourth
        /// part contains "_MS". Example: "A.B.C.D_MS.E" gives "EMS", "A.B.C.D.E" gives "E" and
        /// "A.B.C" gives "".
        /// </summary>
        public string GetSymbolMonth(string symbol)
        {
            if (_monthBySymbol.TryGetValue(symbol, out string value))
                return value;

            string[] strings = symbol.Split('.');
            if (strings.Length > 4)
                if (strings[3].Contains("_MS"))
                    return strings[4] + "MS";
                else
                    return strings[4];

            return "";
        }

        /// <summary>
        /// 檢查符號的月份是否已經過期
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="monthList"></param>
        /// <returns></returns>
        public abstract bool CheckSymbolExpired(string symbol, List<string> monthList, out string msg);

        /// <summary>
        /// Exact, case-sensitive match against DefaultSymbols.
        /// </summary>
        public bool IsDefaultSymbol(string symbol)
        {
            return DefaultSymbols.Contains(symbol);
        }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, so messages read
        /// "[key][adapter]Method() text"; a null VM leaves the key brackets empty.
        /// </summary>
        protected virtual void WriteLog(
            string logMessage = "",
            bool isException = false,
            [CallerMemberName] string caller = "")
        {
            QuikVolModule.WriteLog($"[{VM?.LogUniKey}][{AdapterName}]{caller}() {logMessage}", isException);
        }

        /// <summary>
        /// Empty hooks that derived adapters may override.
        /// </summary>
        public virtual void Refresh() { }
        public virtual void Dispose() { }
    }

}
