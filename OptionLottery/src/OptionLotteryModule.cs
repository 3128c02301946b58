/*
 * Wires the option lottery screen into a Prism host and holds shared state for it. When Prism
 * initializes the module, it resolves services once into static properties that other code reads,
 * registers OptionLotteryView in the "ContentTVChart" region and sets its main-menu entry.
 * RegisterTypes only records the instance hash code, which WriteLog puts into every log line.
 * Static brushes give shared colours parsed from hex strings when the type is first used. The
 * settings helpers read named entries from a dynamic object and log failures through WriteLog,
 * which needs the log service set by OnInitialized first.
 */
namespace OptionLottery
{
    using OptionLottery.Views;
    using Prism.Ioc;
    using Prism.Modularity;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains.Menu;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Culture;
    using Puzzle.Predefine.Interfaces.Menu;
    using Puzzle.Predefine.Interfaces.Services;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using System.Windows.Media;
    using System;
    using CommonServiceLocator;
    using Prism.Regions;

    /// <summary>
    /// OptionLottery模块.
    /// </summary>
    public class OptionLotteryModule : IModule
    {
        #region 公有字段

        /// <summary>
        /// HasCode.
        /// </summary>
        public static int m_intHashCode;

        #endregion 公有字段

        #region 公有属性

        /// <summary>
        /// 容器代理器
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }

        /// <summary>
        /// 日志记录
        /// </summary>
        public static ICommonLogs m_objCommonLogs { get; private set; }

        /// <summary>
        /// 语言转化
        /// </summary>
        public static ILanguageSupport m_objLanguageSupport { get; private set; }

        /// <summary>
        /// 事件平台
        /// </summary>
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }

        /// <summary>
        /// 行情服务.
        /// </summary>
        public static IQuoteService m_objQuoteService { get; private set; }

        /// <summary>
        /// 产品服务.
        /// </summary>
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }

        /// <summary>
        /// 希腊值服务
        /// </summary>
        public static IGreeksService m_objGreekServices { get; private set; }

        /// <summary>
        /// 登陆服务.
        /// </summary>
        public static II4FrameworkService m_objII4FrameworkService { get; private set; }

        /// <summary>
        /// Global settings service, resolved from the container in OnInitialized.
        /// </summary>
        public static IGobalSetting m_objIGobalSetting { get; private set; }

        /// <summary>
        /// Order service, resolved from the container in OnInitialized.
        /// </summary>
        public static IOrderService m_objIOrderService { get; private set; }

        /// <summary>
        /// 静态接口IRTDService
        /// </summary>
        public static IRTDService m_objRTDService { get; private set; }

        #endregion 公有属性

        #region 公有方法

        /// <summary>
        /// The OnInitialized.
        /// </summary>
        /// <param name="objContainerProvider">The objContainerProvider<see cref="IContainerProvider"/>.</param>
        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            // Each static is assigned only while it is still null, so a later OnInitialized call
            // or another module instance keeps the first resolved values.
            if (m_objContainerProvider is null)
            {
                m_objContainerProvider = objContainerProvider;
            }

            if (m_objQuoteService is null)
            {
                // Unlike the others, the quote service comes from the global ServiceLocator
                // through a factory, not from the container passed in.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (m_objCommonLogs is null)
            {
                // WriteLog relies on this value, so no logging helper may be called before this
                // assignment has run.
                m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (m_objEventPlatformFactory is null)
            {
                // The factory itself is stored; callers create event platforms from it as needed.
                m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>();
            }

            if (m_objLanguageSupport is null)
            {
                m_objLanguageSupport = m_objContainerProvider.Resolve<ILanguageSupport>();
            }

            if (m_objSymbolInfoService is null)
            {
                m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>();
            }

            if (m_objGreekServices is null)
            {
                m_objGreekServices = m_objContainerProvider.Resolve<IGreeksService>();
            }

            if (m_objII4FrameworkService is null)
            {
                m_objII4FrameworkService = m_objContainerProvider.Resolve<II4FrameworkService>();
            }

            if (m_objIGobalSetting is null)
            {
                m_objIGobalSetting = m_objContainerProvider.Resolve<IGobalSetting>();
            }

            if (m_objIOrderService is null)
            {
                m_objIOrderService = m_objContainerProvider.Resolve<IOrderService>();
            }

            if (m_objRTDService is null)
            {
                m_objRTDService = m_objContainerProvider.Resolve<IRTDService>();
            }

            // Uses the parameter, not the stored static, so the region manager and menu manager
            // always come from the container of the current call.
            var objIRegionManager = objContainerProvider.Resolve<IRegionManager>();
            // Each time this region is created, the region manager places OptionLotteryView in it.
            objIRegionManager.RegisterViewWithRegion("ContentTVChart", typeof(OptionLotteryView));
            var objIMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            // The main menu is looked up by the name the factory reports, then its manager is
            // fetched.
            var objIMenuManager = objIMenuManagerFactory.FetchMenuManager(objIMenuManagerFactory.GetMainMenuName());
            // The same enum value serves as the item index argument and as WidgetType and
            // MenuGroupItemIndex in the context, so all three stay consistent.
            objIMenuManager.UpdateMenuItem(Puzzle.Predefine.Enum.Menu.MenuGroup.ApplicationMenuGroup, (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.OptionLotteryView, new MenuContext
            {
                WindowTitle = "OptionLotteryView",
                Group = Puzzle.Predefine.Enum.Menu.MenuGroup.ApplicationMenuGroup,
                WidgetType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.OptionLotteryView,
                MenuGroupItemIndex = (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.OptionLotteryView,
                ControlName = "OptionLotteryView",
                Width = 1150,
                Height = 760,
                MinWidth = 500,
                MinHeight = 300,
                RegionType = typeof(OptionLotteryView),
                RegionTypeGroup = "ReportGroup"
            });
        }

        /// <summary>
        /// The RegisterTypes.
        /// </summary>
        /// <param name="containerRegistry">The containerRegistry<see cref="IContainerRegistry"/>.</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Prism calls RegisterTypes before OnInitialized; a later instance overwrites this
            // shared value, so log lines carry the hash of the last registered instance.
            m_intHashCode = this.GetHashCode();
        }

        #endregion 公有方法

        #region 公有字段

        public static Brush ScannerForegroundOK = Brushes.White;

        /// <summary>
        /// Static field initializers run in textual order, so this converter must stay above every
        /// brush that uses it, or they would find it still null.
        /// </summary>
        public static BrushConverter converter = new BrushConverter();
        /// <summary>
        /// ConvertFromString returns object, so each result is cast to Brush.
        /// </summary>
        public static Brush ScannerForegroundNOTOK = (Brush)converter.ConvertFromString("#8A8A8A");

        public static Brush Text_Enabled_Flase_Foreground = (Brush)converter.ConvertFromString("#808080");
        public static Brush Text_Enabled_True_Foreground = (Brush)converter.ConvertFromString("#F2F2F2");

        public static Brush RadioButton_IsChecked_Foreground = (Brush)converter.ConvertFromString("#F3CA3E");

        public static Brush EditButton_IsMouseOver_True_Brush = (Brush)converter.ConvertFromString("#F3CA3E");
        public static Brush EditButton_IsMouseOver_False_Brush = (Brush)converter.ConvertFromString("#FFFFFF");

        public static Brush CopyButton_IsMouseOver_True_Brush = (Brush)converter.ConvertFromString("#F3CA3E");
        public static Brush CopyButton_IsMouseOver_False_Brush = (Brush)converter.ConvertFromString("#FFFFFF");

        public static Brush DeleteButton_IsMouseOver_True_Brush = (Brush)converter.ConvertFromString("#F3CA3E");
        public static Brush DeleteButton_IsMouseOver_False_Brush = (Brush)converter.ConvertFromString("#E80000");


        public static Brush StrategyDataGrid_OrderPrice_Custom_True_Foreground = (Brush)converter.ConvertFromString("#FFFFFF");
        public static Brush StrategyDataGrid_OrderPrice_Custom_False_Foreground = (Brush)converter.ConvertFromString("#F3CA3E");

        public static Brush CheckBox_IsCheck_False_Foreground = (Brush)converter.ConvertFromString("#FFFFFF");
        public static Brush CheckBox_IsCheck_True_Foreground = (Brush)converter.ConvertFromString("#F3CA3E");

        /// <summary>
        /// Foreground colours for a value that is unchanged, rising or falling.
        /// </summary>
        public static Brush Foreground_Par = (Brush)converter.ConvertFromString("#FFFFFF");
        public static Brush Foreground_Up = (Brush)converter.ConvertFromString("#FF2C20");
        public static Brush Foreground_Down = (Brush)converter.ConvertFromString("#55BD0E");


        #endregion 公有字段

        #region 公有方法

        /// <summary>
        /// Indexes the dynamic settings by name and binds the result to a string at runtime; a
        /// non-string value or a failing indexer throws and lands in the catch. Example: an entry
        /// "12" returns true with property "12", while an empty entry returns false with property
        /// "".
        /// </summary>
        public static bool DoesPropertyExist(dynamic settings, string name,out string property)
        {
            try
            {
                property = settings[name];
                if (string.IsNullOrEmpty(property))
                {
                    // The out value stays as read here, so callers may still see an empty string.
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged through the exception path of WriteLog and then fall through
                // to return false.
                WriteLog($"{ex}", true);
            }

            // The out parameter must be assigned on every return path; the failure path sets it to
            // null.
            property = null;
            return false;
        }

        /// <summary>
        /// Checks only for null, so any non-null value, including an empty string, returns true,
        /// unlike DoesPropertyExist.
        /// </summary>
        public static bool DoesPropertyTitleExist(dynamic settings, string name)
        {
            try
            {
                // The comparison is bound at runtime against whatever type the indexer returns.
                if (settings[name]==null)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            return false;
        }

        /// <summary>
        /// 日志
        /// </summary>
        /// <param name="strMsg">日志信息</param>
        /// <param name="bIsException">是否为异常</param>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // Messages flagged as exceptions go to the Debug level, all others to Info.
            if (bIsException)
            {
                // Prefixes the module tag and the recorded instance hash, for example
                // "[OptionLotteryModule][1234]message".
                m_objCommonLogs.Debug($"[OptionLotteryModule][{m_intHashCode}]{strMsg}");
            }
            else
            {
                m_objCommonLogs.Info($"[OptionLotteryModule][{m_intHashCode}]{strMsg}");
            }
        }

        #endregion 公有方法
    }
}
