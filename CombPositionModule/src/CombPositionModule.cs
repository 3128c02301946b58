/*
 * Plugs the combination position view into a Prism host and gives the rest of the module shared
 * access to host services. Prism calls RegisterTypes first, which records the instance hash used
 * to tag log lines. It then calls OnInitialized, which fills the static service properties,
 * registers CombPositionView into the "ContentRegionOrderTicket" region and updates the Report
 * menu entry that opens it. Because every service is held in a static property, other classes
 * reach them through the class name. The static WriteLog only works once OnInitialized has
 * resolved the log service.
 */
using I4Framework;
using CommonServiceLocator;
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
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace CombPositionModule
{
    public class CombPositionModule : IModule
    {
        #region Class Variable
        /// <summary>
        /// 唯一码
        /// </summary>
        public static int m_intHashCode;
        #endregion

        #region Class Property
        /// <summary>
        /// IModule模組註冊時提供的IOC容器
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }

        /// <summary>
        /// UI Log機制
        /// </summary>
        public static ICommonLogs m_objCommonLogs { get; private set; }

        /// <summary>
        /// I4語系服務
        /// </summary>
        public static ILanguageSupport m_objLanguageSupport { get; private set; }

        /// <summary>
        /// I4Platform工廠
        /// </summary>
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }

        /// <summary>
        /// 报价服务
        /// </summary>
        public static IQuoteService m_objQuoteService { get; private set; }

        /// <summary>
        /// 合约信息服务
        /// </summary>
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }

        /// <summary>
        /// 合约Greek服务
        /// </summary>
        public static IGreeksService m_objGreekServices { get; private set; }

        /// <summary>
        /// I4框架服务
        /// </summary>
        public static II4FrameworkService m_objII4FrameworkService { get; private set; }

        /// <summary>
        /// 环境参数服务
        /// </summary>
        public static IGobalSetting m_objIGobalSetting { get; private set; }

        /// <summary>
        /// 下单服务
        /// </summary>
        public static IOrderService m_objIOrderService { get; private set; }

        /// <summary>
        /// RTD服务
        /// </summary>
        public static IRTDService m_objRTDService { get; private set; }
        #endregion

        #region Initial IModule
        /// <summary>
        /// OnInitialized
        /// </summary>
        /// <param name="objContainerProvider"></param>
        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            // Each property is filled only while it is still null, so if OnInitialized runs again,
            // or runs on another instance, the first container and the services resolved from it
            // stay in use.
            if (m_objContainerProvider == null)
            {
                m_objContainerProvider = objContainerProvider;
            }

            if (m_objQuoteService == null)
            {
                // Unlike the other services, the quote service is taken through the global
                // ServiceLocator factory instead of the container passed in, so it does not depend
                // on m_objContainerProvider.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (m_objCommonLogs == null)
            {
                // The log object is produced by a factory rather than resolved directly; this and
                // every resolve below rely on m_objContainerProvider having been set just above.
                m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (m_objEventPlatformFactory == null)
            {
                m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>();
            }

            if (m_objLanguageSupport == null)
            {
                m_objLanguageSupport = m_objContainerProvider.Resolve<ILanguageSupport>();
            }

            if (m_objSymbolInfoService == null)
            {
                m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>();
            }

            if (m_objGreekServices == null)
            {
                m_objGreekServices = m_objContainerProvider.Resolve<IGreeksService>();
            }

            if (m_objII4FrameworkService == null)
            {
                m_objII4FrameworkService = m_objContainerProvider.Resolve<II4FrameworkService>();
            }

            if (m_objIGobalSetting == null)
            {
                m_objIGobalSetting = m_objContainerProvider.Resolve<IGobalSetting>();
            }

            if (m_objIOrderService == null)
            {
                m_objIOrderService = m_objContainerProvider.Resolve<IOrderService>();
            }

            if (m_objRTDService == null)
            {
                m_objRTDService = m_objContainerProvider.Resolve<IRTDService>();
            }

            // 模組註冊的View載入主視窗時
            objContainerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionOrderTicket", typeof(Views.CombPositionView));

            // 更新菜單
            IMenuManagerFactory objMenuManager = objContainerProvider.Resolve<IMenuManagerFactory>();
            // The main menu's manager gets the CombPosition slot in the Report group replaced; the
            // enum is cast to int both for the slot index and for MenuGroupItemIndex, and the
            // context names CombPositionView as the type to show, with an 800 by 400 default size
            // and a 300 by 200 minimum.
            objMenuManager.FetchMenuManager(objMenuManager.GetMainMenuName()).UpdateMenuItem(MenuGroup.Report, (int)MenuGroupItems.CombPosition, new MenuContext()
            {
                WindowTitle = "CombPositionView",
                Group = MenuGroup.Report,
                WidgetType = MenuGroupItems.CombPosition,
                MenuGroupItemIndex = (int)MenuGroupItems.CombPosition,
                ControlName = "CombPositionView",
                Width = 800,
                Height = 400,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = typeof(Views.CombPositionView),
                RegionTypeGroup = "ReportGroup"
            });
        }

        /// <summary>
        /// RegisterTypes
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The hash code of this module instance is stored statically and stamped into each log
            // line; since Prism calls RegisterTypes before OnInitialized, it is set by the time
            // anything logs.
            m_intHashCode = GetHashCode();
        }
        #endregion

        #region Class Method
        /// <summary>
        /// CombPositionModule模組輸出LOG統一入口
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // Exceptions go to the Fatal level and all other messages to Info, both prefixed with
            // the module name and hash; for example WriteLog("x") with hash 42 writes
            // "[CombPositionModule][42]x" at Info.
            if (bIsException)
            {
                m_objCommonLogs.Fatal($"[CombPositionModule][{m_intHashCode}]{strMsg}");
            }
            else
            {
                m_objCommonLogs.Info($"[CombPositionModule][{m_intHashCode}]{strMsg}");
            }
        }

        #endregion
    }
}
