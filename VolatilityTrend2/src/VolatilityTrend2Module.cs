/*
 * Prism module entry point. On initialization it resolves the platform services the rest of the
 * program uses and keeps them in static properties, so views such as the chart position dialog
 * reach them without injection. It then reads two app-wide flags, logs the assembly file version
 * and registers the VolatilityTrend2 window in the main menu. WriteLog and SendStatisticsData are
 * static helpers over the cached log service and statistics event platform.
 */
using System.Diagnostics;
using System.Reflection;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.Views;
using System.IO;
using SciChart.Charting.Visuals;
using CommonServiceLocator;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

namespace VolatilityTrend2
{
    public class VolatilityTrend2Module : IModule
    {
        /// <summary>
        /// Each static service is set only while it is still null, so the first OnInitialized call
        /// fixes it and later calls keep those instances.
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }
        public static ICommonLogs m_objCommonLogs { get; private set; }
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }
        public static IQuoteService m_objQuoteService { get; private set; }
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }
        public static IGreeksService m_objGreekServices { get; private set; }
        public static II4FrameworkService m_objII4FrameworkService { get; private set; }
        public static IGobalSetting m_objIGobalSetting { get; private set; }
        public static bool m_bIsDebugMode { get; private set; }
        public static IEventPlatform SendStatisticsDataPlatform { get; private set; }
        public static bool ShowColorPaletteBtn { get; private set; }

        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            // Read first but logged only after the log service is resolved below.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            const string licenseKey = "<SCICHART-RUNTIME-LICENSE-KEY>";
            SciChartSurface.SetRuntimeLicenseKey(licenseKey);

            if (m_objContainerProvider == null)
            {
                m_objContainerProvider = objContainerProvider;
            }

            if (m_objQuoteService == null)
            {
                // The quote service comes from the global ServiceLocator through its factory, not
                // from the Prism container.
                var objQuoteServiceFactory = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>();
                m_objQuoteService = objQuoteServiceFactory.FetchQuoteService();
            }

            if (m_objCommonLogs == null)
            {
                m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (m_objEventPlatformFactory == null)
            {
                m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>();
            }

            if (m_objLanguageSupport == null)
            {
                m_objLanguageSupport = m_objContainerProvider.Resolve<ILanguageSupport>();
            }

            if (m_objSymbolInfoService == null)
            {
                m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>();
            }

            if (m_objGreekServices == null)
            {
                m_objGreekServices = m_objContainerProvider.Resolve<IGreeksService>();
            }

            if (m_objII4FrameworkService == null)
            {
                m_objII4FrameworkService = m_objContainerProvider.Resolve<II4FrameworkService>();
            }

            if (m_objIGobalSetting == null)
            {
                m_objIGobalSetting = m_objContainerProvider.Resolve<IGobalSetting>();
            }

            // Fetched only if the factory was resolved; while it stays null, SendStatisticsData
            // does nothing.
            if (SendStatisticsDataPlatform == null && m_objEventPlatformFactory != null)
            {
                SendStatisticsDataPlatform = m_objEventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.Ext);
            }

            WriteLog("Version:" + fileVersion.FileVersion);

            var objMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            var objMenuManager = objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName());

            // Only an app property of exactly "1" turns on the palette button or debug mode; the
            // defaults "0" and "" leave both off.
            ShowColorPaletteBtn = m_objII4FrameworkService.GetAppCommonProperty("VolatilityTrend2_ShowColorPaletteBtn", "0") == "1";

            if (m_objII4FrameworkService.GetAppCommonProperty("VolatilityTrend2_DebugMode", "") == "1")
            {
                WriteLog("enable debug mode");
                m_bIsDebugMode = true;
            }
            else
            {
                m_bIsDebugMode = false;
            }
            
            // Registers the window opened from the main menu: VolatilityTrend2View in the
            // ContentRegionVolatilityTrend2 region, with a default size of 1383x731 and a minimum
            // of 300x200.
            objMenuManager.UpdateMenuItem(MenuGroup.Default, 90020, new MenuContext()
            {
                WindowTitle = "VolatilityTrend2",
                Group = MenuGroup.Default,
                WidgetType = MenuGroupItems.MENU_TrackVolatility,
                RegionName = "ContentRegionVolatilityTrend2",
                ControlName = "VolatilityTrend2",
                Width = 1383,
                Height = 731,
                MinWidth = 300,
                MinHeight = 200,
                Left = 0,
                Top = 0,
                RegionType = typeof(VolatilityTrend2View),
                MdiChildMaskRegionType = MenuGroupItems.DisplaySetting.ToString(),
            });
        }

        /// <summary>
        /// Registers nothing; the services this module uses are resolved in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public static void SendStatisticsData(int hashCode, string action)
        {
            // Publishes a (hashCode, action) tuple on the Ext channel platform.
            SendStatisticsDataPlatform?.Publish(Tuple.Create(hashCode, action));
        }

        /// <summary>
        /// Tags each message with [VolatilityTrend2] and logs it as Fatal when flagged as an
        /// exception, otherwise as Info. OnInitialized must have set the log service before this is
        /// called.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException == true)
            {
                m_objCommonLogs.Fatal("[VolatilityTrend2]" + strMsg);
            }
            else
            {
                m_objCommonLogs.Info("[VolatilityTrend2]" + strMsg);
            }
        }
    }
}
