/*
 * A Prism module whose OnInitialized resolves the order, quote, account, log, symbol-info and
 * event-platform services and keeps them in public static properties, so code without a container
 * can reach them. It then registers the list view with a named region. It also updates the
 * condition-order item of the main menu so that the item opens that view as a window.
 * RegisterTypes adds nothing, so every service resolved here must be registered elsewhere before
 * OnInitialized runs.
 */
using CondOrderList.Views;
using Puzzle.Interfaces;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Windows;

namespace CondOrderList
{
    public class CondOrderListModule : IModule
    {
        public static Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountService { get; private set; }
        public static Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService SymbolInfoService { get; private set; }
        public static Puzzle.Interfaces.Infrastructure.IEventPlatformFactory EventPlatformFactory { get; private set; }

        /// <summary>
        /// Holds the provider from the first OnInitialized call, and the services below are
        /// resolved through it. The region and menu steps use the provider passed to the current
        /// call instead.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each field is assigned only while it is still null, so a repeated OnInitialized
            // keeps the instances from the first call instead of replacing them.
            if (ContainerProvider == null) ContainerProvider = containerProvider;
            if (OrderService == null) OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            // The quote service comes through the global ServiceLocator rather than the container
            // provider, so ServiceLocator.Current must already be set up when this line runs.
            if (QuoteService == null) QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            if (AccountService == null) AccountService = ContainerProvider.Resolve<IAccountService>();
            if (CommonLogs == null) CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            if (SymbolInfoService == null) SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            if (EventPlatformFactory == null) EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            // The menu context below uses the same region name string and the same view type, so
            // the two places have to change together.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionCondOrderList", typeof(CondOrderListView));
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Updates the ConditionOrder item of the OptionService group on the main menu. The
            // window it opens is a single instance, 1250 by 400 at position 0,0, and cannot shrink
            // below 400 by 200.
            menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName())
                .UpdateMenuItem(MenuGroup.OptionService,
                    (int)MenuGroupItems.MenuConditionOrder,
                    new MenuContext
                    {
                        WindowTitle = "CondOrderList",
                        MenuGroupItemIndex = (int)MenuGroupItems.MenuConditionOrder,
                        WidgetType = MenuGroupItems.WidgetCondOrderList,
                        Group = MenuGroup.OptionService,
                        RegionName = "ContentRegionCondOrderList",
                        ControlName = "CondOrderList",
                        Width = 1250,
                        Height = 400,
                        MinWidth = 400,
                        MinHeight = 200,
                        Left = 0,
                        Top = 0,
                        RegionType = typeof(CondOrderListView),
                        SingleInstance = true
                    });
        }
        /// <summary>
        /// Left empty: the module registers no types of its own and only resolves ones that other
        /// modules registered.
        /// </summary>
        public void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {

        }
    }
}
