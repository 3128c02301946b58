/*
 * Hosts a Chromium browser that shows a volatility cone page for the underlying of one product
 * class. State is kept as three codes (exchange, class, symbol type) plus the resolved symbol.
 * ApplyClassTypeInfo stores the codes, looks up the underlying of the class's first symbol and
 * passes it to ApplySymbol, which builds the URL with a fixed two-week interval. Saved settings,
 * new-tab parameters and AddNewTab messages all lead into ApplyClassTypeInfo. The browser exists
 * only after Loaded, so Loaded rebuilds the class from the stored codes and applies it again.
 */
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using WebView2WidgetWrapper.Interfaces;
using WebView2WidgetWrapper.Models;
using WebView2WidgetWrapper.Utils;

namespace WebView2WidgetWrapper.Views
{
    /// <summary>
    /// VolatilityConesView.xaml 的交互逻辑
    /// </summary>
    public partial class VolatilityConesView : WebView2Widget
    {
        #region Private Fields
        /// <summary>
        /// Set only by ApplySymbol with a non-blank underlying; while it is empty, ApplyClass fills
        /// this view instead of opening tabs.
        /// </summary>
        private string _symbol;
        /// <summary>
        /// Together with the two fields below, this is the key GetClassTypeInfo uses to rebuild the
        /// class on load and after restore.
        /// </summary>
        private string _classTypeInfoCode;
        private string _exchangeCode;
        private string _symbolType;
        private CefSharp.Wpf.ChromiumWebBrowser _chromiumWebBrowser;
        #endregion

        #region  Constructor
        public VolatilityConesView()
        {
            InitializeComponent();

            Loaded += VolatilityConesView_Loaded;
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Runs once, because the handler detaches itself. If SetSettingString or
        /// SetNewTabParameter already stored codes, the class is looked up again so the page loads
        /// into the new browser; if the lookup returns null, nothing is shown.
        /// </summary>
        private void VolatilityConesView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Loaded -= VolatilityConesView_Loaded;

                _chromiumWebBrowser = new CefSharp.Wpf.ChromiumWebBrowser();
                /* Add a browser to the page. */
                MainGrid.Children.Add(_chromiumWebBrowser);
                /* Avoid system key conflict in CEF. */
                _chromiumWebBrowser.KeyboardHandler = new CEFKeyBoardHandler();

                ClassTypeInfo typeInfo = WebView2WidgetWrapperModule.SymbolInfoService.GetClassTypeInfo(_exchangeCode, _classTypeInfoCode, _symbolType);
                ApplyClassTypeInfo(typeInfo);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region IMdiChildContent Members
        /// <summary>
        /// Writes indented JSON with the symbol and the three codes; on failure the error is logged
        /// and null is returned.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var json = new JObject()
                {
                    ["Symbol"] = _symbol,
                    ["ExchangeCode"] = _exchangeCode,
                    ["ClassTypeInfoCode"] = _classTypeInfoCode,
                    ["SymbolType"] = _symbolType
                };

                string sSetting = json.ToString(Newtonsoft.Json.Formatting.Indented);
                WriteLog("Setting: " + sSetting);

                return sSetting;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return null;
        }

        /// <summary>
        /// Only a ClassTypeInfo parameter is used; any other value is ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is ClassTypeInfo classTypeInfo)
            {
                ApplyClassTypeInfo(classTypeInfo);
            }
        }
        #endregion

        #region IMdiChildContent Setting Members
        /// <summary>
        /// The class is looked up from the three saved codes, then ApplyClassTypeInfo derives the
        /// shown symbol from it.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                WriteLog("Setting: " + setting);

                // Invalid JSON throws here and is logged; missing keys give null codes.
                var json = JObject.Parse(setting);
                string symbol = json["Symbol"]?.ToString();
                string exchangeCode = json["ExchangeCode"]?.ToString();
                string classTypeInfoCode = json["ClassTypeInfoCode"]?.ToString();
                string symbolType = json["SymbolType"]?.ToString();

                ClassTypeInfo typeInfo = WebView2WidgetWrapperModule.SymbolInfoService.GetClassTypeInfo(exchangeCode, classTypeInfoCode, symbolType);
                ApplyClassTypeInfo(typeInfo);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Called from the base constructor; the value becomes the base Domain used as the URL
        /// prefix.
        /// </summary>
        internal override string InitializeDomain()
        {
            var volatilityConesDomain = I4Framework.Func.GetAppGlobalPermanentData("VolatilityConesDomain");
            WriteLog(volatilityConesDomain);
            return volatilityConesDomain;
        }

        /// <summary>
        /// Same timing as InitializeDomain; a null or empty value leaves version out of the URL.
        /// </summary>
        internal override string InitializeVersion()
        {
            var version = I4Framework.Func.GetAppGlobalPermanentData("VolatilityConesVersion");
            WriteLog(version);
            return version;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handles only AddNewTab messages on this widget's channel. The list of classes is passed
        /// on with the IsAddNewTab flag, which ApplyClass only logs.
        /// </summary>
        protected override void OnEventPlatformMessage(Object obj)
        {
            try
            {
                if (obj is EventPlatformArgs eventPlatformArgs
                    && eventPlatformArgs.Guid == GetChannelId())
                {
                    switch (eventPlatformArgs.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.AddNewTab:
                            var args = obj as AddNewTabEventPlatformArgs;
                            if (eventPlatformArgs.Args is List<ClassTypeInfo> arrVariety)
                            {
                                ApplyClass(arrVariety, args.IsAddNewTab);
                            }
                            break;
                        default: break;
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// While _symbol is empty, each class that has symbols is applied to this view; once one
        /// succeeds, _symbol is set and the rest open as new tabs. For example, with [A (no
        /// symbols), B, C], A is skipped, B fills this view and C is added as a tab. C's last
        /// AddTab argument is false, because that argument is true only for index 0.
        /// </summary>
        private void ApplyClass(List<ClassTypeInfo> arrVariety, bool isAddNewTab)
        {
            for (int i = 0; i < arrVariety.Count; i++)
            {
                WriteLog($"AddTab. VarietyName:{arrVariety[i].Name}, IsLast:{i == arrVariety.Count - 1}, IsAddNewTab:{isAddNewTab}");
                if (string.IsNullOrEmpty(_symbol))
                {
                    if (arrVariety[i].SymbolInfoHashSet.Count > 0)
                    {
                        ApplyClassTypeInfo(arrVariety[i]);
                    }
                }
                else MdiWindow?.AddTab(arrVariety[i], arrVariety[i].Name, i == 0);
            }
        }

        /// <summary>
        /// Null is ignored. The codes are stored before the underlying lookup, so they are still
        /// saved when that lookup fails. An empty SymbolInfoHashSet makes First throw; the error is
        /// logged and the title and page stay unchanged.
        /// </summary>
        private void ApplyClassTypeInfo(ClassTypeInfo typeInfo)
        {
            try
            {
                if (typeInfo == null)
                {
                    return;
                }
                _exchangeCode = typeInfo.ExchangeInfo.Code;
                _symbolType = typeInfo.ExchangeInfo.SymbolType.ToString();
                _classTypeInfoCode = typeInfo.Code;
                // The shown symbol is the underlying of the set's first entry, not the class code
                // itself.
                string commodities = WebView2WidgetWrapperModule.SymbolInfoService.GetUnderlying(typeInfo.SymbolInfoHashSet.First().Symbol);
                if (string.IsNullOrWhiteSpace(commodities))
                {
                    WriteLog("symbol is null", true);
                    return;
                }
                // The tab title is set from the class name before the page is loaded.
                ApplyTitle(typeInfo.Name);
                ApplySymbol(commodities);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void ApplySymbol(string symbol)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(symbol))
                {
                    WriteLog("symbol is null", true);
                    return;
                }

                // Setting _symbol here ends ApplyClass's fill-this-view phase.
                _symbol = symbol;
                // The interval is fixed at "2w"; only the symbol, converted by GetSS2Symbol,
                // varies.
                var url = GetUrl(new VolatilityConesURLHash
                {
                    To = "WEB",
                    Symbol = Utils.Symbol.GetSS2Symbol(symbol),
                    Interval = "2w"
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
        /// Synchronous on the application dispatcher. A URL set before Loaded creates the browser
        /// is dropped, and Loaded reapplies the class.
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

        /// <summary>
        /// Releases the browser, then forces a full blocking collection; a view that never loaded
        /// has a null browser, and the exception is logged.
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
    }
}
