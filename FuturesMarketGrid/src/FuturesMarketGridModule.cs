/*
 * Prism module that wires the futures market grid into the host application. RegisterTypes records
 * the instance hash code. OnInitialized then caches the container, quote service and loggers in
 * static properties, registers the grid view with its region and updates the functional menu
 * entry. These static members are shared with the rest of the module. WriteLog therefore depends
 * on OnInitialized having set m_objCommonLogs first, and it tags each line with the hash code
 * stored in RegisterTypes.
 */
using FuturesMarketGrid.Views;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Runtime.CompilerServices;

namespace FuturesMarketGrid
{
    using CommonServiceLocator;
    public class FuturesMarketGridModule : IModule
    {
        /// <summary>
        /// 模組唯一識別碼
        /// </summary>
        public static int m_intHashCode;

        /// <summary>
        /// 模組容器提供者.
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }

        /// <summary>
        /// 紀錄日誌
        /// </summary>
        public static ICommonLogs Logger { get; private set; }

        /// <summary>
        /// 報價服務物件
        /// </summary>
        public static IQuoteService m_objQuoteService { get; private set; }

        /// <summary>
        /// 紀錄日誌
        /// </summary>
        public static ICommonLogs m_objCommonLogs { get; private set; }

        /// <summary>
        /// 模組初始化
        /// </summary>
        /// <param name="containerProvider">容器提供者</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The container, quote service and m_objCommonLogs are assigned only while still null,
            // so a later initialization keeps the first values.
            if (m_objContainerProvider == null)
            {
                m_objContainerProvider = containerProvider;
            }

            if (m_objQuoteService == null)
            {
                // The quote service comes from the global ServiceLocator rather than from
                // containerProvider.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (m_objCommonLogs == null)
            {
                m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            // Unlike m_objCommonLogs, Logger is reassigned on every initialization from the
            // current containerProvider.
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            var regionManager = containerProvider.Resolve<Prism.Regions.IRegionManager>();
            // The region name is the view's class name, which matches the WindowTitle and
            // ControlName in the menu context below.
            regionManager.RegisterViewWithRegion(nameof(FuturesMarketGridView), typeof(FuturesMarketGridView));

            var prism = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = prism.FetchMenuManager(prism.GetMainMenuName());
            // Updates the menu item keyed by the functional group and the FuturesMarketGrid index,
            // so the view opens at 1000x540 and cannot shrink below 320x320.
            menuManager.UpdateMenuItem(
                MenuGroup.Functional,
                (int)MenuGroupItems.FuturesMarketGrid,
                new Puzzle.Predefine.Domains.Menu.MenuContext
                {                    
                    WindowTitle = nameof(FuturesMarketGridView),
                    Group = MenuGroup.Functional,
                    WidgetType = MenuGroupItems.FuturesMarketGrid,
                    MenuGroupItemIndex = (int)MenuGroupItems.FuturesMarketGrid,
                    ControlName = nameof(FuturesMarketGridView),
                    Width = 1000,
                    Height = 540,
                    MinWidth = 320,
                    MinHeight = 320,
                    RegionType = typeof(FuturesMarketGridView),
                    MdiChildMaskRegionType = MenuGroupItems.SeniorOption.ToString(),
                    EnableFilterAccount = true,
        });

        }

        /// <summary>
        /// 註冊型別
        /// </summary>
        /// <param name="containerRegistry">容器註冊器</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_intHashCode = GetHashCode();
        }
    
        /// <summary>
        /// 寫入日誌
        /// </summary>
        /// <param name="strMsg">日誌訊息</param>
        /// <param name="bIsException"></param>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // bIsException chooses Fatal over Info. Both levels prefix the message with the module
            // tag and m_intHashCode, e.g. "[FuturesMarketGrid][12345]msg".
            if (bIsException)
            {
                m_objCommonLogs.Fatal($"[FuturesMarketGrid][{m_intHashCode}]{strMsg}");
            }
            else
            {
                m_objCommonLogs.Info($"[FuturesMarketGrid][{m_intHashCode}]{strMsg}");
            }
        }
    }
}
