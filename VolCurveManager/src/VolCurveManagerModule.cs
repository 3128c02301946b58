/*
 * Sets up the VolCurveManager widget inside a Prism-hosted workspace. When Prism calls
 * OnInitialized, the module fills its public static service fields from the container and gets the
 * quote service through the common service locator instead. It then logs the assembly's file
 * version and adds the widget's entry to the main menu. Views and view models read the static
 * fields directly, so they only hold services once OnInitialized has run. Until the log field is
 * set, WriteLog drops every message. RegisterTypes adds nothing to the container.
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
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace VolCurveManager
{
    /// <summary>
    /// The widget's Prism module: holds the platform services the views and view models read as static
    /// fields, and registers the widget's menu entry (RegionType Views.VolCurveManagerView).
    /// </summary>
    public class VolCurveManagerModule : IModule
    {
        /// <summary>
        /// These fields are shared by every instance of the widget. OnInitialized keeps any value
        /// already present, so each field is assigned once per process.
        /// </summary>
        public static ICommonLogs m_objCommonLogs;
        public static IQuoteService m_objQuoteService;
        public static ISymbolInfoService m_objSymbolInfoService;
        public static IGreeksService m_objGreekServices;
        public static IEventPlatformFactory m_objEventPlatformFactory;
        public static ILanguageSupport m_objLanguageSupport;
        public static IGobalSetting m_objIGobalSetting;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The ?? keeps a value set earlier, so a second initialization does not replace a
            // service already held. The quote service comes from a factory found through
            // ServiceLocator.Current, not from the container provider.
            m_objQuoteService = m_objQuoteService ?? ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            m_objCommonLogs = m_objCommonLogs ?? containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            m_objGreekServices = m_objGreekServices ?? containerProvider.Resolve<IGreeksService>();
            m_objSymbolInfoService = m_objSymbolInfoService ?? containerProvider.Resolve<ISymbolInfoService>();
            m_objLanguageSupport = m_objLanguageSupport ?? containerProvider.Resolve<ILanguageSupport>();
            m_objEventPlatformFactory = m_objEventPlatformFactory ?? containerProvider.Resolve<IEventPlatformFactory>();
            m_objIGobalSetting = m_objIGobalSetting ?? containerProvider.Resolve<IGobalSetting>();

            // This runs after the log field is resolved above; logged any earlier, the version
            // line would be silently dropped.
            WriteLog($" Version: [{FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion}]");

            IMenuManagerFactory objMenuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The menu manager factory is resolved fresh on each call. The MenuContext names the
            // view type the workspace creates for this entry, with the window's default and
            // minimum sizes.
            objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.Default, 90021, new MenuContext()
            {
                WindowTitle = "VolCurveManager",
                Group = MenuGroup.Default,
                RegionName = "ContentRegionVolCurveManager",
                ControlName = "VolCurveManager",
                Width = 1200,
                Height = 800,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = typeof(Views.VolCurveManagerView),
                MdiChildMaskRegionType = MenuGroupItems.DisplaySetting.ToString(),
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>Writes one line to the common log under "[VolCurveManager]": Fatal for an exception, else Info.</summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // Both branches use ?., so a call made before OnInitialized writes nothing instead of
            // throwing.
            if (bIsException)
                m_objCommonLogs?.Fatal("[VolCurveManager]" + strMsg);
            else
                m_objCommonLogs?.Info("[VolCurveManager]" + strMsg);
        }
    }
}
