/*
 * Shows a chart web page in a WebView2 control inside a symbol widget and keeps it in step with
 * the host application. GetUrl builds the page address from per-instance query values. GetUrlHash
 * fills the fragment with indented JSON naming the symbol, interval, indicator type, display type,
 * action and related SynU symbols. The page answers by changing its own URL: webView_SourceChanged
 * decodes the fragment and, when it is addressed to "AP", acts on search, compare, reload,
 * changeSymbol or applySymbol. Symbols picked elsewhere arrive through event-platform messages and
 * go back to the page through SearchSymbol or CompareSymbol. SetSettingString and GetSettingString
 * restore and save the widget state, and a static set keeps restored guids distinct between
 * instances.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Services;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using TCoreAPI;
using TVChart.Models;
using TVChart.ViewModels;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System.Linq.Expressions;
using I4Framework;

namespace TVChart.Views
{
    public partial class TVChartView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// The XAML DataContext must already be a TVChartViewModel. If it is not, ViewModel is null
        /// and setting its parent throws.
        /// </summary>
        public TVChartView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.webView.Visibility = Visibility.Visible;
            // This channel is only fetched here. The widget subscribes to it later, and only while
            // sync is switched on by a SetSyncSymbol message.
            changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol);
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            ViewModel = this.DataContext as TVChartViewModel;
            ViewModel.parent = this;

            // dt is Unix seconds with "000" appended, so it reads like milliseconds with no
            // sub-second part. For example, 10 seconds gives "10000".
            long unixTime = ((DateTimeOffset)DateTime.Now).ToUnixTimeSeconds();
            m_dtOpenTime = DateTime.Now;
            m_strDT = unixTime.ToString() + "000";
            decimal dt;
            // ck is dt modulo 9876. For the example above, 10000 mod 9876 gives "124". If the
            // parse failed, ck would stay null.
            if (decimal.TryParse(m_strDT, out dt))
            {
                m_strCK = (dt % 9876m).ToString();
            }
            // The hash code also appears in every log prefix and in the guid suffix.
            m_strHashCode = this.GetHashCode().ToString();
            // Each guid is recorded in the process-wide _guidSet. This lets SetSettingString
            // detect when a restored guid is already in use by another widget.
            m_strGuid = Guid.NewGuid().ToString() + "_" + m_strHashCode;
            // stateId starts equal to the guid. After a restore it can differ from the guid, as
            // SetSettingString shows.
            m_strStateId = m_strGuid;
            _guidSet.Add(m_strGuid);

            // The theme is "dark" only when the app property reads exactly "Dark". A missing
            // property defaults to "Dark".
            if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "Dark").ToString().Equals("Dark"))
            {
                m_strTheme = "dark";
            }
            else
            {
                m_strTheme = "light";
            }

            // Each empty global value leaves the field's default in place: an empty domain, no
            // version, symbol "TC.S.SSE.510050" and locale "zhHans".
            string domain = I4Framework.Func.GetAppGlobalPermanentData("TVChartDomain", "", false);
            string version = I4Framework.Func.GetAppGlobalPermanentData("TVChartVersion", "", false);
            string symbol = I4Framework.Func.GetAppGlobalPermanentData("TVChartSymbol", "", false);
            string appCulture = I4Framework.Func.GetAppGlobalPermanentData("AppCulture", "", false);
            string tcSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false);
            if (!string.IsNullOrEmpty(domain))
            {
                m_strDomain = domain;
            }
            if (!string.IsNullOrEmpty(version))
            {
                m_strTVCVersion = version;
            }
            if (!string.IsNullOrEmpty(symbol))
            {
                m_strSymbol = symbol;
            }
            // Only these three cultures are mapped. Any other culture keeps the default "zhHans".
            if (!string.IsNullOrEmpty(appCulture))
            {
                if (appCulture.Equals("zh-CHS"))
                {
                    m_strLocale = "zhHans";
                }
                else if (appCulture.Equals("zh-CHT"))
                {
                    m_strLocale = "zhHant";
                }
                else if (appCulture.Equals("en-US"))
                {
                    m_strLocale = "en";
                }
            }
            if (!string.IsNullOrEmpty(tcSystemName))
            {
                m_strTcSystemName = tcSystemName;
            }

            ViewModel.HeaderHeight = "0";
            TCoreAPI.Logger.Debug(this, "TVChartDomain=" + domain);
            TCoreAPI.Logger.Debug(this, "TVChartVersion=" + version);
            TCoreAPI.Logger.Debug(this, "TVChartSymbol=" + symbol);
            TCoreAPI.Logger.Debug(this, "TVChartAppCulture=" + appCulture);
            TCoreAPI.Logger.Debug(this, "TCSystemName=" + tcSystemName);
            // Navigation is deferred to the Loaded handler. At that point the window, the MDI host
            // and any restored settings may already be available.
            this.Loaded += new RoutedEventHandler(TVChartView_Loaded);
        }

        /// <summary>
        /// Looks under the 32-bit view of HKLM for one fixed client GUID subkey. A missing Clients
        /// key gives null and counts as not installed. A per-user install is not looked at.
        /// </summary>
        private bool WebViewIsInstalled()
        {
            string subKeyName = "SOFTWARE\\WOW6432Node\\Microsoft\\EdgeUpdate\\Clients";
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey registryKey;
            bool isInstalled;
            using (registryKey = localMachine.OpenSubKey(subKeyName))
            {
                if (registryKey != null && registryKey.GetSubKeyNames().Contains("{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
                {
                    isInstalled = true;
                }
                else
                {
                    isInstalled = false;
                }
            }
            return isInstalled;
        }

        /// <summary>
        /// Runs both from the WPF Loaded event and directly from SetSettingString with null
        /// arguments. The first block therefore runs on whichever call comes first.
        /// </summary>
        private void TVChartView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //由拖曳生成Widget時會執行多次Loaded()，所以只有第一次Loaded()才需要執行
                if (m_bIsFirstLoaded)
                {
                    m_bIsFirstLoaded = false;
                    // The timer fires every 30 minutes on a thread-pool thread. CalDT decides
                    // whether a refresh is actually due.
                    m_timerCheckTime = new System.Timers.Timer();
                    m_timerCheckTime.Interval = 30 * 60 * 1000;
                    m_timerCheckTime.Elapsed += new ElapsedEventHandler(CalDT);
                    m_timerCheckTime.Start();
                    // The first navigation carries no action, so "Act" is left out of the
                    // fragment.
                    string wvUrl = GetUrlHash(m_strSymbol);
                    string m_url = GetUrl(wvUrl);

                    // If settings holding a symbol were applied before this first load, the URL
                    // just built already uses that symbol. Clearing the flag stops the second
                    // block below from navigating a second time.
                    if (m_bIsSetSetting && m_bIsExistSymbol)
                    {
                        m_bIsSetSetting = false;
                    }
                    SetWebViewSource(m_url);
                    // Runs at ContextIdle so the MDI host can be attached first. It sends the same
                    // three picker options that OpenSymbolPicker passes as Param, each keyed by
                    // the MDI window's hash code.
                    base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        if (mdiWindow != null)
                        {
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.cUpdateSubAppParameter, "1", "SymbolPickerEnableSynU_" + mdiWindow.GetHashCode().ToString());
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this, new string[]
                            {
                                "[TVChartView_Loaded] SendMessage SymbolPickerEnableSynU_" + mdiWindow.GetHashCode().ToString()
                            });
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.cUpdateSubAppParameter, "", "DisableExchange_" + mdiWindow.GetHashCode().ToString());
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this, new string[]
                            {
                                "[TVChartView_Loaded] SendMessage DisableExchange_" + mdiWindow.GetHashCode().ToString()
                            });
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.cUpdateSubAppParameter, "0", "SelectMode_" + mdiWindow.GetHashCode().ToString());
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this, new string[]
                            {
                                "[TVChartView_Loaded] SendMessage SelectMode_" + mdiWindow.GetHashCode().ToString()
                            });
                        }
                    }));

                    this.webView.DefaultBackgroundColor = System.Drawing.Color.Transparent;
                    // The check happens after navigation was already requested. The dialog is
                    // modal, shows only the OK button and blocks until it is closed.
                    if (!WebViewIsInstalled())
                    {
                        Window win = Window.GetWindow(this);
                        TCoreAPI.DialogWindow dlg = new TCoreAPI.DialogWindow(false)
                        {
                            Owner = win,
                            txtBlock1 = { Text = I4Framework.Func.GetResource("TVChart.ErrorDialog.WebViewNotExist", "未安装 WebView2 执行环境")?.ToString() },
                            btn_no = { Visibility = Visibility.Collapsed },
                            Width = 350
                        };
                        dlg.ShowDialog();
                    }
                }

                //設定webView初始
                m_bIsLoaded = true;
                // m_bIsLoaded, set just above, gates SetSyncSymbol handling. This branch
                // re-navigates when settings with a symbol arrived after the first load had
                // already happened.
                if ((m_bIsSetSetting && m_bIsExistSymbol))
                {
                    m_bIsSetSetting = false;
                    string act = null;
                    // A null act is dropped from the JSON, so this URL matches a plain load.
                    string wvUrl = GetUrlHash(m_strSymbol, act);
                    string m_url = GetUrl(wvUrl);
                    SetWebViewSource(m_url);
                }
                // The current sync state is published on every load, so the symbol search and
                // title bar reflect restored settings.
                SendSetSyncSymbolMessageToSymbolSearch();

                // Symbol info is looked up again on every load. ApplySymbol is deferred to
                // ContextIdle and is skipped when the symbol is unknown.
                m_symbolInfo = TVChartModule.m_objSymbolInfoService.GetSymbolInfo(m_strSymbol);
                if (m_symbolInfo != null)
                {
                    base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        base.ApplySymbol(m_symbolInfo);
                    }));
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// Needs at least four dot-separated parts; otherwise it returns empty. The third part,
        /// with any "U_" prefix removed, is the code, and the fourth is the sub-code. For example,
        /// "A.B.U_C.D" gives code "C" and sub-code "D". The first query returns pipe-separated
        /// entries whose first comma field is a sub-classification name. Each name is queried
        /// again. An entry is kept only if it has at least five parts, its fourth part equals the
        /// sub-code and its fifth part parses as an int. So "A.B.X.D.3" is kept and "A.B.X.D.HOT"
        /// is not. Duplicates across names are all kept.
        /// </summary>
        private string[] GetSymbolSynUList(string symbol)
        {
            string[] symbolArr = symbol.Split('.');
            if (symbolArr.Length < 4)
            {
                return new string[] { };
            }

            string code = symbolArr[2];
            if (code.StartsWith("U_"))
            {
                code = code.Substring(2);
            }
            string subCode = symbolArr[3];

            // An empty or null result means there is no SynU grouping for this code.
            string subClassifications = TVChartModule.m_objQuoteService.GetSymbolClassifications("SYMSELECT", code, "SynU", "", "");
            if (string.IsNullOrEmpty(subClassifications))
            {
                return new string[] { };
            }
            List<string> synUList = new List<string>();
            foreach (var subClassification in subClassifications.Split('|'))
            {
                string subClassificationName = subClassification.Split(',')[0];
                foreach (string synUEntry in TVChartModule.m_objQuoteService.GetSymbolClassifications("SYMSELECT", code, "SynU", subClassificationName, "").Split('|'))
                {
                    string synUSymbol = synUEntry.Split(',')[0];
                    string[] tempSymbolArr = synUSymbol.Split('.');
                    int index;
                    if (tempSymbolArr.Length >= 5)
                    {
                        if (((subCode == tempSymbolArr[3]) && (int.TryParse(tempSymbolArr[4], out index))))
                        {
                            synUList.Add(synUSymbol);
                        }
                    }
                }
            }
            return synUList.ToArray();
        }

        /// <summary>
        /// The symbol goes through SymbolReplace, which also records the reverse mapping. That lets
        /// webView_SourceChanged turn the page's symbol back into the app symbol. Interval is
        /// whatever the page last reported as "r". Null values are ignored, so a null act, a null
        /// interval or an absent SynU list leave no key in the JSON.
        /// </summary>
        private string GetUrlHash(string symbol, string act = null)
        {
            UrlHash srcInfo = new UrlHash
            {
                To = "TVC",
                Symbol = SymbolReplace(symbol),
                Interval = m_strResolution,
                IndicatorType = GetIndicatorType(symbol),
                ShowSymbolType = GetShowSymbolType(),
                Act = act
            };
            // Each related SynU symbol is translated the same way, which also adds it to
            // m_dicSS2Symbol.
            string[] synUList = GetSymbolSynUList(symbol);
            if (synUList.Length > 0)
            {
                srcInfo.SynUSymbolList = synUList.Select(s => SymbolReplace(s)).ToArray();
            }

            return JsonConvert.SerializeObject(srcInfo, new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
            });
        }

        /// <summary>
        /// Values are appended as they are. Null fields, such as tcSystemName when no system name
        /// is set, become empty text. The result looks like "domain?id=…&amp;dt=…&amp;ck=…#{json}".
        /// The version pair is added only when a version was configured.
        /// </summary>
        private string GetUrl(string hash)
        {
            string query = "id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=" + m_strLocale + "&theme=" + m_strTheme + "&tcSystemName=" + m_strTcSystemName + "&stateId=" + m_strStateId;
            if (!string.IsNullOrEmpty(m_strTVCVersion))
            {
                query += "&version=" + m_strTVCVersion;
            }
            return m_strDomain + "?" + query + "#" + hash;
        }

        /// <summary>
        /// Clearing m_bIsCloseWidget records that the state was saved, so Dispose will not write
        /// the close entry to the ini file. If Tag is null, ToString throws, the error is logged
        /// and null is returned.
        /// </summary>
        public override string GetSettingString()
        {
            //因Tag包含SymbolName，所以要儲存tag
            //也保存了Symbol、CompareSymbol、SyncSymbol
            string strResult = null;
            try
            {
                m_bIsCloseWidget = false;
                // An empty symbol or compare symbol is saved as "" rather than null. Sync is saved
                // as "1" or "0", the two values SetSettingString understands.
                strResult = new JObject
                {
                    ["Tag"] = base.Tag.ToString(),
                    ["Guid"] = m_strGuid,
                    ["Symbol"] = string.IsNullOrEmpty(m_strSymbol) ? "" : m_strSymbol,
                    ["CompareSymbol"] = string.IsNullOrEmpty(m_strCompareSymbol) ? "" : m_strCompareSymbol,
                    ["SyncSymbol"] = m_bIsSyncSymbol ? "1" : "0"
                }.ToString(Newtonsoft.Json.Formatting.None, null);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
            return strResult;
        }
        
        /// <summary>
        /// The timer exists only after the first load, so it has to be created before Dispose runs.
        /// The ini entry "TVChart_&lt;guid&gt;" is written only when GetSettingString never ran for
        /// this widget and the settings file already exists. A forced full collection follows the
        /// WebView disposal.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                m_timerCheckTime.Stop();
                m_timerCheckTime.Dispose();

                if (m_bIsCloseWidget && File.Exists(m_strUserSettingPath))
                    TCoreAPI.Util.WriteString("TVChart", "TVChart_" + m_strGuid, m_strGuid, m_strUserSettingPath, "utf-8");

                this.webView.Dispose();
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }
        
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {

        }

        /// <summary>
        /// Sets m_bIsSetSetting so the load logic navigates with the restored symbol. Tag is set
        /// synchronously on the UI thread because this may be called from another thread.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            //設定為SetSettingString，因為需要等待webView的Loaded事件(SetWebViewSource)成功後，再執行SetSymbol
            try
            {
                m_bIsSetSetting = true;
                //解析Setting
                JObject jobj = JsonConvert.DeserializeObject(setting) as JObject;
                if (jobj["Tag"] != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        base.Tag = jobj["Tag"].ToString();
                    }));
                }
                if (jobj["CompareSymbol"] != null)
                {
                    m_strCompareSymbol = jobj["CompareSymbol"].ToString();
                }
                // A SyncSymbol value other than "1" or "0" leaves the current sync flag unchanged.
                if (jobj["SyncSymbol"] != null)
                {
                    string isSyncSymbolStr = jobj["SyncSymbol"].ToString();
                    if (isSyncSymbolStr == "1")
                    {
                        m_bIsSyncSymbol = true;
                    }
                    else if (isSyncSymbolStr == "0")
                    {
                        m_bIsSyncSymbol = false;
                    }
                }
                // m_bIsExistSymbol together with m_bIsSetSetting tells the load logic that a
                // restored symbol needs a navigation.
                if (jobj["Symbol"] != null)
                {
                    m_strSymbol = jobj["Symbol"].ToString();
                    m_bIsExistSymbol = true;
                }
                // The saved guid is adopted as both id and stateId. If another widget in this
                // process already holds it, for example when one layout is restored twice, the id
                // becomes a fresh guid while stateId keeps the saved value. The saved guid itself
                // is added to the set only when it is adopted as the id.
                if (jobj["Guid"] != null)
                {
                    if (!m_strGuid.Equals(jobj["Guid"].ToString()))
                    {
                        m_strGuid = jobj["Guid"].ToString();
                        m_strStateId = m_strGuid;
                        if (_guidSet.Contains(m_strGuid))
                        {
                            m_strGuid = Guid.NewGuid().ToString() + "_" + m_strHashCode;
                        }
                        _guidSet.Add(m_strGuid);
                    }
                }

                WriteLog(m_strGuid ?? "");
                // Calling Loaded directly applies the settings at once. If the real Loaded event
                // has not fired yet, this call runs the first-load block, which builds the URL
                // from the restored symbol and clears the flag. The later real event then does not
                // navigate again.
                TVChartView_Loaded(null, null);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// Only messages whose Guid equals this widget's channel are handled. A picked symbol is
        /// routed by m_status, which OpenSymbolPicker's callers set. Null or "search" replaces the
        /// main symbol; "compare" sets the compare symbol. m_status is reset once a symbol has been
        /// handled.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null && eventPlatformArgs.Guid == channel)
                {
                    switch (eventPlatformArgs.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.SelectSymbol:
                            Application.Current.Dispatcher.Invoke(delegate ()
                            {
                                // The picker may return a list, in which case the last item is
                                // used, or a single SymbolInfoBase.
                                List<SymbolInfoBase> source = eventPlatformArgs.Args as List<SymbolInfoBase>;
                                if (source != null)
                                {
                                    SymbolInfoBase last = source.LastOrDefault();
                                    if (string.IsNullOrEmpty(m_status) || m_status.Equals("search"))
                                    {
                                        this.m_strSymbol = last.Symbol;
                                        this.SearchSymbol();
                                    }
                                    else if (m_status.Equals("compare"))
                                    {
                                        this.m_strCompareSymbol = last.Symbol;
                                        this.CompareSymbol();
                                    }
                                    m_status = null;
                                }
                                else
                                {

                                    SymbolInfoBase symbolInfoBase5 = eventPlatformArgs.Args as SymbolInfoBase;
                                    if (symbolInfoBase5 != null)
                                    {
                                        if (string.IsNullOrEmpty(m_status) || m_status.Equals("search"))
                                        {
                                            this.m_strSymbol = symbolInfoBase5.Symbol;
                                            this.SearchSymbol();
                                        }
                                        else if (m_status.Equals("compare"))
                                        {
                                            this.m_strCompareSymbol = symbolInfoBase5.Symbol;
                                            this.CompareSymbol();
                                        }
                                        m_status = null;
                                    }
                                }
                            });
                            break;
                        // Ignored until the first load has set m_bIsLoaded. The handler always
                        // unsubscribes first, so repeated messages never add OnChangeSymbol twice.
                        case EventPlatformChannelEnum.SetSyncSymbol:
                            {
                                SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs = eventPlatformArgs as SetSyncSymbolEventPlatformArgs;
                                if (setSyncSymbolEventPlatformArgs != null && m_bIsLoaded)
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
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// Deferred to ContextIdle. The state goes both to this widget's event platform and to the
        /// MDI title content, each only when present.
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
            {
                try
                {
                    SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs = new SetSyncSymbolEventPlatformArgs(this, channel)
                    {
                        IsSync = m_bIsSyncSymbol
                    };
                    if (this.eventPlatform != null)
                    {
                        this.eventPlatform.Publish(setSyncSymbolEventPlatformArgs);
                    }
                    if (mdiWindow != null)
                    {
                        mdiWindow.SendMessageToTitleContent(setSyncSymbolEventPlatformArgs);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), bIsException: true);
                }
            }));
        }

        /// <summary>
        /// Only SymbolInfoBase arguments are handled. The update is posted to the UI dispatcher
        /// because the event may arrive on another thread. It always changes the main symbol,
        /// whatever m_status holds.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                EventPlatformArgs symbol = obj as EventPlatformArgs;
                if (symbol != null)
                {
                    object args = symbol.Args;
                    SymbolInfoBase symbolInfo;

                    if ((symbolInfo = (args as SymbolInfoBase)) != null)
                    {

                        base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                        {
                            try
                            {
                                m_strSymbol = symbolInfo.Symbol;

                                this.SearchSymbol();
                            }
                            catch (Exception ex)
                            {
                                WriteLog(string.Format("{0}", ex), bIsException: true);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// The text box mirrors every address change. Addresses with no '#' carry no message and
        /// are skipped.
        /// </summary>
        private void webView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            try
            {
                this.textBox.Text = this.webView.Source.ToString();
                if (string.IsNullOrWhiteSpace(this.webView.Source.ToString()) || this.webView.Source.ToString().IndexOf('#') < 0)
                {
                    return;
                }
                WriteLog(string.Format("[SourceChanged]{0}", this.webView.Source));
                // The whole address is unescaped. The JSON is taken from after the first '#'.
                string jsonData = Uri.UnescapeDataString(this.webView.Source.ToString());
                Newtonsoft.Json.Linq.JObject json = JsonConvert.DeserializeObject(jsonData.Substring(jsonData.IndexOf('#') + 1)) as Newtonsoft.Json.Linq.JObject;


                // Only fragments whose "to" is "AP" are treated as messages from the page.
                // Anything else, including a fragment with no "to", returns here.
                if (json == null || json.Property("to") == null)
                {
                    return;
                }
                if (!((string)json["to"]).Equals("AP"))
                {
                    return;
                }
                // The resolution is stored before the action check. A message that carries only
                // "r" still updates the interval used by the next GetUrlHash.
                if (json.Property("r") != null) { m_strResolution = (string)json["r"]; }
                
                if (json.Property("act") == null)
                {
                    return;
                }
                string action = (string)json["act"];
                switch (action)
                {
                    case "search":
                        {
                            this.m_status = "search";
                            this.OpenSymbolPicker();
                            break;
                        }
                    case "compare":
                        {
                            this.m_status = "compare";
                            this.OpenSymbolPicker();
                            break;
                        }
                    // For reload, changeSymbol and applySymbol, "s" is the page's symbol. It is
                    // mapped back through m_dicSS2Symbol when SymbolReplace recorded it; otherwise
                    // getTcoreSymbol rewrites its prefix.
                    case "reload":
                        {
                            string key = (string)json["s"];
                            if (this.m_dicSS2Symbol.ContainsKey(key))
                            {
                                this.m_strSymbol = this.m_dicSS2Symbol[key];
                            }
                            else
                            {
                                this.m_strSymbol = this.getTcoreSymbol(key);
                            }
                            // Reload only drops the compare symbol and does not navigate.
                            this.m_strCompareSymbol = null;
                            break;
                        }
                    case "changeSymbol":
                        {
                            string key2 = (string)json["s"];
                            if (this.m_dicSS2Symbol.ContainsKey(key2))
                            {
                                this.m_strSymbol = this.m_dicSS2Symbol[key2];
                            }
                            else
                            {
                                this.m_strSymbol = this.getTcoreSymbol(key2);
                            }
                            // changeSymbol also refreshes the tab title from the new symbol.
                            this.setTag();
                            break;
                        }
                    case "applySymbol":
                        {
                            string key3 = (string)json["s"];
                            if (this.m_dicSS2Symbol.ContainsKey(key3))
                            {
                                this.m_strSymbol = this.m_dicSS2Symbol[key3];
                            }
                            else
                            {
                                this.m_strSymbol = this.getTcoreSymbol(key3);
                            }
                            // ApplySymbol runs only when the symbol service knows the symbol.
                            this.m_symbolInfo = TVChartModule.m_objSymbolInfoService.GetSymbolInfo(this.m_strSymbol);
                            if (this.m_symbolInfo != null)
                            {
                                base.ApplySymbol(this.m_symbolInfo);
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// The picker window is requested over the helperWorkerRequestOpenAddNewTabWindow channel.
        /// If the SYMSELECT classification list is empty, the plain picker is used. Otherwise the
        /// TVC picker is used, with the same options that the Loaded handler sends to the MDI
        /// window. The chosen symbol comes back as a SelectSymbol message on this widget's channel.
        /// </summary>
        private void OpenSymbolPicker()
        {
            try
            {
                OpenAddNewTabWidgetEventPlatformArgs openArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, this.channel);
                openArgs.SetChannel(EventPlatformChannelEnum.helperWorkerRequestOpenAddNewTabWindow);
                if (string.IsNullOrEmpty(TVChartModule.m_objQuoteService.GetSymbolClassifications("SYMSELECT", "", "", "", "")))
                {
                    openArgs.Args = MenuGroupItems.MenuSymbolPicker;
                }
                else
                {
                    openArgs.Args = MenuGroupItems.MenuTVC_SymbolPicker;
                    openArgs.Param = JsonConvert.SerializeObject(new
                    {
                        DisableExchange = "",
                        SymbolPickerEnableSynU = "1",
                        SelectMode = "0"
                    }, Newtonsoft.Json.Formatting.None);
                }
                openArgs.IsTopmost = true;
                openArgs.From = mdiWindow;
                // The current symbol is preselected only when symbol info was found for it.
                if (m_symbolInfo != null)
                {
                    openArgs.Symbol = m_symbolInfo.Symbol;
                }
                base.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.helperWorkerRequestOpenAddNewTabWindow).Publish(openArgs);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// Turns an app symbol into the page's form. If "Symbol.SS2" info exists, its first four
        /// parts replace the symbol's first four and the rest is kept. For example, "TC.F.X.Y.Z"
        /// with info "I.F.P.Q" gives "I.F.P.Q.Z". Without that info, prefixes are rewritten; for
        /// example, "TC.F2.A.B.C^D.E" gives "I.F.A.B.C.D.E". An unmatched symbol passes through
        /// unchanged. Errors are logged and null is returned.
        /// </summary>
        private string SymbolReplace(string symbol = null)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                {
                    symbol = this.m_strSymbol;
                }
                string s2ssymbol = TCoreAPI.Util.GetSingleInstrumentInfo("Symbol.SS2", symbol);
                if (string.IsNullOrEmpty(s2ssymbol) || string.IsNullOrWhiteSpace(s2ssymbol))
                {
                    if (symbol.StartsWith("TC.F."))
                    {
                        s2ssymbol = symbol.Replace("TC.F.", "I.F.");
                    }
                    else if (symbol.StartsWith("TC.O."))
                    {
                        s2ssymbol = symbol.Replace("TC.O.", "I.O.");
                    }
                    else if (symbol.StartsWith("TC.F2."))
                    {
                        s2ssymbol = symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
                    }
                }
                else
                {
                    List<string> symbolList = symbol.Split('.').ToList();
                    for (int i = 0; i < 4; i++)
                    {
                        symbolList[i] = s2ssymbol.Split('.')[i];
                    }
                    s2ssymbol = string.Join(".", symbolList.ToArray());
                }
                if (string.IsNullOrEmpty(s2ssymbol))
                {
                    s2ssymbol = symbol;
                }
                // The page form is mapped back to the app symbol, and a later translation of the
                // same page form overwrites the entry.
                m_dicSS2Symbol[s2ssymbol] = symbol;
                WriteLog("[SS2Symbol]" + s2ssymbol);
                return s2ssymbol;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
            return null;
        }

        /// <summary>
        /// Reverses the prefix rewrite without any instrument lookup. A five-part "I.F." symbol
        /// becomes "TC.F.". "I.O." becomes "TC.O.". Other "I.F." symbols become "TC.F2." with the
        /// fifth and sixth parts joined by '^'. For example, "I.F.A.B.C.D.E" becomes
        /// "TC.F2.A.B.C^D.E", and parts after the seventh are not carried over.
        /// </summary>
        private string getTcoreSymbol(string symbol)
        {
            try
            {
                string s2ssymbol=null;
                if (symbol.StartsWith("I.F.") && symbol.Split('.').Length==5)
                {
                    s2ssymbol = symbol.Replace("I.F.", "TC.F."); 
                }
                else if (symbol.StartsWith("I.O."))
                {
                    s2ssymbol = symbol.Replace("I.O.", "TC.O.");
                }
                else if (symbol.StartsWith("I.F."))
                {
                    s2ssymbol = symbol.Replace("I.F.", "TC.F2.");
                    string[] symbolArr = s2ssymbol.Split('.');
                    // Fewer than seven parts makes this indexing throw. The catch then logs the
                    // error and returns the input unchanged.
                    s2ssymbol = symbolArr[0] + "." + symbolArr[1] + "." + symbolArr[2] + "." + symbolArr[3] + "." + symbolArr[4] + "^" + symbolArr[5] + "." + symbolArr[6];
                }
                else
                {
                    s2ssymbol = symbol;
                }
                // The entry is keyed by the page form, in the same direction as SymbolReplace's
                // entries, so the next lookup hits the map.
                m_dicSS2Symbol[symbol] = s2ssymbol;
                return s2ssymbol;

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
            return symbol;
        }

        /// <summary>
        /// Builds the URL with act "search" and applies symbol info to the widget before
        /// navigating. A blank symbol is only logged.
        /// </summary>
        private void SearchSymbol()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.m_strSymbol))
                {
                    string wvUrl = GetUrlHash(m_strSymbol, "search");
                    string m_url = GetUrl(wvUrl);
                    this.m_symbolInfo = TVChartModule.m_objSymbolInfoService.GetSymbolInfo(this.m_strSymbol);
                    if (this.m_symbolInfo != null)
                    {
                        base.ApplySymbol(this.m_symbolInfo);
                    }
                    SetWebViewSource(m_url);
                }
                else
                {
                    WriteLog("[SearchSymbol] m_strSymbol is null", bIsException: true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// The fragment describes the compare symbol, including its indicator and display type.
        /// m_strSymbol itself is left unchanged.
        /// </summary>
        private void CompareSymbol()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.m_strCompareSymbol))
                {
                    string wvUrl = GetUrlHash(m_strCompareSymbol, "compare");
                    string m_url = GetUrl(wvUrl);
                    SetWebViewSource(m_url);
                }
                else
                {
                    WriteLog("[CompareSymbol] m_strCompareSymbol is null", bIsException: true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// The address must be absolute. An empty domain gives an address starting with "?", so the
        /// Uri constructor throws, the error is logged and no navigation happens.
        /// </summary>
        public void SetWebViewSource(string source)
        {
            try
            {
                this.webView.Source = new Uri(source, UriKind.Absolute);
                this.textBox.Text = source;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// Runs on the timer thread. Because it is checked every 30 minutes, a refresh happens
        /// between 23 and 23.5 hours after the last one. It rebuilds dt and ck as the constructor
        /// does, keeps the same guid and navigates synchronously through the UI dispatcher.
        /// </summary>
        private void CalDT(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (DateTime.Now.Subtract(m_dtOpenTime).TotalHours >= 23.0)
                {
                    m_dtOpenTime = DateTime.Now;
                    long unixTime = ((DateTimeOffset)DateTime.Now).ToUnixTimeSeconds();
                    m_strDT = unixTime.ToString() + "000";
                    decimal result;
                    if (decimal.TryParse(m_strDT, out result))
                    {
                        m_strCK = (result % 9876m).ToString();
                    }
                    string wvUrl = GetUrlHash(m_strSymbol, "search");
                    string url = GetUrl(wvUrl);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        SetWebViewSource(url);
                    }));
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins, so ".F.U_" has to be tested before ".F.".
        /// ".iv" gives "0" and ".O." gives "3". ".F.U_" gives "4" when an Underlying value exists,
        /// else "5". Other ".F." symbols give "1" or "6" on the same test. Everything else gives
        /// "2", and an error gives "0".
        /// </summary>
        private string GetIndicatorType(string symbol = null)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                {
                    symbol = this.m_strSymbol;
                }
                if (symbol.Contains(".iv"))
                {
                    return "0";
                }
                else if (symbol.Contains(".O."))
                {
                    return "3";
                }
                else if (symbol.Contains(".F.U_"))
                {
                    string underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", symbol);
                    if (!string.IsNullOrEmpty(underlying))
                    {
                        return "4";
                    }
                    return "5";
                }
                else if (symbol.Contains(".F."))
                {
                    string underlying = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying", symbol);
                    if (!string.IsNullOrEmpty(underlying))
                    {
                        return "1";
                    }
                    else return "6";
                }
                else
                {
                    return "2";
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
            return "0";
        }

        /// <summary>
        /// ".F.U_" symbols give "empty" and TC.O.SSE or TC.O.SZSE symbols give "continuous". Every
        /// other path, including an error, gives "restoration", so the HotMonth comparison does not
        /// change the result.
        /// </summary>
        private string GetShowSymbolType(string symbol = null)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                {
                    symbol = this.m_strSymbol;
                }
                string hotmonth = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth", symbol);
                if (symbol.Contains(".F.U_"))
                {
                    return "empty";
                }
                else if (symbol.StartsWith("TC.O.SSE") || symbol.StartsWith("TC.O.SZSE"))
                {
                    return "continuous";
                }
                else if (((symbol.StartsWith("TC.S") || symbol.StartsWith("TC.F")) && (symbol.EndsWith("HOT") || symbol == hotmonth))||(symbol.StartsWith("TC.S.SSE")))
                {
                    return "restoration";
                }
                else return "restoration";
            }
            catch(Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
            return  "restoration";
        }

        /// <summary>
        /// 設定Tag
        /// </summary>
        private void setTag()
        {
            try
            {
                // With an empty symbol the Tag is left as it is. The title is built synchronously
                // on the UI thread.
                if (!string.IsNullOrEmpty(this.m_strSymbol))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            string title = null;
            
                            // The symbol service's Name is used when it reports a non-empty
                            // SymbolName. Otherwise the name for the app culture is used, as long
                            // as a Name.CHT entry exists.
                            if (TVChartModule.m_objSymbolInfoService.GetSymbolInfo(m_strSymbol) != null && !string.IsNullOrEmpty(TVChartModule.m_objSymbolInfoService.GetSymbolInfo(m_strSymbol).SymbolName))
                            {
                                title = TVChartModule.m_objSymbolInfoService.GetSymbolInfo(m_strSymbol).Name;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(TCoreAPI.Util.GetSingleInstrumentInfo("Name.CHT", this.m_strSymbol)))
                                {
                                    if (Prop.AppCulture == "zh-CHS")
                                    {
                                        title = TCoreAPI.Util.GetSingleInstrumentInfo("Name.CHS", this.m_strSymbol);
                                    }
                                    else if (Prop.AppCulture == "zh-CHT")
                                    {
                                        title = TCoreAPI.Util.GetSingleInstrumentInfo("Name.CHT", this.m_strSymbol);
                                    }
                                    else if (Prop.AppCulture == "en-US")
                                    {
                                        title = TCoreAPI.Util.GetSingleInstrumentInfo("Name.ENG", this.m_strSymbol);
                                    }

                                    // The parts after the fourth are appended with no separator.
                                    // For example, "A.B.C.D.E.F" gives the name plus "EF". With a
                                    // culture other than the three listed, the title is only that
                                    // suffix.
                                    List<string> symbolList = this.m_strSymbol.Split('.').ToList();
                                    symbolList.RemoveRange(0, 4);
                                    foreach (string timeSymbol in symbolList)
                                    {
                                        title += timeSymbol;
                                    }
                                }
                                else
                                {
                                    title = this.m_strSymbol;
                                }
                            }
                            // GetSettingString saves this Tag, so the restored title matches.
                            this.Tag = title;
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("{0}", ex), bIsException: true);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        /// <summary>
        /// Takes the sync flag from the open arguments. If the base call leaves symbol info set, it
        /// also adopts that symbol. No navigation happens here; the URL is built later from
        /// m_strSymbol by the Loaded handler.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            try
            {
                base.SetOpenParameter(openWidgetEventPlatformArgs);
                this.m_bIsSyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;
                if (this.symbolInfo != null)
                {
                    this.m_strSymbol = this.symbolInfo.Symbol;
                    setTag();
                    base.ApplySymbol(symbolInfo);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        private void webView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Marking F5 as handled stops it from reaching the web view, so the page is not
                // reloaded away from the URL this widget built.
                switch (e.Key)
                {
                    case System.Windows.Input.Key.F5:
                        e.Handled = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), bIsException: true);
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // Every log line carries the instance hash code, the calling member and the current
            // symbol.
            TVChartModule.WriteLog("[TVChartView][" + m_strHashCode + "][" + strCaller + "][" + m_strSymbol + "] " + strMsg, bIsException);
        }

        public IEventPlatformFactory eventPlatformFactory;

        public IGobalSetting gobalSetting;

        public TVChartViewModel ViewModel;

        /// <summary>
        /// Dispose writes the close entry to this ini file.
        /// </summary>
        private string m_strUserSettingPath = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Used when neither the global setting nor the saved settings supply a symbol.
        /// </summary>
        private string m_strSymbol = "TC.S.SSE.510050";

        private string m_strCompareSymbol;

        private string m_strGuid;

        private string m_strStateId;

        private string m_strDT;

        private string m_strCK;

        private string m_strHashCode;

        /// <summary>
        /// Set to "search" or "compare" before the picker opens. It decides how the next
        /// SelectSymbol is applied and is reset to null afterwards.
        /// </summary>
        private string m_status;

        private SymbolInfoBase m_symbolInfo;

        /// <summary>
        /// Stays true until GetSettingString runs. Dispose writes the close entry only while it is
        /// still true.
        /// </summary>
        private bool m_bIsCloseWidget = true;

        /// <summary>
        /// Maps page-form symbols to app symbols. SymbolReplace and getTcoreSymbol fill it, and
        /// webView_SourceChanged reads it.
        /// </summary>
        private Dictionary<string, string> m_dicSS2Symbol = new Dictionary<string, string>();

        private readonly string m_strDomain = "";

        private readonly string m_strTVCVersion = "";

        private readonly string m_strLocale = "zhHans";

        private readonly string m_strTheme;

        private bool m_bIsFirstLoaded = true;

        private readonly string m_strTcSystemName;

        /// <summary>
        /// Static, so all instances in the process share it. Entries are only added and never
        /// removed.
        /// </summary>
        private static HashSet<string> _guidSet = new HashSet<string>();

        private IEventPlatform changeSymbolPlatform;

        private bool m_bIsLoaded;

        private bool m_bIsSyncSymbol;

        /// <summary>
        /// Null until the page reports "r". While null, Interval is left out of the fragment.
        /// </summary>
        private string m_strResolution;

        private DateTime m_dtOpenTime;

        private System.Timers.Timer m_timerCheckTime;

        /// <summary>
        /// Set once a saved symbol is restored. Together with m_bIsSetSetting it tells the load
        /// logic to navigate with the restored symbol.
        /// </summary>
        private bool m_bIsExistSymbol;
        private bool m_bIsSetSetting;
    }
}
