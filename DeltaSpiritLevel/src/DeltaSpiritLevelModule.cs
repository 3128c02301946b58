/*
 * Wires the DeltaSpiritLevel feature into a Prism host. When the module is initialized it caches
 * shared platform services in static properties, binds the view to its region, and registers a
 * single-instance menu entry that opens that region. The static properties are process-wide, and
 * each is filled only while it is still null, so a later initialization keeps the earlier
 * instances. RegisterTypes adds nothing to the container.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;

namespace DeltaSpiritLevel
{
    public class DeltaSpiritLevelModule : IModule
    {
        #region Public Properties
        /// <summary>
        /// Public static so code can reach these services without going through the container. Only
        /// this class can set them, and they stay null until OnInitialized has run.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountService { get; private set; }
        public static Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService SymbolInfoService { get; private set; }
        public static Puzzle.Interfaces.Infrastructure.IEventPlatformFactory EventPlatformFactory { get; private set; }
        #endregion

        #region Constructor
        #endregion

        #region Public Methods
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // ContainerProvider is stored first because the resolves that follow go through it
            // rather than the parameter. If an earlier call already stored a provider, that older
            // one is the one used.
            if (ContainerProvider == null) ContainerProvider = containerProvider;
            // Order and quote services are fetched through their factories, while the account and
            // symbol-info services and the event platform factory are resolved directly.
            if (OrderService == null) OrderService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Order.IOrderServiceFactory>().FetchOrderService();
            if (QuoteService == null) QuoteService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Quote.IQuoteServiceFactory>().FetchQuoteService();
            if (AccountService == null) AccountService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Order.IAccountService>();
            if (CommonLogs == null) CommonLogs = ContainerProvider.Resolve<Puzzle.Interfaces.Infrastructure.ICommonLogsFactory>().GetInstance();
            if (SymbolInfoService == null) SymbolInfoService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService>();
            if (EventPlatformFactory == null) EventPlatformFactory = ContainerProvider.Resolve<Puzzle.Interfaces.Infrastructure.IEventPlatformFactory>();

            // Region and menu registration use the passed provider and are not guarded, so they
            // run on every call, unlike the static assignments above.
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // This region name must equal RegionName in the menu context below for the menu entry
            // to open this view.
            regionManager.RegisterViewWithRegion("ContentRegionDeltaSpiritLevel", typeof(Views.DeltaSpiritLevelView));

            // The menu manager used is the one for the name the factory reports as its main menu.
            var manager = containerProvider.Resolve<Puzzle.Predefine.Interfaces.Menu.IMenuManagerFactory>(); var menuManager = manager.FetchMenuManager(manager.GetMainMenuName());
            var menuContext = new Puzzle.Predefine.Domains.Menu.MenuContext()
            {
                //菜單名稱
                WindowTitle = "DeltaSpiritLevel",
                //菜單序號
                MenuGroupItemIndex = (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.DeltaSpiritLevel,
                //菜單類別
                WidgetType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.DeltaSpiritLevel,
                //所屬群組
                Group = Puzzle.Predefine.Enum.Menu.MenuGroup.DeltaSpiritLevel,
                //對應Region名稱
                RegionName = "ContentRegionDeltaSpiritLevel",
                //對應UserControl名稱
                ControlName = "DeltaSpiritLevel",
                //視窗寬度
                Width = 1100,
                //視窗高度
                Height = 650,
                //最小寬度
                MinWidth = 200,
                //最小高度
                MinHeight = 200,
                //視窗位置開啟閉Left
                Left = 0,
                //視窗位置開啟閉Top
                Top = 0,
                //視窗Type，也跟開啟閉Region有關
                RegionType = typeof(Views.DeltaSpiritLevelView),
                //是否單一實例
                SingleInstance = true,
            };
            // Updates the menu item at this group and item index with the context above. The group
            // and index passed here repeat the context's Group and MenuGroupItemIndex.
            menuManager.UpdateMenuItem(Puzzle.Predefine.Enum.Menu.MenuGroup.DeltaSpiritLevel, (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.DeltaSpiritLevel, menuContext);
        }

        /// <summary>
        /// Empty: the module registers no types of its own.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        #endregion
    }
}
