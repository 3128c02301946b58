/*
 * Hosts a Chromium browser that shows a daily chart web page for one symbol and a trading-day
 * count inside an MDI child. The browser is created only when the view first loads.
 * SetSettingString may therefore run earlier: it stores the symbol and day count, but the URL it
 * sets is dropped. Loaded then calls ApplySymbol again with whatever _symbol holds. ApplySymbol is
 * shared by restore, Loaded and symbol-change messages; it updates the tab title, records the
 * symbol, builds the page URL through the base GetUrl and hands it to SetBrowserUrl.
 */
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WebView2WidgetWrapper.Interfaces;
using WebView2WidgetWrapper.Models;
using WebView2WidgetWrapper.Utils;

namespace WebView2WidgetWrapper.Views
{
    public partial class DailyChartsView : WebView2Widget
    {
        #region Private Fields
        /// <summary>
        /// Sent as the string "0" in the ActiveContainer message once the view has loaded.
        /// </summary>
        private const int SelectMode_Single = 0;
        /// <summary>
        /// Default trading-day count, used until a saved setting replaces it.
        /// </summary>
        private const int TradingDays = 1;

        private CefSharp.Wpf.ChromiumWebBrowser _chromiumWebBrowser;
        /// <summary>
        /// Default symbol shown when no saved setting provides one; only a non-blank symbol passed
        /// to ApplySymbol overwrites it.
        /// </summary>
        private string _symbol = "TC.S.SSE.510050";
        /// <summary>
        /// ApplySymbol puts this into the URL hash and GetSettingString saves it, so a restored
        /// value must be set before ApplySymbol runs.
        /// </summary>
        private int _tradingDays = TradingDays;
        #endregion

        #region Constructor
        public DailyChartsView()
        {
            InitializeComponent();

            Loaded += DailyChartsView_Loaded;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Builds the browser, loads the current symbol and then tells the hosting MDI window to
        /// use single selection mode.
        /// </summary>
        private void DailyChartsView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The handler detaches itself first, so reloading the element in the visual tree
                // does not create a second browser.
                Loaded -= DailyChartsView_Loaded;

                _chromiumWebBrowser = new CefSharp.Wpf.ChromiumWebBrowser();
                /* Add a browser to the page. */
                MainGrid.Children.Add(_chromiumWebBrowser);
                _chromiumWebBrowser.AllowDrop = true;
                /* Avoid system key conflict in CEF. */
                _chromiumWebBrowser.KeyboardHandler = new CEFKeyBoardHandler();
                /* Load webview. */
                ApplySymbol(_symbol);

                // Because the module renders slowly in initialization, the mailbox cannot receive the sent message, so use delay notification.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    // mdiWindow is inherited state; when it is null no message is sent. The target
                    // key embeds its hash code, e.g. "SelectMode_12345", and the log line records
                    // the same key.
                    if (mdiWindow != null)
                    {
                        // Notify MDIWindow that it is single mode. Receiver: MDIWindow
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ActiveContainer, SelectMode_Single.ToString(), $"SelectMode_{mdiWindow.GetHashCode().ToString()}");
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[DailyChartsView_Loaded] SendMessage SelectMode_" + mdiWindow.GetHashCode().ToString());
                    }
                }));
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region IMdiChildContentTitle Members
        /// <summary>
        /// Serialises the view as compact JSON with the keys SetSettingString reads back, e.g.
        /// {"Tag":"…","Guid":"…","Symbol":"TC.S.SSE.510050","TradingDays":1}. A null Tag makes
        /// ToString throw; the error is logged and an empty string is returned.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var json = new JObject()
                {
                    {"Tag", Tag.ToString() },
                    {"Guid", Id },
                    {"Symbol", _symbol },
                    {"TradingDays", _tradingDays }
                };

                string sSetting = json.ToString(Newtonsoft.Json.Formatting.None);
                WriteLog("Setting: " + sSetting);

                return sSetting;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return "";
        }

        /// <summary>
        /// Tab parameters are not used by this view.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Ignore
        }

        /// <summary>
        /// Restores state from the JSON written by GetSettingString; each key is optional, and a
        /// missing one leaves the current value in place.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                WriteLog("Setting: " + setting);
                JObject jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(setting) as JObject;

                string sSymbol = null;
                if (jobj["Tag"] != null)
                {
                    // Tag is set synchronously through the application dispatcher, so the
                    // assignment happens on the UI thread whichever thread calls this.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Tag = jobj["Tag"].ToString();
                    }));
                }
                if (jobj["Guid"] != null)
                {
                    // Replacing Id means URLs built afterwards carry the saved id rather than the
                    // one generated in the base constructor.
                    Id = jobj["Guid"].ToString();
                }
                if (jobj["Symbol"] != null)
                {
                    sSymbol = jobj["Symbol"].ToString();
                }
                // Read before ApplySymbol so the rebuilt URL uses the restored day count; a
                // non-integer value throws, the catch logs it and the symbol is not applied.
                if (jobj["TradingDays"] != null)
                {
                    _tradingDays = jobj["TradingDays"].Value<int>();
                }
                WriteLog($"Guid: {Id}, Symbol: {sSymbol}, TradingDays: {_tradingDays}");
                // A missing Symbol leaves sSymbol null; ApplySymbol then logs and keeps the
                // current _symbol.
                ApplySymbol(sSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Blank symbols are rejected before any state changes.
        /// </summary>
        private void ApplySymbol(string symbol)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(symbol))
                {
                    WriteLog("symbol is null", true);
                    return;
                }

                // The symbol lookup happens now, but the title change is queued on the dispatcher,
                // so it lands after the URL has been set.
                UpdateTabTitleBySymbol(symbol);

                _symbol = symbol;
                // The hash carries the symbol converted by GetSS2Symbol and the current
                // _tradingDays; GetUrl puts the shared query string in front of it.
                var url = GetUrl(new DailyChartsURLHash
                {
                    To = "WEB",
                    Symbol = Utils.Symbol.GetSS2Symbol(symbol),
                    TradingDays = _tradingDays
                });
                SetBrowserUrl(url);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region WebView2WidgetWrapper
        /// <summary>
        /// Only messages addressed to this widget's channel are handled, and of those only the
        /// SymbolInfoBaseChanged kind.
        /// </summary>
        protected override void OnEventPlatformMessage(Object obj)
        {
            try
            {
                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs == null || eventPlatformArgs.Guid != channel)
                {
                    return;
                }

                switch (eventPlatformArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.SymbolInfoBaseChanged:
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (eventPlatformArgs.Args is List<SymbolInfoBase> arrSymbolInfoBase && arrSymbolInfoBase != null)
                            {
                                // From a list the last entry wins and is also kept in the
                                // inherited symbolInfo field; an empty list yields null, and the
                                // resulting exception reaches the outer catch and is logged.
                                symbolInfo = arrSymbolInfoBase.LastOrDefault();
                                ApplySymbol(symbolInfo.Symbol);
                            }
                            else if (eventPlatformArgs.Args is SymbolInfoBase symbol)
                            {
                                ApplySymbol(symbol.Symbol);
                            }
                        }));
                        break;
                    default: break;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Releases the browser, then forces a full blocking collection of every generation. If the
        /// view never loaded, the browser field is null and the exception is logged.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                _chromiumWebBrowser.Dispose();
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Runs synchronously on the application dispatcher. A URL set before Loaded creates the
        /// browser is dropped, which is why Loaded applies the symbol again.
        /// </summary>
        override internal void SetBrowserUrl(string url)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_chromiumWebBrowser != null)
                {
                    _chromiumWebBrowser.Address = url;
                }
            }));
        }

        internal override string InitializeVersion()
        {
           // Called from the base constructor, so it runs before this class's constructor body;
           // the result becomes the base Version.
           var version = I4Framework.Func.GetAppGlobalPermanentData("DailyChartsVersion");
           WriteLog("DailyChartsVersion=" + version);
           return version;
        }

        override internal string InitializeDomain()
        {
            // Becomes the base Domain, the part of every URL before the query string.
            var domain = I4Framework.Func.GetAppGlobalPermanentData("DailyChartsDomain");
            WriteLog("DailyChartsDomain=" + domain);
            return domain;
        }
        #endregion
    }
}
