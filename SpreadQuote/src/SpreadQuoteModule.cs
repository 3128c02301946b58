/*
 * Caches shared platform services in static properties when the Prism module initializes, so other
 * code in this assembly can reach them without a container. It also registers SpreadQuoteView with
 * a named region and points a main-menu entry at that region. Prism calls RegisterTypes before
 * OnInitialized, so the instance hash code is already set when OnInitialized runs. WriteLog tags
 * every message with that hash code. WriteLog can only be used after OnInitialized has resolved
 * the log service.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadQuote.Views;

namespace SpreadQuote
{
    public class SpreadQuoteModule : IModule
    {
        #region ParameterOrProperty

        /// <summary>
        /// Hash code of the module instance, set in RegisterTypes and written into every log
        /// prefix; it stays 0 until then.
        /// </summary>
        public static int m_intHashCode;
        /// <summary>
        /// Container from the first OnInitialized call; later calls do not replace it.
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }
        /// <summary>
        /// 軟體日誌
        /// </summary>
        public static ICommonLogs m_objCommonLogs { get; private set; }

        /// <summary>
        /// 語系
        /// </summary>
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        /// <summary>
        /// 事件平台
        /// </summary>
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }
        /// <summary>
        /// 報價服務
        /// </summary>
        public static IQuoteService m_objQuoteService { get; private set; }

        /// <summary>
        /// Symbol information service, resolved once in OnInitialized like the other static
        /// services.
        /// </summary>
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }

        /// <summary>
        /// 希臘字母
        /// </summary>
        public static IGreeksService m_objGreekServices { get; private set; }

        public static II4FrameworkService m_objII4FrameworkService { get; private set; }

        /// <summary>
        /// 公共設定檔
        /// </summary>
        public static IGobalSetting m_objIGobalSetting { get; private set; }       

        #endregion

        #region Method

        /// <summary>
        /// Each static service is filled only while it is still null, so a repeated call keeps the
        /// first instances.
        /// </summary>
        public void OnInitialized(IContainerProvider objContainerProvider)
        {          
            if (m_objContainerProvider == null)
            {
                m_objContainerProvider = objContainerProvider;
            }
            if (m_objQuoteService == null)
            {
                // Unlike the others, the quote service comes from the global ServiceLocator
                // through a factory, so the locator must already be configured.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (m_objCommonLogs == null)
            {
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

            // The region and menu managers come from the argument provider on each call and are
            // not cached.
            IRegionManager m_objRegionManager = objContainerProvider.Resolve<IRegionManager>();

            // This region name must equal RegionName in the menu context below, so that opening
            // the menu item shows SpreadQuoteView.
            m_objRegionManager.RegisterViewWithRegion("ContentRegionSpreadQuote", typeof(SpreadQuoteView));
            IMenuManagerFactory objMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager objMenuMananger = objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName());
            // Updates entry 1005 of the Functionality group in the main menu: a 600x400 window, at
            // least 300x200, placed at the top-left corner.
            objMenuMananger.UpdateMenuItem(MenuGroup.Functionality, 1005, new Puzzle.Predefine.Domains.Menu.MenuContext
            {
                WindowTitle = "SpreadQuote",
                Group = MenuGroup.Functionality,
                RegionName = "ContentRegionSpreadQuote",
                ControlName = "SpreadQuote",
                Width = 600,
                Height = 400,
                MinWidth = 300,
                MinHeight = 200,
                Left = 0,
                Top = 0,
                RegionType = typeof(SpreadQuoteView),
                MdiChildMaskRegionType = MenuGroupItems.SpreadQuote.ToString()
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_intHashCode = this.GetHashCode();
        }

        /// <summary>
        /// Example: with hash 123, WriteLog("x") logs "[SpreadQuote][123]x" at Info, or at Fatal
        /// when bIsException is true.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                m_objCommonLogs.Fatal(string.Format("[SpreadQuote][{0}]{1}", m_intHashCode, strMsg));
            }
            else
            {
                m_objCommonLogs.Info(string.Format("[SpreadQuote][{0}]{1}", m_intHashCode, strMsg));
            }
        }
        #endregion
    }
}
