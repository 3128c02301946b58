/*
 * Fills the widget's shared static services when Prism initializes the module, logs the assembly's
 * file version, then registers the widget in the main menu. The rest of the widget reads these
 * static fields, so OnInitialized must run before any of them is used. Until m_objCommonLogs is
 * set, WriteLog writes nothing, because both branches use a null-conditional call.
 */
using System.Diagnostics;
using System.Reflection;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace OptionSkew
{
    /// <summary>
    /// The widget's Prism module: holds the platform services the view, view models and chart managers
    /// read as static fields, and registers the menu entry under MenuGroupItems.MENU_SkewChartView, the
    /// widget type the option chain's "skew chart" button opens.
    /// </summary>
    public class OptionSkewModule : IModule
    {
        public static ICommonLogs m_objCommonLogs;
        public static IQuoteService m_objQuoteService;
        public static ISymbolInfoService m_objSymbolInfoService;
        public static IEventPlatformFactory m_objEventPlatformFactory;
        public static ILanguageSupport m_objLanguageSupport;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each field is filled only while it is still null, so a value assigned before
            // initialization is kept. The quote service comes from the global ServiceLocator; the
            // other services are resolved from the container passed in.
            m_objQuoteService = m_objQuoteService ?? ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            m_objCommonLogs = m_objCommonLogs ?? containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            m_objSymbolInfoService = m_objSymbolInfoService ?? containerProvider.Resolve<ISymbolInfoService>();
            m_objLanguageSupport = m_objLanguageSupport ?? containerProvider.Resolve<ILanguageSupport>();
            m_objEventPlatformFactory = m_objEventPlatformFactory ?? containerProvider.Resolve<IEventPlatformFactory>();

            // This runs after m_objCommonLogs is assigned, because an earlier call would be
            // silently dropped. The version is the file version of the assembly this code runs
            // from.
            WriteLog($" Version: [{FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion}]");

            IMenuManagerFactory objMenuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Updates the main menu's default-group item at index MENU_SkewChartView. The context
            // opens Views.OptionSkewView in ContentRegionOptionSkew at 1000 by 700, with a minimum
            // size of 300 by 200.
            objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.Default, (int)MenuGroupItems.MENU_SkewChartView, new MenuContext()
            {
                WindowTitle = "OptionSkew",
                MenuGroupItemIndex = (int)MenuGroupItems.MENU_SkewChartView,
                WidgetType = MenuGroupItems.MENU_SkewChartView,
                Group = MenuGroup.Default,
                RegionName = "ContentRegionOptionSkew",
                ControlName = "OptionSkew",
                Width = 1000,
                Height = 700,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = typeof(Views.OptionSkewView),
                MdiChildMaskRegionType = MenuGroupItems.DisplaySetting.ToString(),
            });
        }

        /// <summary>
        /// Nothing is registered; every service this module needs is resolved in OnInitialized
        /// instead.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>Writes one line to the common log under "[OptionSkew]": Fatal for an exception, else Info.</summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
                m_objCommonLogs?.Fatal("[OptionSkew]" + strMsg);
            else
                m_objCommonLogs?.Info("[OptionSkew]" + strMsg);
        }
    }
}
