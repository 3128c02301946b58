/*
 * Wires the flash order box feature into a Prism host. Once all modules have registered their
 * types, it resolves logging, language, order, quote, account, setting, greeks and symbol services
 * into static properties. It then registers two views against regions named after them and adds
 * three entries to the main menu's FlashOrderBox group. Other classes in the feature, such as the
 * change-order window, read those static properties directly, so they hold null until
 * OnInitialized has run. RegisterTypes adds nothing to the container.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.Views;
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
using Predefine.Utilities;

namespace FlashOrderBox
{
    /// <summary>
    /// Acts as the feature's service locator: every static property below has a private setter and
    /// is assigned only inside OnInitialized, so code elsewhere can read them but not replace them.
    /// </summary>
    public class FlashOrderBoxModule : IModule
    {
        /// <summary>
        /// container靜態物件
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        /// <summary>
        /// 紀錄Log靜態物件
        /// </summary>
        public static Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs { get; private set; }

        /// <summary>
        /// 多語言支援靜態物件
        /// </summary>
        public static ILanguageSupport LanguageSupport { get; private set; }

        /// <summary>
        /// 地端下單服務
        /// </summary>
        public static Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService { get; private set; }

        /// <summary>
        /// 報價服務
        /// </summary>
        public static Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService { get; private set; }

        /// <summary>
        /// 公司帳號
        /// </summary>
        public static IAccountService AccountService { get; private set; }

        /// <summary>
        /// Resolved straight from the container, like GreeksService below, rather than through a
        /// factory as the order and quote services are.
        /// </summary>
        public static IGobalSetting GobalSetting { get; private set; }

        public static IGreeksService GreeksService { get; private set; }

        /// <summary>
        /// 商品服務
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        /// <summary>
        /// 初始化完成時實作
        /// 保證在所有模塊已調用 RegisterTypes() 之後
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each property is filled only while it is still null, so if OnInitialized runs again
            // the instances from the first call are kept and the container is not asked a second
            // time.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            /* 取得相關共用物件實例 */

            if (CommonLogs == null)
            {
                // The log object comes from a factory's GetInstance rather than being resolved
                // itself; the change-order window copies this value into its own static field.
                CommonLogs = ContainerProvider.Resolve<Puzzle.Interfaces.Infrastructure.ICommonLogsFactory>().GetInstance();
            }
            if (LanguageSupport == null)
            {
                LanguageSupport = ContainerProvider.Resolve<ILanguageSupport>();
            }
            if (OrderService == null)
            {
                // The order and quote services are fetched through their factories; the order
                // service is what the change-order window later uses to send, amend and cancel
                // orders.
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
            if (GreeksService == null)
            {
                GreeksService = ContainerProvider.Resolve<IGreeksService>();
            }
            if (SymbolInfoService == null)
            {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            }            

            /* 註冊Region對應的View */
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // Region names are the view type names, so any region declared as "FlashOrderBoxView"
            // or "NumberSetterControl" gets an instance of that view when it is created.
            regionManager.RegisterViewWithRegion(nameof(FlashOrderBoxView), typeof(FlashOrderBoxView));
            regionManager.RegisterViewWithRegion(nameof(NumberSetterControl), typeof(NumberSetterControl));


            // {2000, 2000} = FlashOrderBox
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Only the menu manager for the main menu name is updated; the entries below are not
            // added to any other menu.
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // Each UpdateMenuItem call keys the entry by group plus item index. Its MenuContext
            // carries the window title, control name and region type to host, a default size of
            // 350 by 670 with a 180 by 320 minimum, and keeps the window on top.
            menuManager.UpdateMenuItem(MenuGroup.FlashOrderBox, (int)MenuGroupItems.FlashOrderBoxView, new MenuContext
            {
                WindowTitle = nameof(FlashOrderBoxView),
                Group = MenuGroup.FlashOrderBox,
                WidgetType = MenuGroupItems.FlashOrderBoxView,
                MenuGroupItemIndex = (int)MenuGroupItems.FlashOrderBoxView,
                ControlName = nameof(FlashOrderBoxView),
                Width = 350,
                Height = 670,
                MinHeight = 320,
                MinWidth = 180,
                RegionType = typeof(FlashOrderBoxView),
                MdiChildTitleRegionType = MenuGroupItems.Empty.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.Empty.ToString(),
                Topmost = true
            });
            // The spread entry uses a wider 410 default width and hosts SpreadFlashOrderBoxView.
            // It takes its title and control name from the menu item name rather than the view
            // type, and sets a title region while leaving the mask region unset.
            menuManager.UpdateMenuItem(MenuGroup.FlashOrderBox, (int)MenuGroupItems.SpreadFlashOrderBoxView, new MenuContext
            {
                WindowTitle = nameof(MenuGroupItems.SpreadFlashOrderBoxView),
                Group = MenuGroup.FlashOrderBox,
                WidgetType = MenuGroupItems.SpreadFlashOrderBoxView,
                MenuGroupItemIndex = (int)MenuGroupItems.SpreadFlashOrderBoxView,
                ControlName = nameof(MenuGroupItems.SpreadFlashOrderBoxView),
                Width = 410,
                Height = 670,
                MinHeight = 320,
                MinWidth = 180,
                RegionType = typeof(SpreadFlashOrderBoxView),
                MdiChildTitleRegionType = MenuGroupItems.SpreadFlashOrderBoxViewTitle.ToString(),
                Topmost = true
            });
            // The lite entry matches the full entry except that it hosts FlashOrderBoxLite under
            // that name.
            menuManager.UpdateMenuItem(MenuGroup.FlashOrderBox, (int)MenuGroupItems.FlashOrderBoxViewLite, new MenuContext
            {
                WindowTitle = nameof(FlashOrderBoxLite),
                Group = MenuGroup.FlashOrderBox,
                WidgetType = MenuGroupItems.FlashOrderBoxViewLite,
                MenuGroupItemIndex = (int)MenuGroupItems.FlashOrderBoxViewLite,
                ControlName = nameof(FlashOrderBoxLite),
                Width = 350,
                Height = 670,
                MinHeight = 320,
                MinWidth = 180,
                RegionType = typeof(FlashOrderBoxLite),
                MdiChildTitleRegionType = MenuGroupItems.Empty.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.Empty.ToString(),
                Topmost = true
            });


        }


        #region IModule

        /// <summary>
        /// 註冊類型或服務
        /// 這個方法在容器被創建之後立刻執行
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry) { }

        #endregion IModule
    }
}
