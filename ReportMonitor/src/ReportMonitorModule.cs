/*
 * Prism module that gathers the shared platform services into static properties, registers
 * ReportMonitorView with the ContentReportMonitor region and fills in the ReportMonitor_Monitor
 * entry of the main menu. Prism calls RegisterTypes before OnInitialized, so the hash code used as
 * the log tag is set before anything is logged. Each service property is assigned only while it is
 * still null, so the first module instance to initialize supplies the services that every view
 * reads through these statics. WriteLog adds the module tag to each message and sends it to the
 * common log at Info or Fatal level.
 */
using CommonServiceLocator;
using I4Framework;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using ReportMonitor.Views;
using System;
using System.Windows.Media;

namespace ReportMonitor
{
    public class ReportMonitorModule : IModule
    {
        /// <summary>
        /// Hash code of the module instance, written into every log line. It stays 0 until
        /// RegisterTypes runs, and each later instance overwrites it.
        /// </summary>
        public static int m_intHashCode = 0;

        /// <summary>
        /// Static so that views can reach the services without constructor injection. The private
        /// setters mean only OnInitialized assigns them.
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

        public static IOrderService m_objIOrderService { get; private set; }

        public static IRTDService m_objRTDService { get; private set; }

        public static IAccountService m_objAccountService { get; private set; }

        /// <summary>
        /// Looked up once, when the type is first used. The as-cast leaves the field null if the
        /// resource is missing or is not a SolidColorBrush.
        /// </summary>
        public static SolidColorBrush Foreground_Par = Func.GetResource("ReportMonitor_Foreground_Par") as SolidColorBrush;
        public static SolidColorBrush Foreground_Monitor_Over = Func.GetResource("ReportMonitor_Foreground_Monitor") as SolidColorBrush;

        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            //================================================================================
            // 共用服務下載
            //（前半為Widget共用，後半為ReportMonitor特定需求）
            //================================================================================
            if (m_objContainerProvider == null) { m_objContainerProvider = objContainerProvider; }
            // The quote service comes from the global ServiceLocator factory, not from the
            // container provider passed in.
            if (m_objQuoteService == null) { m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService(); }
            // WriteLog calls m_objCommonLogs without a null check, so logging works only after
            // this line has run.
            if (m_objCommonLogs == null) { m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance(); }
            if (m_objEventPlatformFactory == null) { m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>(); }
            if (m_objLanguageSupport == null) { m_objLanguageSupport = m_objContainerProvider.Resolve<ILanguageSupport>(); }
            if (m_objSymbolInfoService == null) { m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>(); }
            if (m_objGreekServices == null) { m_objGreekServices = m_objContainerProvider.Resolve<IGreeksService>(); }
            if (m_objII4FrameworkService == null) { m_objII4FrameworkService = m_objContainerProvider.Resolve<II4FrameworkService>(); }
            if (m_objIGobalSetting == null) { m_objIGobalSetting = m_objContainerProvider.Resolve<IGobalSetting>(); }
            if (m_objIOrderService == null) { m_objIOrderService = m_objContainerProvider.Resolve<IOrderService>(); }
            if (m_objRTDService == null) { m_objRTDService = m_objContainerProvider.Resolve<IRTDService>(); }
            if (m_objAccountService == null) { m_objAccountService = m_objContainerProvider.Resolve<IAccountService>(); }

            //================================================================================
            //Global Region
            //================================================================================
            IRegionManager regionmanager = objContainerProvider.Resolve<IRegionManager>();
            // Binds the view type to the named region, so Prism creates a ReportMonitorView
            // whenever that region is displayed.
            regionmanager.RegisterViewWithRegion("ContentReportMonitor", typeof(ReportMonitorView));
            var objMenuService = objContainerProvider.Resolve<IMenuManagerFactory>();
            // The menu entry opens a 1000 by 600 window that cannot shrink below 200 by 200 and is
            // hosted in the ReportGroup region group.
            objMenuService.FetchMenuManager(objMenuService.GetMainMenuName()).UpdateMenuItem(MenuGroup.ReportMonitor_Monitor, 90063 /*ReportMonitor-Monitor*/ , new MenuContext
            {
                WindowTitle = "ReportMonitorView",
                Group = MenuGroup.ReportMonitor_Monitor,
                WidgetType = MenuGroupItems.ReportMonitor_Monitor,
                MenuGroupItemIndex = (int)MenuGroupItems.ReportMonitor_Monitor,
                ControlName = "ReportMonitorView",
                Width = 1000,
                Height = 600,
                MinWidth = 200,
                MinHeight = 200,
                RegionType = typeof(ReportMonitorView),
                RegionTypeGroup = "ReportGroup"
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Runs before OnInitialized, so log lines written during initialization already carry
            // this instance's hash code.
            m_intHashCode = GetHashCode();
        }

        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // Exceptions go to Fatal and all other messages to Info. Both use the same prefix, so
            // message "x" from instance 42 is logged as [ReportMonitor][42]x.
            if (bIsException)
            {
                m_objCommonLogs.Fatal(string.Format("[ReportMonitor][{0}]{1}", m_intHashCode, strMsg), 111, "WriteLog", "D:\\GitLab-Runner\\builds\\ZR6tUx9o\\0\\winapp\\i5\\widgets\\ReportMonitor\\ReportMonitor\\ReportMonitorModule.cs");
            }
            else
            {
                m_objCommonLogs.Info(string.Format("[ReportMonitor][{0}]{1}", m_intHashCode, strMsg), 112, "WriteLog", "D:\\GitLab-Runner\\builds\\ZR6tUx9o\\0\\winapp\\i5\\widgets\\ReportMonitor\\ReportMonitor\\ReportMonitorModule.cs");
            }
        }
    }
}
