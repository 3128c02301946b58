/*
 * Adds the position-transfer tool to the application once the module loads. OnInitialized fills
 * static service properties that PositionTransView reads in its field initializers, so it must run
 * before any view is built. It then registers the view with its region and updates the Tools menu
 * entry that opens it. Each property is resolved only while it is still null, so a second
 * initialization keeps the instances found first.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using PositionTrans.Views;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionTrans
{
    /// <summary>
    /// Module entry point whose static properties act as the shared service holder for the views in
    /// this assembly.
    /// </summary>
    public  class PositionTransModule : IModule
    {
        public static ISymbolInfoService SymbolInfoService 
        {
            get;
            private set;
        }

        public static IQuoteService QuoteService
        {
            get;
            private set;
        }

        public static IOrderService OrderService
        {
            get;
            private set;
        }

        public static IGreeksService GreeksService
        {
            get;
            private set;
        }

        public static IAccountService AccountService
        {
            get;
            private set;
        }

        public static ICommonLogs CommonLogs
        {
            get;
            private set;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (SymbolInfoService == null)
            {
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            }

            if (QuoteService == null)
            {
                // This lookup goes through the global ServiceLocator rather than
                // containerProvider. The quote service comes from a factory rather than being
                // resolved directly.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (OrderService == null)
            {
                OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (GreeksService == null)
            {
                GreeksService=containerProvider.Resolve<IGreeksService>();
            }

            if (AccountService == null)
            {
                AccountService = containerProvider.Resolve<IAccountService>();
            }

            if (CommonLogs == null)
            {
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            var regionManager = containerProvider.Resolve<IRegionManager>();
            // The region name is the enum member's name, and the menu entry below uses the same
            // member, cast to int, as its item index.
            regionManager.RegisterViewWithRegion(MenuGroupItems.GROUPITEM_PositionTransView.ToString(), typeof(PositionTransView));
            
            var factory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuMgr = factory.FetchMenuManager(factory.GetMainMenuName());
            // The entry opens a 750 by 330 window. SingleInstance is set, and RegionType points
            // back at the view registered above.
            menuMgr.UpdateMenuItem( MenuGroup.GROUP_TOOL, (int)MenuGroupItems.GROUPITEM_PositionTransView, new MenuContext
            {
                WindowTitle = "PositionTransView",
                Group =  MenuGroup.GROUP_TOOL,
                WidgetType =  MenuGroupItems.GROUPITEM_PositionTransView,
                MenuGroupItemIndex =  (int)MenuGroupItems.GROUPITEM_PositionTransView,
                ControlName = "PositionTransView",
                Width=750,
                Height=330,
                SingleInstance=true,
                RegionType = typeof(PositionTransView),
                EnableMaximize = true
            });

        }

        /// <summary>
        /// Registers nothing, so every interface resolved in OnInitialized must already be
        /// registered in the container by other code.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
