/*
 * Base for the browser-hosted widgets. The constructor fixes the instance id, theme, locale,
 * system name, domain and version once, and GetUrl turns them plus a per-view JSON hash into the
 * page address. Subclasses supply InitializeDomain, optionally InitializeVersion, and
 * SetBrowserUrl, which receives what GetUrl builds. WriteLog prefixes messages with the concrete
 * type and calling member before passing them to the module log.
 */
using CefSharp.Wpf;
using I4Framework;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WebView2WidgetWrapper.Interfaces;
using WebView2WidgetWrapper.Models;
using WebView2WidgetWrapper.Utils;
using Point = System.Windows.Point;

namespace WebView2WidgetWrapper.Views
{
    public abstract class WebView2Widget : SimpleSymbolWidget
    {
        #region Private Fields
        private readonly string _name;
        #endregion

        #region Public Fields
        public readonly string Domain;
        public readonly string Version;
        public readonly string Theme;
        public readonly string Locale;
        public readonly string TCSystemName;
        public readonly string HashCode;
        #endregion
        #region Public Fields
        public string Id { get; protected set; }
        #endregion

        #region Constructor
        protected WebView2Widget()
        {
            // Id combines a new GUID with the hash code, e.g. "<guid>_12345678"; subclasses may
            // replace it when restoring settings.
            HashCode = this.GetHashCode().ToString();
            Id = Guid.NewGuid().ToString() + "_" + HashCode;
            _name = this.GetType().Name;
            var theme = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "Dark").ToString();
            //需要转换成暗色亮色
            Theme = theme == "Dark" ? "dark" : "light";
            var locale = I4Framework.Func.GetAppGlobalPermanentData("AppCulture","zh-CHS");
            // Only these three cultures set Locale; for any other it stays null and the URL
            // carries an empty locale.
            if (locale.Equals("zh-CHS")) { Locale = "zhHans"; }
            else if (locale.Equals("zh-CHT")) { Locale = "zhHant"; }
            else if (locale.Equals("en-US")) { Locale = "en"; }
            TCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName");
            // These virtual calls run inside the base constructor, before any subclass constructor
            // body, so overrides must rely only on framework data.
            Domain = InitializeDomain();
            Version = InitializeVersion();
            WriteLog("AppCulture=" + locale);
            WriteLog("TCSystemName="+TCSystemName);
        }
       
        internal virtual string InitializeVersion()
        {
            return "";
        }
       
        /// <summary>
        /// Each overload ends in the virtual GetUrl below; object hashes are first serialised with
        /// ToJsonString.
        /// </summary>
        internal string GetUrl(IJsonSerializable hash)
        {
            return GetUrl(hash.ToJsonString());
        }

        internal string GetUrl(string hash)
        {
            return GetUrl(hash, null);
        }

        internal string GetUrl(IJsonSerializable hash, Dictionary<string, object> paramDict) 
        { 
            return GetUrl(hash.ToJsonString(), paramDict);
        }

        /// <summary>
        /// With paramDict {a=1} and Version "3", the result is
        /// Domain?id=…&amp;hashcode=…&amp;locale=…&amp;theme=…&amp;tcSystemName=…&amp;a=1&amp;version=3#hash.
        /// Extra parameters come before version, and version is left out when empty.
        /// </summary>
        internal virtual string GetUrl(string hash, Dictionary<string, object> paramDict)
        {
            string prefix = $"id={Id}&hashcode={HashCode}&locale={Locale}&theme={Theme}&tcSystemName={TCSystemName}";
            if (paramDict != null)
            {
                foreach (var kvp in paramDict)
                {
                    prefix += string.Format("&{0}={1}", kvp.Key, kvp.Value);
                }
            }
            
            if (!string.IsNullOrEmpty(Version))
            {
                prefix = prefix + "&version=" + Version;
            }

            return $"{Domain}?{prefix}#{hash}";
        }

        internal abstract string InitializeDomain();

        /// <summary>
        /// strCaller is filled from CallerMemberName, so a line reads, e.g.,
        /// "[DailyChartsView][ApplySymbol] symbol is null".
        /// </summary>
        protected virtual void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = "")
        {
            WebView2WidgetWrapperModule.WriteLog($"[{_name}][{strCaller}] {strMsg}", bIsException);
        }

        internal abstract void SetBrowserUrl(string url);

        /// <summary>
        /// Looks up the symbol synchronously but queues the inherited ApplySymbol at ContextIdle
        /// priority. An unknown symbol leaves the title unchanged, and errors are only logged.
        /// </summary>
        protected void UpdateTabTitleBySymbol(string symbol)
        {
            try
            {
                SymbolInfoBase symbolInfo = WebView2WidgetWrapperModule.SymbolInfoService.GetSymbolInfo(symbol);
                if (symbolInfo != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        base.ApplySymbol(symbolInfo);
                    }));
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion
    }
}
