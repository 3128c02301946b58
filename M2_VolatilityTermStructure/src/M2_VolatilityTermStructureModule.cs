/*
 * Bootstraps the volatility term structure widget inside a Prism host. RegisterTypes registers no
 * types and only records the module instance's hash code, which later tags every log line.
 * OnInitialized then fills a set of public static service references, registers VTSView with the
 * ContentVTS region and points a main-menu entry at it. The statics are shared with the rest of
 * the widget, so views read services and log through this class. WriteLog needs OnInitialized to
 * have run first, because it calls the static log instance without a null check.
 */
using I4Framework;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using M2_VolatilityTermStructure.Views;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Interfaces.Services.Order;


namespace M2_VolatilityTermStructure
{
    public class M2_VolatilityTermStructureModule : IModule
    {
        /// <summary>
        /// Set from RegisterTypes and stays 0 until then, so any earlier log line would carry [0].
        /// </summary>
        public static int m_intHashCode = 0;

        /// <summary>
        /// Each static below is assigned only while still null, so the first module initialization
        /// in the process wins and later ones keep those instances.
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

        /// <summary>
        /// Read once per module instance, and "0" when the key is absent.
        /// </summary>
        private readonly string _browserMode = I4Framework.Func.GetAppGlobalPermanentData("Master2_BrowserMode", "0");

        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            //Passing parameters.
            if (m_objContainerProvider == null) { m_objContainerProvider = objContainerProvider; }
            // Unlike the other services, the quote service comes from the global
            // CommonServiceLocator through its factory, not from the passed container.
            if (m_objQuoteService == null) { m_objQuoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService(); }

            // These resolve through the stored m_objContainerProvider, so on a repeat call the
            // first container is used rather than the argument.
            if (m_objCommonLogs == null) { m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance(); }
            if (m_objEventPlatformFactory == null) { m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>(); }
            if (m_objLanguageSupport == null) { m_objLanguageSupport = m_objContainerProvider.Resolve<ILanguageSupport>(); }
            if (m_objSymbolInfoService == null) { m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>(); }
            if (m_objGreekServices == null) { m_objGreekServices = m_objContainerProvider.Resolve<IGreeksService>(); }
            if (m_objII4FrameworkService == null) { m_objII4FrameworkService = m_objContainerProvider.Resolve<II4FrameworkService>(); }
            if (m_objIGobalSetting == null) { m_objIGobalSetting = m_objContainerProvider.Resolve<IGobalSetting>(); }
            if (m_objIOrderService == null) { m_objIOrderService = m_objContainerProvider.Resolve<IOrderService>(); }
            if (m_objRTDService == null) { m_objRTDService = m_objContainerProvider.Resolve<IRTDService>(); }

            //Get RegionManager.
            IRegionManager objRegion = m_objContainerProvider.Resolve<IRegionManager>(objContainerProvider);

            if (_browserMode == "0")
            {
                // Registers the view type by region name, so Prism resolves a VTSView whenever a
                // region called ContentVTS is created.
                objRegion.RegisterViewWithRegion("ContentVTS", typeof(VTSView));
            }
            else
            {
                objRegion.RegisterViewWithRegion("ContentVTS", typeof(VTSView));
            }

            // Add main menu
            IMenuManagerFactory objMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            // Fetches the main menu by the name the factory reports. It then overwrites the
            // detail-group slot indexed by IntergratedDesk_KlineChart with this widget's context:
            // a 1000x600 default size and a 300x200 minimum.
            IMenuManager objMenuManager = objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName());
            objMenuManager.UpdateMenuItem(MenuGroup.detail,
                                          (int)MenuGroupItems.IntergratedDesk_KlineChart,
                                          new MenuContext() { WindowTitle = "VolatilityTermStructure", Group = MenuGroup.detail, WidgetType = MenuGroupItems.IntergratedDesk_KlineChart, MenuGroupItemIndex = (int)MenuGroupItems.IntergratedDesk_KlineChart, ControlName = "VolatilityTermStructure", Width = 1000, Height = 600, MinWidth = 300, MinHeight = 200, RegionType = (_browserMode == "1") ? typeof(VTSView) : typeof(VTSView) });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
          
            // Prism calls RegisterTypes before OnInitialized, so the hash is in place before any
            // view logs through WriteLog.
            m_intHashCode = this.GetHashCode();
        }

        /// <summary>
        /// Prefixes the message with [M2_VTS] and the module hash, then sends it to Fatal when
        /// bIsException is true and to Info otherwise; for example "x" with hash 1234 becomes
        /// "[M2_VTS][1234]x".
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                m_objCommonLogs.Fatal($"[M2_VTS][{m_intHashCode}]{strMsg}",102, "WriteLog", @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\M2_VolatilityTermStructure\M2_VolatilityTermStructureModule.cs");
            }
            else
            {
                m_objCommonLogs.Info($"[M2_VTS][{m_intHashCode}]{strMsg}", 103, "WriteLog", @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\M2_VolatilityTermStructure\M2_VolatilityTermStructureModule.cs");
            }  
        }
    }
}
