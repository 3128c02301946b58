/*
 * Hosts a Chromium browser inside a symbol widget and points it at a web page for the current
 * symbol, with the symbol passed as JSON in the URL fragment. The browser is created on the first
 * Loaded event. Every later symbol change sets m_strSymbol and goes through SearchSymbol, which
 * converts the symbol with SymbolReplace, rebuilds the URL and reloads the page. A change can come
 * from saved settings, a symbol-search result or a synchronised change-symbol broadcast. The sync
 * flag is published on every load, and the change-symbol subscription follows the flag carried by
 * SetSyncSymbol messages. A keyboard handler adds reload and developer-tools keys to the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;

namespace OIList.Views
{
    /// <summary>
    /// OIListCefView.xaml 的互動邏輯
    /// </summary>
    public partial class OIListCefView : SimpleSymbolWidget
    {
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        /// <summary>
        /// The change-symbol channel is subscribed to only while sync is on; see the SetSyncSymbol
        /// case in OnEventPlatformMessage.
        /// </summary>
        private IEventPlatform changeSymbolPlatform;
        private string m_strGuid;
        private string m_strDT;
        private string m_strCK;
        private string m_strHashCode;
        /// <summary>
        /// Set true on Loaded; SetSyncSymbol messages are ignored until then.
        /// </summary>
        private bool m_bIsLoaded;
        /// <summary>
        /// The current sync flag; it is published on every load and replaced by each accepted
        /// SetSyncSymbol message.
        /// </summary>
        private bool m_bIsSyncSymbol;
        /// <summary>
        /// The default page base, replaced in the constructor when the OIListDomain setting is
        /// non-empty; the query string and fragment are appended directly to it.
        /// </summary>
        private string m_strDomain = "https://ss2-dev.example/m2.oilist/";
        private string m_strAppCulture = I4Framework.Func.GetAppGlobalPermanentData("AppCulture", "");
        private string m_strTcSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "");
        /// <summary>
        /// A copy of the last symbol that started with "TC.S" or "TC.O".
        /// </summary>
        private string m_tcoreSymbol = null;
        private string m_strTheme = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "Dark").ToString();
        /// <summary>
        /// The symbol used before any setting or search arrives, so the first page load and the
        /// first symbol lookup use it.
        /// </summary>
        private string m_strSymbol = "TC.S.SSE.510050";
        /// <summary>
        /// Maps each symbol produced by SymbolReplace back to the symbol it came from; a later
        /// conversion to the same key overwrites the entry.
        /// </summary>
        private Dictionary<string, string> m_dicSS2Symbol = new Dictionary<string, string>();
        /// <summary>
        /// Guards one-time browser creation, because WPF raises Loaded again each time the control
        /// re-enters the visual tree.
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        /// <summary>
        /// Cached symbol info, reused on later loads so the symbol is reapplied without another
        /// lookup.
        /// </summary>
        private SymbolInfoBase m_symbolInfo;
        /// <summary>
        /// When this is non-empty and not "search", the next SymbolSearched item is skipped; it is
        /// reset to null after each item.
        /// </summary>
        private string m_status;
        public OIListCefView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            // The change-symbol platform is fetched up front but only subscribed once sync is
            // turned on.
            this.changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_ChangeSymbol);
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            var strConfiguredDomain = I4Framework.Func.GetAppGlobalPermanentData("OIListDomain", "");
            if (!String.IsNullOrEmpty(strConfiguredDomain)) m_strDomain = strConfiguredDomain;
        }
        private void cefBrowser_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Mirrors the browser's current address, including navigations made by the page
            // itself, in the text box and the debug log.
            textBox.Text = cefBrowser.Address;
            OIListModule.m_objCommonLogs.Debug(this, "[Source]" + cefBrowser.Address);
        }

        private CefSharp.Wpf.ChromiumWebBrowser cefBrowser;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_bIsFirstLoaded)
                {
                    // The browser is created in code and placed in row 1 of MainGrid, so it exists
                    // only after the first load; every method that sets the address depends on
                    // this having run.
                    cefBrowser = new CefSharp.Wpf.ChromiumWebBrowser();
                    Grid.SetRow(cefBrowser, 1);
                    MainGrid.Children.Add(cefBrowser);
                    cefBrowser.Visibility = System.Windows.Visibility.Visible;
                    cefBrowser.KeyboardHandler = new CEFKeyBoardHandler();
                    cefBrowser.AddressChanged += new DependencyPropertyChangedEventHandler(cefBrowser_AddressChanged);
                    m_bIsFirstLoaded = false;

                    string strParams = null;
                    // The fragment carries JSON. For example, symbol "TC.F.X.Y" with no SS2
                    // mapping and system name N gives
                    // {"to":"OIList","s":"I.F.X.Y","tcSystemName":"N"}.
                    strParams = @"{""to"":""OIList"",""s"":""" + SymbolReplace() + @""",""tcSystemName"":""" + m_strTcSystemName + @"""}";
                    // The query string carries the id, dt, ck, hashcode and theme fields as they
                    // stand, followed by the JSON after '#'.
                    string url = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&theme=" + m_strTheme + "#" + strParams;
                    SetWebViewSource(url);

                    // Deferred to ContextIdle so it runs after pending layout and input work; it
                    // is skipped if no mdiWindow is attached by then, and the window's hash code
                    // ties the message to that window.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        if (this.mdiWindow != null)
                        {
                            Func.SendMessage(this, MessageType.Delegator, "0", "SelectMode_" + this.mdiWindow.GetHashCode());
                            Func.SystemLogger(LogStatus.DEBUG, this, "[UserControl_Loaded] SendMessage SelectMode_" + this.mdiWindow.GetHashCode());
                        }
                    }));
                }
                // Runs on every load, not only the first: it marks the view loaded so
                // SetSyncSymbol messages are accepted, and republishes the sync flag.
                m_bIsLoaded = true;
                SendSetSyncSymbolMessageToSymbolSearch();
                // Reapplies the cached symbol info, or otherwise looks it up from m_strSymbol;
                // both paths are deferred to ContextIdle, and nothing is applied when the lookup
                // returns null.
                if (this.m_symbolInfo != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        ApplySymbol(this.m_symbolInfo);
                    }));
                }
                else
                {
                    if (!String.IsNullOrEmpty(m_strSymbol))
                    {
                        this.m_symbolInfo = OIListModule.m_objSymbolInfoService.GetSymbolInfo(m_strSymbol);
                        if (this.m_symbolInfo != null)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                ApplySymbol(this.m_symbolInfo);
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OIListModule.m_objCommonLogs.Error(this, ex);
            }
        }

        public void SetWebViewSource(string source)
        {
            try
            {
                OIListModule.m_objCommonLogs.Debug(this, "[SetWebViewSource] " + source);
                // Setting Address starts navigation; the text box is also refreshed by
                // AddressChanged when the address actually changes.
                cefBrowser.Address = source;
                textBox.Text = source;
            }
            catch (Exception ex)
            {
                OIListModule.m_objCommonLogs.Error(this, ex);
            }
        }

        public override void SetSettingString(string setting)
        {
            JObject objJObject;
            try
            {
                // Expects JSON such as {"Symbol":"TC.O.A.B"}. Input that is not a JSON object, or
                // that lacks Symbol, is ignored; invalid JSON throws and is logged.
                objJObject = JsonConvert.DeserializeObject(setting) as JObject;

                if (objJObject != null && objJObject["Symbol"] != null)
                {
                    // Invoke runs synchronously on the UI thread because SearchSymbol touches the
                    // browser and the text box.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        m_strSymbol = objJObject["Symbol"].ToString();

                        if (m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.O"))
                        {
                            this.m_tcoreSymbol = m_strSymbol;
                        }
                        // Every accepted symbol ends in SearchSymbol, which reloads the page.
                        SearchSymbol();
                    }));
                }
            }
            catch (Exception ex)
            {
                OIListModule.m_objCommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The browser is released when the widget closes, not when its settings are saved.
        /// </summary>
        public override void Dispose()
        {
            // Disposal errors are logged so that base.Dispose still runs.
            try
            {
                this.cefBrowser.Dispose();
            }
            catch (Exception ex)
            {
                OIListModule.m_objCommonLogs.Error(this, ex);
            }
            base.Dispose();
        }

        public override string GetSettingString()
        {
            JObject objJObject = new JObject();
            // Produces compact {"Symbol":"..."}, the shape SetSettingString reads back; returns
            // null when no symbol is set.
            if (!String.IsNullOrEmpty(m_strSymbol))
            {
                objJObject["Symbol"] = m_strSymbol;
                return objJObject.ToString(Formatting.None, null);
            }
            return null;
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
                // Only messages addressed to this widget's channel are handled.
                if (eventPlatformArgs != null && eventPlatformArgs.Guid == this.channel)
                {
                    switch (eventPlatformArgs.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.EventPlatformChannel_SymbolSearched:
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // Search results arrive either as a list or as a single
                                // SymbolInfoBase, and both forms are handled on the UI thread.
                                List<SymbolInfoBase> symbolInfos = eventPlatformArgs.Args as List<SymbolInfoBase>;
                                if (symbolInfos != null)
                                {
                                    // Each list item in turn replaces m_strSymbol and reloads the
                                    // page, so the last accepted item wins. For example, with
                                    // m_status "x" and items A and B, A is skipped, m_status
                                    // resets to null, and B is applied.
                                    foreach (var objSymbolInfoBase in symbolInfos)
                                    {
                                        if (String.IsNullOrEmpty(this.m_status) || this.m_status.Equals("search"))
                                        {
                                            m_strSymbol = objSymbolInfoBase.Symbol;
                                            if (m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.O"))
                                            {
                                                this.m_tcoreSymbol = m_strSymbol;
                                            }

                                            SearchSymbol();
                                        }
                                        this.m_status = null;
                                    }
                                }
                                else
                                {
                                    // The single-item form follows the same m_status rule as the
                                    // list.
                                    SymbolInfoBase objSymbolInfoBase = eventPlatformArgs.Args as SymbolInfoBase;
                                    if (objSymbolInfoBase != null)
                                    {
                                        if (String.IsNullOrEmpty(this.m_status) || this.m_status.Equals("search"))
                                        {
                                            m_strSymbol = objSymbolInfoBase.Symbol;
                                            if (m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.O"))
                                            {
                                                this.m_tcoreSymbol = m_strSymbol;
                                            }

                                            SearchSymbol();
                                        }
                                        this.m_status = null;
                                    }
                                }
                            }));
                            break;
                        case EventPlatformChannelEnum.EventPlatformChannel_SetSyncSymbol:
                            SetSyncSymbolEventPlatformArgs objSetSyncSymbolEventPlatformArgs = eventPlatformArgs as SetSyncSymbolEventPlatformArgs;
                            // Ignored until the control has loaded.
                            if (objSetSyncSymbolEventPlatformArgs != null && this.m_bIsLoaded)
                            {
                                m_bIsSyncSymbol = objSetSyncSymbolEventPlatformArgs.IsSync;
                                if (this.changeSymbolPlatform != null)
                                {
                                    // Removing the handler before optionally adding it back means
                                    // a false flag detaches OnChangeSymbol and a true flag
                                    // attaches it afresh.
                                    this.changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                    if (m_bIsSyncSymbol) this.changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                OIListModule.m_objCommonLogs.Error(this, ex);
            }
        }

        private void OnChangeSymbol(object obj)
        {
            try
            {
                // Only arguments carrying a SymbolInfoBase are acted on.
                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null)
                {
                    object objSymbolInfo = eventPlatformArgs.Args;
                    SymbolInfoBase _symbolInfo = objSymbolInfo as SymbolInfoBase;
                    if (_symbolInfo != null)
                    {
                        // The update is queued on this control's dispatcher at Normal priority. It
                        // needs its own try/catch because exceptions thrown when it runs later
                        // don't reach the outer catch.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                m_strSymbol = _symbolInfo.Symbol;

                                if (m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.O"))
                                {
                                    this.m_tcoreSymbol = m_strSymbol;
                                }

                                SearchSymbol();
                            }
                            catch (Exception ex)
                            {
                                OIListModule.m_objCommonLogs.Error(this, ex);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                OIListModule.m_objCommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Converts a symbol to the form the page expects, using the instrument's Symbol.SS2 field;
        /// with no argument it converts m_strSymbol. Both branches run the same steps and record
        /// the result in m_dicSS2Symbol.
        /// </summary>
        private string SymbolReplace(string symbol = null)
        {
            try
            {
                string symbol_ex = null;
                if (String.IsNullOrEmpty(symbol))
                {
                    symbol_ex = TCoreAPI.Util.GetSingleInstrumentInfo("Symbol.SS2", m_strSymbol);
                    // With no mapping, known prefixes are rewritten; for example, "TC.F2.X.Y^Z"
                    // becomes "I.F.X.Y.Z". Other prefixes keep whatever the lookup returned, and a
                    // null or empty result falls back to the input below.
                    if (string.IsNullOrEmpty(symbol_ex) || string.IsNullOrWhiteSpace(symbol_ex))
                    {
                        if (m_strSymbol.StartsWith("TC.F."))
                        {
                            symbol_ex = m_strSymbol.Replace("TC.F.", "I.F.");
                        }
                        else if (m_strSymbol.StartsWith("TC.O."))
                        {
                            symbol_ex = m_strSymbol.Replace("TC.O.", "I.O.");
                        }
                        else if (m_strSymbol.StartsWith("TC.F2."))
                        {
                            symbol_ex = m_strSymbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                        }
                    }
                    else
                    {
                        // With a mapping, the mapping's first four dot segments replace the
                        // symbol's first four and the rest are kept: "TC.O.A.B.C.D" with mapping
                        // "P.Q.R.S" gives "P.Q.R.S.C.D". If either string has fewer than four
                        // segments, an exception is thrown, logged, and the method returns null.
                        List<string> strSymbols = m_strSymbol.Split('.').ToList();
                        for (int i = 0; i < 4; i++)
                        {
                            strSymbols[i] = symbol_ex.Split('.')[i];
                        }
                        symbol_ex = string.Join(".", strSymbols.ToArray());
                    }
                    if (string.IsNullOrEmpty(symbol_ex))
                    {
                        symbol_ex = m_strSymbol;
                    }
                    // Records the converted symbol against the original; a repeat conversion
                    // overwrites the same key.
                    m_dicSS2Symbol[symbol_ex] = m_strSymbol;
                }
                else
                {
                    // Applies the same steps to the given symbol instead of m_strSymbol.
                    symbol_ex = TCoreAPI.Util.GetSingleInstrumentInfo("Symbol.SS2", symbol);
                    if (string.IsNullOrEmpty(symbol_ex) || string.IsNullOrWhiteSpace(symbol_ex))
                    {
                        if (symbol.StartsWith("TC.F."))
                        {
                            symbol_ex = symbol.Replace("TC.F.", "I.F.");
                        }
                        else if (symbol.StartsWith("TC.O."))
                        {
                            symbol_ex = symbol.Replace("TC.O.", "I.O.");
                        }
                        else if (symbol.StartsWith("TC.F2."))
                        {
                            symbol_ex = symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                        }
                    }
                    else
                    {
                        List<string> strSymbols = symbol.Split('.').ToList();
                        for (int i = 0; i < 4; i++)
                        {
                            strSymbols[i] = symbol_ex.Split('.')[i];
                        }
                        symbol_ex = string.Join(".", strSymbols.ToArray());
                    }
                    if (string.IsNullOrEmpty(symbol_ex))
                    {
                        symbol_ex = symbol;
                    }
                    m_dicSS2Symbol[symbol_ex] = symbol;
                }
                OIListModule.m_objCommonLogs.Debug(this, "[SS2Symbol]" + symbol_ex);
                return symbol_ex;
            }
            catch (Exception ex)
            {
                // On any exception the method returns null.
                OIListModule.m_objCommonLogs.Error(this, ex);
            }
            return null;
        }

        private void SearchSymbol()
        {
            try
            {
                // Whitespace-only symbols are skipped and only logged.
                if (!string.IsNullOrWhiteSpace(m_strSymbol))
                {
                    string url = null;
                    string strParams = null;
                    // The URL is built the same way as on first load, so the page reloads with the
                    // new symbol.
                    strParams = @"{""to"":""OIList"",""s"":""" + SymbolReplace() + @""",""tcSystemName"":""" + m_strTcSystemName + @"""}";
                    url = m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&theme=" + m_strTheme + "#" + strParams;
                    // Symbol info is looked up and cached before navigation; ApplySymbol runs only
                    // when the lookup finds it, while the page reloads either way.
                    m_symbolInfo = OIListModule.m_objSymbolInfoService.GetSymbolInfo(m_strSymbol);
                    if (m_symbolInfo != null)
                    {
                        ApplySymbol(m_symbolInfo);
                    }
                    SetWebViewSource(url);
                }
                else
                {
                    OIListModule.m_objCommonLogs.Debug(this, "[SearchSymbol] m_strSymbol is null");
                }
            }
            catch (Exception ex)
            {
                OIListModule.m_objCommonLogs.Error(this, ex);
            }
        }

        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            // Deferred to ContextIdle. It builds a SetSyncSymbol message for this channel carrying
            // the current flag, then sends it on the event platform and to the window's title
            // content, each only if present.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    SetSyncSymbolEventPlatformArgs objEventPlatformArgs = new SetSyncSymbolEventPlatformArgs(this, this.channel);
                    objEventPlatformArgs.IsSync = this.m_bIsSyncSymbol;
                    if (this.eventPlatform != null)
                    {
                        this.eventPlatform.Publish(objEventPlatformArgs);
                    }
                    if (this.mdiWindow != null)
                    {
                        this.mdiWindow.SendMessageToTitleContent(objEventPlatformArgs);
                    }
                }
                catch (Exception ex)
                {
                    OIListModule.m_objCommonLogs.Error(this, ex);
                }
            }));
        }
    }
    /// <summary>
    /// Adds browser shortcuts on key-up: F5 reloads, F5 with Control alone reloads while ignoring
    /// the cache, and F12 opens developer tools.
    /// </summary>
    public class CEFKeyBoardHandler : IKeyboardHandler
    {
        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            // Enum.IsDefined filters out codes with no Keys member before the cast.
            if (type == KeyType.KeyUp && Enum.IsDefined(typeof(System.Windows.Forms.Keys), windowsKeyCode))
            {
                System.Windows.Forms.Keys key = (System.Windows.Forms.Keys)windowsKeyCode;
                switch (key)
                {
                    case System.Windows.Forms.Keys.F5:
                        {
                            // The check is exact equality, so Control combined with another
                            // modifier, such as Ctrl+Shift+F5, takes the plain reload branch.
                            if (modifiers == CefEventFlags.ControlDown)
                            {
                                browser.Reload(true);
                            }
                            else
                            {
                                browser.Reload();
                            }
                            break;
                        }
                    case System.Windows.Forms.Keys.F12:
                        {
                            browser.ShowDevTools();
                            break;
                        }
                }
            }
            // Returning false leaves every key unhandled, so the page still receives it.
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // No key is intercepted before the page sees it.
            return false;
        }
    }

}
