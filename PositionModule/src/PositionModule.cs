/*
 * Prism module that resolves the shared log, order, quote and symbol services into static
 * properties when initialized. It also registers ClosePercentPositionsView with a region named by
 * that type's full name and adds the PositionView report entry to the main menu's Manager group.
 * RegisterTypes only records this instance's hash code, which WriteLog puts into every message.
 * Prism calls RegisterTypes before OnInitialized, and WriteLog needs OnInitialized to have set
 * CommonLogs first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using CommonServiceLocator;
using I4Framework;
using PositionModule.Views;

namespace PositionModule
{
    /// <summary>
    /// 模块初始化入口
    /// </summary>
    public class PositionModule : IModule
    {
        /// <summary>
        /// Hash code of the module instance, written into log lines to tell instances apart.
        /// </summary>
        public static int m_intHashCode;

        /// <summary>
        /// Resolved once when the type is first used; a resource that is missing or is not a
        /// SolidColorBrush leaves the field null.
        /// </summary>
        public static SolidColorBrush Foreground_Par = Func.GetResource("DataGridFG") as SolidColorBrush;
        public static SolidColorBrush Foreground_Up = Func.GetResource("OM_FG_Up") as SolidColorBrush;
        public static SolidColorBrush Foreground_Down = Func.GetResource("OM_FG_Down") as SolidColorBrush;
        
        public static ICommonLogs CommonLogs { get; private set; }

        public static IOrderService OrderService { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IQuoteService m_objQuoteService { get; private set; }
        /// <summary>
        /// CommonLogs is reassigned on every call, but the other services are resolved only while
        /// still null, so the first resolution is kept for later calls.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            if (OrderService == null)
            {
                OrderService = containerProvider.Resolve<IOrderService>();
            }

            if (m_objQuoteService == null)
            {
                // The quote service comes from the global ServiceLocator's factory rather than
                // from containerProvider.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(typeof(ClosePercentPositionsView).FullName, typeof(ClosePercentPositionsView));
            if (SymbolInfoService == null)
            {
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            }

            var menuManagerProducer = containerProvider.Resolve<IMenuManagerFactory>();
            // Menu item 10010 opens a PositionView at 800×400, no smaller than 300×200, in
            // ReportGroup with account filtering enabled.
            menuManagerProducer.FetchMenuManager(menuManagerProducer.GetMainMenuName()).UpdateMenuItem(Puzzle.Predefine.Enum.Menu.MenuGroup.Manager, 10010, new Puzzle.Predefine.Domains.Menu.MenuContext()
            {
                WindowTitle = "PositionView",
                Group = Puzzle.Predefine.Enum.Menu.MenuGroup.Manager,
                WidgetType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.持仓报表,
                MenuGroupItemIndex = (int)(Puzzle.Predefine.Enum.Menu.MenuGroupItems.持仓报表),
                ControlName = "PositionView",//对应XAML文件里面的名称
                Width = 800,
                Height = 400,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = typeof(PositionView),//对应XAML文件里面的类名
                RegionTypeGroup = "ReportGroup",
                EnableFilterAccount = true,
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_intHashCode = this.GetHashCode();
        }

        /// <summary>
        /// Exception messages go to Debug level and all others to Info, both prefixed with
        /// [PositionModule][hash code].
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
                CommonLogs.Debug(string.Format(@"[PositionModule][{0}]{1}", m_intHashCode, strMsg));
            else
                CommonLogs.Info(string.Format(@"[PositionModule][{0}]{1}", m_intHashCode, strMsg));
        }
    }
}
