/*
 * A Prism module that resolves the services the spread-trade views share and keeps them in static
 * properties, then exposes SpreadTradeView through a region and a main-menu item. OnInitialized
 * sets each static property only while it is still null, so the first initialization keeps its
 * services and later calls reuse them. Some services are resolved directly from the container and
 * others come from factories resolved from it. The view is then registered under the region name
 * "SpreadTradeView", and a main-menu item is updated with the window title, size limits and region
 * type used to open it. RegisterTypes adds nothing to the container.
 */
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadTrade.Views;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Prism.Regions;

namespace SpreadTrade
{
    public class SpreadTradeModule : IModule
    {
        /// <summary>
        /// Set once, from the first container passed to OnInitialized. The cached services below
        /// are resolved from this stored provider, not from the argument of a later call.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ILanguageSupport LanguageSupport { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (LanguageSupport == null)
            {
                LanguageSupport = ContainerProvider.Resolve<ILanguageSupport>();
            }
            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            if (QuoteService == null)
            {
                QuoteService = ContainerProvider.Resolve<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (AccountService == null)
            {
                AccountService = ContainerProvider.Resolve<IAccountService>();
            }
            if (GobalSetting == null)
            {
                GobalSetting = ContainerProvider.Resolve<IGobalSetting>();
            }

            // Unlike the cached services, the region manager and menu factory come from the
            // argument on every call, so the view and menu registration run again each time
            // OnInitialized does.
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("SpreadTradeView", typeof(SpreadTradeView));
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager mm = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            mm.UpdateMenuItem((MenuGroup)2000, (int)MenuGroupItems.SpreadTradeProgram, new MenuContext()
            {
                WindowTitle = "SpreadTradeView",
                Group = (MenuGroup)2000,
                WidgetType = MenuGroupItems.SpreadTradeProgram,
                MenuGroupItemIndex = (int)MenuGroupItems.SpreadTradeProgram,
                ControlName = "SpreadTradeView",
                Width = 350d,
                MinHeight = 320d,
                MinWidth = 300d,
                Height = 670d,
                RegionType = typeof(SpreadTradeView),
                MdiChildTitleRegionType = MenuGroupItems.showflyer.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.showflyer.ToString(),
                EnableMaximize = false,
                Topmost = true
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }

}
