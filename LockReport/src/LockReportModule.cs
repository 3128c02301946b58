/*
 * Caches container-resolved services in static properties the first time OnInitialized runs,
 * registers LockReportView into the "ContentRegionLockReport" region, and replaces the LockReport
 * entry in the System group of the main menu with a context that opens that view. RegisterTypes
 * runs before OnInitialized and records this instance's hash code. WriteLog tags every log line
 * with the module name and that hash code. WriteLog depends on CommonLogs, so it can only log
 * after OnInitialized has assigned it. IsTextAllowed_PosInt is the digit-only check that the
 * view's quantity input handler calls.
 */
using LockReport.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Text.RegularExpressions;
using TCoreAPI;

namespace LockReport
{
    /// <summary>
    /// 自定義模塊
    /// </summary>
    public class LockReportModule : IModule
    {
        /// <summary>
        /// 控件唯一ID
        /// </summary>
        public static int m_intHashCode;

        /// <summary>
        /// IContainerRegistry解析使用对象
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        /// <summary>
        /// 日志类
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }

        /// <summary>
        /// 委托类
        /// </summary>
        public static IOrderService OrderService { get; private set; }

        /// <summary>
        /// 事件平台管理工厂类
        /// </summary>
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }

        /// <summary>
        /// 调用之前由RegisterTypes方法加载的所有模块后，调用此方法。
        /// </summary>
        /// <param name="containerProvider">容器提供程序</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // These members are static and shared by every caller, and each is assigned only while
            // still null, so a later initialization keeps the instances resolved the first time.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (OrderService == null)
            {
                // The order service comes from a factory resolved through the cached provider, so
                // ContainerProvider must be set above before this runs.
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            }

            // Register Regions
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionLockReport", typeof(LockReportView));

            //register main menu item :LockReport
            var mmm = containerProvider.Resolve<IMenuManagerFactory>();
            // 获取主菜单名称
            var mainMenuName = mmm.GetMainMenuName();
            // 获取主菜单管理器
            var mainManager = mmm.FetchMenuManager(mainMenuName);
            // RegionName and RegionType must match the RegisterViewWithRegion call above for the
            // menu entry to open this view. The window starts at 900x420 at the top-left and
            // cannot shrink below 450x350.
            mainManager.UpdateMenuItem(MenuGroup.System, (int)MenuGroupItems.LockReport, new MenuContext
            {
                WindowTitle = "LockReport",
                MenuGroupItemIndex = (int)MenuGroupItems.LockReport,
                WidgetType = MenuGroupItems.LockReport,
                Group = MenuGroup.System,
                RegionName = "ContentRegionLockReport",
                ControlName = "LockReport",
                Width = 900,
                Height = 420,
                MinWidth = 450,
                MinHeight = 350,
                Left = 0,
                Top = 0,
                RegionType = typeof(LockReportView)
            });
        }

        /// <summary>
        /// 在Initialize期間，向容器註冊此模塊想要向容器註冊的任何類型
        /// </summary>
        /// <param name="containerRegistry">容器註冊表</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // RegisterTypes runs before OnInitialized, so the hash code is already set when any
            // log line is written.
            m_intHashCode = this.GetHashCode();
        }

        /// <summary>
        /// 日志打印
        /// </summary>
        /// <param name="strMsg">打印信息</param>
        /// <param name="bIsException">报错Flag</param>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // The flag selects Fatal or Info level. Both levels use the same format, e.g.
            // "[LockReportModule][<hash>]msg".
            if (bIsException)
            {
                CommonLogs.Fatal(string.Format("[{0}][{1}]{2}", nameof(LockReportModule), m_intHashCode, strMsg));
            }
            else
            {
                CommonLogs.Info(string.Format("[{0}][{1}]{2}", nameof(LockReportModule), m_intHashCode, strMsg));
            }
        }

        /// <summary>
        /// Returns true only when the text has no character outside 0-9. "12" gives true, while
        /// "1a", "-1" and "1.5" give false. An empty string gives true because nothing can match.
        /// </summary>
        public static bool IsTextAllowed_PosInt(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
    }
}
