/*
 * Prism module that, on initialization, resolves the order, quote, account, log, symbol info and
 * event platform services once. It keeps them in static properties that other classes read, such
 * as the column settings window logging through CommonLogs. It then registers OrderTicketView with
 * the "ContentRegionOrderTicket" region and updates the main menu's Orders entry with the ticket
 * window's size, region and title settings. RegisterTypes adds nothing.
 */
using I4Framework;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using OrderTicket.Views;
using CommonServiceLocator;

namespace OrderTicket
{
    public class OrderTicketModule : IModule
    {
        /// <summary>
        /// Static, so they are shared across instances; they are set only through OnInitialized.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each service is assigned only while null, so repeated initialization keeps the first
            // instances. ContainerProvider is set first because the lookups that follow go through
            // it.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (QuoteService == null)
            {
                // QuoteService alone comes from the global ServiceLocator rather than from the
                // container provider.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (AccountService == null)
            {
                AccountService = ContainerProvider.Resolve<IAccountService>();
            }

            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (SymbolInfoService == null)
            {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            }

            if(EventPlatformFactory == null)
            {
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            }

            // Region and menu setup use the provider passed in, not the stored one, and run on
            // every call.
            IRegionManager regionManagerInstance = containerProvider.Resolve<IRegionManager>();
            regionManagerInstance.RegisterViewWithRegion("ContentRegionOrderTicket", typeof(OrderTicketView));

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // The window is registered with equal default and minimum sizes of 450 by 273 and
            // marked topmost.
            menuManager.UpdateMenuItem(MenuGroup.Orders, (int)MenuGroupItems.OrderTicket, new MenuContext
            {
                WindowTitle = "OrderTicket",
                MenuGroupItemIndex = (int)MenuGroupItems.OrderTicket,
                WidgetType = MenuGroupItems.OrderTicket,
                Group = MenuGroup.Orders,
             
                RegionName = "ContentRegionOrderTicket",
                ControlName = "OrderTicket",
                Width = 450.00,
                Height = 273.00,
                MinWidth = 450.00,
                MinHeight = 273.00,
                Left = 0,
                Top = 0,
                RegionType = typeof(OrderTicketView),
                MdiChildTitleRegionType = MenuGroupItems.SymbolSearch.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.SymbolSearch.ToString(),
                Topmost = true
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }
}
