/*
 * Hosts a web page in a WebView2 control as a docked widget. The constructor derives theme,
 * locale, system name, domain and version from application data and builds a per-instance id. On
 * the first Loaded event it checks for the WebView2 runtime and either shows an error dialog or
 * navigates to the URL made by GetUrl from GetUrlHashString. GetSettingString saves Tag and the id
 * as compact JSON, and SetSettingString restores them and navigates again so the page receives the
 * saved id. Every error is logged through the module's static WriteLog rather than rethrown.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using M2_VolatilityTermStructure.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using TCoreAPI;

namespace M2_VolatilityTermStructure.Views
{
    /// <summary>
    /// VTSView.xaml 的交互逻辑
    /// </summary>
    public partial class VTSView : SimpleSymbolWidget
    {

        /// <summary>
        /// "dark" when AppExtendedResources reads "Dark", which is also its default, and "light"
        /// for anything else.
        /// </summary>
        private readonly string _theme;
        /// <summary>
        /// Stays null when the culture is none of the three handled values, and a null concatenates
        /// as empty, giving "locale=" in the URL.
        /// </summary>
        private readonly string _locale;
        private readonly string _tcSystemName;

        private readonly string _domain;
        private readonly string _version;
        /// <summary>
        /// Not readonly because SetSettingString replaces it with the saved id.
        /// </summary>
        private string _guid;
        private string _hashCode;
        private readonly string _userSettingPath = Prop.AppRootPath + "UserSetting.ini";

        public VTSView()
        {
            InitializeComponent();
            this._hashCode = this.GetHashCode().ToString();
            // Format is "<new guid>_<hash code>", for example "…-9c1f_4711", so two views never
            // share an id even before settings are restored.
            this._guid = Guid.NewGuid().ToString()+"_"+_hashCode;

            if (Func.GetAppCommonProperty("AppExtendedResources", "Dark").ToString() == "Dark")
            {
                _theme = "dark";
            }
            else
            {
                _theme = "light";
            }

            var culture = Func.GetAppGlobalPermanentData("AppCulture", "zh-CHS");
            if (culture.Equals("zh-CHS"))
            {
                _locale = "zhHans";
            }
            else if (culture.Equals("zh-CHT"))
            {
                _locale = "zhHant";
            }
            else if (culture.Equals("en-US"))
            {
                _locale = "en";
            }

            // An empty default still yields a "tcSystemName=" parameter with no value.
            _tcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "");

            // read url
            _domain = Func.GetAppGlobalPermanentData("VTSDomain","");
            _version = Func.GetAppGlobalPermanentData("VTSVersion", "");
            Logger.Debug(this, "VTSDomain=" + _domain);
            Logger.Debug(this, "VTSVersion=" + _version);
            Logger.Debug(this, "AppCulture=" + culture);
            Logger.Debug(this, "TCSystemName=" + _tcSystemName);
            // The handler unsubscribes itself, so navigation happens only on the first load even
            // though WPF raises Loaded again whenever the control re-enters the visual tree.
            this.Loaded += VTSView_Loaded;
        }

        private void VTSView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {                
                this.Loaded -= VTSView_Loaded;
                // Returning here leaves WebView.Source unset, so the widget stays blank after the
                // dialog closes.
                if(!WebViewIsInstalled())
                {
                    var parent = Window.GetWindow(this);
                    DialogWindow dialog = new DialogWindow(false)
                    {
                        Owner = parent,
                        txtBlock1 =
                        {
                            Text =  Func.GetResource("VTSChart.ErrorDialog.WebViewNotExist", "未安装 WebView2 执行环境").ToString()
                        },
                        btn_no =
                        {
                            Visibility = Visibility.Collapsed
                        },
                        Width = 350
                    };
                    // Modal, so the loaded handler waits here until the user dismisses the dialog.
                    dialog.ShowDialog();
                    return;
                }

                var hashStr = GetUrlHashString();
                var url = GetUrl(hashStr);
                WebView.Source = new Uri(url);

            }
            catch (Exception ex)
            {
                // Also catches a UriFormatException from new Uri when _domain is empty, because
                // the URL then starts with "?" and is relative.
                WriteLog($@"{ex}", true);
            }
        }

        private bool WebViewIsInstalled()
        {
            // 这是 WebView2 存储在注册表中的路径
            string keyPath = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients";

            // Asks the WebView2 loader first, which finds per-user and per-machine installs.
            try
            {
                // The loader returns a version string when a runtime is found; when none is found
                // it throws WebView2RuntimeNotFoundException, which is swallowed so the registry
                // check runs next.
                if (!string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString()))
                {
                    return true;
                }
            }
            catch (WebView2RuntimeNotFoundException)
            {
            }

            // Otherwise checks this one key under HKLM; a missing key or missing client GUID counts as
            // not installed.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key != null)
                {
                    // Only the subkey names are compared; no values under them are read.
                    var subKeys = key.GetSubKeyNames();
                    // WebView2 的注册表项的名称可能略有不同，但通常都包含这个 GUID
                    if (subKeys.Contains("{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
                    {
                        return true; // WebView2 已经安装
                    }
                }
            }
            return false; // 没有找到注册表项
        }

        public override string GetSettingString()
        {
            try
            {
                // Produces, for example, {"Tag":"VTS","Guid":"…_4711"}; a null Tag makes
                // Tag.ToString() throw, which leads to the empty-string return.
                JObject xml = new JObject
                {
                    { "Tag", Tag.ToString() },
                    {"Guid", _guid}
                };
                var strSetting = xml.ToString(Formatting.None);
                WriteLog($@"Setting: " + strSetting);

                return strSetting;
            }
            catch (Exception e)
            {
                WriteLog($@"{e}", true);
            }

            // Reached only after an exception, so callers get "" instead of a partial setting.
            return "";
        }
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }
        public override void SetSettingString(string setting)
        {
            try
            {
                // A string that parses but is not a JSON object gives null here, and the next line
                // then throws; that exception is caught and logged.
                var jobj = JsonConvert.DeserializeObject(setting) as JObject;
                if (jobj["Tag"] != null)
                {
                    // Dispatcher.Invoke sets Tag on the UI thread, because this method may be
                    // called from another thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Tag = jobj["Tag"].ToString();
                    });
                }
                // Without a saved Guid the constructor's id is kept.
                if (jobj["Guid"] != null)
                {
                    _guid = jobj["Guid"].ToString();
                }

                WriteLog($@"Guid: " + _guid);

                // Navigates again with the current id; if the Loaded handler already set a Source,
                // this assignment replaces it.
                var hashStr = GetUrlHashString();
                var url = GetUrl(hashStr);
                WebView.Source = new Uri(url);
            }
            catch (Exception e)
            {
                WriteLog($@"{e}", true);
            }
        }

        private void WebView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Marks F5 as handled so later handlers for this key event skip it.
                if (e.Key == Key.F5)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog($@"{ex}", true);
            }
        }

        private void WebView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
        }
        /// <summary>
        /// A null act is dropped by NullValueHandling.Ignore, so the default call yields the
        /// indented JSON {"to": "TVC"} with line breaks, and that text becomes the fragment.
        /// </summary>
        private string GetUrlHashString(string act = null)
        {
            var url = new UrlHash
            {
                To = "TVC",
                Act = act
            };
            return JsonConvert.SerializeObject(url, new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        private string GetUrl(string hash)
        {
            // With domain D, id g_1, hash 1, locale en, theme dark and system S, this gives
            // "D?id=g_1&hashcode=1&locale=en&theme=dark&tcSystemName=S", and values are added
            // without escaping.
            var urlParmas = "id=" + _guid + "&hashcode=" + _hashCode + "&locale=" + _locale + "&theme=" + _theme + "&tcSystemName=" + _tcSystemName;
            // An empty version omits the parameter entirely instead of sending "version=".
            if (!string.IsNullOrEmpty(_version))
            {
                urlParmas += "&version=" + _version;
            }
            // Everything after "#" is the JSON from GetUrlHashString.
            var url = _domain + "?" + urlParmas + "#" + hash;
            return url;
        }
        /// <summary>
        /// Exceptions from disposing the control are logged and not rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                
                WebView.Dispose();
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
            catch (Exception e)
            {
                WriteLog($@"{e}", true);
            }
        }

        /// <summary>
        /// Adds a view tag and the calling member's name, so a call from SetSettingString logs
        /// "[M2_VTS][hash][TVChartView][SetSettingString] Guid: …".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = "")
        {
            M2_VolatilityTermStructureModule.WriteLog($"[TVChartView][{strCaller}] " + strMsg, bIsException);
        }
    }
}
