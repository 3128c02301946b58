/*
 * Hosts a web watch list page in a WebView2 control inside a symbol widget and talks to it only
 * through URLs. The host builds a query string of identity, locale and theme values and puts a
 * JSON command after '#'; the page answers by changing its own URL to a fragment addressed to
 * "AP". The constructor gathers the query values, the first Loaded event sends quote preferences,
 * and symbol events from the event platform become "search" commands. Page "change" acts are
 * rebroadcast on the "WatchList_Change" framework group and return through a background worker
 * that merges them into one navigation per pass.
 */
using I4Framework;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Drawing;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace WatchList.Views
{
    /// <summary>
    /// WatchListView.xaml 的互動邏輯
    /// </summary>
    public partial class WatchListView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Kept for the "click" act, which publishes the chosen symbol on the change-symbol
        /// channel.
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        /// <summary>
        /// Fetched once in the constructor; OnChangeSymbol is attached to it only while symbol sync
        /// is on.
        /// </summary>
        private IEventPlatform changeSymbolPlatform;
        /// <summary>
        /// Created by the first WatchList_Change message and reused afterwards; Dispose stops it on
        /// a pool thread.
        /// </summary>
        private SetWebViewSource_Worker webViewSource_Worker;

        /// <summary>
        /// Filled by OnFrameworkMessageEx on the caller's thread and drained by the worker thread,
        /// which keeps only the last entry, so a burst of change messages yields one navigation.
        /// </summary>
        private ConcurrentQueue<string> SetWebViewSourceQueue = new ConcurrentQueue<string>();
 
        private string m_strGuid; //建立框架id
        private string m_strDT; //毫秒
        private string m_strCK; //驗證碼
        private string m_strHashCode;
        private string m_strTcSystemName;
        private string m_strTheme;
        /// <summary>
        /// Default page address, replaced by the WatchListDomain global value when that value is
        /// non-empty.
        /// </summary>
        private string m_strDomain = "https://ss2-dev.example/m2.watchlist/";
        /// <summary>
        /// Becomes zhHans or zhHant for the AppCulture values zh-CHS and zh-CHT; any other culture
        /// keeps zh.
        /// </summary>
        private string m_strLocale = "zh";
        /// <summary>
        /// Guards the Loaded handler so its setup and first navigation run once even if Loaded
        /// fires again.
        /// </summary>
        private bool m_bIsFirstLoaded = true;
       

        /// <summary>
        /// Read by OpenSymbolPicker to preselect a symbol when it is not null.
        /// </summary>
        private SymbolInfoBase m_symbolInfo;
        /// <summary>
        /// Set on first load; symbol-sync requests are ignored until then.
        /// </summary>
        private bool m_bIsLoaded;
        /// <summary>
        /// Last IsSync value received; decides whether OnChangeSymbol stays subscribed.
        /// </summary>
        private bool m_bIsSyncSymbol;
        /// <summary>
        /// Collects every value the page URL carries and attaches the Loaded handler; an exception
        /// is logged, so a failure partway leaves later steps, such as the Loaded hookup, undone
        /// instead of throwing.
        /// </summary>
        public WatchListView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            try
            {

                InitializeComponent();
                this.changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChannelOfWorkgroupChangeSymbol);
                this.eventPlatformFactory = eventPlatformFactory;
                this.gobalSetting = gobalSetting;

                // Seconds with three zeros appended, so dt always ends in 000.
                long lTS = System.DateTimeOffset.Now.ToUnixTimeSeconds();
                m_strDT = lTS + "000";

                decimal dresult;
                if (decimal.TryParse(m_strDT, out dresult))
                {
                    // Example: a Unix time of 12 seconds gives m_strDT "12000", and 12000 % 9876
                    // gives m_strCK "2124".
                    m_strCK = (dresult % 9876) + "";
                }

                // Combining a new Guid with this instance's hash code gives each view its own id
                // in the URL.
                m_strHashCode = GetHashCode() + "";
                m_strGuid = Guid.NewGuid() + "_" + m_strHashCode;

                // Each global value overrides its default only when non-empty; an unset
                // TCSystemName leaves m_strTcSystemName null, which concatenates as an empty
                // string in the URL.
                var strDomain = Func.GetAppGlobalPermanentData("WatchListDomain", "");
                var strAppCulture = Func.GetAppGlobalPermanentData("AppCulture", "");
                var strTcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                if (!string.IsNullOrEmpty(strDomain))
                {
                    m_strDomain = strDomain;
                }

                if (!string.IsNullOrEmpty(strTcSystemName))
                {
                    m_strTcSystemName = strTcSystemName;
                }

                if (!string.IsNullOrEmpty(strAppCulture))
                {
                    if (strAppCulture.Equals("zh-CHS"))
                    {
                        m_strLocale = "zhHans";
                    }
                    else if (strAppCulture.Equals("zh-CHT"))
                    {
                        m_strLocale = "zhHant";
                    }
                }

                // The common property defaults to "Dark" when absent; any other value selects the
                // light theme.
                if (Func.GetAppCommonProperty("AppExtendedResources", "Dark").ToString().Equals("Dark"))
                {
                    m_strTheme = "dark";
                }

                else
                {
                    m_strTheme = "light";
                }

                WriteLog("HashCode : " + m_strHashCode + " ; Guid : " + m_strGuid + " ; DT : " + m_strDT + " ; CK : " + m_strCK + " ; Domain : " + m_strDomain + " ; Locale : " + m_strLocale + " ; TcSystemName : " + m_strTcSystemName + " ; Theme : " + m_strTheme);

                // Pairs with UnRegisterMessage in Dispose; OnFrameworkMessageEx acts only on
                // messages whose group is this name.
                Func.RegisterMessage(this, "WatchList_Change");
                this.Loaded += WatchListView_Loaded;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Maps each INI section name to its preferred quote value; filled on first load, with
        /// later files overwriting earlier keys.
        /// </summary>
        private Dictionary<string, string> m_dicExchangeQuotePreference = new Dictionary<string, string>();
        /// <summary>
        /// User file, read after the default file so its sections win.
        /// </summary>
        private string m_strQuotePreferenceFile = Prop.AppGlobalRootPath + "QuotePreference.ini";
        private string m_strQuotePreferenceFileDefault = Prop.AppGlobalRootPath + "QuotePreference_default.ini";

        /// <summary>
        /// Runs once per view: checks the runtime, merges quote preferences from two INI files, and
        /// makes the first navigation with a setQuotePreference command.
        /// </summary>
        private void WatchListView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_bIsFirstLoaded)
                {
                    m_bIsFirstLoaded = false;
                    m_bIsLoaded = true;

                    webView.DefaultBackgroundColor = System.Drawing.Color.Transparent;

                    // Without the runtime only a message dialog is shown and no page is loaded;
                    // m_bIsFirstLoaded is already false, so later Loaded events do not retry.
                    if (!WebViewIsInstalled())
                    {
                        var owner = System.Windows.Window.GetWindow(this);
                        var dialogWindow = new DialogWindow(false)
                        {
                            Owner = owner,
                            txtBlock1 = { Text = (Func.GetResource("WatchList.ErrorDialog.WebViewNotExist", "未安装 WebView2 执行环境")).ToString() },
                            btn_no = { Visibility = Visibility.Collapsed },
                            Width = 350,
                        };

                        var result = dialogWindow.ShowDialog();

                        return;
                    }

                    // Only the second key=value pair of each section is used, and only the text
                    // between its first and second '='; for pairs a=1 and b=2 the stored value is
                    // 2.
                    if (File.Exists(m_strQuotePreferenceFileDefault))
                    {
                        foreach (string strSection in Util.ReadSections(m_strQuotePreferenceFileDefault))
                        {
                            string[] strQuotePreference = Util.ReadKeyValuePairs(strSection, m_strQuotePreferenceFileDefault);
                            if (strQuotePreference.Length >= 2)
                            {
                                m_dicExchangeQuotePreference[strSection] = strQuotePreference[1].Split('=')[1];
                            }
                        }
                    }

                    // Same parsing as the default file; a section present in both ends with the
                    // user file's value.
                    if (File.Exists(m_strQuotePreferenceFile))
                    {
                        foreach (string strSection in Util.ReadSections(m_strQuotePreferenceFile))
                        {
                            string[] strQuotePreference = Util.ReadKeyValuePairs(strSection, m_strQuotePreferenceFile);
                            if (strQuotePreference.Length >= 2)
                            {
                                m_dicExchangeQuotePreference[strSection] = strQuotePreference[1].Split('=')[1];
                            }
                        }
                    }

                    // Each key goes through SymbolReplace, so two entries become "K1'=v1;K2'=v2"
                    // with converted keys in the quotePreference field.
                    List<string> listQuotePreference = new List<string>();   
                    foreach (string key in m_dicExchangeQuotePreference.Keys)
                    {
                        listQuotePreference.Add(SymbolReplace(key) + "=" + m_dicExchangeQuotePreference[key]);
                    }

                    string strDataString = null;
                    // rk carries the current time, so each command gives a fragment that differs
                    // from the previous one.
                    strDataString = "{\"to\":\"WatchList\",\"act\":\"setQuotePreference\",\"quotePreference\":\"" + String.Join(";", listQuotePreference.ToArray()) + "\",\"rk\":\"" + DateTime.Now.ToString()  + "\"}";

                    string strSource = null;
                    // The query holds the values fixed in the constructor; the command travels
                    // after '#' for the page to read from the fragment.
                    strSource = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme  + "&tcSystemName=" + m_strTcSystemName + "#" + strDataString;

                    SetWebViewSource(strSource);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 判断 WebView2 执行环境是否已安装。
        /// </summary>
        /// <returns>是否已安装</returns>
        private bool WebViewIsInstalled()
        {
            // Looks only in the 32-bit registry view under LocalMachine for one fixed client key;
            // a missing key, a missing subkey or any exception yields false.
            try
            {
                string edgeRegKey = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(edgeRegKey))
                {
                    if (key != null && key.GetSubKeyNames().Contains("{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            { 
                WriteLog($"{ex}", true);
            }

            return false;
        }

        /// <summary>
        /// Navigates the web view and mirrors the URL into textBox; a null or relative string makes
        /// the Uri constructor throw, which is logged and leaves the current page in place.
        /// </summary>
        public void SetWebViewSource(string source)
        {
            try
            {
                WriteLog(source ?? "", false);
                webView.Source = new Uri(source, UriKind.Absolute);
                textBox.Text = source;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Releases the web view and ends the group registration made in the constructor;
        /// exceptions are logged, not rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                var worker = webViewSource_Worker;
                if (worker != null)
                {
                    // Stop joins the thread, whose last pass invokes on the UI thread, so it runs off the UI thread.
                    ThreadPool.QueueUserWorkItem(_ => worker.Stop());
                }
                webView.Dispose();
                Func.UnRegisterMessage(this, "WatchList_Change");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        public override void SetSettingString(string setting)
        {
        }

        /// <summary>
        /// No settings are kept: SetSettingString ignores its input and this returns null.
        /// </summary>
        public override string GetSettingString()
        {
            return null;
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {

        }

        #region Event
        /// <summary>
        /// Handles only messages whose Guid equals this widget's channel; others are dropped
        /// without logging.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            EventPlatformArgs eventPlatformArgs;

            try
            {
                eventPlatformArgs = obj as EventPlatformArgs;

                if ((eventPlatformArgs != null) && (eventPlatformArgs.Guid == this.channel))
                {
                    EventPlatformChannelEnum eventPlatformChannel = eventPlatformArgs.EventPlatformChannel;
                    switch (eventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.ChannelOfWorkgroupSymbol:
                            {
                                // A search changes the web view, so it runs through the
                                // application dispatcher; Args may hold a list of symbols or a
                                // single symbol, and the list case is tried first.
                                Application.Current.Dispatcher.Invoke((Action)delegate ()
                                {
                                    List<SymbolInfoBase> listSymbol = eventPlatformArgs.Args as List<SymbolInfoBase>;
                                    if (listSymbol != null)
                                    {
                                        List<string> listStr = new List<string>();
                                        foreach (SymbolInfoBase symbol in listSymbol)
                                        {
                                            listStr.Add(symbol.Symbol);
                                        }
                                        SearchMutiSymbol(listStr);
                                    }
                                    else
                                    {
                                        SymbolInfoBase symbolInfo = eventPlatformArgs.Args as SymbolInfoBase;
                                        if (symbolInfo != null)
                                        {
                                            SearchSingleSymbol(symbolInfo.Symbol);
                                        }
                                    }
                                });

                                break;
                            }

                        case EventPlatformChannelEnum.EventPlatformChannelEnum_SetSyncSymbol:
                            {
                                var setSyncSymbolPlatformArgs = eventPlatformArgs as SetSyncSymbolEventPlatformArgs;
                                // Ignored before the first Loaded event, while m_bIsLoaded is
                                // still false.
                                if (setSyncSymbolPlatformArgs != null && m_bIsLoaded)
                                {
                                    this.m_bIsSyncSymbol = setSyncSymbolPlatformArgs.IsSync;

                                    if (this.changeSymbolPlatform != null)
                                    {
                                        // Unsubscribing first keeps OnChangeSymbol from being
                                        // attached twice when IsSync arrives true more than once;
                                        // with IsSync false it stays detached.
                                        this.changeSymbolPlatform.Unsubscribe(OnChangeSymbol);

                                        if (m_bIsSyncSymbol)
                                        {
                                            this.changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                        }
                                    }
                                }
                                break;
                            }

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Called on the thread that publishes the change-symbol event; it queues the search on
        /// this view's dispatcher without waiting, and catches errors inside that callback because
        /// they would not reach the outer catch.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                var eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs == null)
                    return;

                var changeSymbol = eventPlatformArgs.Args;
                var newSymbol = changeSymbol as SymbolInfoBase;
                if (newSymbol == null)
                { return; }

                this.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                {
                    try
                    {
                        SearchSingleSymbol(newSymbol.Symbol);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                }, DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
         

        /// <summary>
        /// Sends one converted symbol as a "search" command; a blank symbol is logged and nothing
        /// is sent.
        /// </summary>
        private void SearchSingleSymbol(string symbol)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(symbol))
                {
                    WriteLog("[SearchSymbol] symbol is null", true);
                    return;
                }

                string strDataString = null;
                strDataString = "{\"to\":\"WatchList\",\"s\":\"" + SymbolReplace(symbol) + "\",\"act\":\"search\",\"rk\":\"" + DateTime.Now.ToString() + "\"}";

                string strSource = null;
                strSource = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme + "&tcSystemName=" + m_strTcSystemName + "#" + strDataString;

                SetWebViewSource(strSource);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Blank entries are skipped and the rest are converted and joined with commas, so ["A",
        /// "", "B"] sends "A',B'"; if every entry is blank the join is empty and nothing is sent.
        /// </summary>
        private void SearchMutiSymbol(List<string> listSymbol)
        {
            try
            {
                List<string> listStr = new List<string>();  
                foreach (string symbol in listSymbol)
                {
                    if(string.IsNullOrWhiteSpace(symbol)) { continue; }
                    listStr.Add(SymbolReplace(symbol));
                }
                string symbolList = String.Join(",", listStr.ToArray());
                if (string.IsNullOrWhiteSpace(symbolList))
                {
                    WriteLog("[SearchSymbol] symbol is null", true);
                    return;
                }

                string strDataString = null;
                strDataString = "{\"to\":\"WatchList\",\"s\":\"" + symbolList + "\",\"act\":\"search\",\"rk\":\"" + DateTime.Now.ToString() + "\"}";

                string strSource = null;
                strSource = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme  + "&tcSystemName=" + m_strTcSystemName + "#" + strDataString;

                SetWebViewSource(strSource);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Converts a TC-style symbol to the page's form. When Util returns an SS2 mapping, the
        /// first four dot-separated parts of the input are replaced by the mapping's first four:
        /// TC.F.EX.AB.HOT with mapping I.F.EX2.AB2.Q gives I.F.EX2.AB2.HOT. Otherwise a fixed
        /// prefix is swapped, unmatched input comes back unchanged, and an exception, for example
        /// with fewer than four parts, returns null.
        /// </summary>
        private string SymbolReplace(string symbol)
        {
            try
            {
                string strSS2Symbol = null;
                strSS2Symbol = Util.GetSingleInstrumentInfo("Symbol.SS2", symbol);
                if (string.IsNullOrEmpty(strSS2Symbol) || string.IsNullOrWhiteSpace(strSS2Symbol))
                {
                    if (symbol.StartsWith("TC.F."))
                    {
                        strSS2Symbol = symbol.Replace("TC.F.", "I.F.");
                    }
                    else if (symbol.StartsWith("TC.O."))
                    {
                        strSS2Symbol = symbol.Replace("TC.O.", "I.O.");
                    }
                    else if (symbol.StartsWith("TC.S."))
                    {
                        strSS2Symbol = symbol.Replace("TC.S.", "I.S.");
                    }
                    else if (symbol.StartsWith("TC.F2."))
                    {
                        // TC.F2. symbols also turn every '^' into '.', so TC.F2.EX.AB.X^Y.Z
                        // becomes I.F.EX.AB.X.Y.Z.
                        strSS2Symbol = symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                    }

                }
                else
                {
                    List<string> symbolList = symbol.Split('.').ToList();
                    for (int i = 0; i < 4; i++)
                    {
                        symbolList[i] = strSS2Symbol.Split('.')[i];
                    }
                    strSS2Symbol = String.Join(".", symbolList.ToArray());
                }

                if (string.IsNullOrEmpty(strSS2Symbol))
                {
                    strSS2Symbol = symbol;
                }

                WriteLog("[SS2Symbol]" + strSS2Symbol);
                return strSS2Symbol;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return null;
        }

        /// <summary>
        /// Reverses SymbolReplace's prefix swaps for symbols the page sends back. The order of
        /// checks matters: a five-part I.F. symbol maps to TC.F., while any other I.F. symbol is
        /// treated as a TC.F2. one.
        /// </summary>
        private string getTcoreSymbol(string symbol)
        {
            try
            {
                string tcoreSymbol = null;

                if (symbol.StartsWith("I.F.") && symbol.Split('.').Length == 5)
                {
                    tcoreSymbol = symbol.Replace("I.F.", "TC.F.");
                }
                else if (symbol.StartsWith("I.O."))
                {
                    tcoreSymbol = symbol.Replace("I.O.", "TC.O.");
                }
                else if (symbol.StartsWith("I.F."))
                {
                    // Example: I.F.EX.AB.X.Y.Z becomes TC.F2.EX.AB.X^Y.Z; with fewer than seven
                    // parts the indexing throws and the input is returned as is.
                    tcoreSymbol = symbol.Replace("I.F.", "TC.F2.");
                    string[] symbolArray = tcoreSymbol.Split('.');
                    tcoreSymbol = symbolArray[0] + "." + symbolArray[1] + "." + symbolArray[2] + "." + symbolArray[3] + "." + symbolArray[4] + "^" + symbolArray[5] + "." + symbolArray[6];
                }
                else if (symbol.StartsWith("I.S."))
                {
                    tcoreSymbol = symbol.Replace("I.S.", "TC.S.");
                }
                else
                {
                    tcoreSymbol = symbol;
                }
                return tcoreSymbol;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return symbol;
        }

        /// <summary>
        /// Reacts to the WatchList_Change group by queuing a "change" command for the page and
        /// waking the worker, instead of navigating on the caller's thread.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString().Equals("WatchList_Change"))
                {
                    String message = "{\"to\":\"WatchList\",\"act\":\"change\",\"rk\":\"" + DateTime.Now.ToString() + "\"}";
                    SetWebViewSourceQueue.Enqueue(message);
                    // The first message creates and starts the worker, whose pause event starts
                    // signaled so its first pass runs at once; later messages signal it for one
                    // more pass.
                    if (webViewSource_Worker == null)
                    {
                        webViewSource_Worker = new SetWebViewSource_Worker(this);
                        webViewSource_Worker.Start();
                    }
                    else
                    {
                        webViewSource_Worker.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }


        #endregion

        #region WebView2 Event
        /// <summary>
        /// Reads commands the page sends by changing its own URL, and also keeps textBox in step
        /// with the current address.
        /// </summary>
        private void webView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            try
            {
                textBox.Text = webView.Source.ToString();
                // Only URLs that contain '#' carry a command; any other URL just updates textBox.
                if (string.IsNullOrWhiteSpace(webView.Source.ToString()) || webView.Source.ToString().IndexOf('#') < 0) { return; }
                string strJson = null;

                WriteLog($"[SourceChanged]{webView.Source}");

                strJson = Uri.UnescapeDataString(webView.Source.ToString());

                // Everything after the first '#' of the unescaped URL is parsed as JSON; a value
                // that is not a JSON object yields null and is ignored, while malformed JSON
                // throws and is logged.
                JObject objWatchList = JsonConvert.DeserializeObject(strJson.Substring(strJson.IndexOf('#') + 1)) as JObject;
                if (objWatchList == null) { return; }
                // Only fragments addressed to "AP" are handled, so the host's own "WatchList"
                // commands are not acted on again when their navigation is reported here.
                if (objWatchList.Property("to") == null || !((string)objWatchList["to"]).Equals("AP")) { return; }
                if (objWatchList.Property("act") == null) { return; }

                string strAct = (string)objWatchList["act"];
                if (strAct.Equals("search"))
                {
                    OpenSymbolPicker();
                }
                else if (strAct.Equals("onReady"))
                {
                    WriteLog("[List][onReady]");
                }
                else if (strAct.Equals("change"))
                {
                    // The change is broadcast on the group rather than handled here; it comes back
                    // through OnFrameworkMessageEx and the worker.
                    Func.SendMessage(this, Define.MessageType.Enabled, null, "WatchList_Change");
                }
                else if (strAct.Equals("click"))
                {
                    // The clicked symbol is converted back, resolved through the symbol info
                    // service, and published on the change-symbol channel.
                    string tcoreSymbol = getTcoreSymbol((string)objWatchList["s"]);
                    SymbolInfoBase objSymbolInfo = WatchListModule.m_objSymbolInfoService.GetSymbolInfo(tcoreSymbol);   
                    EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this)
                    {
                        Args = objSymbolInfo
                    };

                    eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChannelOfWorkgroupChangeSymbol).Publish(eventPlatformArgs);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Publishes a request to open a topmost symbol picker from this window, preselecting
        /// m_symbolInfo's symbol when set.
        /// </summary>
        private void OpenSymbolPicker()
        {
            try
            {
                OpenAddNewTabWidgetEventPlatformArgs EventPlatformArgsForSymboSelection = new OpenAddNewTabWidgetEventPlatformArgs(this, this.channel);
                EventPlatformArgsForSymboSelection.SetChannel(EventPlatformChannelEnum.EventPlatformChannelEnum_OpenSymbolPickerStrategyGroup);
                // An empty classification string selects the web picker grid; otherwise the
                // standard grid is used and gets JSON options.
                string symbolClassificationsInfo = WatchListModule.m_objQuoteService.GetSymbolClassifications("SYMSELECT", "", "", "", "");
                if (string.IsNullOrEmpty(symbolClassificationsInfo))
                {
                    EventPlatformArgsForSymboSelection.Args = MenuGroupItems.Singleton_SymbolPickerStrategyGrid_Web;
                }
                else
                {
                    EventPlatformArgsForSymboSelection.Args = MenuGroupItems.Singleton_SymbolPickerStrategyGrid;
                    JObject jObjectForSymbolPickerStrategy = new JObject();
                    jObjectForSymbolPickerStrategy["DisableExchange"] = "OGS";
                    jObjectForSymbolPickerStrategy["SymbolPickerEnableSynU"] = "1";
                    jObjectForSymbolPickerStrategy["AddType"] = "-1";
                    EventPlatformArgsForSymboSelection.Param = jObjectForSymbolPickerStrategy.ToString(Formatting.None, null);
                }
                EventPlatformArgsForSymboSelection.IsTopmost = true;
                EventPlatformArgsForSymboSelection.From = mdiWindow;
                if (m_symbolInfo != null)
                {
                    EventPlatformArgsForSymboSelection.Symbol = this.m_symbolInfo.Symbol;
                }

                this.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelEnum_OpenSymbolPickerStrategyGroup).Publish(EventPlatformArgsForSymboSelection);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Marks F5 as handled before the web view receives it, so that key press never reaches the
        /// page.
        /// </summary>
        private void webView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F5)
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #endregion

        #region 屬性

        /// <summary>
        /// One worker pass: merge queued change commands and navigate once with the newest.
        /// </summary>
        public void SetWebViewSourceWorker(object state)
        {
            string strSource;
            try
            {
                // The 500 ms wait lets further messages queue; the loop then keeps only the
                // newest. If the queue is empty, message stays null and the URL ends in a bare
                // '#'.
                Thread.Sleep(500);
                string message = null;
                string dequeueMessage;
                while (SetWebViewSourceQueue.TryDequeue(out dequeueMessage))
                {
                    message = dequeueMessage;
                }
                    
                strSource = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme + "&tcSystemName=" + m_strTcSystemName + "#" + message;
                WriteLog("[Source]" + strSource);
                // webView belongs to the UI thread, so the source is set through a blocking
                // dispatcher call.
                Application.Current.Dispatcher.Invoke((Action)delegate ()
                {
                    webView.Source = new Uri(strSource, UriKind.Absolute);
                });
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// CallerMemberName fills strCaller, so each entry is tagged with this class and the
        /// calling method.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            WatchListModule.WriteLog("[WatchListView][" + strCaller + "]" + strMsg, bIsException);
        }

        #endregion

    }

    /// <summary>
    /// Runs WatchListView.SetWebViewSourceWorker on a dedicated thread, one pass per signal, until
    /// stopped.
    /// </summary>
    internal class SetWebViewSource_Worker
    {
        private readonly WatchListView View;

        private Thread _thread;

        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);

        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public SetWebViewSource_Worker(WatchListView View)
        {
            this.View = View;
        }

        /// <summary>
        /// The pause event starts signaled, so the first pass runs at once; each later Resume
        /// allows exactly one more pass, and Resumes made during a pass merge into one. The
        /// shutdown check does not block and comes after each pass.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne();
                View.SetWebViewSourceWorker(null);
            }
            while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Setting the pause event after the shutdown event wakes a thread blocked in WaitOne; it
        /// runs one last pass, sees the shutdown flag and exits, and Join waits for that.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    /// <summary>
    /// Same start, resume and stop scheme as SetWebViewSource_Worker, with each pass calling
    /// WatchListCefView.SetCefSourceWorker.
    /// </summary>
    internal class SetCefSource_Worker
    {
        private readonly WatchListCefView View;

        private Thread _thread;

        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);

        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public SetCefSource_Worker(WatchListCefView View)
        {
            this.View = View;
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne();
                View.SetCefSourceWorker(null);
            }
            while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
