/*
 * Prism module that wires the browser widgets into the host. OnInitialized fills static service
 * properties shared by every widget. It then registers each view listed in WidgetRegisterInfoList
 * with its region and updates that view's main-menu item. RegisterTypes only records the module's
 * hash code, which WriteLog puts into every log line. Prism calls RegisterTypes before
 * OnInitialized, and WriteLog needs CommonLogs, so nothing can be logged before initialisation.
 */
using CommonServiceLocator;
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
using TCoreAPI;
using WebView2WidgetWrapper.Models;

namespace WebView2WidgetWrapper
{
    public class WebView2WidgetWrapperModule : IModule
    {
        /// <summary>
        /// Set in RegisterTypes and used in every log prefix.
        /// </summary>
        public static int m_intHashCode;

        /// <summary>
        /// These are static so views can reach services without injection; each is set once and
        /// kept by later initialisations.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }
        public static ILanguageSupport LanguageSupport { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IGreeksService GreeksService { get; private set; }
        public static II4FrameworkService I4FrameworkService { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IRTDService RTDService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each service is resolved only while still null, so a second call leaves the first
            // instances in place.
            if (QuoteService == null)
            {
                // The quote service comes from the global service locator's factory rather than
                // from containerProvider.
                var quoteServiceFactory = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>();
                QuoteService = quoteServiceFactory.FetchQuoteService();
            }
            if (CommonLogs == null)
            {
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            }
            if (LanguageSupport == null)
            {
                LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            }
            if (SymbolInfoService == null)
            {
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            }
            if (GreeksService == null)
            {
                GreeksService = containerProvider.Resolve<IGreeksService>();
            }
            if (I4FrameworkService == null)
            {
                I4FrameworkService = containerProvider.Resolve<II4FrameworkService>();
            }
            if (GobalSetting == null)
            {
                GobalSetting = containerProvider.Resolve<IGobalSetting>();
            }
            if (OrderService == null)
            {
                OrderService = containerProvider.Resolve<IOrderService>(); 
            }
            if (RTDService == null)
            {
                RTDService = containerProvider.Resolve<IRTDService>();
            }

            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager mainMenu = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // Every listed widget gets both a region registration and a menu entry; adding a view
            // means adding an entry to WidgetRegisterInfos.
            foreach (WidgetRegisterInfo widgetRegisterInfo in WidgetRegisterInfoList.WidgetRegisterInfos)
            {
                regionManager.RegisterViewWithRegion(widgetRegisterInfo.RegionName, widgetRegisterInfo.ViewType);
                mainMenu.UpdateMenuItem(widgetRegisterInfo.MenuGroup, (int)widgetRegisterInfo.MenuGroupItem, widgetRegisterInfo.MenuContext);
            }
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_intHashCode = GetHashCode();
        }
        /// <summary>
        /// Exceptions go to Fatal and other messages to Info. With the widget prefix, a line reads,
        /// e.g., "[WebView2WidgetWrapper][12345][DailyChartsView][ApplySymbol] symbol is null".
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException == true)
            {
                CommonLogs.Fatal($"[WebView2WidgetWrapper][{m_intHashCode}]{strMsg}");
            }
            else
            {
                CommonLogs.Info($"[WebView2WidgetWrapper][{m_intHashCode}]{strMsg}");
            }
        }
    }
    
    /// <summary>
    /// Static table read by OnInitialized. Both widgets use the Extended menu group and a 1000 by
    /// 600 size, and each names one MDI region type taken from a menu item.
    /// </summary>
    class WidgetRegisterInfoList
    {
        internal static WidgetRegisterInfo[] WidgetRegisterInfos =
        {
            new WidgetRegisterInfo(typeof(Views.VolatilityConesView), MenuGroup.Extended, MenuGroupItems.GEX_VolatilityCone,
                new MenuContext()
                {
                    Width = 1000,
                    Height = 600,
                    MdiChildMaskRegionType = MenuGroupItems.GEX_HistoryCampus.ToString()
                }),
            new WidgetRegisterInfo(typeof(Views.DailyChartsView), MenuGroup.Extended, MenuGroupItems.GEX_DailyChart,
                new MenuContext()
                {
                    Width = 1000,
                    Height = 600,
                    MdiChildTitleRegionType = MenuGroupItems.Ribbon_Subscription.ToString()
                })
        };
    }
}
