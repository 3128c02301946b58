/*
 * Hosts a watch list whose content is a web page in an embedded Chromium browser, and exchanges
 * requests with that page through the browser address. Each request from the app is a URL made of
 * fixed per-instance query parameters plus a JSON object after '#' carrying "to":"WatchList". The
 * page replies by changing the address to a fragment carrying "to":"AP", which
 * cefBrowser_AddressChanged parses. SymbolReplace turns app symbols into page symbols and
 * getTcoreSymbol turns them back. Event-platform symbol messages become search requests,
 * WatchList_Change framework messages are coalesced through a queue and a worker, and page clicks
 * are published back as symbol changes.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp.Wpf;
using System.IO;
using Newtonsoft.Json.Linq;
using CefSharp;
using System.Windows.Forms;
using I4Framework;
using TCoreAPI;
using System.Collections.Generic;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Enum.Menu;
using System.Linq;
using Newtonsoft.Json;
using Puzzle.Predefine.Interfaces.Menu;

namespace WatchList.Views
{
    /// <summary>
    /// WatchListCefView.xaml 的互動邏輯
    /// </summary>
    public partial class WatchListCefView : SimpleSymbolWidget
    {
        public IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Stored from the constructor argument; not read elsewhere in this class.
        /// </summary>
        public Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting;
        /// <summary>
        /// Symbol-change channel; OnChangeSymbol is subscribed to it only while symbol sync is on.
        /// </summary>
        private IEventPlatform changeSymbolPlatform;

        /// <summary>
        /// Pending change queries from OnFrameworkMessageEx; SetCefSourceWorker drains it and keeps
        /// only the newest.
        /// </summary>
        private ConcurrentQueue<string> SetCefSourceQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Created on the first WatchList_Change message and resumed on later ones; Dispose stops
        /// it.
        /// </summary>
        private SetCefSource_Worker SetCefSource_Worker = null;

        private string m_strGuid;
        /// <summary>
        /// Unix seconds with "000" appended, so it has the shape of a millisecond timestamp; fixed
        /// for the life of the view.
        /// </summary>
        private string m_strDT;
        /// <summary>
        /// Remainder of m_strDT modulo 9876, sent as the ck parameter.
        /// </summary>
        private string m_strCK;
        private string m_strHashCode;
        private string m_strTcSystemName;
        private string m_strTheme;

        private SymbolInfoBase m_symbolInfo = null;
        /// <summary>
        /// Used when the WatchListDomain global setting is empty; every URL begins with this value.
        /// </summary>
        private string m_strDomain = "https://ss2-dev.quotes.example/m2.watchlist/";
        /// <summary>
        /// Stays "zh" unless AppCulture is exactly zh-CHS or zh-CHT.
        /// </summary>
        private string m_strLocale = "zh";
        /// <summary>
        /// Set on first load; symbol-sync messages are ignored until then.
        /// </summary>
        private bool m_bIsLoaded = false;
        private bool m_bIsSyncSymbol = false;
        private ChromiumWebBrowser cefBrowser;



        /// <summary>
        /// WPF can raise Loaded more than once, for example after re-parenting; this flag keeps the
        /// initial navigation to the first time.
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        private string m_strQuotePreferenceFile = Prop.AppGlobalRootPath + "QuotePreference.ini";
        private string m_strQuotePreferenceFileDefault = Prop.AppGlobalRootPath + "QuotePreference_default.ini";
        /// <summary>
        /// Section name to preference value, filled from the default file first and then overridden
        /// by the user file.
        /// </summary>
        private Dictionary<string, string> m_dicExchangeQuotePreference = new Dictionary<string, string>();
        /// <summary>
        /// Builds the browser in code, places it in row 1 of ChartGrid, and fixes the per-instance
        /// URL parameters before Loaded triggers the first navigation.
        /// </summary>
        public WatchListCefView(IEventPlatformFactory eventPlatformFactory, Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting)
        {
            try
            {
                InitializeComponent();
                cefBrowser = new ChromiumWebBrowser();
                Grid.SetRow(cefBrowser, 1);
                ChartGrid.Children.Add(cefBrowser);
                cefBrowser.Visibility = System.Windows.Visibility.Visible;
                // Adds F5 and F12 handling inside the page; see CEFKeyBoardHandler.
                cefBrowser.KeyboardHandler = new CEFKeyBoardHandler();
                // Every address change, including ones the page makes itself, is the page's reply
                // channel.
                cefBrowser.AddressChanged += cefBrowser_AddressChanged;
                cefBrowser.AllowDrop = true;

                changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelSymbolChange);
                this.eventPlatformFactory = eventPlatformFactory;
                this.gobalSetting = gobalSetting;

                // Example: 20000 seconds gives m_strDT "20000000", and 20000000 mod 9876 = 1100,
                // so m_strCK is "1100".
                long timestamp = DateTimeOffset.Now.ToUnixTimeSeconds();
                m_strDT = timestamp.ToString() + "000";
                if (decimal.TryParse(m_strDT, out decimal decDT))
                    m_strCK = ((decDT % 9876).ToString());

                m_strHashCode = this.GetHashCode().ToString();
                // A new Guid per instance, so each view sends a distinct id even when hash codes
                // repeat.
                m_strGuid = System.Guid.NewGuid().ToString() + "_" + m_strHashCode;

                string strDomain = I4Framework.Func.GetAppGlobalPermanentData("WatchListDomain", "", false);
                string strLocale = I4Framework.Func.GetAppGlobalPermanentData("AppCulture", "", false);
                string strTcSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);

                if (!string.IsNullOrEmpty(strDomain))
                {
                    m_strDomain = strDomain;
                }

                if (!string.IsNullOrEmpty(strTcSystemName))
                {
                    m_strTcSystemName = strTcSystemName;
                }

                if (!string.IsNullOrEmpty(strLocale))
                {

                    if (strLocale.Equals("zh-CHS"))
                        m_strLocale = "zhHans";
                    else if(strLocale.Equals("zh-CHT"))
                        m_strLocale = "zhHant";
                }

                // The theme is "dark" only when the property's text equals "Dark"; any other value
                // gives "light".
                var visualstatus = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "Dark");

                if (visualstatus.ToString().Equals("Dark"))
                {
                    m_strTheme = "dark";
                }
                else
                {
                    m_strTheme = "light";
                }

                WriteLog("HashCode : " + m_strHashCode + " ; Guid : " + m_strGuid + " ; DT : " + m_strDT + " ; CK : " + m_strCK + " ; Domain : " + m_strDomain + " ; Locale : " + m_strLocale + " ; TcSystemName : " + m_strTcSystemName + " ; Theme : " + m_strTheme);
                // Makes this view a receiver of WatchList_Change framework messages, which arrive
                // in OnFrameworkMessageEx; Dispose unregisters it.
                I4Framework.Func.RegisterMessage(this, "WatchList_Change");

                // Hooked last, so an exception in any earlier step leaves Loaded unhooked and the
                // initial navigation never happens.
                Loaded += WatchListCefView_Loaded;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// On first load, merges the quote-preference files and navigates to the page with a
        /// setQuotePreference request.
        /// </summary>
        private void WatchListCefView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_bIsFirstLoaded)
                {
                    m_bIsFirstLoaded = false;
                    m_bIsLoaded = true;
                    // The default file is read first, so that sections also present in the user
                    // file take the user value.
                    if (File.Exists(m_strQuotePreferenceFileDefault))
                    {
                        string[] sectionList = Util.ReadSections(m_strQuotePreferenceFileDefault);
                        foreach (var section in sectionList)
                        {
                            string[] keyValuePair = Util.ReadKeyValuePairs(section, m_strQuotePreferenceFileDefault);
                            if (keyValuePair.Length >= 2)
                            {
                                // Uses only the second key-value entry of each section and the
                                // text between its first and second '='; an entry without '='
                                // throws, which skips the remaining sections and the navigation.
                                m_dicExchangeQuotePreference[section] = keyValuePair[1].Split('=')[1];
                            }
                        }
                    }

                    if (File.Exists(m_strQuotePreferenceFile))
                    {
                        string[] sectionList = Util.ReadSections(m_strQuotePreferenceFile);
                        foreach (var section in sectionList)
                        {
                            string[] keyValuePair = Util.ReadKeyValuePairs(section, m_strQuotePreferenceFile);
                            if (keyValuePair.Length >= 2)
                            {
                                m_dicExchangeQuotePreference[section] = keyValuePair[1].Split('=')[1];
                            }
                        }
                    }

                    // Example: a section "TC.S.2371.TWSE" with value "1", with no Symbol.SS2
                    // lookup result, becomes "I.S.2371.TWSE=1"; entries are joined with ';'.
                    List<string> list = new List<string>();
                    foreach (var key in m_dicExchangeQuotePreference.Keys)
                    {
                        list.Add(SymbolReplace(key) + "=" + m_dicExchangeQuotePreference[key]);
                    }

                    string strQuery = null;
                    // The rk timestamp differs from one second to the next, so repeating a request
                    // still produces a new address.
                    strQuery = "{\"to\":\"WatchList\",\"act\":\"setQuotePreference\",\"quotePreference\":\"" + string.Join(";", list.ToArray()) + "\",\"rk\":\"" + DateTime.Now.ToString() + "\"}";

                    string strSource = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme + "&tcSystemName=" + m_strTcSystemName + "#" + strQuery;
                    SetCefSource(strSource);
                }


            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Sets the browser address, which triggers navigation, and mirrors the URL into textBox;
        /// must run on the UI thread because it touches controls.
        /// </summary>
        public void SetCefSource(string source)
        {
            try
            {
                WriteLog(source ?? "");
                cefBrowser.Address = source;
                textBox.Text = source;

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Stops the worker, releases the browser, and removes the framework message registration
        /// made in the constructor.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                var worker = this.SetCefSource_Worker;
                if (worker != null)
                {
                    // Stop joins the thread, whose last pass invokes on the UI thread, so it runs off the UI thread.
                    ThreadPool.QueueUserWorkItem(_ => worker.Stop());
                }
                cefBrowser.Dispose();
                I4Framework.Func.UnRegisterMessage(this, "WatchList_Change");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        public override void SetSettingString(string setting)
        {

        }
        public override string GetSettingString()
        {
            return null;
        }
        #region 設定視窗列表中的設定內容與方式
        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {

        }
        #endregion
        /// <summary>
        /// Handles only event-platform messages addressed to this widget's channel: symbol lists or
        /// single symbols become search requests, and sync messages switch OnChangeSymbol on or
        /// off.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                var innerArgs = obj as EventPlatformArgs;
                if (innerArgs == null)
                {
                    return;
                }

                if (innerArgs.Guid != channel)
                {
                    return;
                }

                switch (innerArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.EventPlatformSendMultiSymbol:
                        {
                            // Invoke runs synchronously on the UI thread because the search
                            // methods set the browser address.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                // A symbol list is checked before a single symbol; a list sends
                                // one request with all symbols.
                                if (innerArgs.Args is List<SymbolInfoBase> symbolInfoBaseList)
                                {
                                    List<string> symbolList = new List<string>();
                                    foreach (var symbolInfoBase in symbolInfoBaseList)
                                    {
                                        symbolList.Add(symbolInfoBase.Symbol);
                                    }
                                    SearchMutiSymbol(symbolList);
                                    return;
                                }

                                var symbolInfo = innerArgs.Args as SymbolInfoBase;
                                if (symbolInfo != null)
                                {
                                    SearchSingleSymbol(symbolInfo.Symbol);
                                }
                            });
                            break;
                        }
                    case EventPlatformChannelEnum.EventPlatformSyncSymbol:
                        {
                            // Ignored before first load; unsubscribing before any resubscribe
                            // keeps OnChangeSymbol subscribed only while IsSync is true.
                            if (innerArgs is SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs && m_bIsLoaded)
                            {
                                m_bIsSyncSymbol = setSyncSymbolEventPlatformArgs.IsSync;
                                if (changeSymbolPlatform != null)
                                {
                                    changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                    if (m_bIsSyncSymbol)
                                    {
                                        changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                    }
                                }
                            }
                            break;

                        }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Receives symbol changes from other widgets while sync is on and forwards the symbol as a
        /// search.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                var innerArgs = obj as EventPlatformArgs;
                if (innerArgs != null)
                {
                    var symbolInfoBase = innerArgs.Args;
                    if (symbolInfoBase is SymbolInfoBase symbol)
                    {
                        // BeginInvoke queues the search on this view's dispatcher without blocking
                        // the publisher; its own try block is needed because exceptions there do
                        // not reach the outer catch.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                        {
                            try
                            {
                                SearchSingleSymbol(symbol.Symbol);
                            }
                            catch (Exception ex)
                            {
                                WriteLog(string.Format("{0}", ex), true);
                            }

                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Sends one converted symbol to the page as a search request; blank symbols are only
        /// logged.
        /// </summary>
        private void SearchSingleSymbol(string symbol)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(symbol))
                {
                    string strQuery = null;
                    strQuery = "{\"to\":\"WatchList\",\"s\":\"" + SymbolReplace(symbol) + "\",\"act\":\"search\",\"rk\":\"" + DateTime.Now.ToString() + "\"}";
                    string strSource = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme + "&tcSystemName=" + m_strTcSystemName + "#" + strQuery;
                    SetCefSource(strSource);
                }
                else
                {
                    WriteLog("[SearchSymbol] symbol is null", true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Converts each non-blank symbol and sends them comma-separated in one search request; a
        /// list with no usable symbol is only logged.
        /// </summary>
        private void SearchMutiSymbol(List<string> listSymbol)
        {
            try
            {
                List<string> strList = new List<string>();
                foreach (var symbol in listSymbol)
                {
                    if (!string.IsNullOrWhiteSpace(symbol))
                    {
                        strList.Add(SymbolReplace(symbol));
                    }
                }
                // A null from SymbolReplace joins as empty text, so a list whose every conversion
                // failed gives blank text and falls to the log branch.
                var result = string.Join(",", strList.ToArray());

                if (!string.IsNullOrWhiteSpace(result))
                {
                    string strQuery = null;
                    strQuery = "{\"to\":\"WatchList\",\"s\":\"" + result + "\",\"act\":\"search\",\"rk\":\"" + DateTime.Now.ToString() + "\"}";
                    string strSource = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme + "&tcSystemName=" + m_strTcSystemName + "#" + strQuery;
                    SetCefSource(strSource);
                }
                else
                {
                    WriteLog("[SearchSymbol] symbol is null", true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Converts an app symbol to the page's form. Without a Symbol.SS2 lookup value, the
        /// leading prefix changes; with one, the first four dotted parts come from the lookup value
        /// and the rest from the symbol. Returns null if conversion throws.
        /// </summary>
        private string SymbolReplace(string symbol)
        {
            try
            {
                Logger.Debug(this, "[SymbolReplace] symbol=" + symbol);
                string strSS2Symbol = null;
                strSS2Symbol = Util.GetSingleInstrumentInfo("Symbol.SS2", symbol);
                Logger.Debug(this, "[SymbolReplace] strSS2Symbol=" + strSS2Symbol);

                if (string.IsNullOrEmpty(strSS2Symbol) || string.IsNullOrWhiteSpace(strSS2Symbol))
                {
                    // String.Replace changes every occurrence, not just the prefix. Example:
                    // "TC.F.TWF.FITX.IDX.202102" becomes "I.F.TWF.FITX.IDX.202102".
                    if (symbol.StartsWith("TC.F.")) // TC.F.TWF.FITX.IDX.202102
                    {
                        strSS2Symbol = symbol.Replace("TC.F.", "I.F.");
                    }
                    else if (symbol.StartsWith("TC.O.")) //TC.O.TWF.TXO.IDX.202102.C.18000.MONTH
                    {
                        strSS2Symbol = symbol.Replace("TC.O.", "I.O.");
                    }
                    else if (symbol.StartsWith("TC.S.")) //TC.S.2371.TWSE
                    {
                        strSS2Symbol = symbol.Replace("TC.S.", "I.S.");
                    }
                    else if (symbol.StartsWith("TC.F2.")) //TC.F2.WCE.CN.MXN.202101^202102.1 
                    {
                        // Both the prefix and each '^' change: "TC.F2.WCE.CN.MXN.202101^202102.1"
                        // becomes "I.F.WCE.CN.MXN.202101.202102.1".
                        strSS2Symbol = symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                    }

                }
                else
                {
                    // Both the symbol and the lookup value need at least four dotted parts; fewer
                    // throws, which is logged and returns null.
                    var strList = symbol.Split('.').ToList();
                    for (int i = 0; i < 4; i++)
                    {
                        strList[i] = strSS2Symbol.Split('.')[i];
                    }
                    strSS2Symbol = string.Join(".", strList.ToArray());
                }

                // A prefix not listed above leaves the value null, so the symbol is passed through
                // unchanged.
                if (string.IsNullOrEmpty(strSS2Symbol))
                {
                    strSS2Symbol = symbol;
                }

                WriteLog("[SS2Symbol]" + strSS2Symbol);

                return strSS2Symbol;

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            return null;
        }

        /// <summary>
        /// Converts a page symbol back to an app symbol, reversing SymbolReplace's prefixes;
        /// unknown prefixes pass through unchanged.
        /// </summary>
        private string getTcoreSymbol(string symbol)
        {
            try
            {
                string strSymbol = null;
                // Only a five-part I.F. symbol takes this branch, for example "I.F.A.B.C" becomes
                // "TC.F.A.B.C"; other I.F. symbols fall to the F2 branch below.
                if (symbol.StartsWith("I.F.") && symbol.Split('.').Length == 5)//  I.F.WCE.XJ.HSI.202107
                {
                    strSymbol = symbol.Replace("I.F.", "TC.F.");
                }
                else if (symbol.StartsWith("I.O.")) // I.O.WCE.XJ.HSI.202102.C.20000.MONTH
                {
                    strSymbol = symbol.Replace("I.O.", "TC.O.");
                }
                else if (symbol.StartsWith("I.F.")) // I.F.WCE.CN.USD.202102^202103.MONTH
                {
                    // Example: "I.F.WCE.CN.MXN.202101.202102.1" becomes
                    // "TC.F2.WCE.CN.MXN.202101^202102.1", joining parts 5 and 6 with '^' to undo
                    // SymbolReplace.
                    strSymbol = symbol.Replace("I.F.", "TC.F2.");
                    var strList = strSymbol.Split('.');
                    // Requires at least eight dotted parts; fewer throws, and the input is
                    // returned.
                    strSymbol = strList[0] + "." + strList[1] + "." + strList[2] + "." + strList[3] + "." + strList[4] + "." + strList[5] + "^" + strList[6] + "." + strList[7];
                }
                else if (symbol.StartsWith("I.S.")) // I.S.2371
                {
                    strSymbol = symbol.Replace("I.S.", "TC.S.");
                }
                else
                {
                    strSymbol = symbol;
                }
                return strSymbol;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            return symbol;
        }

        /// <summary>
        /// Coalesces WatchList_Change messages: each enqueues a change query, and one worker,
        /// created on first use and resumed afterwards, sends only the newest.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString().Equals("WatchList_Change"))
                {
                    string strQuery = null;
                    strQuery = "{\"to\":\"WatchList\",\"act\":\"change\",\"rk\":\"" + DateTime.Now.ToString() + "\"}";
                    SetCefSourceQueue.Enqueue(strQuery);
                    if (this.SetCefSource_Worker == null)
                    {
                        this.SetCefSource_Worker = new SetCefSource_Worker(this);
                        this.SetCefSource_Worker.Start();
                    }
                    else
                    {
                        this.SetCefSource_Worker.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Reads the page's replies. Requests built in this class carry "to":"WatchList" and are
        /// skipped, so only page-made addresses with "to":"AP" and an act field are acted on.
        /// </summary>
        private void cefBrowser_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                textBox.Text = cefBrowser.Address;
                if (string.IsNullOrWhiteSpace(cefBrowser.Address) || cefBrowser.Address.IndexOf('#') < 0)
                {
                    return;
                }
                WriteLog("[SourceChanged]" + cefBrowser.Address);
                // The fragment is unescaped before parsing, since the browser may percent-encode
                // the JSON text.
                var queryString = System.Uri.UnescapeDataString(cefBrowser.Address);
                var json = JsonConvert.DeserializeObject(queryString.Substring((queryString.IndexOf('#') + 1))) as JObject;
                if (json == null || json.Property("to") == null)
                { return; }
                if (json != null && json.Property("to") != null && ((string)json["to"]).Equals("AP") && json.Property("act") != null)
                {
                    string actStr = (string)json["act"];
                    if (actStr.Equals("search"))
                    {
                        OpenSymbolPicker();
                    }
                    else if (actStr.Equals("onReady"))
                    {
                        WriteLog("[List][onReady]");
                    }
                    else if (actStr.Equals("change"))
                    {
                        // A page change is broadcast as a framework message, so other registered
                        // watch lists receive it in OnFrameworkMessageEx.
                        I4Framework.Func.SendMessage(this, Define.MessageType.LocalMessageEx, null, "WatchList_Change");
                    }
                    else if (actStr.Equals("click"))
                    {
                        // The page symbol is converted back before lookup, so the symbol-change
                        // subscribers get the app's symbol form.
                        string tcoreSymbol = getTcoreSymbol((string)json["s"]);

                        var symbolInfoBase = WatchListModule.m_objSymbolInfoService.GetSymbolInfo(tcoreSymbol);
                        var newArgs = new EventPlatformArgs(this, Guid.Empty);
                        newArgs.Args = symbolInfoBase;
                        (eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelSymbolChange)).Publish(newArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Asks the host to open a topmost symbol picker: the older picker item when the SYMSELECT
        /// classification query returns empty text, otherwise the newer picker item with its JSON
        /// options.
        /// </summary>
        private void OpenSymbolPicker()
        {
            try
            {
                var EventPlatformArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, channel);

                EventPlatformArgs.SetChannel(EventPlatformChannelEnum.EventPlatformFormulaFXSymbolManagerNotify);
                if (string.IsNullOrEmpty(WatchListModule.m_objQuoteService.GetSymbolClassifications("SYMSELECT", "", "", "", "")))
                {
                    ((OpenWidgetEventPlatformArgs)EventPlatformArgs).Args = MenuGroupItems.MenuGroupItemSymbolPicker;
                }
                else
                {
                    ((OpenWidgetEventPlatformArgs)EventPlatformArgs).Args = MenuGroupItems.MenuItemWidgetSymbolPickerNew;
                    JObject jo = new JObject();
                    jo["DisableExchange"] = "OGS";
                    jo["SymbolPickerEnableSynU"] = "1";
                    jo["AddType"] = "-1";

                    ((OpenWidgetEventPlatformArgs)EventPlatformArgs).Param = jo.ToString(Newtonsoft.Json.Formatting.None);
                }

                ((OpenWidgetEventPlatformArgs)EventPlatformArgs).IsTopmost = true;
                ((OpenWidgetEventPlatformArgs)EventPlatformArgs).From = mdiWindow;
                if (m_symbolInfo != null)
                {
                    ((OpenWidgetEventPlatformArgs)EventPlatformArgs).Symbol = m_symbolInfo.Symbol;
                }

                EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformFormulaFXSymbolManagerNotify).Publish(EventPlatformArgs);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Waits 500 ms so that bursts of change messages pile up, then keeps only the last queued
        /// query. An empty queue leaves strQuery null, so the URL ends with '#'.
        /// </summary>
        public void SetCefSourceWorker(object state)
        {
            try
            {
                Thread.Sleep(500);
                string strQuery = null;
                while (SetCefSourceQueue.TryDequeue(out string result))
                {
                    strQuery = result;
                }

                string strSource = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme + "&tcSystemName=" + m_strTcSystemName + "#" + strQuery;
                WriteLog("[Source]" + strSource);
                // The address is set on the UI thread through Invoke, which blocks this worker
                // thread until the dispatcher runs it.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    cefBrowser.Address = strSource;
                });
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, giving for example
        /// "[WatchListCefView][SearchSingleSymbol]..." before the module adds its own tag.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCaller = "")
        {
            string strLogMsg = "[WatchListCefView][" + strCaller + "]" + strMsg;
            WatchListModule.WriteLog(strLogMsg, bIsException);
        }
    }

    /// <summary>
    /// Adds reload and developer-tools keys to the embedded browser.
    /// </summary>
    public class CEFKeyBoardHandler : IKeyboardHandler
    {

        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            // Acts only on key release and only for codes that name a Keys member.
            if (type == KeyType.KeyUp && System.Enum.IsDefined(typeof(Keys), windowsKeyCode))
            {
                var key = (Keys)windowsKeyCode;
                switch (key)
                {
                    case Keys.F5:
                        // Equality rather than a flag test means only Ctrl alone with F5 reloads
                        // ignoring the cache; Ctrl+Shift+F5 takes the plain reload.
                        if (modifiers == CefEventFlags.ControlDown)
                        {
                            browser.Reload(true);
                        }
                        else
                        {
                            browser.Reload();
                        }
                        break;
                    case Keys.F12:
                        browser.ShowDevTools();
                        break;
                }
            }
            // Returning false lets the browser go on handling the key as usual.
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            return false;
        }
    }
}
