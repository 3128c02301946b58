using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using StrategyOrder.Views;

namespace StrategyOrder
{
    /// <summary>
    /// Prism module of the strategy order widget. It caches the shared services in the static
    /// properties the view model and the legs read, and registers the view under
    /// MenuGroupItems.Group_OrderSubmit, the item StrategySetting's submit button asks the workspace to open
    /// (with the strategy guid as the open parameter).
    /// </summary>
    public class StrategyOrderModule : IModule
    {
        public static IContainerProvider ContainerProvider { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService SymbolInfoService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountService { get; private set; }
        public static Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // As in the sibling strategy modules: each service is resolved once, QuoteService
            // through the service locator.
            if (ContainerProvider == null) ContainerProvider = containerProvider;
            if (OrderService == null) OrderService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Order.IOrderServiceFactory>().FetchOrderService();
            if (QuoteService == null) QuoteService = ServiceLocator.Current.GetInstance<Puzzle.Predefine.Interfaces.Services.Quote.IQuoteServiceFactory>().FetchQuoteService();
            if (SymbolInfoService == null) SymbolInfoService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService>();
            if (AccountService == null) AccountService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Order.IAccountService>();
            if (CommonLogs == null) CommonLogs = ContainerProvider.Resolve<Puzzle.Interfaces.Infrastructure.ICommonLogsFactory>().GetInstance();

            containerProvider.Resolve<Prism.Regions.IRegionManager>().RegisterViewWithRegion("ContentRegionStrategyOrder", typeof(StrategyOrderView));
            var menuFactory = containerProvider.Resolve<Puzzle.Predefine.Interfaces.Menu.IMenuManagerFactory>();
            menuFactory.FetchMenuManager(menuFactory.GetMainMenuName()).UpdateMenuItem(Puzzle.Predefine.Enum.Menu.MenuGroup.System, (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.Group_OrderSubmit, new Puzzle.Predefine.Domains.Menu.MenuContext { WindowTitle = "StrategyOrder", MenuGroupItemIndex = (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.Group_OrderSubmit, WidgetType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.Group_OrderSubmit, Group = Puzzle.Predefine.Enum.Menu.MenuGroup.System, RegionName = "ContentRegionStrategyOrder", ControlName = "StrategyOrder", Width = 850, Height = 400, MinWidth = 300, MinHeight = 200, Left = 0, Top = 0, RegionType = typeof(StrategyOrderView), EnableFilterAccount = false });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
