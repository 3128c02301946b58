/*
 * Sets up the filled-report module when it is loaded. It stores shared services in static
 * properties that the module's other classes can read. It then updates one entry of the main menu
 * so that it opens the filled-report view. OnInitialized must run before anything reads those
 * properties, because they stay null until then.
 */
using I4Framework; // I4Framework.Func
using CommonServiceLocator;
using System;
using System.Reflection;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Menu;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace FilledReportModule
{
    public class FilledReportModuleClass : IModule
    {
        /// <summary>
        /// These properties are static, so any class in the module can read them directly. Their
        /// setters are private, so only this class assigns them, and they are all null until
        /// OnInitialized has run.
        /// </summary>
        public static IGobalSetting GobalSetting { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static IEventPlatformFactory EventPlatform { get; private set; }

        static readonly Guid guid = Guid.NewGuid();

        /// <summary>
        /// Notifies the module that it has be initialized.
        /// </summary>
        /// <param name="containerProvider">Indicates the <see cref="IContainerProvider" /> that was built.</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // EventPlatform is resolved again on every call. The four services below are resolved
            // only while still null, so a second instance of this module reuses the services the
            // first instance stored.
            EventPlatform = containerProvider.Resolve<IEventPlatformFactory>();

            if (GobalSetting == null) GobalSetting = containerProvider.Resolve<IGobalSetting>();

            if (OrderService == null) OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();

            // The quote service comes from the global ServiceLocator.Current and not from
            // containerProvider, so that locator must be set up before this module initializes.
            if (QuoteService == null) QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();

            if (CommonLogs == null) CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            var viewType = typeof(Views.FilledReportView);
            var viewAttribute = (ViewAttribute)Attribute.GetCustomAttribute(viewType, typeof(ViewAttribute));

            var regionManager = containerProvider.Resolve<IRegionManager>();

            var moduleFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The menu manager is fetched under the name the factory reports for the main menu.
            var menuManager = moduleFactory.FetchMenuManager(moduleFactory.GetMainMenuName());

            // The entry is addressed by the Inquire group and the FilledReportItem index. The same
            // enum value also fills WidgetType and MenuGroupItemIndex, so the context agrees with
            // the slot it replaces. RegionType and ControlName tie the entry to FilledReportView,
            // and the sizes are the window's initial and minimum dimensions.
            menuManager.UpdateMenuItem(Puzzle.Predefine.Enum.Menu.MenuGroup.Inquire,
                                       (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.FilledReportItem,
                                       new MenuContext
                                       {
                                           WindowTitle = "FilledReportView",
                                           Group = Puzzle.Predefine.Enum.Menu.MenuGroup.Inquire,
                                           WidgetType =
                                               Puzzle.Predefine.Enum.Menu.MenuGroupItems.FilledReportItem,
                                           MenuGroupItemIndex = (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.FilledReportItem,
                                           ControlName = "FilledReportView",
                                           Width = 800,
                                           Height = 400,
                                           MinWidth = 300,
                                           MinHeight = 200,
                                           RegionType = typeof(Views.FilledReportView),
                                           RegionTypeGroup = "ReportGroup",
                                           EnableFilterAccount = true
                                       });
        }

        /// <summary>
        /// Registers the <see cref="IModule"/> s type in the <see cref="IContainerProvider" />.
        /// </summary>
        /// <param name="containerRegistry">The container to register types into.</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
