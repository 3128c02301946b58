/*
 * Prism module that puts the order, quote, account, logging, symbol-info and event-platform
 * services into static properties for the rest of the assembly to use. It also registers the
 * settings view with its content region and updates a main-menu entry that opens the view as a
 * single-instance window. Prism calls RegisterTypes before OnInitialized, so the hash that tags
 * log lines is set first. WriteLog only works after OnInitialized has filled CommonLogs.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using Puzzle.Interfaces.Infrastructure;
using PaperTradeDataSetting.Views;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using I4Framework;

namespace PaperTradeDataSetting
{
    public class PaperTradeDataSettingModule : IModule
    {
        /// <summary>
        /// Hash of the module instance, written into each log line after the module name; zero
        /// until RegisterTypes runs.
        /// </summary>
        public static int HashCode;
        public static IContainerProvider ContainerProvider { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }

        /// <summary>
        /// Each service is resolved only while its static slot is still null, so a later module
        /// instance keeps the services the first one resolved.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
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
                // The quote service factory comes from the global ServiceLocator rather than from
                // the container passed in.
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
            // The view registration and menu update below run on every call and use the provider
            // passed in, not the stored static one.
            var regionMgr = containerProvider.Resolve<IRegionManager>();
            {
                regionMgr.RegisterViewWithRegion("ContentRegionPaperTradeDataSetting", typeof(PaperTradeDataSettingView));
                var menuFactory = containerProvider.Resolve<IMenuManagerFactory>();
                var menuMgr = menuFactory.FetchMenuManager(menuFactory.GetMainMenuName());
                // The item index, widget type and group in the context repeat the first two
                // arguments, and RegionName matches the region registered above, so the menu item
                // shows PaperTradeDataSettingView at 600 by 400.
                menuMgr.UpdateMenuItem((MenuGroup)2000, 90029, new MenuContext()
                {
                    WindowTitle = "PaperTradeDataSetting",
                    MenuGroupItemIndex = 90029,
                    WidgetType = (MenuGroupItems)90029,
                    Group = (MenuGroup)2000,
                    RegionName = "ContentRegionPaperTradeDataSetting",
                    ControlName = "PaperTradeDataSetting",
                    Width = 600,
                    Height = 400,
                    MinWidth = 300,
                    MinHeight = 200,
                    Left = 0,
                    Top = 0,
                    RegionType = typeof(PaperTradeDataSettingView),
                    SingleInstance = true
                });
            }
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            HashCode = GetHashCode();
        }

        /// <summary>
        /// Logs as Fatal when bIsException is set and as Info otherwise, in the form
        /// [PaperTradeDataSetting][hash]message.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
                CommonLogs.Fatal(string.Format("[{0}][{1}]{2}", "PaperTradeDataSetting", HashCode, strMsg));
            else
                CommonLogs.Info(string.Format("[{0}][{1}]{2}", "PaperTradeDataSetting", HashCode, strMsg));
        }
    }
}
