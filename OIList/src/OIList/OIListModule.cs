/*
 * Initialises the OIList module: on Prism initialisation it stores shared services in static
 * properties, registers a view with the "OIListView" region and updates the main menu entry for
 * that view. Each service is resolved only while its property is still null, so the first
 * initialisation fills them and later ones keep those instances. The quote service comes through
 * the common service locator's factory, and the others come from the container. Views such as
 * OIListCefView read these static properties directly, so they rely on OnInitialized having run
 * first. A persisted browser-mode setting decides whether the native or the browser-hosted view is
 * used.
 */
using CommonServiceLocator;
using OIList.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;

namespace OIList
{
    public class OIListModule : IModule
    {
        /// <summary>
        /// Read from persisted data when the module instance is created; defaults to "0".
        /// </summary>
        private string browserMode = I4Framework.Func.GetAppGlobalPermanentData("Master2_BrowserMode", "0");

        /// <summary>
        /// Static, so every module instance and every view shares it; the null check in
        /// OnInitialized means it is set once and not replaced.
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }
        public static ICommonLogs m_objCommonLogs { get; private set; }
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }
        public static IQuoteService m_objQuoteService { get; private set; }
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }

        public static Puzzle.Predefine.Interfaces.IGreeksService m_objGreekServices { get; private set; }
        public static Puzzle.Predefine.Interfaces.II4FrameworkService m_objII4FrameworkService { get; private set; }
        public static IGobalSetting m_objIGobalSetting { get; private set; }
        public static IOrderService m_objIOrderService { get; private set; }

        public static Puzzle.Predefine.Interfaces.IRTDService m_objRTDService { get; private set; }

        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            // The provider is stored first because every later Resolve goes through the stored
            // provider, not the parameter.
            if (m_objContainerProvider == null)
            {
                m_objContainerProvider = objContainerProvider;
            }

            if (m_objQuoteService == null)
            {
                // This service is resolved through ServiceLocator.Current rather than the
                // provider, and the factory then supplies the service instance.
                var objQuoteServiceFactory = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>();
                m_objQuoteService = objQuoteServiceFactory.FetchQuoteService();
            }

            if (m_objCommonLogs == null)
            {
                var objCommonLogsFactory = m_objContainerProvider.Resolve<ICommonLogsFactory>();
                m_objCommonLogs = objCommonLogsFactory.GetInstance();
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
                m_objGreekServices = m_objContainerProvider.Resolve<Puzzle.Predefine.Interfaces.IGreeksService>();
            }
            if (m_objII4FrameworkService == null)
            {
                m_objII4FrameworkService = m_objContainerProvider.Resolve<Puzzle.Predefine.Interfaces.II4FrameworkService>();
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
                m_objRTDService = m_objContainerProvider.Resolve<Puzzle.Predefine.Interfaces.IRTDService>();
            }

            // The region manager and menu factory come from the parameter on every call, unlike
            // the cached services.
            var objRegionManager = objContainerProvider.Resolve<IRegionManager>();

            // Any value other than "0" registers the browser-hosted view.
            if (browserMode == "0")
            {
                objRegionManager.RegisterViewWithRegion("OIListView", typeof(OIListView));
            }
            else
            {
                objRegionManager.RegisterViewWithRegion("OIListView", typeof(OIListCefView));
            }
            var objMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            // Fetches the main menu's manager so the OIList entry can be updated.
            var objMenuManager = objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName());
            // Here only "1" picks the browser-hosted view; every other value, including the
            // default "0", picks OIListView.
            var regionType = (browserMode == "1") ? typeof(OIListCefView) : typeof(OIListView);
            // The window opens at 400 by 670 and can shrink to 300 by 200; the title region is
            // named after SimpleSymbolWidget.
            objMenuManager.UpdateMenuItem(MenuGroup.OI, (int)MenuGroupItems.OIList, new MenuContext()
            {
                WindowTitle = "OIListView",
                Group = MenuGroup.OI,
                WidgetType = MenuGroupItems.OIList,
                MenuGroupItemIndex = (int)MenuGroupItems.OIList,
                ControlName = "OIListView",
                Width = 400,
                Height = 670,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = regionType,
                MdiChildTitleRegionType = MenuGroupItems.SimpleSymbolWidget.ToString(),
            });
        }

        /// <summary>
        /// Registers nothing with the container.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
