/*
 * Hosts the IV rank web page inside a WebView2 widget. The constructor works out the page
 * parameters once: a timestamp string, a check value derived from it, a GUID tagged with the
 * view's hash code, the theme, and the domain, culture and system name from global app data. The
 * domain and culture fall back to built-in defaults. The first Loaded event builds the URL from
 * these parameters and passes it to SetWebViewSource, which points the web view at it and shows it
 * in the text box. Each step logs its exceptions as fatal through the module instead of throwing
 * them.
 */
using Microsoft.Web.WebView2.Core;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using I4Framework;
using Puzzle.Predefine.Interfaces.Services;

namespace IVRankList.Views
{
    public partial class IVRankListView : Widget
    {
        /// <summary>
        /// Kept from the constructor. The factory also supplies the quote-received event platform
        /// held in changeSymbolPlatform.
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        private IEventPlatform changeSymbolPlatform;
        private string m_strGuid;
        private string m_strDT;
        private string m_strCK;
        private string m_strHashCode;
        /// <summary>
        /// Default base URL, replaced when the "IVRankDomain" global data is not empty.
        /// </summary>
        private string m_strDomain = "https://ivrank.example/ss2.ivrank/";
        /// <summary>
        /// Default culture. When the URL is built, the only thing checked is whether the culture
        /// contains "CHT".
        /// </summary>
        private string m_strAppCulture = "zh-CHT";
        private string m_strTcSystemName;
        private string m_strTheme;

        /// <summary>
        /// Cleared on the first Loaded event, so repeated Loaded events do not set the page source
        /// again.
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        public IVRankListView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            try
            {
                InitializeComponent();
                changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.TITAN_LV2_QUOTE_RECEIVED);
                this.eventPlatformFactory = eventPlatformFactory;
                this.gobalSetting = gobalSetting;

                // Seconds since the Unix epoch with "000" appended, so the last three digits are
                // always zero. For example, 12 seconds gives "12000".
                long dt = DateTimeOffset.Now.ToUnixTimeSeconds();
                m_strDT = dt.ToString() + "000";
                // The string holds only digits, so the parse succeeds. The check value is the
                // remainder modulo 9876: 12000 % 9876 = 2124. If parsing failed, m_strCK would
                // stay null.
                if (decimal.TryParse(m_strDT, out decimal result))
                {
                    m_strCK = (result % 9876).ToString();
                }
                m_strHashCode = GetHashCode().ToString();
                // The hash code appears here after "_" and is also sent again as its own URL
                // parameter.
                m_strGuid = Guid.NewGuid().ToString() + "_" + m_strHashCode;

                // A missing or empty value keeps the field default. m_strTcSystemName has no
                // default, so in that case it stays null.
                string strDomain = Func.GetAppGlobalPermanentData("IVRankDomain", "");
                string strAppCulture = Func.GetAppGlobalPermanentData("AppCulture");
                string strTcSystemName = Func.GetAppGlobalPermanentData("TCSystemName");
                if (!string.IsNullOrEmpty(strDomain))
                {
                    m_strDomain = strDomain;
                }
                if (!string.IsNullOrEmpty(strAppCulture))
                {
                    m_strAppCulture = strAppCulture;
                }
                if (!string.IsNullOrEmpty(strTcSystemName))
                {
                    m_strTcSystemName = strTcSystemName;
                }

                // "Dark" is also the fallback passed to the lookup. Any other value gives "Light".
                if (Func.GetAppCommonProperty("AppExtendedResources", "Dark").ToString().Equals("Dark"))
                {
                    m_strTheme = "Dark";
                }
                else
                {
                    m_strTheme = "Light";
                }

                WriteLog("HashCode : " + m_strHashCode
                         + " ; Guid : " + m_strGuid
                         + " ; DT : " + m_strDT
                         + " ; CK : " + m_strCK
                         + " ; Domain : " + m_strDomain
                         + " ; AppCulture : " + m_strAppCulture
                         + " ; TcSystemName : " + m_strTcSystemName
                         + " ; Theme : " + m_strTheme);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the view is still created with
                // whichever fields were set before the failure.
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void IVRankListView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_bIsFirstLoaded)
                {
                    m_bIsFirstLoaded = false;
                    String str = null;
                    // Fragment JSON such as {"to":"IVRank","tcSystemName":"X"}. A null system name
                    // produces an empty string value.
                    str = "{\"to\":\"IVRank\"" + ",\"tcSystemName\":\"" + m_strTcSystemName + "\"}";
                    // If the culture contains "CHT", the locale parameter is left out. Any other
                    // culture adds "locale=zh" before the theme. The JSON follows the "#".
                    string strUrl = m_strAppCulture.Contains("CHT") ? m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&theme=" + m_strTheme + "#" + str
                                                                    : m_strDomain + "?id=" + m_strGuid + "&dt=" + m_strDT + "&ck=" + m_strCK + "&hashcode=" + m_strHashCode + "&locale=zh" + "&theme=" + m_strTheme + "#" + str;
                    SetWebViewSource(strUrl);
                }
            }
            catch (Exception ex) { WriteLog(string.Format("{0}", ex), true); }
        }
        public void SetWebViewSource(string source)
        {
            try
            {
                // Logging comes before the assignment, so the address is recorded even if new Uri
                // throws. The text box changes only after the web view source is set.
                WriteLog(source??"");
                webView.Source = new Uri(source);
                textBox.Text = source;
            }
            catch (Exception ex) { WriteLog(string.Format("{0}", ex), true); }
        }
        public override void Dispose()
        {
            try
            {
                // Only the web view is released here.
                webView.Dispose();
            }
            catch (Exception ex) { WriteLog(string.Format("{0}", ex), true); }
        }
        /// <summary>
        /// The widget keeps no settings: setting strings are ignored and GetSettingString returns
        /// null.
        /// </summary>
        public override void SetSettingString(string setting)
        {
        }
        public override string GetSettingString()
        {
            return null;
        }
        public override void SetNewTabParameter(IMdiWindow mdiWindow, Object parameter)
        {
        }
        /// <summary>
        /// Event platform messages are received but not acted on.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        { }

        private void webView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {

        }

        /// <summary>
        /// CallerMemberName fills strCaller with the calling method's name, so log lines read
        /// "[IVRankList][hash][IVRankListView][Caller]message".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            IVRankListModule.WriteLog("[IVRankListView][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}
