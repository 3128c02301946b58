/*
 * Registers the strategy position screen with the host as a Prism module and gives the rest of the
 * module static access to shared host services. Prism calls RegisterTypes first, which stores this
 * instance's hash code. It then calls OnInitialized, which fills each static service property,
 * registers StrategyPositionView with a named region and adds a report menu entry that points at
 * the same region and view type. Other classes read the static properties and log through
 * WriteLog, which tags each line with the module name and that hash code.
 */
using Prism.Events;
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
using System;
using CommonServiceLocator;
using StrategyPositionModule.Views;

namespace StrategyPositionModule
{
    /// <summary>
    /// The static members are shared by every instance of the module, so whichever OnInitialized
    /// call first finds a property null is the one that sets it.
    /// </summary>
    public class StrategyPositionModule : IModule
    {

        #region 全局变量
        /// <summary>
        /// Each RegisterTypes call overwrites this, so it holds the hash code of the most recently
        /// registered instance. It stays 0 until then, and 0 is what WriteLog prints if it is
        /// called earlier.
        /// </summary>
        public static int m_intHashCode = 0;  //HashCode
        /// <summary>
        /// 容器对象
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }
        /// <summary>
        /// 日志对象
        /// </summary>
        public static ICommonLogs m_objCommonLogs { get; private set; }
        /// <summary>
        /// 多语言对象
        /// </summary>
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        /// <summary>
        /// 事件平台对象
        /// </summary>
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }
        /// <summary>
        /// 行情对象
        /// </summary>
        public static IQuoteService m_objQuoteService { get; private set; }
        /// <summary>
        /// 合约对象
        /// </summary>
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }
        /// <summary>
        /// Greek值对象
        /// </summary>
        public static IGreeksService m_objGreekServices { get; private set; }
        /// <summary>
        /// I4Framework对象
        /// </summary>
        public static II4FrameworkService m_objII4FrameworkService { get; private set; }
        /// <summary>
        /// 设置对象
        /// </summary>
        public static IGobalSetting m_objIGobalSetting { get; private set; }
        /// <summary>
        /// 下单对象
        /// </summary>
        public static IOrderService m_objIOrderService { get; private set; }
        /// <summary>
        /// RTD对象
        /// </summary>
        public static IRTDService m_objRTDService { get; private set; }
        #endregion

        /// <summary>
        /// 模块初始化后
        /// </summary>
        /// <param name="objContainerProvider"></param>
        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            #region 赋值
            // The provider must be stored before the resolutions below, because they go through
            // the static property and not the parameter. Because each property is guarded by a
            // null check, a second initialization keeps the first set of services.
            if (m_objContainerProvider == null)
            {
                m_objContainerProvider = objContainerProvider;  //容器对象
            }
            if (m_objQuoteService == null)
            {
                // The quote service comes from the global ServiceLocator factory, not from the
                // container passed in.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService(); //行情对象
            }
            if (m_objCommonLogs == null)
            {
                m_objCommonLogs = m_objContainerProvider.Resolve<Puzzle.Interfaces.Infrastructure.ICommonLogsFactory>().GetInstance();    //日志对象
            }
            if (m_objEventPlatformFactory == null)
            {
                m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>();    //事件平台
            }
            if (m_objLanguageSupport == null)
            {
                m_objLanguageSupport = m_objContainerProvider.Resolve<ILanguageSupport>();  //多语言对象
            }
            if (m_objSymbolInfoService == null)
            {
                m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>();  //合约对象
            }
            if (m_objGreekServices == null)
            {
                m_objGreekServices = m_objContainerProvider.Resolve<IGreeksService>();  //Greek值对象
            }
            if (m_objII4FrameworkService == null)
            {
                m_objII4FrameworkService = m_objContainerProvider.Resolve<II4FrameworkService>();  //I4Framework对象
            }
            if (m_objIGobalSetting == null)
            {
                m_objIGobalSetting = m_objContainerProvider.Resolve<IGobalSetting>();  //设置对象
            }
            if (m_objIOrderService == null)
            {
                m_objIOrderService = m_objContainerProvider.Resolve<IOrderService>();  //下单对象
            }
            if (m_objRTDService == null)
            {
                m_objRTDService = m_objContainerProvider.Resolve<IRTDService>();  //RTD对象
            }
            #endregion
            //注册ContentRegionStrategyPositionModule区
            var regionManager = objContainerProvider.Resolve<IRegionManager>();
            // This region name must match RegionName in the menu context below so the menu entry
            // and the registered view refer to the same region.
            regionManager.RegisterViewWithRegion("ContentRegionStrategyPositionModule", typeof(StrategyPositionView));

            //主菜单添加菜单项
            var objMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            // Adds or replaces the strategy position item in the report group of the main menu.
            // Group, WidgetType and MenuGroupItemIndex repeat the group and index already passed
            // as arguments, and RegionType names the same view registered above.
            objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.ReportGroup, (int)MenuGroupItems.ReportStrategyPosition, new MenuContext()
            {
                WindowTitle = "StrategyPositionModule",
                Group = MenuGroup.ReportGroup,
                WidgetType = MenuGroupItems.ReportStrategyPosition,
                MenuGroupItemIndex = (int)MenuGroupItems.ReportStrategyPosition,
                RegionName = "ContentRegionStrategyPositionModule",
                ControlName = "StrategyPositionModule",
                Width = 800,
                Height = 400,
                MinWidth = 300,
                MinHeight = 200,
                Left = 0,
                Top = 0,
                RegionType = typeof(StrategyPositionView),
                RegionTypeGroup = "ReportGroup"
            });
        }
        #region IModule性

        /// <summary>
        /// Prism calls this before OnInitialized. It registers no types and only records this
        /// instance's hash code for log tagging.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_intHashCode = this.GetHashCode();  //获取模块的HashCode
        }
        #endregion

        #region 公共函数
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // This relies on OnInitialized having set m_objCommonLogs; before that, the call
            // throws NullReferenceException. Exceptions go to Fatal and everything else to Info,
            // both prefixed as in "[StrategyPositionModule][12345]message".
            if (bIsException)
            {
                m_objCommonLogs.Fatal($"[StrategyPositionModule][{m_intHashCode}]{strMsg}");
            }
            else
            {
                m_objCommonLogs.Info($"[StrategyPositionModule][{m_intHashCode}]{strMsg}");
            }
        }
        #endregion
    }
}
