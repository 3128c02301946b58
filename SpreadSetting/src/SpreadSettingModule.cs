/*
 * Wires the spread setting plug-in into the host at startup. OnInitialized fills static service
 * properties that other classes read, such as SpreadDetailItem reading AccountService, then
 * registers two views with named regions and adds a Tools menu item for each. Each static is
 * assigned only while it is still null, so the first initialization's instances stay for the life
 * of the process even if OnInitialized runs again. Code that reads these statics must run after
 * OnInitialized, because before it they are null. RegisterTypes adds nothing to the container.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadSetting.Views;
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;

namespace SpreadSetting
{
    public class SpreadSettingModule : IModule
    {
        #region 共用屬性
        /// <summary>
        /// POA提供的DI容器
        /// </summary>
        public static IContainerProvider ContainerProvider
        {
            get;
            private set;
        }


        /// <summary>
        /// 委託或授權單的處理類別
        /// </summary>
        public static IOrderService OrderService
        {
            get;
            private set;
        }

        /// <summary>
        /// The explicit null initializer matches the default; the null check in OnInitialized
        /// relies on the property staying null until it is first assigned.
        /// </summary>
        public static IQuoteService QuoteService
        {
            get;
            private set;
        } = null;

        /// <summary>
        /// Resolved directly from the container with no factory step, unlike OrderService,
        /// QuoteService and CommonLogs.
        /// </summary>
        public static IGreeksService GreeksService
        {
            get;
            private set;
        }

        public static IRTDService RTDService
        {
            get;
            private set;
        }

        /// <summary>
        /// 帳號相關處理
        /// </summary>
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

        public static ISymbolInfoService SymbolInfoService
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// 模組初始化
        /// POA 啟動呼叫此函數給 外掛 初始化
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Keeps the first provider. Later calls still use the passed containerProvider for the
            // region and menu lookups below, while the services come from the stored one.
            if (ContainerProvider == null)
                ContainerProvider = containerProvider;

            if (OrderService == null)
            {
                // The order service is obtained in two steps: the container supplies a factory,
                // and that factory's FetchOrderService supplies the instance kept here.
                IOrderServiceFactory orderServiceFactory = ContainerProvider.Resolve<IOrderServiceFactory>();
                OrderService = orderServiceFactory.FetchOrderService();
            }

            if (QuoteService == null)
            {
                // Unlike the other services, the quote service factory comes from the global
                // CommonServiceLocator, so ServiceLocator.Current must have a locator provider set
                // before this runs.
                var fac = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>();
                QuoteService = fac.FetchQuoteService();
            }

            if (GreeksService == null)
            {
                GreeksService = ContainerProvider.Resolve<IGreeksService>();
            }

            if (RTDService == null)
            {
                RTDService = ContainerProvider.Resolve<IRTDService>();
            }

            if (AccountService == null)
            {
                AccountService = ContainerProvider.Resolve<IAccountService>();
            }
            if (CommonLogs == null)
            {
                var fac = ContainerProvider.Resolve<ICommonLogsFactory>();
                // Logs come from a factory's GetInstance rather than directly from the container.
                CommonLogs = fac.GetInstance();
            }
            if (SymbolInfoService == null)
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();


            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // These region names must match the RegionName in the menu contexts below.
            // RegisterViewWithRegion ties each view type to its region, so Prism creates the view
            // when a region with that name appears.
            regionManager.RegisterViewWithRegion("ContentRegionSpreadSetting", typeof(Views.SpreadSettingView));
            regionManager.RegisterViewWithRegion("ContentRegionNewSpreadSetting", typeof(Views.NewSpreadSettingView));

            //取得 IMenuManagerFactory
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            //透過名稱取得工具列紐 (MainMenu)
            var mainMenu = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            //更新工具列(MainMenu)      
            mainMenu.UpdateMenuItem
            (
                //選單群組類型
                MenuGroup.MenuGroup_Tools,
                //選單群組項目型態
                MenuGroupItems.MenuGroupItems_User1,
                //選單欄位與區域設定
                new MenuContext
                {
                    WindowTitle = "SpreadSetting",//視窗標題
                    //若有設定此代碼，當項目在MainMenuView會使用 IconResourceProvider 來顯示對應圖示            
                    MenuGroupItemIndex = (int)MenuGroupItems.MenuGroupItems_User1,
                    WidgetType = MenuGroupItems.SpreadSetting,
                    Group = MenuGroup.MenuGroup_Tools,
                    RegionName = "ContentRegionSpreadSetting",
                    ControlName = "SpreadSetting",
                    Width = 850,
                    Height = 400,
                    MinWidth = 300,
                    MinHeight = 200,
                    Left= 0,
                    Top= 0,
                    RegionType = typeof(SpreadSetting.Views.SpreadSettingView),
                    EnableFilterAccount = false,
                    SingleInstance = false,
                }
            );

            // The second menu entry opens NewSpreadSettingView in ContentRegionNewSpreadSetting,
            // with the same window size and position settings as the first entry.
            mainMenu.UpdateMenuItem
            (
                //選單群組類型
                MenuGroup.MenuGroup_Tools,
                //選單群組項目型態
                MenuGroupItems.MenuGroupItems_User3_New,
                //選單欄位與區域設定
                new MenuContext
                {
                    WindowTitle = "NewSpreadSetting",//視窗標題
                    //若有設定此代碼，當項目在MainMenuView會使用 IconResourceProvider 來顯示對應圖示            
                    MenuGroupItemIndex = (int)MenuGroupItems.MenuGroupItems_User3_New,
                    WidgetType = MenuGroupItems.MenuGroupItems_User3_New,
                    Group = MenuGroup.MenuGroup_Tools,
                    RegionName = "ContentRegionNewSpreadSetting",
                    ControlName = "NewSpreadSetting",
                    Width = 850,
                    Height = 400,
                    MinWidth = 300,
                    MinHeight = 200,
                    Left = 0,
                    Top = 0,
                    RegionType = typeof(SpreadSetting.Views.NewSpreadSettingView),
                    EnableFilterAccount = false,
                    SingleInstance = false,
                }
            );
        }


        /// <summary>
        /// Nothing is registered; the module only consumes services already registered by the host,
        /// resolving them in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
