/*
 * A Prism module whose initialisation resolves the order, quote, account, logging, symbol-info and
 * event-platform services into static fields for the rest of the module. It then registers the
 * OptionBreakdown view with its region and adds a menu entry that opens it. The static properties
 * are null until OnInitialized runs, so other code, such as Common's logger field, must read them
 * afterwards. Each field is filled only while null, so a second initialisation keeps the first
 * instances.
 */
using System.Windows;
using CommonServiceLocator;
using I4Framework;
using OptionBreakdown.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace OptionBreakdown
{
    public class OptionBreakdownModule : IModule
    {
        private static IContainerProvider containerProvider;

        public static IContainerProvider ContainerProvider => containerProvider;

        private static IOrderService orderService;

        public static IOrderService OrderService => orderService;

        private static IQuoteService quoteService;

        public static IQuoteService QuoteService => quoteService;

        private static IAccountService accountService;

        public static IAccountService AccountService => accountService;

        private static ICommonLogs commonLogs;

        public static ICommonLogs CommonLogs => commonLogs;

        private static ISymbolInfoService symbolInfoService;

        public static ISymbolInfoService SymbolInfoService => symbolInfoService;

        private static IEventPlatformFactory eventPlatformFactory;

        public static IEventPlatformFactory EventPlatformFactory => eventPlatformFactory;
        
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // This is assigned before the Resolve calls below, because they go through the
            // ContainerProvider property rather than the parameter.
            if (OptionBreakdownModule.containerProvider == null)
            {
                OptionBreakdownModule.containerProvider = containerProvider;
            }

            if (orderService == null)
            {
                orderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            if (quoteService == null)
            {
                // This is resolved through the global ServiceLocator rather than the container, so
                // it depends on that locator having been set.
                quoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (accountService == null)
            {
                accountService = ContainerProvider.Resolve<IAccountService>();
            }

            if (commonLogs == null)
            {
                commonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (symbolInfoService == null)
                symbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();

            if (eventPlatformFactory == null)
                eventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();

            // The same region name and view type are passed to the menu context below.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionOptionBreakdown", typeof(OptionBreakdownView));

            // it's registered and under the button "模組"
            IMenuManagerFactory m = containerProvider.Resolve<IMenuManagerFactory>();
            // Uses the customize-begin slot in the module menu group, while the context's own
            // Group is the widget group. The window opens at 500 by 300, is no smaller than 200 by
            // 100, and sits at the top-left corner.
            m.FetchMenuManager(m.GetMainMenuName()).UpdateMenuItem(MenuGroup.MENUMODULE, (int)MenuGroupItems.MENUMODULE_CUSTOMIZE_BEGIN,
                new MenuContext()
                {
                    WindowTitle = "OptionBreakdown",
                    MenuGroupItemIndex = (int)MenuGroupItems.MENUMODULE_CUSTOMIZE_BEGIN,
                    WidgetType = MenuGroupItems.MENUMODULE_CUSTOMIZE_BEGIN,
                    Group = MenuGroup.MENUWIDGET,
                    RegionName = "ContentRegionOptionBreakdown",
                    ControlName = "OptionBreakdown",
                    Width = 500, Height = 300, MinWidth = 200, MinHeight = 100, Left = 0, Top = 0,
                    RegionType = typeof(OptionBreakdownView),
                    MdiChildMaskRegionType = MenuGroupItems.MENUMODULE_CUSTOMIZE_BEGIN.ToString()
                });
        }

        /// <summary>
        /// Nothing is registered here; every service used by this module is resolved in
        /// OnInitialized instead.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

    }
}
