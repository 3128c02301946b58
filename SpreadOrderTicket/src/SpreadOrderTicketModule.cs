/*
 * Adds the spread order ticket to a Prism-hosted application. When the module is initialized, it
 * caches shared services in static properties so the module's other code can reach them. It then
 * registers the ticket view with a named region and sends the main menu a trade-menu entry that
 * describes the window hosting that view. Each property is only filled while it is still null, so
 * a later OnInitialized call keeps the instances from the first call. RegisterTypes adds nothing
 * to the container.
 */
namespace SpreadOrderTicket
{
    using Prism.Ioc;
    using Prism.Modularity;
    using Prism.Regions;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains.Menu;
    using Puzzle.Predefine.Enum.Menu;
    using Puzzle.Predefine.Interfaces.Menu;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using SpreadOrderTicket.Views;

    using CommonServiceLocator;

    public class SpreadOrderTicketModule : IModule
    {
        /// <summary>
        /// These static properties stay null until OnInitialized has run, so code that reads them
        /// before then gets null.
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
            // The first container provider seen is kept, and the services below are resolved from
            // it. The region and menu registration further down use the current containerProvider
            // argument instead.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (OrderService == null)
            {
                // The order service is taken from a resolved factory rather than resolved
                // directly.
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (QuoteService == null)
            {
                // This service goes through the global CommonServiceLocator, not
                // ContainerProvider, so it needs the host to have set ServiceLocator.Current
                // beforehand.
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

            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            }

            // This region name must match RegionName in the menu context below, which links the
            // menu entry to this view.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionSpreadOrderTicket", typeof(SpreadOrderTicketView));

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The menu manager fetched here belongs to the main menu's name, which is asked of the
            // same factory.
            IMenuManager menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // The context describes the hosted window: 750 by 550 by default, at least 100 by 103,
            // placed at 0,0, topmost and maximizable. Its menu index is the SPREAD_ORDER_TICKET
            // enum value cast to int.
            MenuContext context = new MenuContext
            {
                WindowTitle = "SpreadOrderTicket",
                MenuGroupItemIndex = (int)MenuGroupItems.SPREAD_ORDER_TICKET,
                WidgetType = MenuGroupItems.SPREAD_ORDER_TICKET,
                Group = MenuGroup.TRADE,
                RegionName = "ContentRegionSpreadOrderTicket",
                ControlName = "SpreadOrderTicket",
                Width = 750,
                Height = 550,
                MinWidth = 100,
                MinHeight = 103,
                Left = 0,
                Top = 0,
                RegionType = typeof(SpreadOrderTicketView),
                EnableMaximize = true,
                MdiChildTitleRegionType = MenuGroupItems.SPREAD_ORDER_TICKET_SIDEWAY_TITLE.ToString(),
                Topmost = true
            };
            // Group and index are read back from the context, so the entry that gets updated is
            // always the one this context describes.
            menuManager.UpdateMenuItem(context.Group, context.MenuGroupItemIndex, context);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
