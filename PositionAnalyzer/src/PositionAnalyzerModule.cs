/*
 * Prism module that plugs the position analyzer into the host. When the host calls OnInitialized,
 * it sets the chart runtime license, resolves shared services into static properties, registers
 * PositionAnalyzerView for its region and rewrites the main-menu entry that opens it. Views and
 * helpers read these static properties directly, so the properties hold values only after
 * OnInitialized has run. WriteLog and SendStatisticsData depend on that setup.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using PositionAnalyzer.Views;
using Puzzle;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Diagnostics;
using System.Reflection;

namespace PositionAnalyzer
{
  
    public class PositionAnalyzerModule : IModule
    {
        #region Property

        /// <summary>
        /// Static service handles shared by the whole plugin. Each one is null until OnInitialized
        /// assigns it, and the private setters mean only this class can change them.
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }
        public static ICommonLogs m_objCommonLogs { get; private set; }
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        public static IGobalSetting m_objIGobalSetting { get; private set; }
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }
        public static IOrderService m_objOrderService { get; private set; }
        public static ITradingSessionService m_objTradingSessionService { get; private set; }
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }
        public static IQuoteService m_objQuoteService { get; private set; }
        public static IGreeksService m_objGreekServices { get; private set; }
        public static II4FrameworkService m_objII4FrameworkService { get; private set; }
        /// <summary>
        /// True only when the app-wide property PositionAnalyzer_DebugMode equals exactly "1" at
        /// initialization. Any other value, including a missing one, leaves it false.
        /// </summary>
        public static bool m_bIsDebugMode { get; private set; }

        /// <summary>
        /// Channel for usage statistics. It stays null if the event platform factory could not be
        /// resolved, and in that case SendStatisticsData does nothing.
        /// </summary>
        public static IEventPlatform SendStatisticsDataPlatform { get; private set; }
        #endregion
        #region Implementation

       

        /// <summary> ConnectChanged System Initialized</summary>
        /// <param name="containerProvider">container provider</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The version is read from the file of the executing assembly and written to the log
            // once the logger below is available.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            // 先初始化授權碼
            SciChart.Charting.Visuals.SciChartSurface.SetRuntimeLicenseKey("<SCICHART_RUNTIME_LICENSE_KEY>");

            // Language support and the logger are resolved first because WriteLog, called a few
            // lines later, dereferences m_objCommonLogs. Unlike the services further down, these
            // two are reassigned on every call.
            PositionAnalyzerModule.m_objLanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            PositionAnalyzerModule.m_objCommonLogs = (containerProvider.Resolve<ICommonLogsFactory>()).GetInstance();

            // The same key names the region, the menu window title and the control name, which
            // ties the menu entry to the view registered in the next lines.
            string strReportKey = "PositionAnalyzerView";

            // Region RegisterViewWithRegion
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion(strReportKey, typeof(PositionAnalyzerView));

               
            // The main menu manager is fetched here and used at the end of this method to override
            // the menu item.
            IMenuManagerFactory f = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager menu = f.FetchMenuManager(f.GetMainMenuName());

           
           


            #region Get APP Common config

            WriteLog("Version:" + myFileVersionInfo.FileVersion);

            #endregion

            #region Init Run

            // Each service is resolved only while its property is still null, so a repeated
            // OnInitialized keeps the instances from the first run.
            if (PositionAnalyzerModule.m_objContainerProvider == null)
            {
                PositionAnalyzerModule.m_objContainerProvider = containerProvider;
            }
            
            if (PositionAnalyzerModule.m_objIGobalSetting == null)
            {
                PositionAnalyzerModule.m_objIGobalSetting = m_objContainerProvider.Resolve<IGobalSetting>();
            }

            if (PositionAnalyzerModule.m_objSymbolInfoService == null)
            {
                PositionAnalyzerModule.m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>();
            }
            
            if (PositionAnalyzerModule.m_objOrderService == null)
            {
                PositionAnalyzerModule.m_objOrderService = m_objContainerProvider.Resolve<IOrderService>();
            }


            if (PositionAnalyzerModule.m_objEventPlatformFactory == null)
            {
                PositionAnalyzerModule.m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>();
            }
            
            if (PositionAnalyzerModule.m_objTradingSessionService == null)
            {
                PositionAnalyzerModule.m_objTradingSessionService = m_objContainerProvider.Resolve<ITradingSessionService>();
            }
            
            if (PositionAnalyzerModule.m_objQuoteService == null)
            {
                // The quote service is obtained through a factory from CommonServiceLocator, not
                // from the Prism container used for the other services.
                PositionAnalyzerModule.m_objQuoteService = (CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>()).FetchQuoteService();
            }

            if (PositionAnalyzerModule.m_objGreekServices == null)
            {
                PositionAnalyzerModule.m_objGreekServices = m_objContainerProvider.Resolve<IGreeksService>();
            }

            if (PositionAnalyzerModule.m_objII4FrameworkService == null)
            {
                PositionAnalyzerModule.m_objII4FrameworkService = m_objContainerProvider.Resolve<II4FrameworkService>();
            }

            // When the property is absent, the default is an empty string, which leaves debug mode
            // off.
            string moduleConfigPath = PositionAnalyzerModule.m_objII4FrameworkService.GetAppCommonProperty("PositionAnalyzer_DebugMode", "");

            if (moduleConfigPath == "1")
            {
                WriteLog("enable debug mode");
                PositionAnalyzerModule.m_bIsDebugMode = true;
            }
            else
            {
                PositionAnalyzerModule.m_bIsDebugMode = false;
            }

            if (SendStatisticsDataPlatform == null
                && PositionAnalyzerModule.m_objEventPlatformFactory != null)
            {
                // The statistics channel is fetched once. Later calls keep the first platform.
                SendStatisticsDataPlatform = PositionAnalyzerModule.m_objEventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SEND_STATISTICS_DATA);
            }

            #endregion

           

            #region 覆寫MainMenu中的WidgetMenu及SideDockItemMenu

            // Overrides the position-analyzer item of the quote menu group. Opening that item
            // creates a window hosting PositionAnalyzerView at 850 by 540, which can shrink to 320
            // by 320.
            menu.UpdateMenuItem(Puzzle.Predefine.Enum.Menu.MenuGroup.MGP_DEFINE_QTMENU, (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.MGPQM_COLUMN_POSITIONANALYZER,
                new Puzzle.Predefine.Domains.Menu.MenuContext()
                {
                    

                    WindowTitle = strReportKey,
                    Group = Puzzle.Predefine.Enum.Menu.MenuGroup.MGP_DEFINE_QTMENU,
                    WidgetType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.MGPQM_COLUMN_POSITIONANALYZER,
                    MenuGroupItemIndex = (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.MGPQM_COLUMN_POSITIONANALYZER,

                    // Region Window普通模式設定
                    ControlName = strReportKey,
                    Width = 850,
                    Height = 540,

                    // Window最小化
                    MinWidth = 320,
                    MinHeight = 320,

                    RegionType = typeof(PositionAnalyzerView),
                    MdiChildMaskRegionType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.MGPQU_WIDGETMENU_INSTRUMENTCONTAINER.ToString(),
                    SymbolPickerMergeUsePortfolio = false,



                });


           

            #endregion

       
        }

        /// <summary> Reg Types </summary>
        /// <param name="containerRegistry">container Registry</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>
        /// Publishes the pair (hashCode, action) on the statistics channel. Before initialization,
        /// or when no channel exists, the call is silently skipped.
        /// </summary>
        public static void SendStatisticsData(int hashCode, string action)
        {
            SendStatisticsDataPlatform?.Publish(Tuple.Create(hashCode, action));
        }

        /// <summary> To Put the log information </summary>
        /// <param name="strMsg">register msg</param>
        /// <param name="bIsException">is Exception</param>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // Every message gets the "[PositionAnalyzer]" prefix, and the flag sends it to Fatal
            // instead of Info. This requires m_objCommonLogs to have been set by OnInitialized.
            if (bIsException)
            {
                PositionAnalyzerModule.m_objCommonLogs.Fatal("[PositionAnalyzer]" + strMsg);
            }
            else
            {
                PositionAnalyzerModule.m_objCommonLogs.Info("[PositionAnalyzer]" + strMsg);
            }
        }

  
        #endregion Implementation
    }
}
